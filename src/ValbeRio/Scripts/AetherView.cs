/*
 * Animates one aether or emblem view into place using a timed state machine. StartAnimation sets
 * the positions, then Delay (hidden), Jump, MoveToPool and Idle follow through completion
 * callbacks; when not animated, the view snaps straight to Idle at its target. Update ticks the
 * machine and positions the view during Jump and MoveToPool. Disappear destroys the view after an
 * optional delay.
 */
using MonsterLove.StateMachine;
using UnityEngine;

public class AetherView : MonoBehaviour {
    public enum EState { Delay, Jump, MoveToPool, Idle, Disappearing }

    public SpriteRenderer Sprite;
    public ParticleSystem Particles;

    public float MoveDuration = 0.5f;
    public float JumpDuration = 0.6f;
    public float JumpHeight = 60f;
    public float JumpDistance = 30f;

    private Vector3 targetPos;
    private Vector3 startPos;
    private Vector3 endJumpPos;
    private bool animate;

    public StateMachine<EState> State { get; set; }

    private void Awake()
    {
        State = new StateMachine<EState>();
    }

    public void StartAnimation(Vector3 targetPos, Vector3 startPos, float delay, bool animate) {
        this.targetPos = targetPos;
        this.animate = animate;
        // Later views start further off: a delay of 0.5 shifts the start by (20, 10), and z is
        // taken from the target.
        this.startPos = startPos + new Vector3(delay * 40, delay * 20, targetPos.z);
        // The jump heads JumpDistance toward the target's side, measured from the start position
        // passed in.
        endJumpPos = this.startPos + new Vector3(JumpDistance * Mathf.Sign(targetPos.x - startPos.x), 0, 0);
        transform.localPosition = this.startPos;
        if (delay > 0) {
            State.SetState(EState.Delay, delay, OnDelayFinished);
            Sprite.enabled = false;
        } else {
            OnDelayFinished();
        }
    }

    public void Disappear(float delay) {
        if(delay > 0) {
            State.SetState(EState.Disappearing, delay, OnDisappearingFinished);
        } else {
            OnDisappearingFinished();
        }
    }
    private void OnDelayFinished()
    {
        if (animate) {
            State.SetState(EState.Jump, JumpDuration, OnJumpFinished);
            Particles.Play();
            Sprite.enabled = true;
        } else {
            State.SetState(EState.Idle);
            Sprite.enabled = true;
            transform.localPosition = targetPos;
        }
    }
    private void OnJumpFinished()
    {
        State.SetState(EState.MoveToPool, MoveDuration, OnMovingFinished);
    }

    private void OnMovingFinished()
    {
        Particles.Stop();
        State.SetState(EState.Idle);
        // Snapping to the target makes the final position exact, whatever the last interpolated
        // frame reached.
        transform.localPosition = targetPos;
    }

    private void OnDisappearingFinished() {
        Destroy(this.gameObject);
    }
    private void Update()
    {
        // Ticking before positioning lets a finished state's callback switch to the next state in
        // the same frame.
        State.Update();
        // The jump height term is 0 at both ends and JumpHeight at the midpoint, so with height
        // 60, a quarter of the way through gives 60 * (1 - 0.25) = 45. In MoveToPool, x eases in
        // with squared progress while y eases out, so the view changes height quickly and then
        // slides sideways.
        if (State.IsState(EState.Jump)) {
            //Interpolate x to endJumpPos
            //Interpolate y to StartJump y and Modifier(softminmax func of time)
            transform.localPosition = new Vector3(Mathf.Lerp(startPos.x, endJumpPos.x, State.TimePercent), startPos.y + JumpHeight * (1 - Mathf.Pow(State.TimePercent * 2 - 1, 2)), targetPos.z);
        } else if (State.IsState(EState.MoveToPool)) {
            //Interpolate x to targetPos.x and Modifier
            transform.localPosition = new Vector3(Mathf.Lerp(endJumpPos.x, targetPos.x, Mathf.Pow(State.TimePercent,2)), Mathf.Lerp(endJumpPos.y, targetPos.y, 1-Mathf.Pow((1- State.TimePercent),2)), targetPos.z);
        }
    }
}
