/*
 * Raises the follower's alert on interaction when the SearchCommand meta upgrade is owned, and
 * clears it whenever a collider leaves the zone.
 */
using UnityEngine;

public class SecretRoomNotificationInteractable : FollowerInteractable
{
	protected override void StartInteraction()
	{
	    if (ProgressManager.Instance.HasMetaUpgrade(EExplorationAbility.SearchCommand))
	    {
	        PlayerFollower.Instance.SetAlert(true);
	    }
	}

	public override void OnExitInteractionZone(Collider2D other)
	{
		base.OnExitInteractionZone(other);
        PlayerFollower.Instance.SetAlert(false);
    }
}
