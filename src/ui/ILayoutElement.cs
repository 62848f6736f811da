using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Element that can be arranged by a layout group (e.g. <see cref="HorizontalUiLayoutGroup"/>).
/// Listeners are notified whenever the bounds of the element change.
/// </summary>
public interface ILayoutElement
{
    Rect GetBounds();

    void AddLayoutListener(UnityAction callback);

    void RemoveLayoutListener(UnityAction callback);
}
