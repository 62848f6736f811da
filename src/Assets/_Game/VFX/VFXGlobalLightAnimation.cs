/*
 * Waits Delay seconds after start, then hands the color gradient, intensity curve and duration to
 * the combat lighting animation.
 */
using System.Collections;
using UnityEngine;

public class VFXGlobalLightAnimation : MonoBehaviour
{
    public Gradient LightColor;
    public AnimationCurve Intensity;
    public float Duration;
    public float Delay;

    private IEnumerator Start() {
        yield return new WaitForSeconds(Delay);

        GameController.Instance.CombatLighting.SetLightAnimation(LightColor, Intensity, Duration, true);
    }
}
