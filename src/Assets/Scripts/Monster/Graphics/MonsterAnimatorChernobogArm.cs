/// <summary>
/// Passes only CombatIdle and CombatHit requests to ChernobogAnimator after this arm's own preview
/// and hit checks, and drops every other state.
/// </summary>
public class MonsterAnimatorChernobogArm : MonsterAnimator
{
    public MonsterAnimatorChernobog ChernobogAnimator { get; set; }

    public override void Play(EAnim anim)
    {
        if(!CheckIfAnimationCanBePlayed(anim))
        {
            return;
        }
        if (anim == EAnim.CombatIdle || anim == EAnim.CombatHit)
        {
            ChernobogAnimator.Play(anim);
        }
    }
}
