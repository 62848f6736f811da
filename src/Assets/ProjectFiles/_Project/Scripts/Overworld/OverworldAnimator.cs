/*
 * Holds the directional animation clips for idle, running, the run transition and falling, and
 * maps a movement direction to the matching clip. The three selectors differ only in their
 * fallback: the run and transition selectors return null for any direction outside the five named
 * ones, while the idle selector falls back to IdleDown. Falling clips have no selector here and
 * are read directly from the fields.
 */
using UnityEngine;

public class OverworldAnimator : MonoBehaviour
{
    /// <summary>
    /// The trailing numbers follow the same direction order as the selector arms: Top 0,
    /// TopDiagonal 1, Horizontal 2, DownDiagonal 3, Down 4.
    /// </summary>
    public AnimationClip IdleTop;                  // 0
    public AnimationClip IdleTopDiagonal;          // 1
    public AnimationClip IdleHorizontal;           // 2
    public AnimationClip IdleDownDiagonal;         // 3
    public AnimationClip IdleDown;                 // 4
    public AnimationClip RunTop;                   // 0
    public AnimationClip RunTopDiagonal;           // 1
    public AnimationClip RunHorizontal;            // 2
    public AnimationClip RunDownDiagonal;          // 3
    public AnimationClip RunDown;                  // 4
    public AnimationClip RunTransitionTop;         // 0
    public AnimationClip RunTransitionTopDiagonal; // 1
    public AnimationClip RunTransitionHorizontal;  // 2
    public AnimationClip RunTransitionDownDiagonal;// 3
    public AnimationClip RunTransitionDown;        // 4

    public AnimationClip FallTop;                   // 0
    public AnimationClip FallTopDiagonal;           // 1
    public AnimationClip FallHorizontal;            // 2
    public AnimationClip FallDownDiagonal;          // 3
    public AnimationClip FallDown;                  // 4
    
    /// <summary>
    /// Callers must handle null, which comes back for None or any other unnamed direction.
    /// </summary>
    public AnimationClip SelectTransitionClip(PlayerMovementController.EDirection direction)
    {
        return direction switch
        {
            PlayerMovementController.EDirection.Top => RunTransitionTop,
            PlayerMovementController.EDirection.TopDiagonal => RunTransitionTopDiagonal,
            PlayerMovementController.EDirection.Horizontal => RunTransitionHorizontal,
            PlayerMovementController.EDirection.DownDiagonal => RunTransitionDownDiagonal,
            PlayerMovementController.EDirection.Down => RunTransitionDown,
            _ => null
        };
    }

    public AnimationClip SelectRunClip(PlayerMovementController.EDirection direction)
    {
        return direction switch
        {
            PlayerMovementController.EDirection.Top => RunTop,
            PlayerMovementController.EDirection.TopDiagonal => RunTopDiagonal,
            PlayerMovementController.EDirection.Horizontal => RunHorizontal,
            PlayerMovementController.EDirection.DownDiagonal => RunDownDiagonal,
            PlayerMovementController.EDirection.Down => RunDown,
            _ => null
        };
    }

    /// <summary>
    /// None and any unnamed direction resolve to IdleDown, so this returns null only if that clip
    /// is unassigned.
    /// </summary>
    public AnimationClip SelectIdleClip(PlayerMovementController.EDirection direction)
    {
        return direction switch
        {
            PlayerMovementController.EDirection.Top => IdleTop,
            PlayerMovementController.EDirection.TopDiagonal => IdleTopDiagonal,
            PlayerMovementController.EDirection.Horizontal => IdleHorizontal,
            PlayerMovementController.EDirection.DownDiagonal => IdleDownDiagonal,
            PlayerMovementController.EDirection.Down => IdleDown,
            PlayerMovementController.EDirection.None => IdleDown,
            _ => IdleDown
        };
    }

}
