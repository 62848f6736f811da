/*
 * Holds the colors used for game text and builds rich text color tags from them. The static
 * helpers read colors through Instance, which resolves via GameController, so they only work once
 * that exists. Simple helpers wrap text in one color. ReplaceTextHighlights turns bracket markers
 * inside a text into colored spans. GetHealthText assembles a health and shield line with
 * previewed changes colored.
 */
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The colors of the game's texts and the rich text helpers that apply them.
/// In texts, [text] is shown as information (numbers, names) and {text} as a highlighted keyword.
/// </summary>
public class ColorCodes : MonoBehaviour
{
    public static ColorCodes Instance => GameController.Instance.ColorCodes;

    [Header("Text")]
    public Color ColorInfo = new Color(1f, 0.85f, 0.4f);
    public Color ColorHighlight = new Color(0.55f, 0.85f, 1f);
    public Color ColorSidenote = new Color(0.6f, 0.6f, 0.6f);
    public Color ColorEnhanced = new Color(0.4f, 1f, 0.6f);
    public Color ColorMaverick = new Color(0.85f, 0.5f, 1f);

    [Header("Health")]
    public Color ColorDamage = new Color(1f, 0.35f, 0.3f);
    public Color ColorHeal = new Color(0.4f, 1f, 0.4f);
    public Color ColorShield = new Color(0.6f, 0.8f, 1f);

    [Header("Elements")]
    public Color ColorFire = new Color(1f, 0.45f, 0.25f);
    public Color ColorWater = new Color(0.3f, 0.6f, 1f);
    public Color ColorWind = new Color(0.55f, 0.95f, 0.7f);
    public Color ColorEarth = new Color(0.8f, 0.6f, 0.35f);
    public Color ColorWild = new Color(0.9f, 0.5f, 0.9f);
    public Color ColorNeutral = new Color(0.85f, 0.85f, 0.85f);

    [Header("Misc")]
    public Color ColorUnleashTomeGlow = new Color(1f, 0.75f, 0.3f);
    public Color EquipmentColorCommon = new Color(0.85f, 0.85f, 0.85f);
    public Color EquipmentColorRare = new Color(0.35f, 0.6f, 1f);
    public Color EquipmentColorEpic = new Color(0.75f, 0.4f, 1f);

    /// <summary>
    /// Matches a bracketed span with at least one character and no brackets inside, so "[]" stays
    /// as is and in "[[5]]" only the inner "[5]" is replaced.
    /// </summary>
    private static readonly Regex infoHighlight = new Regex(@"\[([^\[\]]+)\]");
    private static readonly Regex keywordHighlight = new Regex(@"\{([^{}]+)\}");

    #region Formatting

    public static string RGBToHex(Color color)
    {
        // Alpha is not written, so the tag carries six hex digits and the transparency of these
        // colors has no effect on text.
        return ColorUtility.ToHtmlStringRGB(color);
    }

    public static string GetColorFormatingStart(string hexColor)
    {
        return "<color=#" + hexColor + ">";
    }

    public static string GetColorFormatingEnd()
    {
        return "</color>";
    }

    public static string FormatTextColor(string text, Color color)
    {
        return GetColorFormatingStart(RGBToHex(color)) + text + GetColorFormatingEnd();
    }

    public static string InfoText(object text)
    {
        return FormatTextColor(text.ToString(), Instance.ColorInfo);
    }

    public static string Sidenote(string text)
    {
        // Null or empty text yields an empty string, so no empty italic or color tags are
        // produced.
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        return "<i>" + FormatTextColor(text, Instance.ColorSidenote) + "</i>";
    }

