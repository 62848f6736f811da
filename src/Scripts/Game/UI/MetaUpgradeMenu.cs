/*
 * Runs the upgrade shop opened from an NPC dialogue. Open fills in the title, portrait and
 * currency, builds one item display per upgrade on the current page, and pushes an InMenu state
 * layer; Close undoes all of that and fires the close listeners. The menu list reports hovers,
 * confirms and cancels back through delegates wired in Start, and the page buttons switch pages by
 * rebuilding the whole list. A purchase runs from OnConfirm to the InitiatePurchase popup to
 * CompletePurchase, and the list stays locked until the last popup is dismissed. Open must run
 * before any page or purchase call, because those calls read displayedDialogue.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class MetaUpgradeMenu : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UiParent;
    public SpriteRenderer NpcImage;
    public MenuList UpgradeMenuList;
    public Transform MenuListContainer;
    public TMPro.TextMeshPro CurrencyDisplayText;
    public SpriteRenderer CurrencyDisplayIcon;
    public SpriteRenderer CurrencyDisplayIconShadow;
    public TMPro.TextMeshPro MenuTitle;
    public TMPro.TextMeshPro PageTitle;
    public MenuInputReminder InputReminder;
    public MenuListItem  InputDescriptionProxy;
    public MetaUpgradeDetailView DescriptionView;
    public GameObject DescriptionRoot;

    [Header("References - Assets")]
    public MetaUpgradeItemDisplay ItemDisplayPrefab;
    public Sprite AetherCrystalIcon;
    public Sprite LurkerTeethIcon;

    [Header("Events")]
    public UnityEvent OnClose;

    /// <summary>
    /// Uses activeInHierarchy, so this is also false while UiParent itself is active but one of its
    /// parents is not.
    /// </summary>
    public bool IsOpen => UiParent.activeInHierarchy;

    /// <summary>
    /// Set by Open. Every later refresh reads the title, portrait, currency and the page list from
    /// it.
    /// </summary>
    MetaUpgradeDialogueEventManager displayedDialogue;
    /// <summary>
    /// selectedIndex follows the hovered entry. oldIndex keeps that index across the rebuild after
    /// a purchase, so the cursor can be put back.
    /// </summary>
    int selectedIndex = 0;
    int oldIndex = 0;
    int currentPage = 0;
    /// <summary>
    /// Lets the first hover after Open show its description without playing the hover tween. Later
    /// hovers play it.
    /// </summary>
    bool skippedFirstHover = false;

    void Start()
    {
        // The list drives the menu through these delegates: confirm starts a purchase, cancel
        // closes the menu, and hover updates the description.
        UpgradeMenuList.OnItemSelected = (OnConfirm);
        UpgradeMenuList.OnSelectionCancelled = (OnCancel);
        UpgradeMenuList.OnItemHovered = (SetSelectedItem);


        // Bound to the started phase, so each button press switches the page once, however long it
        // is held.
        UpgradeMenuList.Input.Main.LeftMonster.started += (InputAction.CallbackContext value) => PreviousPage();
        UpgradeMenuList.Input.Main.RightMonster.started += (InputAction.CallbackContext value) => NextPage();

        // The menu starts hidden with an empty list until Open is called.
        ClearMenuList();
        UiParent.SetActive(false);
    }

    public void Open(MetaUpgradeDialogueEventManager dialogue, UnityAction closeCallback)
    {
        UiParent.SetActive(true);
        // The listener is added on each Open and cleared in Close, so a callback fires only for
        // the close that matches its own open.
        if (closeCallback != null)
        {
            OnClose.AddListener(closeCallback);
        }

        displayedDialogue = dialogue;
        // Each open starts on the first page with no carried-over selection or hover state.
        selectedIndex = 0;
        currentPage = 0;
        skippedFirstHover = false;

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");

        MenuTitle.text = Loca.TEXT(displayedDialogue.MetaUpgradeTitle);
        NpcImage.sprite = dialogue.UiSprite;

        // Passing true opens the list with its default selection instead of restoring oldIndex.
        UpdateDisplays(true);
        InputReminder.Show(InputDescriptionProxy);
        // While this layer exists, the state manager calls GameStateManagerCallBackFunction, which
        // turns list selection on or off.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);
    }

    void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        UpgradeMenuList.SetSelecting(isActiveLayer);
    }

    public void Close()
    {
        UiParent.SetActive(false);

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");

        // The list is closed and cleared before the entry objects under the container are
        // destroyed.
        UpgradeMenuList.Close(true, false);
        ClearMenuList();

        GameStateManager.Instance.RemoveStateLayer(this);
        // Listeners fire first and are then removed, so the next Open starts with only its own
        // callback.
        OnClose?.Invoke();
        OnClose.RemoveAllListeners();
    }

    void UpdateDisplays(bool resetSelection)
    {
        SetUpCurrencyDisplay();
        SetupItemDisplays(resetSelection);
    }

    void SetUpCurrencyDisplay()
    {
        // Any other currency shows "0" and leaves the icons as they were.
        switch (displayedDialogue.MetaUpgradeCurrency)
        {
            case ECollectibleLoot.Aether:
                CurrencyDisplayText.text = ProgressManager.Instance.AetherCrystals.ToString();
                CurrencyDisplayIcon.sprite = AetherCrystalIcon;
                CurrencyDisplayIconShadow.sprite = AetherCrystalIcon;
                break;
            case ECollectibleLoot.LurkerTeeth:
                CurrencyDisplayText.text = ProgressManager.Instance.LurkerTeeth.ToString();
                CurrencyDisplayIcon.sprite = LurkerTeethIcon;
                CurrencyDisplayIconShadow.sprite = LurkerTeethIcon;
                break;
            default:
                CurrencyDisplayText.text = "0";
                break;
        }
    }

    void SetupItemDisplays(bool resetSelection)
    {
        // The list is rebuilt from scratch, so each display reflects the current unlock and
        // affordability state.
        ClearMenuList();
        PopulateMenuList();

        // The false path is used after a purchase. It reopens the list, puts the cursor back on
        // oldIndex and turns selection back on.
        if (!resetSelection)
        {
            UpgradeMenuList.Open(false, 0f);
            UpgradeMenuList.SelectByIndex(oldIndex, false);
            UpgradeMenuList.SetSelecting(true);
        }
        else
        {
            UpgradeMenuList.Open(true, 0f);
            selectedIndex = 0;
        }
    }

    void PopulateMenuList()
    {
        // Keeps an out-of-range page index within 0..Count before the page is read.
        if(currentPage < 0 || currentPage >= displayedDialogue.AvailableUpgrades.Count)
        {
            currentPage = Mathf.Clamp(currentPage, 0, displayedDialogue.AvailableUpgrades.Count);
        }

        MetaUpgradeDialogueEventManager.MetaUpgradePageData pageData = displayedDialogue.AvailableUpgrades[currentPage];

        bool hasAnyUpgradeAvailable = false;

        // One display per upgrade on the page. hasAnyUpgradeAvailable becomes true as soon as one
        // of them can be unlocked.
        foreach (MetaUpgrade metaUpgrade in pageData.AvailableUpgrades)
        {
            MetaUpgradeItemDisplay newDisplay = Instantiate(ItemDisplayPrefab, MenuListContainer);
            newDisplay.Initialize(metaUpgrade);
            newDisplay.SetDisabled(metaUpgrade.IsUnlocked());
            UpgradeMenuList.AddMenuItem(newDisplay);
            hasAnyUpgradeAvailable |= metaUpgrade.CanUnlockMetaUpgrade();
        }

        // An empty page produces no hover event, so the description is cleared here instead.
        if(pageData.AvailableUpgrades.Count <= 0)
        {
            DescriptionView.Show(null);
        }

        // The real page title is shown only when at least one upgrade on the page can be unlocked;
        // otherwise it is masked.
        PageTitle.text = hasAnyUpgradeAvailable ? GetPageTitle(pageData) : "?????";
    }

    void ClearMenuList()
    {
        UpgradeMenuList.Clear(true, false);
        foreach(Transform child in MenuListContainer)
        {
            Destroy(child.gameObject);
        }
    }

    string GetPageTitle(MetaUpgradeDialogueEventManager.MetaUpgradePageData pageData)
    {
        if(pageData != null  &&  pageData.UseCustomHeader)
        {
            return Loca.Localize(pageData.CustomHeader);
        }
        else
        {
            // Page numbers are shown from 1. For example, currentPage 1 with 3 pages gives "Page
            // 2/3".
            return Loca.TEXT_FORMAT("Page {0}/{1}", (currentPage + 1).ToString(), displayedDialogue.AvailableUpgrades.Count.ToString());
        }
    }

    #region Input
    void SetSelectedItem(MenuListItem item)
    {
        selectedIndex = UpgradeMenuList.CurrentIndex;
        // The cast holds because every entry added in PopulateMenuList is a
        // MetaUpgradeItemDisplay.
        MetaUpgrade upgrade = ((MetaUpgradeItemDisplay)UpgradeMenuList.CurrentSelected).DisplayedUpgrade;


        DescriptionView.Show(upgrade);
        

        if(!skippedFirstHover)
        {
            skippedFirstHover = true;
        }
        else
        {
            Utils.TriggerTweens(DescriptionRoot, ETweenTrigger.OnHoverStart, false, true);
        }
    }

    void InitiatePurchase(MetaUpgrade upgrade)
    {
        // The list stays locked while the popup is open. Confirming hands over to
        // CompletePurchase, and declining only unlocks the list.
        UpgradeMenuList.SetLocked(true, false);
        PopupController.Instance.Open("", Loca.TEXT_FORMAT("Do you want to unlock {0}?", ColorCodes.InfoText(upgrade.GetName())),
            () =>
            {
                CompletePurchase(upgrade);
            },
            () =>
            {
                UpgradeMenuList.SetLocked(false, false);
            });
    }

    void CompletePurchase(MetaUpgrade upgrade)
    {
        // ProgressManager decides whether the purchase succeeds. Either outcome shows a popup
        // whose dismissal unlocks the list.
        if (ProgressManager.Instance.TryToBuyMetaUpgrade(upgrade))
        {
            Debug.Log("INFO - Unlocked meta upgrade " + upgrade.GetName());
            // The index is saved before UpdateDisplays(false) rebuilds the list, which then
            // reselects that same entry.
            oldIndex = selectedIndex;
            UpdateDisplays(false);
            PopupController.Instance.Open("", Loca.TEXT_FORMAT("Unlocked meta upgrade {0}", ColorCodes.InfoText(upgrade.GetName())), () =>
                {
                    UpgradeMenuList.SetLocked(false, false);
                });
        }
        
        else
        {
            Debug.Log("INFO - Failed to unlock meta upgrade " + upgrade.GetName());
            // Unlike the success popup, the failure message goes in the first popup argument and
            // the second stays empty.
            PopupController.Instance.Open(Loca.TEXT_FORMAT("Failed to unlock meta upgrade {0}", upgrade.GetName()), "", () =>
            {
                UpgradeMenuList.SetLocked(false, false);
            });
        }
    }

    public void PreviousPage()
    {
        // Does nothing while the Main action map is disabled. A press is also ignored while the
        // opposite page button is held.
        if (!UpgradeMenuList.Input.Main.enabled || UpgradeMenuList.Input.Main.RightMonster.IsPressed())
        {
            return;
        }
        currentPage--;
        if (currentPage < 0)
        {
            // Wraps around. With 3 pages, going back from page 0 lands on page 2.
            currentPage = displayedDialogue.AvailableUpgrades.Count - 1;
        }
        UpdateDisplays(true);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_switch");
    }

    public void NextPage()
    {
        if (!UpgradeMenuList.Input.Main.enabled|| UpgradeMenuList.Input.Main.LeftMonster.IsPressed())
        {
            return;
        }
        currentPage++;
        if (currentPage >= displayedDialogue.AvailableUpgrades.Count)
        {
            // Wraps forward. Going past the last page returns to page 0.
            currentPage = 0;
        }
        UpdateDisplays(true);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_switch");
    }

    void OnConfirm(MenuListItem selectedItem)
    {
        if (selectedItem == null)
        {
            return;
        }

        MetaUpgrade selectedUpgrade = ((MetaUpgradeItemDisplay)selectedItem).DisplayedUpgrade;

        if (selectedUpgrade == null)
        {
            return;
        }

        // The upgrade must be both affordable and unlockable. Otherwise only the disabled sound
        // plays and no popup opens.
        if (selectedUpgrade.CanBeAfforded() && selectedUpgrade.CanUnlockMetaUpgrade())
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
            InitiatePurchase(selectedUpgrade);
        }
        else
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_disabled");
            Debug.Log("INFO - Couldn't unlock meta upgrade " + selectedUpgrade.GetName() + ". It might be locked or too expensive.");
        }
    }

    void OnCancel()
    {
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");
        // Closing goes through UIController rather than calling Close here, and no callback is
        // passed.
        UIController.Instance.SetMetaUpgradeMenuVisibility(false, null, null);
    }
    #endregion

}
