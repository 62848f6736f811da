/*
 * A pickup that is thrown out in an arc, then flies to the player and is credited. Drop registers
 * it with the prop generator's list and starts two coroutines at once: the drop arc, and a timer
 * that allows collection after CollectDelay and, FollowDelay later, replaces the arc with a homing
 * flight to the player. The flight ends by calling Collect, which also serves direct pickups.
 * Collect credits the value by type, plays a sound, unregisters the item, stops both coroutines
 * and destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class CollectibleLoot : MonoBehaviour
{
    [Header("Settings - Collectible")]
    public ECollectibleLoot Collectible;
    public int CollectibleValue = 1;

    [Header("Settings - Timing")]
    public float DropDuration = 0.5f;
    [FormerlySerializedAs("TimeToWaitBeforeFollowOrCollect")]
    public float CollectDelay = 1f;
    [FormerlySerializedAs("TimeToWaitBeforeDirectFollow")]
    public float FollowDelay = 0.5f;
    public float MaxFollowTime = 0.5f;
    public float MaxRandomDelay = 0.1f;

    public float DropMinVerticalFactor = 0.5f;
    public float DropMaxVerticalFactor = 1.5f;
    [Header("Settings - Drop Animation")]
    public AnimationCurve DropHorizontalMovement;
    public AnimationCurve DropVerticalMovement;

    public float FollowYOffset = 16f;
    [Header("Settings - Follow Animation")]
    public AnimationCurve FollowHorizontalMovement;
    public AnimationCurve FollowVerticalMovement;

    [Header("VFX")]
    public GameObject[] DropVFXPrefabs;
    public FollowTarget[] FollowingVFXPrefabs;

    /// <summary>
    /// Set only by StartFollowTimer; until then Collect does nothing unless told to ignore this
    /// flag.
    /// </summary>
    bool canCollect = false;

    /// <summary>
    /// Holds whichever movement coroutine is running, the drop arc or the follow flight, so it can
    /// be stopped when the next one starts or on collection.
    /// </summary>
    Coroutine animationRoutine = null;
    Coroutine timerRoutine = null;


    #region DROP ANIMATION

    public void Drop(Vector3 direction, float distance)
    {
        // Added here and removed in Collect, so the list tracks loot that has been dropped but not
        // yet collected.
        LevelGenerator.Instance.PropGenerator.CollectibleLoot.Add(this);

        // Animation
        animationRoutine = StartCoroutine(PlayDropAnimation(direction, distance));

        // Timer
        timerRoutine = StartCoroutine(StartFollowTimer());

        // VFX
        foreach (var vfx in DropVFXPrefabs)
        {
            Instantiate(vfx, transform.position, Quaternion.identity);
        }

        foreach (var vfx in FollowingVFXPrefabs)
        {
            var followTarget = Instantiate(vfx, transform.position, Quaternion.identity);
            followTarget.SetTarget(transform);
        }

    }

    private IEnumerator PlayDropAnimation(Vector3 direction, float distance)
    {
        float timer = 0f;

        // Positions
        var startPosition = transform.position;
        var endPosition = transform.position + direction * distance;
        // The arc height scales with throw distance: with the default factors 0.5 and 1.5 and a
        // distance of 32, the peak offset is picked between 16 and 48, then shaped by the vertical
        // curve.
        float verticalOffset = Random.Range(DropMinVerticalFactor, DropMaxVerticalFactor) * distance;

        // Animation
        while (timer < DropDuration)
        {
            float percent = timer / DropDuration;

            transform.position = Vector3.Lerp(startPosition, endPosition, DropHorizontalMovement.Evaluate(percent)) + Vector3.up * verticalOffset * DropVerticalMovement.Evaluate(percent);

            yield return null;
            timer += Time.deltaTime;
        }

        // Last Frame
        transform.position = Vector3.Lerp(startPosition, endPosition, DropHorizontalMovement.Evaluate(1)) + Vector3.up * verticalOffset * DropVerticalMovement.Evaluate(1);
    }

    #endregion

    #region FOLLOW

    private IEnumerator StartFollowTimer()
    {
        // With the default values the item becomes collectable at 1 s and starts following at 1.5
        // s, after the 0.5 s drop arc has finished.
        yield return new WaitForSeconds(CollectDelay);

        canCollect = true;

        yield return new WaitForSeconds(FollowDelay);

        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
        }
        animationRoutine = StartCoroutine(FollowPlayer());
    }

    private IEnumerator FollowPlayer()
    {
        float timer = 0f;

        // Positions
        var startPosition = transform.position;
        var target = PlayerMovementController.Instance.transform;

        // Animation
        while (timer < MaxFollowTime)
        {
            float percent = timer / MaxFollowTime;

            // target.position is read every frame, so the flight homes in on a moving player
            // instead of a fixed spot; the vertical curve times FollowYOffset adds a hop on top.
            transform.position = Vector3.Lerp(startPosition, target.position, FollowHorizontalMovement.Evaluate(percent)) + FollowVerticalMovement.Evaluate(percent) * FollowYOffset * Vector3.up;

            yield return null;
            timer += Time.deltaTime;
        }

        // Last Frame
        transform.position = Vector3.Lerp(startPosition, target.position, FollowHorizontalMovement.Evaluate(1)) + FollowVerticalMovement.Evaluate(1) * FollowYOffset * Vector3.up;

        // This flight only starts after the timer has set canCollect, so this call always passes
        // the guard.
        Collect();
    }

    #endregion

    public void Collect(bool ignoreCanCollect = false)
    {
        if (!canCollect && !ignoreCanCollect)
        {
            return;
        }

        // A Collectible value with no case here credits nothing and plays no sound, but the item
        // is still unregistered and destroyed below.
        switch (Collectible)
        {
            case ECollectibleLoot.Aether:
                ProgressManager.Instance.AddAetherCrystals(CollectibleValue);
                PlayWwiseEvent(false);
                break;

            case ECollectibleLoot.Gold:
                InventoryManager.Instance.AddGold(CollectibleValue);
                PlayWwiseEvent(true);
                break;

            case ECollectibleLoot.LurkerTeeth:
                ProgressManager.Instance.AddLurkerTeeth(CollectibleValue);
                PlayWwiseEvent(true);
                break;
        }

        LevelGenerator.Instance.PropGenerator.CollectibleLoot.Remove(this);

        // Both coroutines are stopped so neither moves or collects the object again before Destroy
        // takes effect at the end of the frame.
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
        }
        if (timerRoutine != null)
        {
            StopCoroutine(timerRoutine);
        }

        Destroy(gameObject);
    }

    public void PlayWwiseEvent(bool isGold)
    {
        // The switch is set before the event is posted so the collect sound picks its variant;
        // Aether uses the crystal variant, while gold and lurker teeth both use gold.
        if(isGold)
        {
            AkSoundEngine.SetSwitch("swg_loot_type", "sw_gold", this.gameObject);
        }
        else
        {
            AkSoundEngine.SetSwitch("swg_loot_type", "sw_crystal", this.gameObject);
        }

        AkSoundEngine.PostEvent("sfx_env_int_loot_collect", this.gameObject);
    }
}
