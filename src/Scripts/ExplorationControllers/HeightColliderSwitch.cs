/*
 * Tracks whether the player overlaps a bottom trigger, a top trigger or both. From the order in
 * which those triggers are left, it swaps between a ground collider and a height collider. It also
 * moves the player to a z value that matches the trigger state. HeightColliderTrigger components
 * report enter and exit events to the four Entered/Exit methods, and each one sets its flag and
 * then calls CheckTriggerState. One static Instance is kept, and a later copy destroys its own
 * GameObject in Awake.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class HeightColliderSwitch : MonoBehaviour
{
    public static HeightColliderSwitch Instance { get; private set; }

    public Collider2D HeightTopCollider;
    public Collider2D HeightTopFenceCollider;
    public Collider2D HeightGroundCollider;

    [Space]

    public Collider2D TriggerBottom;
    public Collider2D TriggerTop;
    public Collider2D GroundCollider;
    public Collider2D HeightCollider;

    [Space]
    public Collider2D BorderCollider;
    public Collider2D BorderStartCollider;
    public Collider2D InnerCollider;
    public Collider2D PropFenceCollider;
    public Collider2D InnerTransitionCollider;

    public Collider2D BorderColliderDuplicate;
    public Collider2D BorderStartColliderDuplicate;

    [Space]
    public bool bottomTriggerActive;
    public bool topTriggerActive;
    /// <summary>
    /// Latched true while both triggers overlap; the moment it drops tells which trigger was left
    /// last.
    /// </summary>
    public bool bothTriggerActive;

    /// <summary>
    /// Found by the "Player" tag on the first height change and cached for later calls.
    /// </summary>
    private GameObject Player;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    public void CheckTriggerState()
    {
        if (bottomTriggerActive && topTriggerActive)
        {
            bothTriggerActive = true;
        }

        // Example: enter bottom, then top, so both is set. Leaving bottom next means the player
        // went up, so MovementUp runs. Leaving top instead means MovementDown runs.
        if (bothTriggerActive && (!bottomTriggerActive || !topTriggerActive))
        {
            bothTriggerActive = false;

            if (!bottomTriggerActive)
            {
                MovementUp();
            }

            else if (!topTriggerActive)
            {
                MovementDown();
            }
        }
        UpdatePlayerHeight();
    }

    public void MovementUp()
    {
        GroundCollider.enabled = false;
        HeightCollider.enabled = true;
    }

    public void MovementDown()
    {
        GroundCollider.enabled = true;
        HeightCollider.enabled = false;
    }

    public void EnteredColliderBottom()
    {
        bottomTriggerActive = true;
        CheckTriggerState();
    }

    public void ExitColliderBottom()
    {
        bottomTriggerActive = false;
        CheckTriggerState();
    }

    public void EnteredColliderTop()
    {
        topTriggerActive = true;
        CheckTriggerState();
    }

    public void ExitColliderTop()
    {
        topTriggerActive = false;
        CheckTriggerState();
    }

    /// <summary>
    /// Maps state to z: both triggers give 2, bottom only gives 1, top only gives 3, and none gives
    /// 0.
    /// </summary>
    private void UpdatePlayerHeight()
    {
        if (bottomTriggerActive && topTriggerActive)
        {
            AdjustPlayerHeight(2);
        }
        else if (bottomTriggerActive)
        {
            AdjustPlayerHeight(1);
        }
        else if (topTriggerActive)
        {
            AdjustPlayerHeight(3);
        }
        else if (Player != null)
        {
            // With no trigger active, z returns to 0 unless it is already 3. A player who left
            // through the top (last z 3) therefore keeps z 3.
            if(Player.transform.position.z != 3)
                AdjustPlayerHeight(0);
        }
    }

    private void AdjustPlayerHeight(int height)
    {
        if (Player == null)
        {
            Player = GameObject.FindGameObjectWithTag("Player");
        }

        Vector3 temp = Player.transform.position;
        Player.transform.position = new Vector3(temp.x, temp.y, height);
    }

}
