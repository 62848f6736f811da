/*
 * Each frame recolors the referenced sprite from the player's height relative to a pivot at this
 * object's y plus PivotOffset. It sets two custom-depth shader flags whenever the sprite is not
 * fully opaque. Below the pivot the color blends from InFrontColor to CloseBehindColor over
 * FrontToBehindDistance; above it, from CloseBehindColor to FarBehindColor over
 * CloseToFarDistance.
 */
using UnityEngine;

public class SeeThroughObject : MonoBehaviour
{
    public float PivotOffset;
    [Header("Settings")]
    public Color FarBehindColor = new Color(1,1,1,0);
    public Color CloseBehindColor = new Color(1, 1, 1, 0.5f);
    public Color InFrontColor = Color.white;
    public float FrontToBehindDistance = 64.0f;
    public float CloseToFarDistance = 640.0f;
    
    [Header("References")] 
    public SpriteColor ObjectColor;

    SpriteRenderer spriteRenderer;
    Material objectMaterial;

    void Awake()
    {
        spriteRenderer = ObjectColor.GetComponent<SpriteRenderer>();
        // Reading material gives this renderer its own material instance, so the flags set below
        // affect only this object.
        objectMaterial = spriteRenderer.material;
    }
    void Update() => UpdateObjectColor();

    void UpdateObjectColor()
    {
        if (PlayerMovementController.Instance == null) return;
        
        float playerY = PlayerMovementController.Instance.SpriteTransform.position.y;
        float objectY = transform.position.y + PivotOffset;

        // With default settings and pivot y 100, a player at y 68 gives blend 0.5 and alpha 0.75;
        // at y 420 the far blend is 0.5 and alpha 0.25.
        if (playerY < objectY)
        {
            float closeBlend = Mathf.InverseLerp(objectY - FrontToBehindDistance, objectY, playerY);
            ObjectColor.SetColor(Color.Lerp(InFrontColor, CloseBehindColor, closeBlend), this);
        }
        else
        {
            float farBlend = Mathf.InverseLerp(objectY, objectY + CloseToFarDistance, playerY);
            ObjectColor.SetColor(Color.Lerp(CloseBehindColor, FarBehindColor, farBlend), this);
        }
        
        bool shouldShowBehind = spriteRenderer.color.a < 1.0f;
        objectMaterial.SetInt(CustomShaderReferences.IgnoreCustomDepth, shouldShowBehind ? 1 : 0);
        objectMaterial.SetInt(CustomShaderReferences.IgnoreForCustomDepth, shouldShowBehind ? 1 : 0);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        
        Vector3 pivot = transform.position + Vector3.up * PivotOffset;
        Gizmos.DrawSphere(pivot, 5.0f);
        Gizmos.DrawSphere(pivot + Vector3.down * FrontToBehindDistance, 5.0f);
        Gizmos.DrawSphere(pivot + Vector3.up * CloseToFarDistance, 5.0f);
        
        Gizmos.DrawLine(pivot, pivot + Vector3.down * FrontToBehindDistance);
        Gizmos.DrawLine(pivot, pivot + Vector3.up * CloseToFarDistance);
    }
}