    /// <summary>
    /// Replaces [info] and {keyword} markers with colored text.
    /// </summary>
    public static string ReplaceTextHighlights(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        // The opening tags are built once per call, and every match reuses them with the shared
        // closing tag.
        string info = GetColorFormatingStart(RGBToHex(Instance.ColorInfo));
        string highlight = GetColorFormatingStart(RGBToHex(Instance.ColorHighlight));

        // Info markers are replaced first, then keywords. For example, "Deal [5] {Burn}" shows 5
        // in the info color and Burn in the highlight color, with the brackets removed. Unmatched
        // or empty markers stay in the text.
        text = infoHighlight.Replace(text, match => info + match.Groups[1].Value + GetColorFormatingEnd());
        text = keywordHighlight.Replace(text, match => highlight + match.Groups[1].Value + GetColorFormatingEnd());
        return text;
    }

    /// <summary>
    /// The name of the element in its color.
    /// </summary>
    /// <param name="showAetherIcon">Put the sprite of the element's aether in front of the name (for aether costs and gains).</param>
    public static string ElementString(EElement element, bool showAetherIcon = false)
    {
        string name = Loca.GetElementName(element);
        // Returns null, not an empty string, when the element has no localized name.
        if (string.IsNullOrEmpty(name))
            return null;

        string text = FormatTextColor(name, Instance.GetElementColor(element));
        if (showAetherIcon)
        {
            // The sprite name comes from the enum name, e.g. Fire gives Aether_Fire, so a renamed
            // element also needs a matching sprite.
            text = "<sprite name=\"Aether_" + element + "\">" + text;
        }
        return text;
    }

    /// <summary>
    /// The skill's name, colored when the skill is enhanced or a maverick skill.
    /// </summary>
    public static string FormatSkillType(string skillName, SkillInstance instance)
    {
        // Enhanced wins over maverick when both apply; a null instance leaves the name uncolored.
        if (instance != null && instance.IsEnhanced)
            return FormatTextColor(skillName, Instance.ColorEnhanced);

        if (instance != null && instance.Skill != null && instance.Skill.MaverickSkill)
            return FormatTextColor(skillName, Instance.ColorMaverick);

        return skillName;
    }

    /// <summary>
    /// "health/max health" and the shield; previewed changes are shown as the resulting values in the damage or heal color.
    /// </summary>
    public static string GetHealthText(int currentHealth, int maxHealth, int shield, int healthChange = 0, int shieldChange = 0, int maxHealthChange = 0)
    {
        int previewMaxHealth = Mathf.Max(0, maxHealth + maxHealthChange);
        // Health is clamped between 0 and the previewed maximum. For example, 10/20 with a change
        // of -15 shows 0/20, and +15 shows 20/20.
        int previewHealth = Mathf.Clamp(currentHealth + healthChange, 0, previewMaxHealth);
        int previewShield = Mathf.Max(0, shield + shieldChange);

        // Only a changed value is colored: the damage color for a loss, the heal color for a gain.
        // An unchanged value stays plain.
        string health = healthChange == 0 ? previewHealth.ToString() : FormatTextColor(previewHealth.ToString(), healthChange < 0 ? Instance.ColorDamage : Instance.ColorHeal);
        string max = maxHealthChange == 0 ? previewMaxHealth.ToString() : FormatTextColor(previewMaxHealth.ToString(), maxHealthChange < 0 ? Instance.ColorDamage : Instance.ColorHeal);
        string text = health + "/" + max;

        // The shield appears while the result is positive or a change is previewed, so a shield of
        // 3 with a change of -3 shows "+0" in the damage color.
        if (previewShield > 0 || shieldChange != 0)
        {
            string shieldText = "+" + previewShield;
            // An unchanged or growing shield uses the shield color.
            text += Loca.Space + FormatTextColor(shieldText, shieldChange < 0 ? Instance.ColorDamage : Instance.ColorShield);
        }

        return text;
    }

    private Color GetElementColor(EElement element)
    {
        switch (element)
        {
            case EElement.Fire:
                return ColorFire;
            case EElement.Water:
                return ColorWater;
            case EElement.Wind:
                return ColorWind;
            case EElement.Earth:
                return ColorEarth;
            case EElement.Wild:
                return ColorWild;
            default:
                // Any other element gets ColorNeutral.
                return ColorNeutral;
        }
    }

    #endregion
}
