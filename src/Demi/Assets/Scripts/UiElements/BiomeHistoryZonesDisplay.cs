/*
 * Draws one biome's zone panel: a background chosen by biome and one icon per visited zone chosen
 * by zone type. It reveals the icons in order and feeds each zone's monster events to the monster
 * history display along the way. A champion fade-out can play at a configured zone, and a defeat
 * overlay marks the last zone when the run was lost here. Initialize must come before
 * StartAnimation, and it raises OnLayoutChanged so the layout can be rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class BiomeHistoryZonesDisplay : MonoBehaviour, ILayoutElement
{
    [Serializable]
    public class BiomeBackground
    {
        public EArea Biome;
        public Sprite Background;
    }

    [Serializable]
    public class ZoneIcon
    {
        public EPortalCustomization ZoneType;
        public Sprite Icon;
    }

    [FormerlySerializedAs("AnimationDelay")]
    public float ZoneAnimationDelay = .25f;
    public float MonsterAnimationDelay = .1f;
    [Header("Settings")]
    public int ChampionNodeIndex = 0;

    [Header("Display")]
    public SpriteRenderer Background;
    public SpriteRenderer[] ZoneIcons;
    public SpriteRenderer ChampionIcon;
    /// <summary>
    /// Activated and moved onto a zone icon when the run was lost in this biome.
    /// </summary>
    public SpriteRenderer DefeatOverlay;

    [Header("Assets")]
    public BiomeBackground[] BiomeBackgroundOptions;
    public BiomeBackground FallbackBackground;
    public ZoneIcon[] ZoneIconOptions;
    public ZoneIcon FallbackZoneIcon;
    public Sprite[] DeityIcons;
    public AnimationClip ChampionFadeout;
    public AnimationClip DefeatOverlayAppearance;

    [Header("Events")]
    public UnityEvent OnLayoutChanged;

    private MonsterHistoryDisplay monsterHistoryDisplay;
    private BiomeHistoryEntry displayedBiomeHistory;

    public void Initialize(BiomeHistoryEntry data, MonsterHistoryDisplay monsterDisplay)
    {
        monsterHistoryDisplay = monsterDisplay;
        displayedBiomeHistory = data;
        SetupBackground(data.Biome);
        // In the Void biome every zone uses the first deity icon instead of a zone-type icon.
        SetupZoneIcons(data.ZoneHistory, data.Biome == EArea.Void);
        OnLayoutChanged.Invoke();
    }

    private void SetupBackground(EArea biome)
    {
        BiomeBackground bg = Array.Find(BiomeBackgroundOptions, b => b.Biome == biome);

        if (bg != null)
        {
            Background.sprite = bg.Background;
        }
        else
        {
            Background.sprite = FallbackBackground.Background;
        }
    }


    private void SetupZoneIcons(List<ZoneHistoryData> zoneHistory, bool isVoid)
    {
        // Loops over icon slots, not zones. With 3 slots and 2 zones, slot 2 gets a null sprite,
        // and zones beyond the slot count get no icon.
        for (int i = 0; i < ZoneIcons.Length; i++)
        {
            if (i < zoneHistory.Count)
            {
                if (isVoid)
                {
                    ZoneIcons[i].sprite = DeityIcons[0];
                }
                else
                {
                    EPortalCustomization zoneType = zoneHistory[i].ZoneType;
                    // Copied into a local so the lambda compares against this zone's type.
                    ZoneIcon icon = Array.Find(ZoneIconOptions, z => z.ZoneType == zoneType);

                    if (icon != null)
                    {
                        ZoneIcons[i].sprite = icon.Icon;
                    }
                    else
                    {
                        ZoneIcons[i].sprite = FallbackZoneIcon.Icon;
                    }
                }
            }
            else
            {
                ZoneIcons[i].sprite = null;
            }
        }
    }

    public Coroutine StartAnimation(bool wasDefeatedHere)
    {
        return StartCoroutine(AnimateDisplay(wasDefeatedHere));
    }

    public void SkipAnimation()
    {
    }

    private IEnumerator AnimateDisplay(bool wasDefeatedHere)
    {
        List<ZoneHistoryData> zoneHistory = displayedBiomeHistory.ZoneHistory;

        for (int i = 0; i < zoneHistory.Count; i++)
        {
            // Once the zones outnumber the slots, the loop stops. For example, with 4 slots and 6
            // zones, zones 0 to 3 animate and the loop stops at i = 4, so the monster events of
            // zones 4 and 5 are not sent.
            if (i >= ZoneIcons.Length)
            {
                // All available icons have been displayed
                if (wasDefeatedHere)
                {
                    DefeatOverlay.gameObject.SetActive(true);

                    // With a defeat, the overlay goes on the last available slot.
                    Vector3 defeatOverlayPosition = ZoneIcons[ZoneIcons.Length - 1].transform.position;
                    // Keeps the icon's x and y and moves 2 units toward negative z.
                    defeatOverlayPosition.z -= 2f;

                    DefeatOverlay.transform.position = defeatOverlayPosition;
                    DefeatOverlay.GetComponent<SpriteAnim>().Play(DefeatOverlayAppearance);

                    yield return new WaitForSeconds(DefeatOverlayAppearance.length);
                }

                break;
            }

            // The champion fade-out plays before that zone's icon, and only when the run was not
            // lost here.
            if (i == ChampionNodeIndex && wasDefeatedHere == false)
            {
                ChampionIcon.GetComponent<SpriteAnim>().Play(ChampionFadeout);
                yield return new WaitForSeconds(ChampionFadeout.length);
            }

            // On defeat, the last zone's icon stays hidden unless ChampionNodeIndex is -1. For
            // example, with 3 zones and index 0, icons 0 and 1 appear, icon 2 stays hidden and the
            // overlay goes at its position.
            if (wasDefeatedHere == false || i != zoneHistory.Count - 1 || ChampionNodeIndex == -1)
            {
                ZoneIcons[i].gameObject.SetActive(true);
                yield return new WaitForSeconds(ZoneAnimationDelay);
            }

            if (i == zoneHistory.Count - 1 && wasDefeatedHere)
            {
                DefeatOverlay.gameObject.SetActive(true);

                Vector3 defeatOverlayPosition = ZoneIcons[i].transform.position;
                defeatOverlayPosition.z -= 2f;

                DefeatOverlay.transform.position = defeatOverlayPosition;
                DefeatOverlay.GetComponent<SpriteAnim>().Play(DefeatOverlayAppearance);

                // Waits for the whole overlay clip before the zone's monster events are sent.
                yield return new WaitForSeconds(DefeatOverlayAppearance.length);
            }

            // Each zone's monster events are sent after its icon and overlay, with a short gap
            // between events.
            foreach (MonsterHistoryEvent monsterEvent in zoneHistory[i].MonsterHistory)
            {
                monsterHistoryDisplay.AddMonsterEvent(monsterEvent);
                yield return new WaitForSeconds(MonsterAnimationDelay);
            }
        }
    }

    public Rect GetBounds()
    {
        // Bounds come from the background sprite's world-space bounds.
        return new Rect(Background.bounds.min, Background.bounds.size);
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
