/*
 * Shows a worthiness badge for one monster stat: a badge sprite chosen by worthiness type, and a
 * border sprite picked from three tiers by the monster's worthiness for that stat. The detailed
 * variant also fills in a title, the stat text and a "+N Worthiness" line.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class WorthinessBadge : MonoBehaviour
{
    public SpriteRenderer WorthinessBadgeSprite;
    public SpriteRenderer WorthinessBackground;

    public int SilverBorder = 3;
    public int GoldBorder = 5;

    public Monster Monster { get; set; }

    public void Setup(Monster monster, WorthinessType worthinessType)
    {
        Monster = monster;
        // First throws when no badge entry matches the type, so every WorthinessType that is shown
        // needs an entry in WorthinessBadges.
        WorthinessBadgeSprite.sprite = GameController.Instance.Prefabs.WorthinessBadges.First(
            badgeInfo => badgeInfo.WorthinessType == worthinessType).WorthinessSprite;
        // The border index is 0 below SilverBorder, 1 below GoldBorder and 2 otherwise; with the
        // defaults of 3 and 5, a worthiness of 4 gives index 1.
        WorthinessBackground.sprite = GameController.Instance.Prefabs.WorthinessBorders[monster.Worthiness.GetWorthinessPerStat(worthinessType) < SilverBorder ? 0
            : monster.Worthiness.GetWorthinessPerStat(worthinessType) < GoldBorder ? 1: 2];
    }
}

public class WorthinessBadgeDetailed : WorthinessBadge
{
    public TextMeshPro Title;
    public TextMeshPro StatNumber;
    public TextMeshPro WorthinessNumber;

    /// <summary>
    /// This hides the base Setup instead of overriding it, so a call made through a WorthinessBadge
    /// reference runs the base version.
    /// </summary>
    public void Setup(Monster monster, WorthinessType worthinessType)
    {
        Monster = monster;
        var badgeInfo = GameController.Instance.Prefabs.WorthinessBadges.First(
            badgeInfo => badgeInfo.WorthinessType == worthinessType);
        WorthinessBadgeSprite.sprite = badgeInfo.WorthinessSprite;
        // The regex inserts a space between a lowercase letter and a following capital, so "AbCd"
        // becomes "Ab Cd".
        Title.text = Regex.Replace(MonsterWorthinessManager.GetWorthinessTypeString(worthinessType), "([a-z])([A-Z])", "$1 $2");
        StatNumber.text = monster.Worthiness.GetStats(worthinessType);
        WorthinessNumber.text = "+" + monster.Worthiness.GetWorthinessPerStat(worthinessType).ToString() + Loca.Space + Loca.TEXT("Worthiness");
        WorthinessBackground.sprite = GameController.Instance.Prefabs.WorthinessBorders[monster.Worthiness.GetWorthinessPerStat(worthinessType) < SilverBorder ? 0
            : monster.Worthiness.GetWorthinessPerStat(worthinessType) < GoldBorder ? 1 : 2];
    }
}
