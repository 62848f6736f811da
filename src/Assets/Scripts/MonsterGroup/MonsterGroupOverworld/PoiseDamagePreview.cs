/*
 * SetPoise adds the high-ground bonus to the given damage and stores the sum as PreviewDamage. It
 * then writes one line per stagger entry, showing its element, its maximum hits and the hits left
 * after that damage.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

// Shows the poise of an overworld monster and how much of it a Void Blitz would break
public class PoiseDamagePreview : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro PoiseText;

    [Header("Settings")]
    public int HighGroundBonusDamage = 1;

    public int PreviewDamage { get; private set; }

    public void SetPoise(List<StaggerDefine> stagger, int damageAmount, bool hasHighGround)
    {
        PreviewDamage = damageAmount + (hasHighGround ? HighGroundBonusDamage : 0);

        StringBuilder text = new StringBuilder();
        foreach (StaggerDefine poise in stagger)
        {
            // Clamped at zero; e.g. MaxHits 3 with 2 damage plus a bonus of 1 shows "3 > 0", and
            // more damage still shows 0 rather than a negative number.
            int remaining = Mathf.Max(0, poise.MaxHits - PreviewDamage);
            if (text.Length > 0)
            {
                text.Append(Loca.NewLine);
            }
            text.Append(poise.Element.ToString()).Append(Loca.Colon).Append(" ").Append(poise.MaxHits).Append(" > ").Append(remaining);
        }
        PoiseText.text = text.ToString();
    }
}
