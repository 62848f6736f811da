/*
 * Plays a list of UnityEvents in order when the object is interacted with, waiting each entry's
 * TimeToNextEvent seconds after invoking it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class CutsceneEvent
{
    public string name;
    public UnityEvent Event;
    public float TimeToNextEvent = 1;
}

public class CutsceneController : Interactable
{
    public CutsceneEvent[] Events;

    protected override void StartInteraction()
    {
        base.StartInteraction();
        StartCoroutine(HandleCutsceneEvents());
    }

    /// <summary>
    /// Events run in array order, and the wait comes after each invoke, including the last one.
    /// </summary>
    protected IEnumerator HandleCutsceneEvents()
    {
        foreach (var _event in Events)
        {
            _event.Event.Invoke();
            yield return new WaitForSeconds(_event.TimeToNextEvent);
        }
    }

    public override void LoadInteraction(SerializableInteractable loadedData)
    {

    }

    public override void SaveInteraction(GameData data)
    {
        // Adds a default record to the basic interactables list; no fields are set on it here.
        var newSaveData = new SerializableInteractable();
        data.Interactables.BasicInteractables.Add(newSaveData);
    }
}
