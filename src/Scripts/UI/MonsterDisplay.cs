/*
 * Fills a monster card according to the display mode. Equipment mode shows the held equipment in
 * place of the level and trait. Monster-select mode shows the signature trait and, for non-prefab
 * monsters, a level. BaseInfo shows only the name and sprite. A null monster leaves the card
 * showing a localized "None" with no sprite.
 */
using TMPro;
using UnityEngine;

public class MonsterDisplay : MonoBehaviour
{
    public TextMeshPro MonsterName;
    public TextMeshPro MonsterLevel;
    public TextMeshPro TraitName;
    public MonsterUISprite MonsterSpriteUI;
    public SpriteRenderer TraitIcon;
    public SpriteRenderer EquipmentIcon;
    public SpriteRenderer EquipmentBorder;
    public TextMeshPro EquipmentName;
    public GameObject EquipmentRoot;
    public GameObject TraitRoot;
    
    public Monster Monster { get; set; }

    public EDisplayType DisplayType { get; set; }

    public void SetMonster(Monster monster, EDisplayType displayType)
    {
        DisplayType = displayType;
        
        // The null case only sets the name and clears the sprite; every other element keeps its
        // earlier state.
        if (monster == null)
        {
            MonsterName.text = Loca.TEXT("None");
            Monster = null;

            MonsterSpriteUI.SetMonster(null);
            return;
        }

        Monster = monster;
        gameObject.SetActive(true);
        
        
        // Equipment mode hides the level and trait; the icon and name appear only when the monster
        // holds equipment.
        if (DisplayType == EDisplayType.EquipmentSelect)
        {
            var equipment = monster.Equipment.GetEquipment();
            MonsterLevel.gameObject.SetActive(false);
            TraitRoot.gameObject.SetActive(false);
            
            EquipmentRoot.gameObject.SetActive(true);
            //We basically want EquipmentRoot.SetActive(monster.Equipment.GetEquipment() != null)
            EquipmentIcon.gameObject.SetActive(equipment != null);
            EquipmentName.gameObject.SetActive(equipment != null);
            if (monster.Equipment.GetEquipment() != null)
            {
                EquipmentIcon.sprite = equipment.GetIcon();
                EquipmentName.text = equipment.GetName();
            }
        }
        else if (DisplayType == EDisplayType.MonsterSelect)
        {
            TraitRoot.gameObject.SetActive(true);
            // The trait icon and name both come from the signature trait for EMonsterShift.Auto.
            TraitIcon.sprite = monster.gameObject.GetComponent<SkillManager>()
                .GetSignatureTrait(EMonsterShift.Auto).GetComponent<Trait>().GetIcon();
            TraitName.text = monster.gameObject.GetComponent<SkillManager>()
                .GetSignatureTrait(EMonsterShift.Auto).GetComponent<Trait>().GetName();
            // No level is shown for prefab monsters.
            if (Utils.IsPrefab(monster.gameObject))
            {
                MonsterLevel.gameObject.SetActive(false);
            }
            else
            {
                MonsterLevel.gameObject.SetActive(true);
                // The level is derived with GetLevelFromXp from the XP that MonsterManager gives a
                // new monster.
                MonsterLevel.text = Loca.TEXT_FORMAT("Lv. {0}", 
                    MonsterLevelManager.GetLevelFromXp(MonsterManager.Instance.GetXpForNewMonster(), 0));
            }
        }

        // The name and sprite are set in every mode once the monster is non-null.
        MonsterName.gameObject.SetActive(true);
        MonsterName.text = monster.GetName();
        MonsterSpriteUI.gameObject.SetActive(true);
        MonsterSpriteUI.SetMonster(monster);
        bool isPrefab = Utils.IsPrefab(monster.gameObject);
    }

    public enum EDisplayType
    {
        MonsterSelect,
        EquipmentSelect,
        BaseInfo,
    }
}
