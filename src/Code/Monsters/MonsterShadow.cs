using UnityEngine;

/// <summary>
/// The shadow under a monster in combat; it stays at the monster's feet while the monster moves.
/// </summary>
public class MonsterShadow : MonoBehaviour
{
    private Monster monster;

    public void Init(Monster monster)
    {
        this.monster = monster;
        gameObject.SetActive(true);
        UpdatePosition();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (monster != null)
        {
            transform.position = monster.GetCenterPosition() + monster.GetBottomOffset();
        }
    }
}
