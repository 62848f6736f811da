/*
 * Forwards hover and click events on a map icon to the ExplorationMapUIMenu singleton, passing the
 * icon itself.
 */
using UnityEngine;

public class ExplorationMapIcon : MonoBehaviour
{
    public void OnMouseHovered()
    {
        // update selection
        ExplorationMapUIMenu.Instance.MouseIconHovered(this);
    }

    public void OnMouseClicked()
    {
        // select the current one
        ExplorationMapUIMenu.Instance.MouseIconSelected(this);
    }
}
