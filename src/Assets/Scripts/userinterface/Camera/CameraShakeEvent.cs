/*
 * Asset holding a Cinemachine impulse definition with strength and delay values, and no logic.
 */
using Cinemachine;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/VFX/Cinemachine Screen Shake", fileName = "ScreenShake_Name")]
public class CinemachineScreenShakeData : ScriptableObject
{
    public CinemachineImpulseDefinition Impulse;
    public float Strength;
    public float Delay;
}
