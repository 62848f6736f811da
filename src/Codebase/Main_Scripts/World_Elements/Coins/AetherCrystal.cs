/*
 * On Start the object runs its collection step straight away: it logs, then starts a three-second
 * accelerated position tween on its own game object, from the origin to the offset returned by
 * GetAethermancerPosition, with a jump height of 100.
 */
using UnityEngine;

public class AetherCrystal : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Collected();
    }
    void Collected()
    {
        print("collected");
        float duration = 3f;
        Transform Aethermancer = GetComponent<Transform>();
        PositionTweenData TweenData = new PositionTweenData { startPosition = new Vector3(0,0,0), endPosition = GetAethermancerPosition(), duration = duration, type = PositionTweenType.Accelerated, JumpHeight = 100};
        
        

        PositionTween.StartTween(gameObject, TweenData);
    }
    public Vector3 GetAethermancerPosition()
    {
        Transform aethermancerTransform = PlayerController.Instance.GetComponent<Transform>();
        // GetComponentInParent checks this object first, and every GameObject has a Transform, so
        // this reads the object's own position.
        Vector3 aetherPosition = GetComponentInParent<Transform>().position;
        // The result is the offset from this object to the player's movement controller, not a
        // world position.
        return (PlayerMovementController.Instance.transform.position - aetherPosition);
        

    } 

    public int timer = 100;
    
}
