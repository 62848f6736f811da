/*
 * Each frame, while the referenced ColorTween's object is active and the tween is enabled and not
 * finished, copies the CurrentColor of that object's SpriteColor into the named property of
 * TargetMaterial.
 */
using UnityEngine;

public class CopyColorTweenToMaterial : MonoBehaviour
{
    public ColorTween Tween;
    public Material TargetMaterial;
    public string ColorPropertyName = "_Color";

    private SpriteColor tweenColor;
    void Update()
    {
        if(Tween == null || !Tween.gameObject.activeInHierarchy || TargetMaterial == null)
        {
            return;
        }

        if(!Tween.enabled || Tween.IsFinished)
        {
            return;
        }

        // The lookup is retried each frame until found, since ColorTween adds a SpriteColor only
        // on its first color change.
        if (tweenColor == null)
        {
            tweenColor = Tween.GetComponent<SpriteColor>();
            if (tweenColor == null)
            {
                return;
            }
        }

        TargetMaterial.SetColor(ColorPropertyName, tweenColor.CurrentColor);
    }
}
