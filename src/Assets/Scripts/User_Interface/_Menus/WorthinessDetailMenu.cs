/*
 * Builds a column of detailed worthiness badges for one monster on Init and destroys them again on
 * Close. One badge is made for each worthiness type with a positive value. IsOpen follows whether
 * UiParent is active in the hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Detailed worthiness view of one monster after combat: one detailed badge per worthiness type the monster earned worthiness for.
/// </summary>
public class WorthinessDetailMenu : MonoBehaviour
{
    [Header("Settings")]
    public float DistanceBetweenBadges = 20f;

    [Header("References - Self")]
    public GameObject UiParent;
    public Transform BadgeContainer;

    [Header("References - Assets")]
    public WorthinessBadgeDetailed BadgePrefab;

    public bool IsOpen => UiParent.activeInHierarchy;

    private readonly List<WorthinessBadgeDetailed> badges = new List<WorthinessBadgeDetailed>();

    private void Awake()
    {
        UiParent.SetActive(false);
    }

    public void Init(Monster monster)
    {
        // Old badges are removed first, so calling Init again doesn't stack duplicates.
        ClearBadges();
        UiParent.SetActive(true);

        foreach (WorthinessType worthinessType in Enum.GetValues(typeof(WorthinessType)))
        {
            // Types with zero or negative worthiness get no badge and leave no gap.
            if (monster.Worthiness.GetWorthinessPerStat(worthinessType) <= 0)
            {
                continue;
            }

            WorthinessBadgeDetailed badge = Instantiate(BadgePrefab, BadgeContainer);
            // Badges stack downwards by count: with the default 20, the third badge sits at y =
            // -40.
            badge.transform.localPosition = Vector3.down * (badges.Count * DistanceBetweenBadges);
            badge.Setup(monster, worthinessType);
            badges.Add(badge);
        }

        Utils.TriggerTweens(gameObject, ETweenTrigger.OpenBackground);
    }

    public void Close()
    {
        ClearBadges();
        UiParent.SetActive(false);

        Utils.TriggerTweens(gameObject, ETweenTrigger.CloseBackground);
    }

    private void ClearBadges()
    {
        foreach (WorthinessBadgeDetailed badge in badges)
        {
            // Skips badges that were already destroyed elsewhere.
            if (badge != null)
            {
                Destroy(badge.gameObject);
            }
        }

        badges.Clear();
    }
}
