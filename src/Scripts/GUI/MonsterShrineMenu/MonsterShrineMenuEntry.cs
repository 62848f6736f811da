/*
 * Shows one monster in the shrine selection row. It draws a sprite, plus a soul icon when the
 * monster has a memento with an icon. Its outline, facing and idle animation depend on where the
 * entry sits relative to the selected slot. SetMonster must run first, because it stores the
 * Monster and animator that UpdateShift and UpdateAnimation read. Fades and moves run as
 * coroutines held in blendRoutine and movementRoutine, and each is restarted when a new one is
 * requested. A BlendOut that runs to the end destroys the whole entry.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

public class MonsterShrineMenuEntry : MonoBehaviour
{
    [Header("Settings")]
    public Color ActiveMonsterColor = Color.white;
    public Color InactiveMonsterColor = new Color(0.75f, 0.75f, 0.75f);
    public Color UnavailableMonsterColor = new Color(0.5f, 0.5f, 0.5f, 0.75f);
    public Vector3 SpriteOffset = Vector3.zero;

    [Header("References - Self")]
    public SpriteRenderer MonsterRenderer;
    public SpriteAnim Animator;
    public SpriteRenderer SoulIcon;

    /// <summary>
    /// Maps linear movement progress from 0 to 1 onto the eased progress that LerpBetweenPositions
    /// uses.
    /// </summary>
    public AnimationCurve animCurve;

    private MonsterAnimator monsterAnimator;
    private Material monsterMaterial;

    private Coroutine blendRoutine;
    private Coroutine movementRoutine;

    /// <summary>
    /// True while the entry is in the centre slot, so UpdateAnimation fires hover tweens only when
    /// the slot changes, not on every refresh.
    /// </summary>
    private bool isActiveMonster;

    public Monster Monster { get; private set; }
    public bool IsUnavailable { get; set; }

    // Mono Functions
    private void Awake()
    {
        // Renderer.material gives this renderer its own material instance, so the outline flag set
        // later changes only this entry.
        monsterMaterial = MonsterRenderer.material;
    }

    // Public Functions
    public void SetMonster(Monster monster, EMonsterShift shift, int selectionDelta)
    {
        IsUnavailable = false;

        Monster = monster;
        monsterAnimator = monster.GetComponent<MonsterAnimator>();

        MonsterMemento monsterMemento = ItemManager.Instance.GetMementoForMonster(monster, shift);

        // The soul icon is visible only when a memento exists and has an icon; otherwise its old
        // sprite is left as it was.
        SoulIcon.gameObject.SetActive(monsterMemento != null && monsterMemento.Icon != null);
        
        if (monsterMemento != null && monsterMemento.Icon != null)
        {
            SoulIcon.sprite = monsterMemento.Icon;
        }

        // Falls back to the SpriteRenderer on the monster's own object when the monster has no
        // Sprite reference.
        if (monster.Sprite == null)
        {
            MonsterRenderer.sprite = monster.gameObject.GetComponent<SpriteRenderer>().sprite;
        }
        else
        {
            MonsterRenderer.sprite = monster.Sprite.sprite;
        }

        // Places the sprite at SpriteOffset minus the monster's bottom offset; e.g. SpriteOffset
        // (0,0,0) with a bottom offset of (0,0.5,0) puts the sprite at (0,-0.5,0).
        MonsterRenderer.transform.localPosition = SpriteOffset - monster.GetBottomOffset();

        // Update shift _before_ animation, cause we might want to play a different anim based on the new shift!
        UpdateShift(shift);

        UpdateAnimation(selectionDelta);
    }

    public void UpdateShift(EMonsterShift shift)
    {
        MonsterRenderer.GetComponent<ShiftedMonsterDisplay>().SetShift(Monster, shift, ShiftedMonsterDisplay.ESpriteType.Battle);
    }

    public void UpdateAnimation(int selectionDelta)
    {
        // left of selection
        if (selectionDelta < 0)
        {
            MonsterRenderer.flipX = true;
            SoulIcon.flipX = true;
            monsterMaterial.SetFloat("_ShowOutline", 0);

            // on change of selection
            if (isActiveMonster)
            {
                Utils.TriggerTweens(gameObject, ETweenTrigger.OnHoverEnd);
            }

            isActiveMonster = false;
        }
        // on center, selected
        else if (selectionDelta == 0)
        {
            MonsterRenderer.flipX = false;
            SoulIcon.flipX = false;
            monsterMaterial.SetFloat("_ShowOutline", 1);

            // on change of selection
            if (!isActiveMonster)
            {
                Utils.TriggerTweens(gameObject, ETweenTrigger.OnHoverStart);
            }

            isActiveMonster = true;
        }
        // right of selection
        else
        {
            MonsterRenderer.flipX = false;
            SoulIcon.flipX = false;
            monsterMaterial.SetFloat("_ShowOutline", 0);

            // on change of selection
            if (isActiveMonster)
            {
                Utils.TriggerTweens(gameObject, ETweenTrigger.OnHoverEnd);
            }

            isActiveMonster = false;
        }

        if (monsterAnimator != null)
        {
            // Only the centre entry plays CombatIdle at speed 1; the others get the same clip at
            // speed 0. Without a MonsterAnimator the sprite animation is stopped.
            PlayAnimation(monsterAnimator.CombatIdle, selectionDelta == 0 ? 1 : 0);
        }
        else
        {
            StopAnimation();
        }
    }

    private void PlayAnimation(AnimationClip animation, float speed = 1)
    {
        Animator.Play(animation, speed);
    }

    private void StopAnimation()
    {
        Animator.Stop();
    }

    /// <summary>
    /// Fades from the current renderer colour to transparent, then destroys the entry; RotateRight
    /// and RotateLeft drop it from their list in the same step.
    /// </summary>
    public void BlendOut(float duration)
    {
        StopBlending();

        blendRoutine = StartCoroutine(BlendBetweenColors(MonsterRenderer.color, Color.clear, duration, delegate ()
        {
            Destroy(gameObject);
        }));
    }

    public void BlendIn(float duration)
    {
        StopBlending();

        // Fades from transparent up to whatever colour the renderer has at this moment.
        blendRoutine = StartCoroutine(BlendBetweenColors(Color.clear, MonsterRenderer.color, duration));
    }

    public void StopBlending()
    {
        if (blendRoutine != null)
        {
            StopCoroutine(blendRoutine);
        }
    }

    private IEnumerator BlendBetweenColors(Color start, Color end, float blendDuration, UnityAction callback = null)
    {
        float timer = 0;

        // The timer advances after the yield, so the first frame shows the start colour exactly; a
        // duration of zero or less skips the loop and jumps straight to the end colour.
        while (timer < blendDuration)
        {
            SpriteColor.SetColor(MonsterRenderer.gameObject, Color.Lerp(start, end, timer / blendDuration), this);

            yield return null;

            timer += Time.deltaTime;
        }

        // Sets the exact end colour, because the last lerp step inside the loop stops short of 1.
        SpriteColor.SetColor(MonsterRenderer.gameObject, end, this);

        // Runs only when the fade finishes; stopping the coroutine through StopBlending skips it.
        callback?.Invoke();
    }

    public void MoveToPosition(Vector3 position, float movementDuration)
    {
        // Stops any running move so that two coroutines never write transform.position at once;
        // the new move starts from wherever the old one left off.
        if (movementRoutine != null)
        {
            StopCoroutine(movementRoutine);
        }

        movementRoutine = StartCoroutine(LerpBetweenPositions(transform.position, position, movementDuration));
    }

    private IEnumerator LerpBetweenPositions(Vector3 startPosition, Vector3 endPosition, float movementDuration)
    {
        float timer = 0;

        while (timer < movementDuration)
        {
            // E.g. with a duration of 0.33 and 0.165 s elapsed, the curve is evaluated at 0.5.
            float progress = animCurve.Evaluate(timer / movementDuration);

            transform.position = Vector3.Lerp(startPosition, endPosition, progress);

            yield return null;

            timer += Time.deltaTime;
        }

        // Snaps to the exact target, because the loop ends before progress reaches 1.
        transform.position = endPosition;
    }
}
