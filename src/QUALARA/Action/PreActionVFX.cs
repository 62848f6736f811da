/*
 * Spawns the configured VFX for an action, hands it the caster, target and action, and keeps it
 * from auto-destroying until a timer of its Duration has finished.
 */
using UnityEngine;

public class PreActionVFX : MonoBehaviour
{
    public float Delay => delay;

    [SerializeField] private float delay;
    [SerializeField] private VFX vfx;

    public void SpawnPreActionVFX(Monster caster, ITargetable target, BaseAction action)
    {
        if (vfx == null)
        {
            return;
        }

        VFX vfxObj = Instantiate(vfx);
        vfxObj.DontAutoDestroy = true;
        vfxObj.Caster = caster;
        vfxObj.BaseTarget = target;
        vfxObj.Action = action;

        Timer.StartTimer(vfxObj.gameObject, vfxObj.Duration, () => vfxObj.DontAutoDestroy = false);
    }
}
