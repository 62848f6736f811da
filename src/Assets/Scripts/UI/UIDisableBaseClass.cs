using UnityEngine;

/// <summary>
/// Base class for UI elements that can be hidden as a whole (e.g. for trailer recordings).
/// Subclasses check <see cref="CanShow"/> before showing their sprites.
/// </summary>
public class UIDisableBaseClass : MonoBehaviour
{
    private bool canShow = true;

    public bool CanShow
    {
        get { return canShow; }
        set
        {
            if (canShow == value)
            {
                return;
            }

            canShow = value;
            Utils.SetAllSpriteRendererEnabled(gameObject, canShow);
        }
    }
}
