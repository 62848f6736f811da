/*
 * Deactivates its GameObject whenever it is enabled while IsVisible is false.
 */
using UnityEngine;

public class PropVisibilityManagerAdjustment : MonoBehaviour
{
    public bool IsVisible = false;

    private void OnEnable() 
    {
        if(!IsVisible)
        {
            gameObject.SetActive(false);
        }
    }

}
