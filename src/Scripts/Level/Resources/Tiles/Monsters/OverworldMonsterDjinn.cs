/*
 * A monster that stays hidden and inactive until the player enters its trigger, then fades in and
 * runs its base behaviour. Enabling it starts an invisible fade, and while invisible it skips
 * base.Update. When the player leaves, it fades out again, unless the player is falling or
 * teleporting. In that case a per-frame wait in Update delays the fade-out, and the player
 * re-entering cancels it.
 */
using UnityEngine;

public class OverworldMonsterDjinn : OverworldMonster
{

    [Header("Djinn-specific")]
    [SerializeField] private ColorTween ColorTween;
    [SerializeField] private ColorTweenData TweenDataTurnVisible;
    [SerializeField] private ColorTweenData TweenDataTurnInvisible;
    [SerializeField] private float MaxPlayerWaitTime;
    private bool isCurrentlyInvisible = false;
    private bool isCheckingForPlayer = false;
    private float currentWaitTime;

	public void OnEnable()
	{
        TurnVisible(false);
	}

	/// <summary>
	/// While the wait is active, CheckForPlayer replaces all base behaviour for that frame, even if
	/// the djinn is visible.
	/// </summary>
	protected override void Update()
	{
		if(isCheckingForPlayer) 
        {
            CheckForPlayer();
            return;
        }
        
        if(isCurrentlyInvisible)
            return;

        base.Update();
	}

    private void TurnVisible(bool visible)
    {
        isCurrentlyInvisible = !visible;
        ColorTween.Init(visible ? TweenDataTurnVisible : TweenDataTurnInvisible, false);
    }

	private void OnTriggerEnter2D(Collider2D collision) 
    {
        if(collision.tag != "Player")
            return;

        if(isCheckingForPlayer)
            isCheckingForPlayer = false;

        if(isCurrentlyInvisible)
            TurnVisible(true);
    }

	private void OnTriggerExit2D(Collider2D collision) 
    {
        if(collision.tag != "Player")
            return;

        // A fall or teleport can carry the player out of the trigger briefly, so instead of fading
        // out at once, a timed wait starts for CheckForPlayer to settle.
        if(PlayerMovementController.Instance.IsFalling || PlayerMovementController.Instance.IsTeleporting)
        {
            isCheckingForPlayer = true;
            currentWaitTime = 0;
            return;
        }

        if(!isCurrentlyInvisible)
            TurnVisible(false);
    }

    private void CheckForPlayer()
    {
        currentWaitTime += Time.deltaTime;

        // && binds tighter than ||, so this fades out once the player is neither falling nor
        // teleporting, or once the wait exceeds MaxPlayerWaitTime; with 2 seconds and a long fall,
        // it fades on the first frame past 2 seconds.
        if(!PlayerMovementController.Instance.IsFalling && !PlayerMovementController.Instance.IsTeleporting || currentWaitTime > MaxPlayerWaitTime)
        {
            isCheckingForPlayer = false;
            TurnVisible(false);
        }
    }
}
