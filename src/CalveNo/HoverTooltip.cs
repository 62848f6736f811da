using UnityEngine;

public class HoverTooltip : MonoBehaviour
{
    /// <summary>
    /// The skill tooltip
    /// </summary>
    public SkillTooltip SkillTooltip;

    public MouseHoverTrigger TargetObject { get; set; }

    /// <summary>
    /// Function to open a tooltip for a skill
    /// </summary>
    /// <param name="targetObject">The object that the tooltip will be pointing towards</param>
    /// <param name="instance">The skill instance to show the data of</param>
    /// <param name="offset">The offset of the position</param>
    public void Open(MouseHoverTrigger targetObject, SkillInstance instance, Vector3 offset)
    {
        TargetObject = targetObject;

        SkillTooltip.Open(instance);
        
        SetupPosition(offset);
    }

    /// <summary>
    /// Function to open a tooltip with a specific title, description and icon
    /// </summary>
    /// <param name="targetObject">The object that the tooltip will be pointing towards</param>
    /// <param name="title">The title of the tooltip</param>
    /// <param name="description">The description of the tooltip</param>
    /// <param name="icon">The icon of the tooltip</param>
    /// <param name="offset">The offset of the position</param>
    public void Open(MouseHoverTrigger targetObject, string title, string description, Sprite icon, Vector3 offset)
    {
        TargetObject = targetObject;
        
        SkillTooltip.Open(title, description, icon);
        
        SetupPosition(offset);
    }

    /// <summary>
    /// Function that sets the position of the tooltip to the object that it will be describing
    /// </summary>
    /// <param name="offset">The offset of the position</param>
    private void SetupPosition(Vector3 offset)
    {
        // A target at or right of the UI parent's centre puts the tooltip on its left. The
        // offset's x is then mirrored.
        bool isLeft = (TargetObject.transform.position - CameraController.Instance.UiParent.transform.position).x >= 0;
        
        if (isLeft)
            offset.x *= -1;

        // The tooltip keeps its own depth rather than the target's.
        float z = transform.position.z;

        // Shifts by half the background width so the near edge meets the target. For example, with
        // width 4 and offset x 1 on the left side, x becomes -1 - 2 = -3.
        offset.x += (isLeft) ? -SkillTooltip.Background.size.x / 2 : SkillTooltip.Background.size.x / 2;
        transform.position = new Vector3(TargetObject.transform.position.x, TargetObject.transform.position.y, z) + offset;
    }

    /// <summary>
    /// Function that closes the tooltip
    /// </summary>
    public void Close()
    {
        // SetupPosition reads TargetObject, so Open must set it before positioning.
        TargetObject = null;
        SkillTooltip.Close();
    }
}
