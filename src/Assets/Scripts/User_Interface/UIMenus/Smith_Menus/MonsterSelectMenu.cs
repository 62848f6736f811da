/*
 * Lets the player choose one of up to three active monsters, either to receive a new piece of
 * equipment (with an extra Scrap item) or to be replaced at a shrine. Both Open overloads
 * recalculate the active monsters' stats, fill the list through SetUp and push an in-menu game
 * state layer, whose callback toggles list selection and input. Hovering previews the new
 * equipment by equipping it temporarily and then restoring the old piece; selecting commits the
 * choice. Displaced equipment is scrapped for gold after a short timer, and the popup's callback
 * either finishes the equipment flow or removes the replaced monster. While IsOpen is false, Start
 * and Update deactivate the GameObject.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class MonsterSelectMenu : MonoBehaviour
{
    public MenuList MenuList;
    public MenuListItem ScrapMenuItem;
    public List<GameObject> MonsterGOs;
    public UIOpeningAnim OpeningAnim;
    public TextMeshPro Title;
    public TextMeshPro SubTitle;
    public GameObject EquipmentInfoRoot;
    public GameObject MonsterInfoRoot;
    [Header("Equipment Screen References")]
    public EquipmentDisplay CurrentEquipment;
    public EquipmentDisplay NewEquipment;
    [Header("MonsterDisplay Screen References")]
    public MonsterDisplay MonsterToGetDisplay;
    public GameObject Divider;
    public ExplorationMonsterOverviewStatsDisplay ExplorationMonsterOverviewStatsDisplay;
    public MenuInputReminder InputReminder;
    public MenuListItem InputDescriptionProxy;

    public EquipmentInstance NewEquipmentInstance { get; set; }
    public EquipmentInstance EquipmentToBeScrapped { get; set; }
    public ESelectType SelectType { get; set; }
    public bool IsOpen { get; set; }

    /// <summary>
    /// Invoked by Close when callEndDelegate is true, and by FinishEquipmentSelect after a scrap
    /// popup.
    /// </summary>
    private MonsterSelectMethod monsterSelectDelegate;
    /// <summary>
    /// Set only by the shrine overload of Open and invoked, without a null check, when a shrine
    /// selection is cancelled.
    /// </summary>
    private MonsterSelectMethod monsterCancelDelegate;
    private GameObject newEquipmentGO;
    private MonsterDisplay monsterDisplay;
    private Monster selectedMonster;
    private Monster scrapEquipmentMonster;
    private InputActions input;

    private int scrapEquipmentPreLevel;
    private int xpGained;

    private void Awake()
    {
        MenuList.OnItemSelected = OnMenuItemSelected;
        MenuList.OnItemHovered = OnMenuItemHovered;
        MenuList.OnSelectionCancelled = OnMenuItemCancelled;

        input = new InputActions();
        // Interact opens the monster inspector. Input stays disabled until SetUp or the state
        // layer enables it.
        input.Main.Interact.started += _ => OpenMonsterDetails();
        input.Disable();
    }

    private void Start()
    {
        if (!IsOpen)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Close clears IsOpen, and the object then hides itself here on the following frame.
        if (!IsOpen)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Equipment overload. Cancelling is ignored in EquipmentSelect, so no cancel delegate is taken
    /// here.
    /// </summary>
    public void Open(MonsterSelectMethod monsterSelectDelegate, ESelectType selectType, EquipmentInstance equipment)
    {
        NewEquipmentInstance = equipment;
        SelectType = selectType;

        SetMenus(selectType);

        foreach (var item in MonsterManager.Instance.Active)
        {
            if (item != null)
            {
                // Recalculated so that the slot displays show current values before any preview.
                item.Stats.Calculate();
            }
        }

        this.monsterSelectDelegate = monsterSelectDelegate;

        IsOpen = true;
        SetUp();

        OpeningAnim?.Open();

        MenuList.Open();
        MenuList.SetLocked(false);

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);
    }

    /// <summary>
    /// Shrine overload. monsterToAdd must be non-null because its Shift is read immediately.
    /// </summary>
    public void Open(MonsterSelectMethod monsterSelectDelegate, MonsterSelectMethod monsterCancelDelegate, ESelectType selectType, Monster monsterToAdd)
    {
        SelectType = selectType;

        SetMenus(selectType);

        foreach (var item in MonsterManager.Instance.Active)
        {
            if (item != null)
            {
                item.Stats.Calculate();
            }
        }

        this.monsterSelectDelegate = monsterSelectDelegate;
        this.monsterCancelDelegate = monsterCancelDelegate;

        IsOpen = true;

        ExplorationMonsterOverviewStatsDisplay.Init(monsterToAdd, monsterToAdd.Shift);
        SetUp(monsterToAdd);

        OpeningAnim?.Open();

        MenuList.Open();
        MenuList.SetLocked(false);

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);
    }

    public void Close(bool callEndDelegate = true, bool showExplorationHud = true)
    {
        // Makes Close idempotent, so the select delegate runs at most once per opening.
        if (!IsOpen)
        {
            return;
        }

        IsOpen = false;

        OpeningAnim?.Close(false);

        input.Disable();
        MenuList.Close();
        GameStateManager.Instance.RemoveStateLayer(this);

        if (callEndDelegate && monsterSelectDelegate != null)
        {
            monsterSelectDelegate();
        }

        // The exploration HUD is restored unless the gameplay type is CombatPrototype.
        if (showExplorationHud && GameController.Instance.GameplayType != EGameplayType.CombatPrototype)
        {
            UIController.Instance.SetExplorationHUDVisibility(true, false, false);
        }
    }

    public void SetMenus(ESelectType selectType)
    {
        EquipmentInfoRoot.gameObject.SetActive(selectType == ESelectType.EquipmentSelect);
        MonsterInfoRoot.gameObject.SetActive(selectType == ESelectType.ShrineMonsterToReplace);
        Divider.gameObject.SetActive(selectType == ESelectType.ShrineMonsterToReplace);
        ExplorationMonsterOverviewStatsDisplay.gameObject.SetActive(selectType == ESelectType.ShrineMonsterToReplace);
    }

    public enum ESelectType
    {
        EquipmentSelect,
        ShrineMonsterToReplace,
    }

    #region Game State Manager

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        // Selection and input are live only while this layer is the active one.
        MenuList.SetSelecting(isActiveLayer);

        if (isActiveLayer)
        {
            input.Enable();
        }
        else
        {
            input.Disable();
        }
    }

    #endregion

    private void OpenMonsterDetails()
    {
        // The inspector list is the hovered monster followed by the combat player monsters, and it
        // opens at index 0. Either close callback restores this menu.
        List<Monster> monsters = new List<Monster>();
        monsters.AddRange(CombatController.Instance.PlayerMonsters);
        if (selectedMonster != null)
        {
            monsters.Insert(0, selectedMonster);
        }
        UIController.Instance.SetMonsterInfoVisibility(true, monsters, ExplorationMonsterInfoMenu.EMonsterInfoState.LimitedMonsterInfo, 0, (int id) => { OnClosingMonsterInspector(); }, (int id) => { OnClosingMonsterInspector(); }, false, false);
        input.Disable();
        // The object is hidden while IsOpen stays true, so Update does not interfere.
        // OnClosingMonsterInspector reactivates it.
        gameObject.SetActive(false);
        MenuList.Close();
        MenuList.SetLocked(true);
    }

    private void OnClosingMonsterInspector()
    {
        input.Enable();
        gameObject.SetActive(true);
        MenuList.Open();
        MenuList.SetLocked(false);
    }

    private void SetUp(Monster monster = null)
    {
        input.Enable();
        MenuList.Clear();

        InputReminder.Show(InputDescriptionProxy);

        // There are three fixed slots, and MonsterGOs must hold at least three. Slot i is added
        // and shown only when Active has an entry at i. For example, with two active monsters,
        // slots 0 and 1 are added and slot 2 is hidden. Because the list was just cleared, List[i]
        // matches slot i.
        MenuList.MenuItemCount = 0;
        for (int i = 0; i < 3; i++)
        {
            if (i < MonsterManager.Instance.Active.Count)
            {
                MenuList.AddMenuItem(MonsterGOs[i].GetComponent<MenuListItem>());
                MonsterGOs[i].GetComponent<MonsterDisplay>().SetMonster(MonsterManager.Instance.Active[i], MonsterDisplay.EDisplayType.EquipmentSelect);
                MenuList.List[i].SetLocked(false);
                MonsterGOs[i].SetActive(true);
            }
            else
            {
                MonsterGOs[i].SetActive(false);
            }
        }

        EquipmentInfoRoot.SetActive(SelectType == ESelectType.EquipmentSelect);
        ScrapMenuItem.gameObject.SetActive(SelectType == ESelectType.EquipmentSelect);
        
        MonsterInfoRoot.SetActive(SelectType == ESelectType.ShrineMonsterToReplace);

        switch (SelectType)
        {
            case ESelectType.EquipmentSelect:
                Title.text = Loca.TEXT("New Equipment");
                SubTitle.text = string.Empty;

                ScrapMenuItem.Text.text = Loca.TEXT("Scrap");
                // Scrap is added after the monster slots, so it is the last item. With two
                // monsters, its index is 2.
                MenuList.AddMenuItem(ScrapMenuItem);
                break;

            case ESelectType.ShrineMonsterToReplace:
                Title.text = Loca.TEXT("Choose a Monster to replace");
                SubTitle.text = string.Empty;

                // Only the shrine path uses the monster argument. The equipment path passes null
                // through SetUp.
                MonsterToGetDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.MonsterSelect);
                break;

            default:
                break;
        }
    }

    private void OnMenuItemHovered(MenuListItem menuItem)
    {
        if (selectedMonster != null)
        {
            if(monsterDisplay != null)
            {
                monsterDisplay = null;
                selectedMonster = null;
            }
        }

        monsterDisplay = menuItem.GetComponent<MonsterDisplay>();

        // An item without a MonsterDisplay, or a display without a monster, leaves selectedMonster
        // null and skips the preview.
        selectedMonster = monsterDisplay != null ? monsterDisplay.Monster : null;

        if (selectedMonster == null)
        {
            return;
        }

        switch (SelectType)
        {
            case ESelectType.EquipmentSelect:
                // Preview: remember the real equipment and show it, equip the new piece with the
                // flag true, recalculate, and show the new piece. Then restore the saved piece, or
                // unequip if there was none.
                EquipmentInstance equipmentSave = selectedMonster.Equipment.Equipment;

                ShowCurrentEquipment(selectedMonster);
                selectedMonster.Equipment.Equip(NewEquipmentInstance, true);
                selectedMonster.Stats.Calculate();
                ShowNewEquipment();

                if (equipmentSave != null)
                {
                    selectedMonster.Equipment.Equip(equipmentSave, true);
                }
                else
                {
                    selectedMonster.Equipment.Unequip(true);
                }

                break;

            case ESelectType.ShrineMonsterToReplace:

                break;

            default:
                break;
        }

        // Recalculating after the restore leaves the stats matching the monster's real equipment.
        selectedMonster.Stats.Calculate();
    }

    private void OnMenuItemSelected(MenuListItem menuItem)
    {
        if (!IsOpen)
        {
            return;
        }

        // Scrapping from this item targets the new equipment itself, so no monster is changed.
        if (menuItem == ScrapMenuItem)
        {
            MenuList.SetLocked(true);
            MenuList.Close();
            EquipmentToBeScrapped = NewEquipmentInstance;
            Timer.StartTimer(gameObject, 0.1f, ScrapEquipment);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_scrap");
            return;
        }

        // Relies on the slots having been added in Active order, so that the list index equals the
        // monster index.
        selectedMonster = MonsterManager.Instance.Active[MenuList.CurrentIndex];

        switch (SelectType)
        {
            case ESelectType.EquipmentSelect:
                EquipmentInstance equipmentSave = selectedMonster.Equipment.Equipment;

                // Commits with the flag false, unlike the preview.
                selectedMonster.Equipment.Equip(NewEquipmentInstance, false);
                ShowCurrentEquipment(selectedMonster);

                // With nothing displaced, the selection UI is hidden after 0.5 s. Otherwise the
                // displaced piece is scrapped after 0.1 s.
                if (equipmentSave == null)
                {
                    Timer.StartTimer(gameObject, 0.5f, () => { UIController.Instance.SetEquipmentSelectionVisibility(false); });
                }
                else
                {
                    EquipmentToBeScrapped = equipmentSave;
                    Timer.StartTimer(gameObject, 0.1f, ScrapEquipment);
                }
                break;

            case ESelectType.ShrineMonsterToReplace:
                // Confirm runs ReplaceMonster. Cancel unlocks the list, which stays open in shrine
                // mode, so the player can choose again.
                PopupController.Instance.Open(Loca.TEXT("Replace Monster"), Loca.TEXT("Are you sure you want to replace this Monster?"), ReplaceMonster, CancelReplaceMonster, true);
                break;

            default:
                break;
        }

        MenuList.SetLocked(true);
        if (SelectType != ESelectType.ShrineMonsterToReplace)
        {
            MenuList.Close();
        }

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }

    private void ReplaceMonster()
    {
        // The replaced monster's equipment is scrapped first, and the scrap popup then calls
        // RemoveMonsterAndClose. A monster without equipment is removed at once.
        if (selectedMonster.Equipment.Equipment != null)
        {
            EquipmentToBeScrapped = selectedMonster.Equipment.Equipment;
            Timer.StartTimer(gameObject, 0.1f, ScrapEquipment);
        }
        else
        {
            RemoveMonsterAndClose();
        }

        MenuList.Close();
    }

    private void CancelReplaceMonster()
    {
        MenuList.SetLocked(false);
    }

    private void RemoveMonsterAndClose()
    {
        // The index is captured before removal so that the follower update knows which slot
        // changed.
        int monsterIndex = MonsterManager.Instance.Active.IndexOf(selectedMonster);
        MonsterManager.Instance.Active.Remove(selectedMonster);

        MonsterManager.Instance.ReinitializeMonster(selectedMonster, false);

        MonsterManager.Instance.AddMonsterEvent(new MonsterHistoryEvent(MonsterHistoryEventType.Replacement, selectedMonster.ID, selectedMonster.Shift));

        PlayerFollower.Instance.UpdateActiveFollowerMonster(monsterIndex);

        // The select delegate runs, but the HUD is not restored here.
        Close(true, false);
    }

    private void OnMenuItemCancelled()
    {
        // Cancel is ignored during equipment selection. In shrine mode it closes without the
        // select delegate and then runs the cancel delegate.
        if (SelectType != ESelectType.EquipmentSelect)
        {
            Close(false, false);
            monsterCancelDelegate();
        }
    }

    private void ShowCurrentEquipment(Monster monster)
    {
        if (monster != null)
        {
            CurrentEquipment.SetEquipment(monster.Equipment.GetEquipment());
        }
        else
        {
            CurrentEquipment.SetEquipment(null);
        }
    }

    public void ShowNewEquipment()
    {
        NewEquipment.SetEquipment(NewEquipmentInstance);
    }

    private void ScrapEquipment()
    {
        // Gold is added before any popup, so it is granted even if the popup is never confirmed.
        int scrapGoldGain = EquipmentToBeScrapped.Equipment.GetScrapGoldGain();
        InventoryManager.Instance.AddGold(scrapGoldGain);

        if (SelectType != ESelectType.ShrineMonsterToReplace)
        {
            // Equipment mode closes with the HUD but without the delegate. FinishEquipmentSelect
            // runs the delegate after the popup.
            Close(false, true);
        }

        // Selecting a monster that already held A while the new piece is B scraps A and reports
        // "old equipment A". Choosing the Scrap item targets B itself, which falls through to the
        // last branch.
        if (EquipmentToBeScrapped != NewEquipmentInstance && SelectType != ESelectType.ShrineMonsterToReplace)
        {
            PopupController.Instance.Open(Loca.TEXT("Scrap"), Loca.TEXT_FORMAT("Scrapped old equipment {0} to gain {1} Gold.", EquipmentToBeScrapped.GetName(), ColorCodes.InfoText(scrapGoldGain)), FinishEquipmentSelect);
        }
        else if (SelectType == ESelectType.ShrineMonsterToReplace)
        {
            PopupController.Instance.Open(Loca.TEXT("Scrap"), Loca.TEXT_FORMAT("Scrapped {0} to gain {1} Gold.", EquipmentToBeScrapped.GetName(), ColorCodes.InfoText(scrapGoldGain)), RemoveMonsterAndClose);
        }
        else
        {
            PopupController.Instance.Open(Loca.TEXT("Scrap"), Loca.TEXT_FORMAT("Scrapped {0} to gain {1} Gold.", EquipmentToBeScrapped.GetName(), ColorCodes.InfoText(scrapGoldGain)), FinishEquipmentSelect);
        }
    }

    private void FinishEquipmentSelect()
    {
        GameStateManager.Instance.RemoveStateLayer(this);
        // Close ran with callEndDelegate false, so the select delegate runs here from the popup's
        // callback.
        monsterSelectDelegate?.Invoke();
        
        if (GameController.Instance.GameplayType != EGameplayType.CombatPrototype)
        {
            UIController.Instance.SetExplorationHUDVisibility(true, false, false);
        }
    }

    public delegate void MonsterSelectMethod();
}
