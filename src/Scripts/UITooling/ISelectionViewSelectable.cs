using UnityEngine;

// Something the SelectionView arrows can frame (monsters, menu entries, the all-targets proxy).
public interface ISelectionViewSelectable
{
    Rect GetBounds();
}
