using TMPro;
using UnityEngine;

/// <summary>
/// Shows the value of a displayed combat variable (a counting trait) with the icon of its skill.
/// </summary>
public class TraitCounter : MonoBehaviour
{
    [Header("References - Self")]
    public SpriteRenderer Icon;
    public TextMeshPro CounterText;

    public CombatVariable Variable { get; private set; }

    public void Show(CombatVariable variable)
    {
        Variable = variable;
        gameObject.SetActive(true);

        Icon.sprite = variable.Skill.GetIcon();
        CounterText.text = variable.Value.ToString();
    }

    public void Hide()
    {
        Variable = null;
        gameObject.SetActive(false);
    }
}
