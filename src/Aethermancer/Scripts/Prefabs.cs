/*
 * A scene-assigned registry of prefabs, sprites and data lists that other code reaches through
 * GameController's Prefabs reference. On Start it turns the serialized per-controller button
 * sprite lists into lookup dictionaries and gathers the summon actions of monster types not
 * excluded from lists. The remaining methods draw random buffs or debuffs from the two core pools,
 * map an element to its void blitz action and look up a dialogue character by ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class Prefabs : MonoBehaviour
{
    [Header("General Information")]
    public GameObject SelectionVisual;
    public GameObject TargetVisual;
    public GameObject MonsterShadow;
    public GameObject EnemyMonsterHUD;
    public GameObject PlayerMonsterHealthBar;
    public GameObject TargetDummy;
    public GameObject SummonEssenceDisplay;

    [Header("Display Numbers")]
    public GameObject NumberDamage;
    public GameObject NumberDamageCritical;
    public GameObject NumberHeal;
    public GameObject NumberHealCritical;
    public GameObject NumberShield;
    public GameObject NumberMana;
    public GameObject NumberText;
    public GameObject NumberCorruption;
    public GameObject NumberCleanseCorruption;
    public GameObject NumberBuff;
    public GameObject NumberDebuff;

    [Header("Default Actions")]
    public GameObject DefaultAttack;
    public GameObject PotionAction;
    public GameObject ResetPoiseAction;
    public GameObject ResetPoiseActionCasual;
    public GameObject VoidBlitzNeutral;
    public GameObject VoidBlitzWater;
    public GameObject VoidBlitzFire;
    public GameObject VoidBlitzWind;
    public GameObject VoidBlitzEarth;

    [Header("Core Buffs and Debuffs")]
    public List<Buff> AllBuffs;
    public List<Buff> AllDebuffs;

    [Header("All Buffs and Debuffs")]
    public GameObject PowerBuff;
    public GameObject AgeBuff;
    public GameObject BarrierBuff;
    public GameObject SidekickBuff;
    public GameObject RegenerationBuff;
    public GameObject RedirectBuff;
    public GameObject CookingBuff;
    public GameObject DodgeBuff;
    public GameObject ForceBuff;
    public GameObject BurnDebuff;
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the older field name into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("FrostbiteDebuff")]
    public GameObject ArmorBreakDebuff;
    [FormerlySerializedAs("PosionDebuff")]
    public GameObject PoisonDebuff;
    public GameObject BleedDebuff;
    public GameObject WeaknessDebuff;
    public GameObject TerrorDebuff;
    public Buff AfflictionDebuff;

    [Header("Monster Types")]
    public GameObject AfflictionType;

    [Header("VFX")]
    public GameObject VFXStagger;
    public GameObject VFXPlayerSpotted;
    public GameObject VFXMonsterTrigger;
    public GameObject VFXHeal;
    public GameObject VFXShield;
    public GameObject VFXRetaliateStart;
    public GameObject VFXRetaliate;
    public GameObject VFXShiftedMonster;
    public List<GameObject> VFXRemovePoise;

    [Header("Sprites")]
    public Sprite KeyboardButton;
    /// <summary>
    /// Kept as serialized lists because Unity does not serialize dictionaries. Start converts them
    /// into the public dictionaries below.
    /// </summary>
    [SerializeField] private List<ButtonSprite> xBoxButtons;
    [SerializeField] private List<ButtonSprite> dualShockButtons;
    [SerializeField] private List<ButtonSprite> switchButtons;
    public Sprite TraitTriggerFallback;
    [Space]
    public List<WorthinessBadgeInfo> WorthinessBadges;
    public List<Sprite> WorthinessBorders;

    [Header("Sprites - Aether Costs")]
    public List<Sprite> ElementIcons;
    public List<Sprite> ElementIconsSmall;
    public List<Sprite> ElementIconsSmallEmpty;
    public List<Sprite> ElementIconsSmallFilled;

    [Header("Sprites - Big Aether Icons")]
    public List<Sprite> ElementBackgroundBig;
    public List<Sprite> ElementBorder3;
    public List<Sprite> ElementDetails;

    [Header("Perks")]
    public GameObject PerkDamage;
    public List<PerkInfos> InteractableEventPerks;
    public List<PerkInfos> ElementalAffinityPerks;
    public GameObject SummonActionPerk;

    [Header("Overworld")]
    public List<TilemapLevelBiome> LevelBiomes;
    public List<GameObject> SmallEvents;
    public List<DialogueCharacter> DialogueCharacters;

    [Header("Misc")]
    public GameObject AethermancerMonster;
    public GameObject MonsterTriggerView;

    /// <summary>
    /// Null until Start has run, so reading them from another component's Awake gives null.
    /// </summary>
    public Dictionary<EButtonType, Sprite> XBoxButtons;
    public Dictionary<EButtonType, Sprite> DualShockButtons;
    public Dictionary<EButtonType, Sprite> SwitchButtons;

    public static Prefabs Instance { get { return GameController.Instance.Prefabs; } }

    /// <summary>
    /// Built in Start; it also stays null until then.
    /// </summary>
    public List<BaseAction> SummonSpells { get; set; }

    private void Start()
    {
        SummonSpells = new List<BaseAction>();
        XBoxButtons = ConvertButtonSprites(xBoxButtons);
        DualShockButtons = ConvertButtonSprites(dualShockButtons);
        SwitchButtons = ConvertButtonSprites(switchButtons);
        SetupSummonSpells(GameController.Instance.MonsterTypes);
    }

    private void SetupSummonSpells(List<MonsterType> monsterType)
    {
        foreach (MonsterType type in monsterType)
        {
            // Monster types flagged DontUseForLists contribute no summon spells.
            if (type.DontUseForLists)
                continue;

            foreach (BaseAction action in type.Actions)
            {
                // An action counts as a summon when its GameObject has an ActionSummon component.
                // The Contains check keeps an action shared by several types to one entry.
                if (action.GetComponent<ActionSummon>() != null && !SummonSpells.Contains(action))
                    SummonSpells.Add(action);
            }
        }
    }

    private Dictionary<EButtonType, Sprite> ConvertButtonSprites(List<ButtonSprite> buttonSprites)
    {
        Dictionary<EButtonType, Sprite> result = new Dictionary<EButtonType, Sprite>();
        foreach (ButtonSprite buttonSprite in buttonSprites)
        {
            // TryAdd keeps the first sprite for each button type and silently skips later
            // duplicates.
            result.TryAdd(buttonSprite.Type, buttonSprite.Icon);
        }
        return result;
    }

    public Buff GetRandomBuff(EBuffType buffType)
    {
        // The integer Random.Range excludes its maximum, so the index runs from 0 to Count-1. An
        // empty pool makes the index access throw.
        if (buffType == EBuffType.Debuff)
            return AllDebuffs[Random.Range(0, AllDebuffs.Count)];

        if (buffType == EBuffType.Buff)
            return AllBuffs[Random.Range(0, AllBuffs.Count)];

        // Any buff type other than Debuff or Buff returns null.
        return null;
    }

    public List<Buff> GetRandomBuffs(int amount, bool getDebuff = false)
    {
        List<Buff> buffs = new List<Buff>();

        // When more are requested than exist, the pool list itself is returned as is rather than a
        // new list.
        if (amount > (getDebuff ? AllDebuffs.Count : AllBuffs.Count))
        {
            Debug.Log("WARNING - You try to get more different Buffs or Debuffs than exist - Returning maximum amount of Different Buffs or Debuffs");
            return getDebuff ? AllDebuffs : AllBuffs;
        }

        // Draws at random and rejects repeats until amount distinct entries are collected. An
        // amount of 0 or less returns an empty list.
        while (buffs.Count < amount)
        {
            Buff buff = getDebuff ? AllDebuffs[Random.Range(0, AllDebuffs.Count)] : AllBuffs[Random.Range(0, AllBuffs.Count)];
            if (!buffs.Contains(buff))
                buffs.Add(buff);
        }

        return buffs;
    }

    public List<Buff> GetRandomBuffs(int amount, EBuffType buffType)
    {
        // Every type except Debuff, including ones GetRandomBuff would answer with null, draws
        // from the buff pool here.
        return GetRandomBuffs(amount, buffType == EBuffType.Debuff);
    }

    public GameObject GetVoidBlitzAction(EElement element)
    {
        // Any element without its own case, neutral included, falls through to VoidBlitzNeutral.
        if (element == EElement.Water)
            return VoidBlitzWater;
        if (element == EElement.Fire)
            return VoidBlitzFire;
        if (element == EElement.Earth)
            return VoidBlitzEarth;
        if (element == EElement.Wind)
            return VoidBlitzWind;

        return VoidBlitzNeutral;
    }

    public DialogueCharacter GetDialogueCharacterByID(int id)
    {
        // Exactly one match is required. Zero or several matches log an error and return null.
        List<DialogueCharacter> characters = DialogueCharacters.Where(x => x.CharacterID == id).ToList();

        if (characters.Count == 1)
            return characters.First();

        if (characters.Count == 0)
            Debug.LogError("Issue finding dialogue character: No characters found with ID " + id);
        else
            Debug.LogError("Issue finding dialogue character: Multiple characters found");

        return null;
    }

    /// <summary>
    /// Pairs a worthiness type with its badge sprite so the pairing can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public struct WorthinessBadgeInfo
    {
        public WorthinessType WorthinessType;
        public Sprite WorthinessSprite;
    }
}
