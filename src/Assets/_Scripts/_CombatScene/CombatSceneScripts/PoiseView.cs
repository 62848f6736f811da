/*
 * Shows an enemy monster's first stagger element as an icon, together with its current poise
 * number. Player monsters get the view deactivated in Init, and UpdateStagger leaves their text
 * alone.
 */
using TMPro;
using UnityEngine;
public class PoiseView : MonoBehaviour
{
    public SpriteRenderer Sprite;
    public TextMeshPro Number;

    public Monster Monster { get; set; }
    
    public bool IsVisible { get; set; }
    public void Init(Monster monster) 
    {
        if (monster.BelongsToPlayer)
        {
            gameObject.SetActive(false);
        }
        Monster = monster;
        // ElementIcons is indexed by the element's enum value, and Stagger must have at least one
        // entry.
        Sprite.sprite = Prefabs.Instance.ElementIcons[(int) monster.SkillManager.Stagger[0].Element];
    }

    public void UpdateStagger()
    {
        if (Monster != null&& !Monster.BelongsToPlayer)
        {
            Number.text = Monster.SkillManager.Stagger[0].CurrentPoise.ToString();
        }    
    }
}
