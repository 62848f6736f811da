/*
 * Sends a tracked position to the fog controller every frame, using this object's own transform
 * when none is assigned, and sends the zero vector when disabled.
 */
using UnityEngine;

public class FogPlayerSource : MonoBehaviour
{
    [SerializeField] private Transform playerTransform;
    
    private void OnEnable()
    {
        if (playerTransform == null)
        {
            playerTransform = transform;
        }
    }

    private void OnDisable()
    {
        FogController.Instance?.SetPlayerPosition(Vector3.zero);
    }

    private void Update()
    {
        FogController.Instance?.SetPlayerPosition(playerTransform.position);
    }
}
