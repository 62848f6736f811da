/*
 * Builds a single selection rectangle that is the union of all given monsters' bounds, letting
 * them be targeted as one.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllSelectionProxy : MonoBehaviour, ISelectionViewSelectable
{
    private Rect selectBounds;
    public Rect GetBounds() => selectBounds;

    public void SetupProxy(List<Monster> monsters)
    {
        // Starts from the first monster, so the list must not be empty.
        selectBounds = monsters[0].GetBounds();
        for (int i = 1; i < monsters.Count; i++)
        {
            selectBounds = Rect.MinMaxRect(
                Mathf.Min(selectBounds.xMin, monsters[i].GetBounds().xMin),
                Mathf.Min(selectBounds.yMin, monsters[i].GetBounds().yMin),
                Mathf.Max(selectBounds.xMax, monsters[i].GetBounds().xMax),
                Mathf.Max(selectBounds.yMax, monsters[i].GetBounds().yMax));
        }
    }
}
