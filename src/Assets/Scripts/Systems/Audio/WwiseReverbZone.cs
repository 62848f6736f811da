/*
 * Holds a Wwise auxiliary bus set in the inspector; Start does nothing.
 */
using UnityEngine;

public class WwiseReverbZone : MonoBehaviour
{
    public AK.Wwise.AuxBus AuxBus;
    void Start()
    {

    }
}
