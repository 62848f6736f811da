using UnityEngine;

/// <summary>
/// Shows a monster's sprite in the UI, playing its combat idle animation.
/// </summary>
public class MonsterUISprite : MonoBehaviour
{
    [Header("References - Self")]
    public SpriteRenderer MonsterRenderer;

    private SpriteAnim monsterAnimator;

    public Monster Monster { get; private set; }

    /// <summary>
    /// Unity's own later Awake finds the SpriteAnim added here, so no second one is added.
    /// </summary>
    private void Awake()
    {
        // After this the renderer's object always has a SpriteAnim, reused if it was already
        // there.
        monsterAnimator = MonsterRenderer.gameObject.GetComponent<SpriteAnim>();
        if (monsterAnimator == null)
        {
            monsterAnimator = MonsterRenderer.gameObject.AddComponent<SpriteAnim>();
        }
    }

    /// <summary>
    /// Shows the monster, or nothing if it is null.
    /// </summary>
    public void SetMonster(Monster monster)
    {
        // A sprite made under an inactive list is set before it awakes
        if (monsterAnimator == null)
        {
            Awake();
        }

        Monster = monster;

        if (monster == null)
        {
            // A null monster stops the animation and hides the renderer, and Monster becomes null.
            monsterAnimator.Stop();
            MonsterRenderer.enabled = false;
            return;
        }

        MonsterRenderer.enabled = true;
        // When monster.Sprite is null, the sprite is taken from the SpriteRenderer on the
        // monster's own GameObject.
        MonsterRenderer.sprite = monster.Sprite == null ? monster.gameObject.GetComponent<SpriteRenderer>().sprite : monster.Sprite.sprite;

        MonsterAnimator animator = monster.GetComponent<MonsterAnimator>();
        if (animator != null && animator.CombatIdle != null)
        {
            // Without a MonsterAnimator or a CombatIdle clip, the animation stops and the static
            // sprite stays.
            monsterAnimator.Play(animator.CombatIdle, 1);
        }
        else
        {
            monsterAnimator.Stop();
        }
    }
}
