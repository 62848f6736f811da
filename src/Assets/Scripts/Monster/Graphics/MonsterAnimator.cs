/*
 * Drives a monster's sprite animation by mapping each EAnim state to an AnimationClip and playing
 * it on a SpriteAnim component added in Awake. Play first asks CheckIfAnimationCanBePlayed, then
 * resolves the clip through the overridable GetAnimationClip, and restarts playback only when the
 * clip changes. Death states are also handed to DeathAnimator. Update polls the playing clip; when
 * a non-looping clip ends it raises OnAnimationFinished and chains follow-up states, such as cast
 * start to cast, intro to idle, and order start to order loop. Subclasses share CurrentAnimation
 * and isPlayingAnimation with this loop.
 */
using Unity.Collections;
using UnityEngine;

public class MonsterAnimator : OverworldAnimator
{
	#region Delegates

	public delegate void AnimationFinishedMethod(MonsterAnimator.EAnim anim);
	#endregion
	#region Enums

	/// <summary>
	/// The numeric values are set explicitly and CombatTransformation (23) comes after None (22),
	/// so a value's position in the list does not give its number.
	/// </summary>
	public enum EAnim
	{
		CombatIdle = 0,
		CombatActionJump = 1,
		CombatAttack = 2,
		CombatAttackEnd = 3,
		CombatJumpBack = 4,
		CombatCastStart = 5,
		CombatCast = 6,
		CombatCastEnd = 7,
		CombatHit = 8,
		CombatEnemyDeath = 9,
		CombatPlayerDeath = 10,
		CombatSummonDeath = 11,
		CombatIntro = 12,
		CombatOrderStart = 13,
		CombatOrderLoop = 14,
		CombatOrderEnd = 15,
		CombatSelectTransition = 16,
		CombatSelectLoop = 17,
		CombatSelectCancel = 18,
		CombatTransformation = 23,
		Idle = 19,
		Walk = 20,
		Ambush = 21,
		None = 22,
	}
	#endregion
	#region Properties
	/// <summary>
	/// When true, CheckIfAnimationCanBePlayed rejects CombatHit, so a hit leaves the current
	/// animation running.
	/// </summary>
	public bool DisableHitAnimation { get; set; }

	public virtual GameObject ProjectileOverride { get { return null; } }
	public SpriteAnim SpriteAnim { get; set; }
	public SpriteRenderer Renderer { get; set; }
	public EAnim CurrentAnimation { get; protected set; }
	/// <summary>
	/// Update calls this with the state that just finished, before it chains any follow-up state.
	/// </summary>
	public AnimationFinishedMethod OnAnimationFinished { get; set; }
	public Monster Monster { get; set; }
	#endregion
	#region References
	[Header("Combat Animations")]
	public AnimationClip CombatIdle;
	public AnimationClip CombatAttackJump;
	public AnimationClip CombatAttack;
	public AnimationClip CombatAttackEnd;
	public AnimationClip CombatJumpBack;
	public AnimationClip CombatCastStart;
	public AnimationClip CombatCast;
	public AnimationClip CombatCastEnd;
	public AnimationClip CombatHit;
	public AnimationClip CombatDeath;
	public AnimationClip CombatIntro;
	public AnimationClip CombatOrderStart;
	public AnimationClip CombatOrderLoop;
	public AnimationClip CombatOrderEnd;
	public AnimationClip CombatSelectTransition;
	public AnimationClip CombatSelectCancel;
	public AnimationClip CombatSelectLoop;
	[Header("Exploration Animations")]
	public AnimationClip Ambush;
	public AnimationClip Hidden;
	[Header("Textures")]
	public Texture2D Texture;
	public Texture2D ExplorationSpritesheet;
	#endregion
	#region Fields
	[Header("Other")]
	public bool UseCastingAnimations = true;
	#endregion
	#region PrivateFields
	/// <summary>
	/// Play sets this when it starts a clip, and Update clears it once a non-looping clip ends, so
	/// each finish is reported only once.
	/// </summary>
	protected bool isPlayingAnimation;
	#endregion
	#region MonoBehaviour
	private void Awake()
	{
		// SpriteAnim is created here, but SpriteRenderer and Monster are looked up, so they must
		// already be on the same GameObject.
		SpriteAnim = gameObject.AddComponent<SpriteAnim>();
		Renderer = gameObject.GetComponent<SpriteRenderer>();
		Monster = gameObject.GetComponent<Monster>();
		CurrentAnimation = EAnim.None;
	}
	#endregion

