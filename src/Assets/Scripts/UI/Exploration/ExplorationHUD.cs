using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// HUD shown while exploring: resources, active boons, the monsters of the team,
/// the collected loot of the zone and the hint for a nearby secret room.
/// Shown and hidden through <see cref="UIController.SetExplorationHUDVisibility"/>.
/// </summary>
public class ExplorationHUD : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject HUDRoot;
    public TextMeshPro GoldText;
    public TextMeshPro MonsterSoulsText;
    public TextMeshPro AetherCrystalsText;
    public TextMeshPro LurkerTeethText;
    public TextMeshPro BoonText;
    public List<ExplorationMonsterOverview> MonsterDisplays;
    public GameObject LootCollectionInfo;
    public TextMeshPro LootCollectionText;
    public GameObject SecretRoomIndicator;

    /// <summary>
    /// Awake sets Instance. OnDestroy clears it only while it still points here, so destroying an
    /// older HUD never wipes a newer one's registration.
    /// </summary>
    public static ExplorationHUD Instance { get; private set; }

    public bool IsVisible => HUDRoot.activeSelf;

    private void Awake()
    {
        Instance = this;

        // The HUD starts hidden, so the first SetVisible(true) gets past the unchanged-state check
        // and runs the refresh and open tween.
        HUDRoot.SetActive(false);
        LootCollectionInfo.SetActive(false);
        SecretRoomIndicator.SetActive(false);
    }

    private void Update()
    {
        // Values set without a refresh (a new run's start setup in InventoryManager.InitPlayerStartSetup) show while the HUD is up
        if (HUDRoot.activeSelf)
        {
            UpdateRessourcesText();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <param name="instant">Skips the opening and closing tweens</param>
    public void SetVisible(bool visible, bool instant)
    {
        // A call that leaves visibility unchanged returns here, so it replays no tween and does no
        // refresh.
        if (visible == HUDRoot.activeSelf)
        {
            return;
        }

        HUDRoot.SetActive(visible);

        if (visible)
        {
            UpdateRessourcesText();
            UpdateBoonText();
            UpdateMonsterDisplays();
            Utils.TriggerTweens(gameObject, ETweenTrigger.OpenBackground, instant);
        }
        else
        {
            Utils.TriggerTweens(gameObject, ETweenTrigger.CloseBackground, instant);
        }
    }

    public void UpdateRessourcesText()
    {
        // Gold and souls are refreshed only while a PlayerController exists. Otherwise they keep
        // their last shown values.
        if (PlayerController.Instance != null)
        {
            GoldText.text = InventoryManager.Instance.Gold.ToString();
            MonsterSoulsText.text = InventoryManager.Instance.MonsterSouls.ToString();
        }

        if (ProgressManager.Instance != null)
        {
            AetherCrystalsText.text = ProgressManager.Instance.AetherCrystals.ToString();
            LurkerTeethText.text = ProgressManager.Instance.LurkerTeeth.ToString();
        }
    }

    public void UpdateBoonText()
    {
        List<string> boonNames = new List<string>();

        if (ExplorationController.Instance != null && ExplorationController.Instance.ActiveBoons != null)
        {
            foreach (Boon boon in ExplorationController.Instance.ActiveBoons)
            {
                boonNames.Add(boon.GetName());
            }
        }

        // Each boon gets one line; with two active boons the text is two lines. With no controller
        // or no boons the text is cleared.
        BoonText.text = string.Join("\n", boonNames);
    }

    public void UpdateMonsterDisplays()
    {
        // Slot i shows Active[i]. Extra slots and null entries hide, and monsters beyond the slot
        // count are not shown. Without a MonsterManager every slot hides.
        List<Monster> activeMonsters = MonsterManager.Instance != null ? MonsterManager.Instance.Active : new List<Monster>();

        for (int i = 0; i < MonsterDisplays.Count; i++)
        {
            if (i < activeMonsters.Count && activeMonsters[i] != null)
            {
                MonsterDisplays[i].Show(activeMonsters[i]);
            }
            else
            {
                MonsterDisplays[i].Hide();
            }
        }
    }

    /// <summary>
    /// Shows how much of the loot of the zone was collected (while a follower with the map reveal ability is active).
    /// </summary>
    public void SetLootCollectionInfo(bool active)
    {
        LootCollectionInfo.SetActive(active);

        if (active)
        {
            UpdateLootCollectionInfo();
        }
    }

    public void UpdateLootCollectionInfo()
    {
        // Without a LevelGenerator the text keeps its last value.
        if (LevelGenerator.Instance == null)
        {
            return;
        }

        PropGenerator propGenerator = LevelGenerator.Instance.PropGenerator;
        // For example, 3 of 10 drops collected gives "Loot 3/10".
        LootCollectionText.text = Loca.TEXT_FORMAT("Loot {0}/{1}", propGenerator.GetCollectedLootDropCount(), propGenerator.GetTotalLootDropCount());
    }

    public void SetSecretRoomIndicator(bool active)
    {
        SecretRoomIndicator.SetActive(active);
    }
}
