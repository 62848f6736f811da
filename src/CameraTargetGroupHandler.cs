/*
 * Wraps a Cinemachine target group so that add and remove requests can be queued while it is
 * locked. Unlocking first drops any members whose transform has been destroyed, then replays the
 * queued removals and then the queued additions. The two queues are kept exclusive for each
 * target: adding a target cancels its pending removal, and removing it cancels its pending
 * additions.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CameraTargetGroupHandler : MonoBehaviour
{
    [Header("References")]
    public CinemachineTargetGroup CameraTargetGroup;

    // We have to cache calls done while target group is locked, because otherwise it will cause crash when modifying elements of the list
    private List<CameraTargetData> cachedAdditions = new List<CameraTargetData>();
    private List<CameraTargetData> cachedRemovals = new List<CameraTargetData>();

    private bool isLocked;

    /// <summary>
    /// When the lock is released, the group is purged and the queued changes are replayed. Because
    /// isLocked is already false by then, the replayed calls change the group directly.
    /// </summary>
    public void SetLocked(bool isLocked)
    {
        this.isLocked = isLocked;

        if (!isLocked)
        {
            DeleteMissingTargets();

            HandleCachedChanges();
        }
    }

    public void AddOrUpdateTarget(Transform target, float weight, float radius)
    {
        if (isLocked)
        {
            cachedRemovals.RemoveAll(removal => removal.Target == target);
            // Repeated additions for the same target are all queued, and on replay each one
            // updates the member in turn, so the last weight and radius win.
            cachedAdditions.Add(new CameraTargetData(target, weight, radius));
            return;
        }

        // FindMember returns -1 when the transform is not a member yet, in which case the target
        // is added instead of adjusted.
        var index = CameraTargetGroup.FindMember(target);
        if (index != -1)
        {
            AdjustTarget(index, weight, radius);
        }
        else
        {
            CameraTargetGroup.AddMember(target, weight, radius);
        }
    }

    private void AdjustTarget(int index, float weight, float radius)
    {
        CameraTargetGroup.m_Targets[index].weight = weight;
        CameraTargetGroup.m_Targets[index].radius = radius;
    }

    public void RemoveTarget(Transform target)
    {
        if (isLocked)
        {
            cachedAdditions.RemoveAll(addition => addition.Target == target);
            // A removal needs only the transform, so its weight and radius are stored as zero.
            cachedRemovals.Add(new CameraTargetData(target, 0f, 0f));
            return;
        }

        CameraTargetGroup.RemoveMember(target);
    }

    private void DeleteMissingTargets()
    {
        // The member array is rebuilt without entries whose target transform has been destroyed.
        CameraTargetGroup.m_Targets = CameraTargetGroup.m_Targets.Where(target => target.target != null).ToArray();
    }

    private void HandleCachedChanges()
    {
        foreach (var removal in cachedRemovals)
        {
            // Targets destroyed while they were queued are skipped.
            if (removal.Target == null) continue;

            RemoveTarget(removal.Target);
        }

        foreach (var addition in cachedAdditions)
        {
            if (addition.Target == null) continue;

            AddOrUpdateTarget(addition.Target, addition.Weight, addition.Radius);
        }

        // The queues are cleared only after both replay loops have finished.
        cachedRemovals.Clear();
        cachedAdditions.Clear();
    }
}
