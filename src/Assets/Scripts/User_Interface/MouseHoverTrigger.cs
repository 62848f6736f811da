/*
 * Adds a mouse event handler to this GameObject and wires its hover and hover-out events so that
 * they open or close the shared hover tooltip. One of the Initialize overloads must run first: it
 * stores a predicate that gates input, stores either a skill instance or a title, description and
 * icon, and derives a horizontal tooltip offset from the click area's size. On hover, a non-null
 * skill instance takes priority over the text fields. Hover-out and disabling close the tooltip
 * only when it targets this trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class MouseHoverTrigger : MonoBehaviour
{
    public MouseEventHandler MouseEvent { get; private set; }

    private SkillInstance skillInstance;

    private string title;
    private string description;
    private Sprite icon;
    private CanProcessHoverInput canProcessHover;

    /// <summary>
    /// Horizontal shift passed to the tooltip, derived from the click area. For example, a Vector2
    /// area of (100, 40) gives (100/2 + 20, 0, 0) = (70, 0, 0). A renderer whose bounds extents.x
    /// is 2 gives (2/2 + 20, 0, 0) = (21, 0, 0), because extents are already half the width.
    /// </summary>
    private Vector3 offset;

    private const float DefaultOffset = 20.0f;

    public void Initialize(Vector2 clickArea, SkillInstance instance, CanProcessHoverInput canProcessHover)
    {
        this.canProcessHover = canProcessHover;
        skillInstance = instance;

        InitializeMouseEvent(clickArea);
    }

    public void Initialize(Renderer clickArea, SkillInstance instance, CanProcessHoverInput canProcessHover)
    {
        this.canProcessHover = canProcessHover;
        skillInstance = instance;

        InitializeMouseEvent(clickArea);
    }

    /// <summary>
    /// This overload leaves skillInstance unset, so hovering shows the text fields unless
    /// SetInstance later supplies an instance.
    /// </summary>
    public void Initialize(Renderer clickArea, string title, string description, Sprite icon, CanProcessHoverInput canProcessHover)
    {
        this.canProcessHover = canProcessHover;
        this.title = title;
        this.description = description;
        this.icon = icon;

        InitializeMouseEvent(clickArea);
    }

    private void InitializeMouseEvent(Renderer ClickArea)
    {
        MouseEvent = gameObject.AddComponent<MouseEventHandler>();
        MouseEvent.ClickArea = ClickArea;

        // Fresh events are assigned before the listeners are added, so the handler starts with
        // only this trigger's two listeners.
        MouseEvent.OnMouseHovered = new UnityEvent();
        MouseEvent.OnMouseHoveredOut = new UnityEvent();

        MouseEvent.OnMouseHovered.AddListener(OnMouseHovered);
        MouseEvent.OnMouseHoveredOut.AddListener(OnMouseHoveredOut);

        offset = new Vector3(ClickArea.bounds.extents.x / 2 + DefaultOffset, 0, 0);
    }

    private void InitializeMouseEvent(Vector2 ClickArea)
    {
        MouseEvent = gameObject.AddComponent<MouseEventHandler>();
        MouseEvent.CustomClickArea = true;
        MouseEvent.ClickAreaSize = ClickArea;

        MouseEvent.OnMouseHovered = new UnityEvent();
        MouseEvent.OnMouseHoveredOut = new UnityEvent();

        MouseEvent.OnMouseHovered.AddListener(OnMouseHovered);
        MouseEvent.OnMouseHoveredOut.AddListener(OnMouseHoveredOut);

        offset = new Vector3(ClickArea.x / 2 + DefaultOffset, 0, 0);
    }

    /// <summary>
    /// Once this is non-null, hovering switches from the title/description tooltip to the skill
    /// tooltip.
    /// </summary>
    public void SetInstance(SkillInstance instance)
    {
        skillInstance = instance;
    }

    
    private void OnMouseHovered()
    {
        if (InputAllowed())
        {
            if (skillInstance != null)
            {
                UIController.Instance.HoverTooltip.Open(this, skillInstance, offset);
            }
            else
            {
                UIController.Instance.HoverTooltip.Open(this, title, description, icon, offset);
            }
        }
    }

    private void OnMouseHoveredOut()
    {
        // Only closes a tooltip this trigger owns, so leaving one trigger does not close a tooltip
        // that another trigger opened.
        if (UIController.Instance.HoverTooltip.TargetObject == this)
        {
            UIController.Instance.HoverTooltip.Close();
        }
    }

    private void OnDisable()
    {
        // Reuses the hover-out path so that a tooltip owned by this trigger closes when the object
        // is disabled.
        OnMouseHoveredOut();
    }

    private bool InputAllowed()
    {
        // Both conditions must hold. The predicate comes from Initialize, and invoking it before
        // Initialize throws because the delegate is null.
        return gameObject.activeInHierarchy && canProcessHover();
    }

    public delegate bool CanProcessHoverInput();
}
