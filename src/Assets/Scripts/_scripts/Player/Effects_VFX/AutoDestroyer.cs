using UnityEngine;

/// <summary>
/// Destroys its GameObject once DestroyTimer seconds have passed.
/// </summary>
public class AutoDestroyer : MonoBehaviour
{
    public float DestroyTimer;

    private void Update()
    {
        DestroyTimer -= Time.deltaTime;

        if (DestroyTimer <= 0f)
        {
            Destroy(gameObject);
            enabled = false;
        }
    }
}
