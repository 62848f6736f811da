/*
 * Extends the overworld clip set with player-specific clips: spawning, altar activation, the two
 * Aether Blitz phases, per-direction dash and dash-transition clips, a dash end and a start-of-run
 * clip. It adds no selectors, so these fields are read directly.
 */
using UnityEngine;

public class PlayerClassAnimator : OverworldAnimator
{
    public AnimationClip Spawn;
    public AnimationClip ActivateAltar;
    public AnimationClip AetherBlitzStart;
    public AnimationClip AetherBlitzArrive;

    public AnimationClip DashTransitionTop;           // 0
    public AnimationClip DashTransitionTopDiagonal;   // 1
    public AnimationClip DashTransitionHorizontal;    // 2
    public AnimationClip DashTransitionDownDiagonal;  // 3
    public AnimationClip DashTransitionDown;          // 4

    public AnimationClip DashTop;                     // 0
    public AnimationClip DashTopDiagonal;             // 1
    public AnimationClip DashHorizontal;              // 2
    public AnimationClip DashDownDiagonal;            // 3
    public AnimationClip DashDown;                    // 4

    public AnimationClip DashEndRight;                // 5

    public AnimationClip StartOfRun;
}
