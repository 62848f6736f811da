/*
 * Copies a monster's sprite and combat idle animation onto a separate renderer and moves that
 * renderer so the monster's focus point lands on FocusPoint.
 */
using UnityEngine;

public class MaskedMonsterUISprite : MonoBehaviour
{
    #region References
    [Header("References - Self")]
    [SerializeField]
    private Transform FocusPoint = null;
	public SpriteRenderer MonsterRenderer;
    private SpriteAnim monsterAnimator;
    #endregion

    private void Awake()
    {
        // The animator is added in Awake, so SetMonser must not run before Awake.
        monsterAnimator = MonsterRenderer.gameObject.AddComponent<SpriteAnim>();
    }

    public void SetMonser(Monster monster)
    {
        if (monster == null)
        {
            return;
        }

        if (monster.Sprite == null)
        {
            MonsterRenderer.sprite = monster.gameObject.GetComponent<SpriteRenderer>().sprite;
        }
        else
        {
            MonsterRenderer.sprite = monster.Sprite.sprite;
        }

        if (monster.GetComponent<MonsterAnimator>().CombatIdle != null)
        {
            monsterAnimator.Play(monster.GetComponent<MonsterAnimator>().CombatIdle, 1);
        }
        else
        {
            monsterAnimator.Stop();
        }

        // Example: FocusPoint at (2, 3, 0) and an offset of (0, 1, 0) put the renderer at (2, 2,
        // 0).
        MonsterRenderer.transform.position = FocusPoint.position - monster.GetFocusPointOffset();
    }
}
