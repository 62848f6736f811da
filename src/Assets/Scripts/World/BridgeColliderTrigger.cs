/*
 * While a player or player-projectile collider is inside this trigger, its collisions with five
 * colliders held by HeightColliderSwitch.Instance are switched off so they cannot block it;
 * leaving the trigger switches them back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeColliderTrigger : MonoBehaviour
{ 
    /// <summary>
    /// Layer indices matched against the colliding GameObject's layer; objects on any other layer
    /// are left untouched by both callbacks.
    /// </summary>
    private List<int> movingObjectLayers = new()
    {
        (int)Layers.PlayerProjectile,
        (int)Layers.Player,
    };

    private void OnTriggerEnter2D(Collider2D collision) 
    {
        if (movingObjectLayers.Contains(collision.gameObject.layer))
        {
            // IgnoreCollision acts on a single collider pair, so only the entering collider is
            // affected, not other colliders on the same object.
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.BorderCollider, true); 
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.InnerCollider, true);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.PropFenceCollider, true);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.InnerTransitionCollider, true);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.BorderColliderDuplicate, true);
        }     
    }
    private void OnTriggerExit2D(Collider2D collision) 
    {
        if (movingObjectLayers.Contains(collision.gameObject.layer))
        {
            // Restores exactly the five pairs disabled on entry.
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.BorderCollider, false);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.InnerCollider, false);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.PropFenceCollider, false);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.InnerTransitionCollider, false);
            Physics2D.IgnoreCollision(collision, HeightColliderSwitch.Instance.BorderColliderDuplicate, false);
        }
    }
}
