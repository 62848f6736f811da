/*
 * Displays one biome's history as an optional biome icon followed by a zones panel. The panel is
 * chosen from prefabs by the biome's maximum zone count. Initialize removes old panels, creates
 * the new panel hidden and sets up the icon sprites hidden. StartAnimation then reveals the icon,
 * then the panel, and waits for the panel's own animation. GetBounds reports the combined width of
 * the icon gap and the panel to the layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BiomeHistoryEntryDisplay : MonoBehaviour, ILayoutElement
{
    [Serializable]
    public class ZonesDisplayPrefab
    {
        /// <summary>
        /// Matched against BiomeHistoryEntry.MaxZones; Array.Find takes the first match.
        /// </summary>
        public int ZoneCount = 0;
        public BiomeHistoryZonesDisplay Prefab;
    }

    [Serializable]
    public class BiomeIconData
    {
        public EArea Biome;
        public bool DisplayIcon;
        public Sprite Icon;
        public Sprite Background;
    }

    [Header("Settings")]
    public float AnimationDelay = .25f;

    [Header("Biome Icon")]
    public GameObject BiomeIconContainer;
    public SpriteRenderer BiomeIcon;
    public SpriteRenderer BiomeIconBackground;
    /// <summary>
    /// Looked up by Biome with Array.Find, so the first entry for a biome wins and a missing biome
    /// yields null.
    /// </summary>
    public BiomeIconData[] BiomeIconOptions;

    [Header("Zones Display")]
    public GameObject ZonesContainer;
    public ZonesDisplayPrefab[] ZonesDisplayPrefabs;

    [Header("Events")]
    public UnityEvent OnLayoutChanged;

    private BiomeHistoryZonesDisplay currentZonesDisplay;
    /// <summary>
    /// Kept so AnimateDisplay can look up the same icon data again.
    /// </summary>
    private BiomeHistoryEntry displayedBiomeHistory;

    public void Initialize(BiomeHistoryEntry data, MonsterHistoryDisplay monsterDisplay)
    {
        displayedBiomeHistory = data;
        ClearZones();
        SetupZones(data, monsterDisplay);
        SetupBiomeIcon(data.Biome);
    }

    public Coroutine StartAnimation(bool wasDefeatedHere)
    {
        return StartCoroutine(AnimateDisplay(wasDefeatedHere));
    }

    private void ClearZones()
    {
        foreach (Transform child in ZonesContainer.transform)
        {
            Destroy(child.gameObject);
        }
        // Destroy only takes effect at the end of the frame. Detaching empties the container at
        // once, so the new panel created in the same frame is its only child.
        ZonesContainer.transform.DetachChildren();
        currentZonesDisplay = null;
    }

    private void SetupZones(BiomeHistoryEntry data, MonsterHistoryDisplay monsterDisplay)
    {
        // If no prefab matches, currentZonesDisplay stays null, and both the animation and
        // GetBounds skip the panel.
        ZonesDisplayPrefab zonesDisplayPrefab = Array.Find(ZonesDisplayPrefabs, prefab => prefab.ZoneCount == data.MaxZones);

        if (zonesDisplayPrefab != null)
        {
            currentZonesDisplay = Instantiate(zonesDisplayPrefab.Prefab, ZonesContainer.transform);
            currentZonesDisplay.Initialize(data, monsterDisplay);
            // Kept hidden until AnimateDisplay shows it.
            currentZonesDisplay.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning($"No zones display prefab found for zone count: {data.ZoneHistory.Count}");
        }
    }

    private void SetupBiomeIcon(EArea biome)
    {
        BiomeIconData biomeIconData = Array.Find(BiomeIconOptions, b => b.Biome == biome);

        if (biomeIconData != null)
        {
            // The container follows DisplayIcon right away, so GetBounds already counts the icon
            // gap. The icon and background sprites stay hidden until the animation.
            BiomeIconContainer.SetActive(biomeIconData.DisplayIcon);
            BiomeIcon.sprite = biomeIconData.Icon;
            BiomeIcon.gameObject.SetActive(false);
            BiomeIconBackground.sprite = biomeIconData.Background;
            BiomeIconBackground.gameObject.SetActive(false);
        }
        else
        {
            BiomeIconContainer.SetActive(false);

            Debug.LogWarning($"No icon data found for biome: {biome}");
        }
    }

    private IEnumerator AnimateDisplay(bool wasDefeatedHere)
    {
        BiomeIconData biomeIconData = Array.Find(BiomeIconOptions, b => b.Biome == displayedBiomeHistory.Biome);

        if (biomeIconData != null && biomeIconData.DisplayIcon)
        {
            // Switching the container off and back on re-runs OnDisable and OnEnable on its
            // children, so effects driven by enabling start over.
            BiomeIconContainer.SetActive(false);
            BiomeIconContainer.SetActive(biomeIconData.DisplayIcon);
            BiomeIcon.gameObject.SetActive(biomeIconData.DisplayIcon);
            BiomeIconBackground.gameObject.SetActive(biomeIconData.DisplayIcon);
            yield return new WaitForSeconds(AnimationDelay);
        }

        if (currentZonesDisplay != null)
        {
            currentZonesDisplay.gameObject.SetActive(true);
            yield return new WaitForSeconds(AnimationDelay);

            // Waits for the zones panel's whole coroutine, including its monster events.
            yield return currentZonesDisplay.StartAnimation(wasDefeatedHere);
        }
    }

    public Rect GetBounds()
    {
        // The rectangle starts at the entry itself when the icon is shown, otherwise at the zones
        // container.
        Vector3 position = BiomeIconContainer.activeInHierarchy ? transform.position : ZonesContainer.transform.position;
        float width = 0,
              height = 0;

        if (currentZonesDisplay != null)
        {
            Rect currentZonesDisplayBounds = currentZonesDisplay.GetBounds();
            width = currentZonesDisplayBounds.width;
            height = currentZonesDisplayBounds.height;
        }

        if (BiomeIconContainer.activeInHierarchy)
            width += ZonesContainer.transform.position.x - transform.position.x;

        return new Rect(position, new Vector2(width, height));
    }

    public void AddLayoutListener(UnityAction callback)
    {
        // Null callbacks are ignored rather than registered.
        if (callback == null) return;
        OnLayoutChanged.AddListener(callback);
    }

    public void RemoveLayoutListener(UnityAction callback)
    {
        if (callback == null) return;
        OnLayoutChanged.RemoveListener(callback);
    }
}
