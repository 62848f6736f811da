/*
 * Moves each assigned sound sphere to the point nearest the audio listener, but only once per
 * updateInterval seconds, tracked by a countdown timer. AssignSoundSpheres replaces the list and
 * zeroes the timer, so the next frame updates at once. Destroyed spheres are skipped. A tick that
 * finds no listener is spent without moving anything, and the timer is still reset.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the sound spheres of the generated map and keeps them near the audio listener.
/// </summary>
public class SoundSphereManager : MonoBehaviour
{
    public static SoundSphereManager Instance { get; private set; }

    [SerializeField] private float updateInterval = 0.2f;

    private List<SoundSphere> soundSpheres = new List<SoundSphere>();
    private float timer;

    private void Awake()
    {
        Instance = this;
    }

    public void AssignSoundSpheres(List<SoundSphere> spheres)
    {
        soundSpheres = spheres;
        timer = 0f;
    }

    private void Update()
    {
        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }
        timer = updateInterval;

        if (WwiseAudioListener.Instance == null)
        {
            return;
        }

        Vector3 listenerPosition = WwiseAudioListener.Instance.transform.position;
        foreach (SoundSphere sphere in soundSpheres)
        {
            if (sphere != null)
            {
                sphere.UpdatePosition(listenerPosition);
            }
        }
    }
}
