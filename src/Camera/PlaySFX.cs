using System.Collections.Generic;
using UnityEngine;

public class PlaySFX : MonoBehaviour
{
    /// <summary>
    /// Times in seconds, counted from the trigger's delay, at which something is played.
    /// </summary>
    [System.Serializable]
    public class TimingsList
    {
        public List<float> Timings = new List<float>();
    }
}
