/*
 * Lays out aether and emblem views for one side as a grid: one row per element, aether entries
 * stepping outward and a single emblem beside each row. Instances are kept per element index.
 * Generation appends an entry and starts its view's animation, consumption removes the newest
 * entry, and Clear destroys everything and resets the lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class AetherPoolView : MonoBehaviour {
    public bool IsPlayer;
    public List<GameObject> AetherPrefabs;
    public List<GameObject> EmblemPrefabs;
    public int ElementsPerRow = 3;
    public int ElementsDistance = 10;
    public int CategoryDistance = 12;
    private List<List<AetherView>> AetherInstances = new List<List<AetherView>>();
    private List<KeyValuePair<AetherView, int>> emblemInstances = new List<KeyValuePair<AetherView, int>>();

    /// <summary>
    /// Creates one list and one emblem slot per aether type, indexed by (int)element, so element
    /// values must stay below Aether.AetherTypes.
    /// </summary>
    private void Awake()
    {
        for (int i = 0; i < Aether.AetherTypes; i++) {
            AetherInstances.Add(new List<AetherView>());
        }
        for (int i = 0; i < Aether.AetherTypes; i++) {
            emblemInstances.Add(new KeyValuePair<AetherView, int>(null, 0));
        }
    }

    public void InitDelegates(CombatAetherManager aetherManager)
    {
    }


    private void OnAetherGenerated(EElement element, float delay, bool animate) {
        var prefab = Instantiate(AetherPrefabs[(int)element]);

        AetherView av = prefab.GetComponent<AetherView>();

        prefab.transform.SetParent(transform, false);

        // For example, the player's third Earth entry has Count 2, so x is 20 with the default
        // distance. y is minus CategoryDistance times the element index, and z grows slightly with
        // each entry.
        var targetPos = new Vector3(AetherInstances[(int)element].Count * ElementsDistance * (IsPlayer ? 1 : -1), (int)element * -CategoryDistance, AetherInstances[(int)element].Count * 0.0001f);

        // The animation starts from the negated local position of this pool.
        av.StartAnimation(targetPos, -transform.localPosition, delay, animate);
        AetherInstances[(int)element].Add(av);
    }

    private void OnEmblemCreated(EElement element, float delay, bool animate) {
        var prefab = Instantiate(EmblemPrefabs[(int)element]);

        AetherView av = prefab.GetComponent<AetherView>();

        prefab.transform.SetParent(transform, false);

        // The emblem sits one step out on the side opposite the aether entries.
        Vector3 targetPos = new Vector3(ElementsDistance  * (IsPlayer ? -1 : 1), (int)element * -CategoryDistance, 0.0001f);

        av.StartAnimation(targetPos, -transform.localPosition, delay, animate);

        // A second emblem for the same element only raises the stored count, and its own instance
        // is destroyed, so one emblem is shown per element.
        if (emblemInstances[(int)element].Key != null && emblemInstances[(int)element].Value > 0) {
            emblemInstances[(int)element] = new KeyValuePair<AetherView, int>(emblemInstances[(int)element].Key, emblemInstances[(int)element].Value + 1);
            Destroy(prefab);
        } else {
            emblemInstances[(int)element] = new KeyValuePair<AetherView, int>(av, 1);
        }
    }
    private void OnAetherConsumed(EElement element, float delay, bool animate) {
        // Removes the newest entry; the element's list must not be empty.
        Destroy(AetherInstances[(int)element][AetherInstances[(int)element].Count-1].gameObject);
        AetherInstances[(int)element].RemoveAt(AetherInstances[(int)element].Count-1);
    }

    public void Clear()
    {
        foreach (var instance in AetherInstances) {
            // Destroys entries in reverse before clearing the list; emblem slots return to (null,
            // 0).
            for(int  i = instance.Count-1; i >= 0; i--) {
                Destroy(instance[i].gameObject);
            }
            instance.Clear();
        }
        for (int i = 0; i < emblemInstances.Count; i++) {
            if (emblemInstances[i].Key != null) {
                Destroy(emblemInstances[i].Key.gameObject);
            }
            emblemInstances[i] = new KeyValuePair<AetherView, int>(null, 0);
        }
    }
}
