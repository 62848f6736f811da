/*
 * Posts a Wwise event for a combat action on the action's target monster, after setting switches
 * for whether the player cast it and how many enemies there are. Start resolves that target from
 * the sibling BaseAction, and Play uses it.
 */
using UnityEngine;

public class WwiseActionSFX : MonoBehaviour
{
    [SerializeField] private bool playOnStart = true;
    [SerializeField] private AK.Wwise.Event wwiseEvent;

    [SerializeField] private bool singleTarget = true;
    [SerializeField] private bool targetSelf;

    private GameObject target;

    private bool casterIsPlayer = false;

    protected virtual void Start()
    {
        target = GetComponent<BaseAction>().GetTargetMonster(!targetSelf).gameObject;

        if (playOnStart)
        {
            Play(wwiseEvent);
        }
    }

    public void Play(AK.Wwise.Event wwiseEvent)
    {
        SetTargetParameters();
        if (wwiseEvent.IsValid())
        {
            AkSoundEngine.PostEvent(wwiseEvent.Name, target);
        }
        else
        {
            Debug.Log(this.gameObject.name + " has no Wwise Event assigned to it");
        }
    }

    public void Stop(AK.Wwise.Event wwiseEvent)
    {
        // The stop event is found by name, so Play_Hit becomes Stop_Hit, and it is posted on this
        // object rather than on target.
        string eventToStop = wwiseEvent.Name.Replace("Play_", "Stop_");
        AkSoundEngine.PostEvent(eventToStop, this.gameObject);
    }

    private void SetTargetParameters()
    {
        casterIsPlayer = this.gameObject.GetComponent<BaseAction>().Caster.BelongsToPlayer;
        if(casterIsPlayer) AkSoundEngine.SetSwitch("swg_actionTarget", "sw_targetIsEnemy", this.gameObject);

        if (!singleTarget)
        {
            // Zero enemies and counts above three both fall to the default, sw_three.
            switch (CombatController.Instance.Enemies.Count)
            {
                case 1:
                    AkSoundEngine.SetSwitch("swg_enemyNumber", "sw_one", this.gameObject); break;
                case 2:
                    AkSoundEngine.SetSwitch("swg_enemyNumber", "sw_two", this.gameObject); break;
                case 3:
                default:
                    AkSoundEngine.SetSwitch("swg_enemyNumber", "sw_three", this.gameObject); break;
            }
        }
    }
}
