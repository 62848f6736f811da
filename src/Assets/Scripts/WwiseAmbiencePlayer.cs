/*
 * Starts the ambience bed for an area once its sound bank has loaded. Start subscribes to the
 * audio controller's bank-loaded callback, and the handler passes a bank on only if no ambience is
 * flagged as playing and the bank is an exploration bank other than the general one.
 * StartWwiseAmbience then maps the bank to one of the serialized events, with rest-site banks
 * handled by a separate switch, and PlayAmbience posts it on this object.
 */
using UnityEngine;
using AK.Wwise;

public class WwiseAmbiencePlayer: MonoBehaviour
{
    [Header("Ambience Beds:")]
    [SerializeField] private AK.Wwise.Event Ambience_PilgrimsRest;
    [SerializeField] private AK.Wwise.Event Ambience_PilgrimagePath;
    [SerializeField] private AK.Wwise.Event Ambience_PP_RestSite;
    [SerializeField] private AK.Wwise.Event Ambience_ForbiddenFortress;
    [SerializeField] private AK.Wwise.Event Ambience_FF_RestSite;
    [SerializeField] private AK.Wwise.Event Ambience_GardenDistrict;

    private AK.Wwise.Event currentEvent;

    public bool bIsAmbiencePlaying { get; private set; }

    /// <summary>
    /// No instance is stored here; the accessor returns the reference held by the camera
    /// controller.
    /// </summary>
    public static WwiseAmbiencePlayer Instance { get { return CameraController.Instance.WwiseAmbiencePlayer; } }

    void Start()
    {
        WwiseAudioController.Instance.soundBankLoadedAction += StartWwiseAmbienceOnBankLoaded;
    }

    void StartWwiseAmbienceOnBankLoaded(uint bankID)
    {
        if (bIsAmbiencePlaying) return;

        if (WwiseAudioController.Instance.GetIsForExploration(bankID)
            && WwiseAudioController.Instance.GetSoundBank(WwiseAudioController.ESoundbank.SBExplorationGeneral)
            != WwiseAudioController.Instance.GetSoundBankFromId(bankID))
        {
            StartWwiseAmbience(bankID);
        }
    }

    public void StartWwiseAmbience(uint bankID)
    {
        // Rest-site banks go to the second switch, where only SBRSPilgrimagePath and
        // SBRSForbiddenFortress have beds; other rest-site banks play nothing.
        if(!WwiseAudioController.Instance.GetIsRestSite(bankID))
        {
            switch (WwiseAudioController.Instance.GetSoundbankEnumFromId(bankID))
            {
                case WwiseAudioController.ESoundbank.SBPilgrimsRest:
                    PlayAmbience(Ambience_PilgrimsRest); break;
                case WwiseAudioController.ESoundbank.SBPilgrimagePath:
                    PlayAmbience(Ambience_PilgrimagePath); break;
                case WwiseAudioController.ESoundbank.SBForbiddenFortress:
                    PlayAmbience(Ambience_ForbiddenFortress); break;
                // These areas have no ambience bed, so loading them plays nothing.
                case WwiseAudioController.ESoundbank.SBAlchemicalWoods:
                case WwiseAudioController.ESoundbank.SBForgeDistrict:
                    break;
                case WwiseAudioController.ESoundbank.SBGardenDistrict:
                    PlayAmbience(Ambience_GardenDistrict); break;
                default: break;
            }
        }
        else
        {
            switch (WwiseAudioController.Instance.GetSoundbankEnumFromId(bankID))
            {
                case WwiseAudioController.ESoundbank.SBRSPilgrimagePath:
                    PlayAmbience(Ambience_PP_RestSite); break;
                case WwiseAudioController.ESoundbank.SBRSForbiddenFortress:
                    PlayAmbience(Ambience_FF_RestSite); break;
            }
        }

    }

    void PlayAmbience(AK.Wwise.Event wwiseEvent)
    {
        // An unassigned event is only logged, and currentEvent keeps its previous value.
        if (wwiseEvent.IsValid())
        {
            wwiseEvent.Post(this.gameObject);
            currentEvent = wwiseEvent;
            return;
        }
        else
        {
            Debug.Log("No wwise event assigned!"); return;
        }
    }
}
