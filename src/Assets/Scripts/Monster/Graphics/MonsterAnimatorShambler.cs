/*
 * While the monster's current ActionInstance has IsBreachTheVoid set, this animator swaps in
 * phantom attack and cast clips and supplies PhantomProjectile as the projectile override.
 * Otherwise it behaves like the base animator and the override returns null.
 */
using UnityEngine;

public class MonsterAnimatorShambler : MonsterAnimator
{
    #region References

    [Header("Teleport Animations")]
	public AnimationClip TeleportHorizontal;
	public AnimationClip TeleportDown;
	public AnimationClip TeleportTop;

	[Header("Phantom Animations")]
	public AnimationClip PhantomCombatAttack;
    public AnimationClip PhantomCombatAttackEnd;
	public AnimationClip PhantomCombatCastStart;
	public AnimationClip PhantomCombatCast;
	public AnimationClip PhantomCombatCastEnd;
	public GameObject PhantomProjectile;
	#endregion
	#region Properties
	public override GameObject ProjectileOverride
	{
		get
		{
			if (Monster.State.ActionInstance != null && Monster.State.ActionInstance.IsBreachTheVoid)
			{
				return PhantomProjectile;
			}
			return null;
		}
	}
	#endregion
	protected override AnimationClip GetAnimationClip(EAnim anim)
	{
		// Only the cast and attack states are swapped. A phantom clip left unassigned is returned
		// as null, so Play skips that state instead of falling back to the normal clip.
		if(Monster.State.ActionInstance != null && Monster.State.ActionInstance.IsBreachTheVoid)
		{
			switch(anim)
			{
				case EAnim.CombatCast:
					return PhantomCombatCast;
				case EAnim.CombatCastStart:
					return PhantomCombatCastStart;
				case EAnim.CombatCastEnd:
					return PhantomCombatCastEnd;
				case EAnim.CombatAttack:
					return PhantomCombatAttack;
				case EAnim.CombatAttackEnd:
					return PhantomCombatAttackEnd;
			}
		}
		return base.GetAnimationClip(anim);
	}
}
