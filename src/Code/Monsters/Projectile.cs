using UnityEngine;

/// <summary>
/// A monster's projectile attack: flies from the owner to the target; when it arrives the owner's action takes effect.
/// A boomerang (EAttackAnimationType.Boomerang) then flies back to its owner before it disappears.
/// </summary>
public class Projectile : MonoBehaviour
{
    public float FlightDuration = 0.3f;

    private Monster owner;
    private Monster target;
    private Vector3 offset;
    private Vector3 startPosition;
    private float timer;
    private bool hit;

    public void Initialize(Monster owner, Monster target, Vector3 offset)
    {
        this.owner = owner;
        this.target = target;
        this.offset = offset;
        startPosition = owner.GetCenterPosition() + offset;
        transform.position = startPosition;
        timer = 0f;
        hit = false;
    }

    public Monster GetOwner()
    {
        return owner;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        float percent = Mathf.Clamp01(timer / FlightDuration);

        if (!hit)
        {
            transform.position = Vector3.Lerp(startPosition, target.GetVFXTargetPosition() + offset, percent);
            if (percent >= 1f)
            {
                hit = true;
                timer = 0f;
                owner.State.InstantiateAction();
                if (owner.AttackAnimationType != EAttackAnimationType.Boomerang)
                {
                    Destroy(gameObject);
                }
            }
        }
        else
        {
            transform.position = Vector3.Lerp(target.GetVFXTargetPosition() + offset, owner.GetCenterPosition() + offset, percent);
            if (percent >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