	public virtual void Play(EAnim anim)
	{
		if (!CheckIfAnimationCanBePlayed(anim))
		{
			return;
		}

		AnimationClip clip = GetAnimationClip(anim);
		if (clip == null)
		{
			return;
		}
		// Play does not restart a clip that is already running, so repeated Play(CombatIdle) calls
		// leave it running. CombatAttack is the exception and always restarts, so back-to-back
		// attacks replay from frame one.
		if(SpriteAnim.GetCurrentAnimation() != clip || anim == EAnim.CombatAttack)
		{
			CurrentAnimation = anim;
			SpriteAnim.Play(clip, 1.0f);
			isPlayingAnimation = true;
		}

		// The death handoff runs even when the clip was not restarted, but only if the death clip
		// is assigned, because a null clip returns earlier.
		if(anim == EAnim.CombatEnemyDeath)
		{
			DeathAnimator.Instance.PlayDeathAnimation(this, true, false);
		}
		else if(anim == EAnim.CombatPlayerDeath)
		{
			DeathAnimator.Instance.PlayDeathAnimation(this, false, false);
		}
		else if(anim == EAnim.CombatSummonDeath)
		{
			// For summons, the first flag is the inverse of the owner's BelongsToPlayer, and the
			// last flag marks the monster as a summon.
			DeathAnimator.Instance.PlayDeathAnimation(this,!Monster.BelongsToPlayer, true);
		}
	}
	protected bool CheckIfAnimationCanBePlayed(EAnim anim)
	{

		// During a combat preview every request is refused, including death states.
		if(CombatStateManager.Instance.IsPreview)
		{
			return false;
		}
		if(anim == EAnim.CombatHit)
		{
			if(DisableHitAnimation)
			{
				return false;
			}
		}
		return true;
	}

	public void EndOrder()
	{
		// Ends an order only while it is starting or looping; in any other state the call does
		// nothing.
		if(CurrentAnimation == EAnim.CombatOrderLoop || CurrentAnimation == EAnim.CombatOrderStart)
		{
			Play(EAnim.CombatOrderEnd);
		}
	}

	protected virtual AnimationClip GetAnimationClip(EAnim anim)
	{
		switch (anim)
		{
			case EAnim.CombatIdle:
				return CombatIdle;
			case EAnim.CombatCast:
				return CombatCast;
			case EAnim.CombatCastStart:
				// Falls back to the CombatCast clip when no start clip is assigned. In that case,
				// when Update later chains to CombatCast, Play sees the same clip and does not
				// restart it.
				if(CombatCastStart != null)
				{
					return CombatCastStart;
				}
				return CombatCast;
			case EAnim.CombatCastEnd:
				return CombatCastEnd;
			case EAnim.CombatActionJump:
				return CombatAttackJump;
			case EAnim.CombatAttack:
				return CombatAttack;
			case EAnim.CombatAttackEnd:
				return CombatAttackEnd;
			case EAnim.CombatJumpBack:
				return CombatJumpBack;
			case EAnim.CombatHit:
				return CombatHit;
			case EAnim.CombatEnemyDeath:
				return CombatDeath;
			case EAnim.CombatPlayerDeath:
				return CombatDeath;
			case EAnim.CombatSummonDeath:
				return CombatDeath;
			case EAnim.CombatIntro:
				return CombatIntro;
			case EAnim.CombatOrderStart:
				return CombatOrderStart;
			case EAnim.CombatOrderLoop:
				return CombatOrderLoop;
			case EAnim.CombatOrderEnd:
				return CombatOrderEnd;
			case EAnim.CombatSelectTransition:
				return CombatSelectTransition;
			case EAnim.CombatSelectCancel:
				return CombatSelectCancel;
			case EAnim.CombatSelectLoop:
				return CombatSelectLoop;
			// Idle, Walk, Ambush, None and CombatTransformation have no clip here, so the base
			// Play ignores them.
			default:
				return null;
		}
	}

	private void Update()
	{
		
		if(isPlayingAnimation)
		{
			// Looping clips never count as finished here. Only a non-looping clip whose normalised
			// time reaches 1 triggers the callback and the chaining.
			if(SpriteAnim.GetNormalisedTime() >= 1.0f && !SpriteAnim.GetCurrentAnimation().isLooping)
			{
				// The flag is cleared before the callback, so a callback that calls Play can start
				// a new clip and set the flag again.
				isPlayingAnimation = false;
				OnAnimationFinished?.Invoke(CurrentAnimation);
				// Chaining reads CurrentAnimation after the callback. If the callback switched to
				// another clip, the chain follows that new state.
				if(CurrentAnimation == EAnim.CombatCastStart)
				{
					Play(EAnim.CombatCast);
				}
				else if (CurrentAnimation == EAnim.CombatIntro || CurrentAnimation == EAnim.CombatOrderEnd || CurrentAnimation == EAnim.CombatSelectCancel
					|| CurrentAnimation == EAnim.CombatTransformation)
				{
					Play(EAnim.CombatIdle);
				}
				else if (CurrentAnimation == EAnim.CombatSelectTransition)
				{
					Play(EAnim.CombatSelectLoop);
				}
				else if (CurrentAnimation == EAnim.CombatOrderStart)
				{
					Play(EAnim.CombatOrderLoop);
				}
			}
		}
	}
}
