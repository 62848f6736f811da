/*
 * Menu item that plays a sprite animation clip when selected and another when deselected, after
 * the base recolour has run.
 */
using UnityEngine;

public class MenuListItemWithAnimator : MenuListItem
{
    [Header("Animation")]
    public float YOffset = 1;
    public AnimationClip AnimationOnSelect;
    public AnimationClip AnimationOnDeselect;
    public SpriteAnim Animator;

    internal override void OnSelect()
    {
        base.OnSelect();
        Animator.Play(AnimationOnSelect, speed: 1);
    }

    internal override void OnDeselect()
    {
        base.OnDeselect();

        Animator.Play(AnimationOnDeselect, speed: 1);
    }
}
