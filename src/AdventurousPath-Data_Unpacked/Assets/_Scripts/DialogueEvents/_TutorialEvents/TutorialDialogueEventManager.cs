/*
 * Sets up the tutorial follower. The first trigger places it at a fixed start position and halves
 * both of its speeds, and it saves the original speeds so that ResetFollowerSpeed can put them
 * back.
 */
using UnityEngine;

public class TutorialDialogueEventManager : DialogueEventManager
{
    public Vector3 FollowerStartPosition;

    float followerSpeed;
    float followerHurrySpeed;

    bool didTrigger;

    public override void AssignDialogueVariables() { }

    public void TriggerBeforeFirstDialogue()
    {
        // didTrigger makes this setup run once, so the speeds are never halved twice.
        if (didTrigger)
            return;

        didTrigger = true;

        Debug.Log("Activating follower and reducing speed");
        PlayerFollower.Instance.ActivateFollower();
        PlayerFollower.Instance.transform.position = FollowerStartPosition;
        followerSpeed = PlayerFollower.Instance.Speed;
        followerHurrySpeed = PlayerFollower.Instance.HurrySpeed;

        // For example, a Speed of 4 becomes 2 here and goes back to 4 on reset.
        PlayerFollower.Instance.Speed *= .5f;
        PlayerFollower.Instance.HurrySpeed *= .5f;
    }

    public void ResetFollowerSpeed()
    {
        Debug.Log("Reset follower speeds");
        // The saved fields stay zero until TriggerBeforeFirstDialogue has run, so a reset before
        // that sets both speeds to zero.
        PlayerFollower.Instance.Speed = followerSpeed;
        PlayerFollower.Instance.HurrySpeed = followerHurrySpeed;
    }

    public void TriggerAfterIntroEvents() 
    {
        TutorialExplorationManager.Instance.GenerateMonsterEncounters();
    }
}
