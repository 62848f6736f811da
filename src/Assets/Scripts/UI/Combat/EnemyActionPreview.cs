using UnityEngine;

/// <summary>
/// Intent of an enemy above its head: the action its AI picked (icon, target arrows, aether cost)
/// and whether the current player action would stagger or interrupt it.
/// </summary>
public class EnemyActionPreview : UIDisableBaseClass
{
    public enum EPreviewType
    {
        Stagger,
        Interrupt,
        NoPreview
    }

    [Header("References - Self")]
    public EnemyActionPreviewIcon Icon;
    public GameObject StaggerPreview;
    public GameObject InterruptPreview;

    public Monster Monster { get; private set; }
    public SkillInstance PreviewedAction { get; private set; }
    public EPreviewType CurrentPreviewType { get; private set; } = EPreviewType.NoPreview;

    private Vector3 defaultPosition;
    private bool hasDefaultPosition;

    private void Awake()
    {
        StoreDefaultPosition();
    }

    public void Init(Monster monster)
    {
        Monster = monster;
        StoreDefaultPosition();
        PreviewAIPickedAction(null, null);
        ShowInterruptPreview(EPreviewType.NoPreview);
    }

    /// <summary>
    /// Shows the action the AI picked, or nothing if there is none.
    /// </summary>
    public void PreviewAIPickedAction(SkillInstance action, ITargetable target)
    {
        PreviewedAction = action;

        if (action == null || target == null)
        {
            Icon.gameObject.SetActive(false);
            return;
        }

        Icon.gameObject.SetActive(true);
        Icon.PreviewAction(action, target, CanShow);
    }

    public void ShowInterruptPreview(EPreviewType previewType)
    {
        CurrentPreviewType = previewType;

        StaggerPreview.SetActive(previewType == EPreviewType.Stagger);
        InterruptPreview.SetActive(previewType == EPreviewType.Interrupt);
    }

    /// <summary>
    /// Moves the preview to a position other than its default one (e.g. next to the arm of a boss that performs the action).
    /// </summary>
    public void ForcePosition(Vector3 localPosition)
    {
        StoreDefaultPosition();
        transform.localPosition = localPosition;
    }

    public void ResetPosition()
    {
        StoreDefaultPosition();
        transform.localPosition = defaultPosition;
    }

    private void StoreDefaultPosition()
    {
        if (hasDefaultPosition)
        {
            return;
        }

        defaultPosition = transform.localPosition;
        hasDefaultPosition = true;
    }
}
