/*
 * Draws four corner arrows around a selected item and pulses the item's color while it is
 * selected. A StateMachine moves the arrows: Intro slides them in from outside, Moving blends them
 * from the old target's corners to the new one's, and Idle keeps them on the current target with a
 * horizontal bob. Init must run before Update and SetTarget, since it creates the state machine
 * and the arrow sprites. SetEnabled, SetLocked and Clear hide, freeze or drop the selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectionView : MonoBehaviour {
    public enum EState {
        Intro,
        Idle,
        Moving,
    }

    protected const int SELECTION_VIEW_COUNT = 4;

    protected const float MovingTime = 0.08f;
    protected const float IntroTime = 0.1f;

    protected const float AnimDuration = 1f;
    protected const float ArrowAnimDistance = 3f;

    public StateMachine<EState> State { get; set; }

    public List<SpriteRenderer> selectionVisuals { get; set; }

    public bool UseRecursiveColorTween = true;
    public Color GlowingColor = new Color(0.9f, 0.9f, 0.9f, 1f);

    protected ISelectionViewSelectable target;
    protected GameObject targetGO;
    protected ISelectionViewSelectable oldTarget;

    protected Color selectionVisualsBaseColor;

    /// <summary>
    /// Seconds summed in Update that set the bob phase; ResetAnim zeroes it.
    /// </summary>
    protected float dTimeAcc;

    /// <summary>
    /// While locked, the target's pulse is stopped and the arrows do not bob.
    /// </summary>
    protected bool isLocked;
    protected bool useUnscaledTime;

    /// <summary>
    /// Arrows are built only while the list is null, so a repeated Init resets the state machine
    /// but reuses them. Index 0 is unflipped (bottom-left), 1 flipped in x (bottom-right), 2 in y
    /// (top-left) and 3 in both (top-right), matching the corners GetArrowPosition picks.
    /// </summary>
    public void Init(bool useUnscaledTime) {
        State = new StateMachine<EState>();
        State.GetState(EState.Intro).StateDefaultDuration = IntroTime;
        State.GetState(EState.Intro).FollowUpState = EState.Idle;
        State.GetState(EState.Intro).UpdateFunction = StateIntro;
        State.GetState(EState.Idle).UpdateFunction = StateIdle;
        State.GetState(EState.Moving).StateDefaultDuration = MovingTime;
        State.GetState(EState.Moving).FollowUpState = EState.Idle;
        State.GetState(EState.Moving).UpdateFunction = StateMoving;
        this.useUnscaledTime = useUnscaledTime;
        State.UseUnscaledTime = useUnscaledTime;

        if (selectionVisuals == null) {
            selectionVisuals = new List<SpriteRenderer>();
            for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
                GameObject go = Instantiate(Prefabs.Instance.SelectionVisual);
                go.transform.SetParent(transform, false);
                go.transform.localScale = Vector3.one;
                Vector3 pos = go.transform.localPosition;
                pos.z -= 5f;
                go.transform.localPosition = pos;

                selectionVisuals.Add(go.GetComponent<SpriteRenderer>());
                selectionVisuals[i].gameObject.SetActive(false);
                // Arrows copy this object's sorting layer and order when it has a Renderer, so
                // they draw at the same depth.
                if (gameObject.GetComponent<Renderer>() != null) {
                    go.GetComponent<Renderer>().sortingLayerID = gameObject.GetComponent<Renderer>().sortingLayerID;
                    go.GetComponent<Renderer>().sortingLayerName = gameObject.GetComponent<Renderer>().sortingLayerName;
                    go.GetComponent<Renderer>().sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder;
                }
            }

            selectionVisuals[1].flipX = true;
            selectionVisuals[2].flipY = true;
            selectionVisuals[3].flipX = true;
            selectionVisuals[3].flipY = true;

            selectionVisualsBaseColor = selectionVisuals[1].color;
        }
    }

    void Update() {
        State.Update();
        dTimeAcc += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    /// <summary>
    /// Disabling ends the target's pulse and forgets the target, so the next SetTarget plays Intro
    /// again; enabling also unlocks.
    /// </summary>
    public void SetEnabled(bool enabled) {
        if (!enabled) {
            if (targetGO != null) {
                EndTween(targetGO);
            }
            targetGO = null;
            target = null;
        } else {
            isLocked = false;
        }

        for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
            if (selectionVisuals[i] != null) {
                selectionVisuals[i].gameObject.SetActive(enabled);
            }
        }
    }

    public void SetLocked(bool isLocked) {
        if (selectionVisuals == null) {
            return;
        }
        this.isLocked = isLocked;
        if (isLocked) {
            if (targetGO != null) {
                ColorTween.EndTween(targetGO, true, UseRecursiveColorTween);
            }
        } else {
            StartTween();
        }
    }

    /// <summary>
    /// Intro starts only when no target was held, and animate then switches to Moving, which does
    /// nothing without an old target. Unity's overloaded null check on the cast skips an old target
    /// whose object was destroyed. Arrows snap to the new corners at once and turn dark grey when
    /// the target is a Monster whose SkillManager.OnTryToAddToTargets returns false.
    /// </summary>
    public void SetTarget(ISelectionViewSelectable target, bool animate) {
        if (this.target == null) {
            State.SetState(EState.Intro);
        }
        oldTarget = this.target;
        this.target = target;
        targetGO = ((MonoBehaviour)target).gameObject;

        SetEnabled(true);

        if (oldTarget != null && (MonoBehaviour)oldTarget != null) {
            EndTween(((MonoBehaviour)oldTarget).gameObject);
        }

        if (target != null) {
            StartTween();
            for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
                selectionVisuals[i].transform.position = GetArrowPosition(target, i == 1 || i == 3, i == 2 || i == 3);
            }
        }

        if (IsSelectionOfTargetDisabled()) {
            for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
                selectionVisuals[i].color = new Color(0.25f, 0.25f, 0.25f);
            }
        } else {
            for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
                selectionVisuals[i].color = selectionVisualsBaseColor;
            }
        }

        if (animate) {
            State.SetState(EState.Moving);
        }
    }

    protected bool IsSelectionOfTargetDisabled() {
        if (targetGO.GetComponent<Monster>() != null && !targetGO.GetComponent<Monster>().SkillManager.OnTryToAddToTargets()) {
            return true;
        }

        return false;
    }

    protected void StartTween() {
        if (targetGO == null) {
            return;
        }
        ColorTweenData cData = new ColorTweenData {
            startColor = Color.white,
            endColor = GlowingColor,
            duration = AnimDuration,
            type = ColorTweenType.PulseEndless
        };
        ColorTween.StartTween(targetGO, cData, UseRecursiveColorTween, false, false, false, false);
    }

    protected void EndTween(GameObject target) {
        // Sometimes the target can have dissapeared (i.e. monster death)
        if (target == null) {
            return;
        }
        ColorTween.EndTween(target, true, UseRecursiveColorTween);
    }

    public void ResetAnim() {
        dTimeAcc = 0f;
    }

    /// <summary>
    /// Picks the bounds corner on the left or right and bottom or top, 5 units nearer in z. Outside
    /// Intro and while unlocked, t = -0.5·cos(2π·dTimeAcc) runs from -0.5 to 0.5 once per second
    /// and is scaled by 3 along the corner's side, so at 0 s an arrow sits 1.5 inward and at 0.5 s
    /// 1.5 outward.
    /// </summary>
    protected Vector3 GetArrowPosition(ISelectionViewSelectable item, bool xFlipped, bool yFlipped) {
        float xMult = xFlipped ? 1 : -1;
        float yMult = yFlipped ? 1 : -1;

        Rect r = item.GetBounds();

        Vector3 pos = new Vector3(r.center.x, r.center.y, targetGO.transform.position.z);
        pos.x += r.size.x / 2f * xMult;
        pos.y += r.size.y / 2f * yMult;

        if (!isLocked && !State.IsState(EState.Intro)) {
            float t = -0.5f * Mathf.Cos((dTimeAcc / AnimDuration) * Mathf.PI * 2f);
            pos.x += t * xMult * ArrowAnimDistance;
        }

        pos.z -= 5f;
        return pos;
    }

    private void StateIntro() {
        if (target == null) {
            return;
        }
        for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
            // Arrows start two arrow widths, taken from arrow 0, further out on their side and
            // close in linearly as TimePercent goes from 0 to 1.
            float xDir = i != 1 && i != 3 ? -1 : 1;
            float xPos = selectionVisuals[0].bounds.size.x * xDir * (1f - State.TimePercent) * 2f;
            selectionVisuals[i].transform.position = GetArrowPosition(target, i == 1 || i == 3, i == 2 || i == 3) + Vector3.right * xPos;
        }
    }
    private void StateIdle() {
        if (target == null) {
            return;
        }
        for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
            selectionVisuals[i].transform.position = GetArrowPosition(target, i == 1 || i == 3, i == 2 || i == 3);
        }
    }
    /// <summary>
    /// Blends each arrow from the old target's corner to the new one's over MovingTime, with both
    /// corners recomputed each frame.
    /// </summary>
    protected void StateMoving() {
        if (target == null || oldTarget == null) {
            return;
        }
        for (int i = 0; i < SELECTION_VIEW_COUNT; i++) {
            Vector3 prevPos = GetArrowPosition(oldTarget, i == 1 || i == 3, i == 2 || i == 3);
            Vector3 newPos = GetArrowPosition(target, i == 1 || i == 3, i == 2 || i == 3);
            selectionVisuals[i].transform.position = Vector3.Lerp(prevPos, newPos, State.TimePercent);
        }
    }

    /// <summary>
    /// Forgets both targets without ending the pulse or hiding the arrows; the next SetTarget
    /// starts Intro.
    /// </summary>
    public void Clear() {
        oldTarget = null;
        target = null;
    }
}
