using UnityEngine;

/// <summary>
/// The marker shown under a monster while the player targets it.
/// </summary>
public class TargetVisuals : MonoBehaviour
{
    public void Init(Monster monster)
    {
        transform.SetParent(monster.transform, false);
        transform.localPosition = monster.GetBottomOffset();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
