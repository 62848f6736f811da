using UnityEngine;

/// <summary>
/// Tween and colour shortcuts on a GameObject.
/// </summary>
public static class GameObjectExtensions
{
    public static void TriggerTweens(this GameObject gameObject, ETweenTrigger trigger, bool instant = false, bool includeInactive = false)
    {
        Utils.TriggerTweens(gameObject, trigger, instant, includeInactive);
    }

    /// <summary>
    /// Ends every running tween on the GameObject.
    /// </summary>
    public static void EndTween(this GameObject gameObject)
    {
        PositionTween.EndTween(gameObject);
        ScaleTween.EndTween(gameObject);
        RotationTween.EndTween(gameObject);
        ColorTween.EndTween(gameObject);
        TextTween.EndTween(gameObject);
        OutlineTween.EndTween(gameObject);
        OverlayTween.EndTween(gameObject);
    }

    public static void SetColor(this GameObject gameObject, Color color, Object source = null)
    {
        SpriteColor.SetColor(gameObject, color, source);
    }
}
