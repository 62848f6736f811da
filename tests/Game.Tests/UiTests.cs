/*
 * Drives menus and HUDs end to end through the commands a player sends. Each test boots the game
 * and uses helper sequences to reach a state. It then issues inputs through GameHost.Execute and
 * advances frames with EngineHost.Step before asserting on singleton state and on the text lines
 * GameHost.Screen reports. EnterPilgrimsRest has to run before StartRun, because the portal walk
 * expects the player to be standing free in Pilgrim's Rest. Waits that depend on loading use
 * StepUntil with a step cap, and several are followed by an assert on the same condition, so a
 * wait that runs out shows up as a test failure.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The menus and HUDs, opened from their callers by input as a user does.</summary>
    public class UiTests
    {
        /// <summary>First visit of Pilgrim's Rest: choose the starter in the shrine, no nickname, watch the memento popups; then the player walks freely.</summary>
        private static void EnterPilgrimsRest()
        {
            // The first Confirm skips Press and gets a longer 200-step wait, which gives the
            // opening time to bring up the "First Monster" popup that the next Press dismisses.
            GameHost.Execute("Confirm");
            EngineHost.Step(200);
            Press("Confirm");                 // "First Monster" popup
            Press("Confirm");                 // select the starter in the shrine
            Press("Confirm");                 // "Select … as Starter?"
            Press("Navigate 0 -1");           // nickname? → Cancel
            Press("Confirm");
            // The 900-step cap bounds the wait, and the assert below turns a cap that ran out into
            // a failure instead of letting later inputs land in the wrong state.
            EngineHost.StepUntil(() => GameStateManager.Instance.IsExploring, 900);
            Assert.True(GameStateManager.Instance.IsExploring);
        }

        /// <summary>Walks to Pilgrim's Rest's portal, interacts, picks the run's monster in the shrine and waits for the first zone.</summary>
        private static void StartRun()
        {
            // Holding Move up for 50 steps walks the player to the portal, and Release ends the
            // hold before Interact is pressed.
            UnityEngine.InputSystem.InputHost.Hold("Move", Vector2.up);
            EngineHost.Step(50);
            UnityEngine.InputSystem.InputHost.Release("Move");
            Press("Interact");
            Press("Confirm");                 // the shown monster
            Press("Confirm");                 // "Select …?"
            // the player takes control once the loading screen is gone and the spawn animation has played
            EngineHost.StepUntil(() => SceneLoader.Instance.CurrentSceneType == ESceneType.Exploration && !SceneLoader.Instance.IsLoading
                && GameStateManager.Instance.IsExploring && PlayerMovementController.Instance.CanMove, 900);
            Assert.True(PlayerMovementController.Instance.CanMove);
        }

        /// <summary>
        /// Every scripted input in the class goes through here. The fixed 20 steps let the command
        /// take effect before the next input or assertion, and tests that need longer add their own
        /// EngineHost.Step afterwards.
        /// </summary>
        private static void Press(string command)
        {
            GameHost.Execute(command);
            EngineHost.Step(20);
        }

        /// <summary>
        /// Opens the pause menu, which starts on Resume, then presses down stepsDown times and
        /// confirms. The argument is therefore the entry's position counted from zero: 1 is Map, 4
        /// Inventory, 5 Settings, 6 Forfeit Run and 7 Save &amp; Quit in the tests below.
        /// Reordering or inserting an entry shifts every caller.
        /// </summary>
        private static void OpenPauseMenuEntry(int stepsDown)
        {
            Press("OpenMenu");
            // Navigate takes x then y, and a y of -1 moves the selection down one entry.
            for (int i = 0; i < stepsDown; i++)
                Press("Navigate 0 -1");
            Press("Confirm");
        }

        [Fact]
        public void OpenMenuShowsThePauseMenuAndCancelResumes()
        {
            TestGame.Boot();
            EnterPilgrimsRest();

            Press("OpenMenu");
            Assert.True(PauseMenu.Instance.IsOpen);
            // Opening the menu switches the game state to InMenu, and the Cancel below must bring
            // it back to exploring.
            Assert.Equal(GameStateManager.EGameState.InMenu, GameStateManager.Instance.CurrentState);
            Assert.Contains("Pilgrims Rest", GameHost.Screen());
            Assert.Contains("Settings", GameHost.Screen());

            Press("Cancel");
            Assert.False(PauseMenu.Instance.IsOpen);
            Assert.True(GameStateManager.Instance.IsExploring);
            Assert.DoesNotContain("Settings", GameHost.Screen());
        }

        [Fact]
        public void AVolumeChangedInTheSettingsIsThereAfterARestart()
        {
            // A fresh random folder under the temp path serves as persistent data, so the second
            // boot reads only the settings this test saved.
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            EngineHost.PersistentDataPath = folder;
            GameHost.Boot();
            EnterPilgrimsRest();

            OpenPauseMenuEntry(5);            // Settings
            Assert.True(UIController.Instance.SettingsMenu.UiParent.activeSelf);
            Press("RightMonster");
            Press("RightMonster");            // Audio page, Master Volume selected
            Assert.Contains("Master Volume", GameHost.Screen());
            // Left lowers the selected Master Volume by one step, and the screen then shows it at
            // 90 %.
            Press("Navigate -1 0");
            Assert.Contains("90 %", GameHost.Screen());
            Assert.Contains("70 %", GameHost.Screen());   // Music Volume
            Press("Confirm");                 // Master off: Music is disabled
            Press("Navigate 0 -1");
            Press("Navigate 1 0");
            Press("Navigate 1 0");            // right on the disabled Music changes nothing
            Press("Navigate 0 1");
            Press("Confirm");                 // Master on again
            // Music still reads 70 % after Master is turned off and on, which shows that the right
            // presses made while it was disabled did not move it.
            Assert.Contains("70 %", GameHost.Screen());

            Press("Cancel");
            Assert.False(UIController.Instance.SettingsMenu.UiParent.activeSelf);
            Assert.True(PauseMenu.Instance.IsOpen);

            // The same folder is set again before the second Boot so that it loads the settings
            // written during the first.
            EngineHost.PersistentDataPath = folder;
            GameHost.Boot();
            // The 90 % shown on screen is stored as the fraction 0.9, and Assert.Equal compares it
            // to 3 decimal places.
            Assert.Equal(0.9f, AudioController.Instance.MasterVolume, 3);
        }

        [Fact]
        public void InteractInTheShrineInspectsTheShownMonsterAndCancelReturns()
        {
            TestGame.Boot();
            GameHost.Execute("Confirm");
            EngineHost.Step(200);
            Assert.Contains("First Monster", GameHost.Screen());
            Press("Confirm");                 // the popup opens the shrine's starter selection
            Assert.True(UIController.Instance.MonsterShrineMenu.UiParent.activeSelf);
            // The monster is read before Interact so that the info screen can be checked against
            // the same one the selection showed.
            Monster shown = UIController.Instance.MonsterShrineMenu.MonsterSelection.GetSelectedMonster();

            Press("Interact");
            Assert.True(UIController.Instance.MonsterInfo.IsOpen);
            Assert.Contains(shown.GetName(), GameHost.Screen());
            Assert.Contains("Lv" + shown.Level, GameHost.Screen());

            Press("Cancel");
            Assert.False(UIController.Instance.MonsterInfo.IsOpen);
            Assert.True(UIController.Instance.MonsterShrineMenu.UiParent.activeSelf);
        }

        [Fact]
        public void ShowTooltipsOnASkillWhoseDescriptionMarksAKeywordShowsTheKeyword()
        {
            TestGame.Boot();
            GameHost.Execute("Confirm");
            EngineHost.Step(200);
            Press("Confirm");                 // the shrine's starter selection
            Press("Navigate 1 0");
            Press("Navigate 1 0");            // Jotunn
            Press("Interact");                // inspect the shown monster
            Press("Navigate 0 -1");
            Press("Navigate 0 -1");           // its second action (Harden: {Shields} an ally)
            // Checking that the keyword text is absent first proves that it appears only through
            // ShowTooltips and not in the description itself.
            Assert.DoesNotContain(GameHost.Screen(), line => line.Contains("Takes damage before health does"));

            Press("ShowTooltips");
            // Both strings must be on the same screen line, which ties the explanation to the
            // Shield keyword.
            Assert.Contains(GameHost.Screen(), line => line.Contains("Shield") && line.Contains("Takes damage before health does"));
        }

        [Fact]
        public void InGermanTheSettingsLabelsAreGerman()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            OpenPauseMenuEntry(5);            // Settings
            Press("Navigate 0 -1");
            Press("Navigate 0 -1");           // Language
            Press("Confirm");
            Press("Navigate 0 -1");
            Press("Navigate 0 -1");           // Deutsch
            Press("Confirm");

            // The German labels must appear and the English one must be gone, so the language
            // switch re-renders the visible page.
            Assert.Contains("Basis-Intro überspringen", GameHost.Screen());
            Assert.Contains("Spielablauf", GameHost.Screen());
            Assert.DoesNotContain("Skip Base Intro", GameHost.Screen());
        }

        [Fact]
        public void TheInventoryOpensFromThePauseMenuAndCancelReturns()
        {
            TestGame.Boot();
            EnterPilgrimsRest();

            OpenPauseMenuEntry(4);            // Inventory
            // The inventory is tracked as a state layer on GameStateManager. Opening it closes the
            // pause menu, and Cancel removes the layer and reopens the menu.
            Assert.True(GameStateManager.Instance.HasStateLayer(UIController.Instance.InventoryMenu));
            Assert.False(PauseMenu.Instance.IsOpen);

            Press("Cancel");
            Assert.False(GameStateManager.Instance.HasStateLayer(UIController.Instance.InventoryMenu));
            Assert.True(PauseMenu.Instance.IsOpen);
        }

        [Fact]
        public void TheMapOpensFromThePauseMenuInARunAndCancelReturns()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            StartRun();

            OpenPauseMenuEntry(1);            // Map
            Assert.True(UIController.Instance.ExplorationMap.IsOpen);
            Assert.Contains(GameHost.Screen(), line => line.StartsWith("Map - "));
            Assert.Contains(GameHost.Screen(), line => line.Contains("fast travel")); // the map's first opening explains it
            // Up to three Confirms dismiss the tutorial popups, and the loop stops as soon as none
            // is open. If more than three appear, the assert below fails.
            for (int i = 0; i < 3 && TutorialPopupController.Instance.IsOpen; i++)
                Press("Confirm");
            Assert.False(TutorialPopupController.Instance.IsOpen);

            Press("Cancel");
            Assert.False(UIController.Instance.ExplorationMap.IsOpen);
            Assert.True(PauseMenu.Instance.IsOpen);
        }

        [Fact]
        public void ForfeitingARunShowsTheEndOfRunSummaryThenPilgrimsRest()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            StartRun();
            // The name is taken before forfeiting because the end-of-run summary is searched for
            // it afterwards.
            string monster = MonsterManager.Instance.Active[0].GetName();

            OpenPauseMenuEntry(6);            // Forfeit Run → "Are you sure…" popup
            Assert.Contains("Forfeit", GameHost.Screen());
            Press("Confirm");
            EngineHost.StepUntil(() => UIController.Instance.EndOfRunMenu.DefeatBanner.activeSelf, 900);
            // After the defeat banner turns on, 60 more steps let the summary fill in the text the
            // asserts look for.
            EngineHost.Step(60);
            Assert.Contains("Defeat", GameHost.Screen());
            Assert.Contains("Damage Dealt", GameHost.Screen());
            Assert.Contains(monster, GameHost.Screen());     // the biome history plays its zones, which bring in the team's row

            Press("Confirm");
            EngineHost.Step(200);
            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
        }

        [Fact]
        public void SaveAndQuitShowsTheMainMenuWithoutTheHud()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            StartRun();
            string monster = MonsterManager.Instance.Active[0].GetName();
            Assert.Contains(monster, GameHost.Screen());

            OpenPauseMenuEntry(7);            // Save & Quit
            // The null check comes first because MainMenuManager.Instance can be null until the
            // main menu exists.
            EngineHost.StepUntil(() => MainMenuManager.Instance != null && MainMenuManager.Instance.IsMainMenuOpen(), 900);
            Assert.True(MainMenuManager.Instance.IsMainMenuOpen());
            Assert.False(UIController.Instance.ExplorationHUD.IsVisible);
            Assert.DoesNotContain(monster, GameHost.Screen());
            Assert.DoesNotContain("Interact", GameHost.Screen());   // the player's button prompt goes with the HUD
        }

        [Fact]
        public void EquipmentBoughtFromTheMerchantGoesToTheMonsterChosenInTheEquipmentSelection()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            StartRun();
            // Passing true makes Unity's FindObjectOfType include inactive objects. First below
            // throws if no equipment is stocked.
            MerchantInteractable merchant = Object.FindObjectOfType<MerchantInteractable>(true);
            ShopItem equipment = merchant.StockedItems.First(item => item.ItemType == ShopItemType.Equipment);
            InventoryManager.Instance.AddGold(100);
            // The target is 30 units below the merchant. The wait then requires the merchant to be
            // the focused interactable before Interact is pressed, and the ?. makes a null focus
            // compare unequal instead of throwing.
            TestGame.WalkTo(merchant.transform.position + new Vector3(0f, -30f, 0f));
            EngineHost.StepUntil(() => PlayerInteractionController.Instance.GetFocusedInteractable?.gameObject == merchant.gameObject, 120);
            Press("Interact");
            EngineHost.Step(40);
            Press("Confirm");                 // "Show me your wares."
            EngineHost.Step(40);
            // The number of down presses equals the item's index in StockedItems, so this counts
            // on the shop list showing items in that order.
            for (int i = 0; i < merchant.StockedItems.IndexOf(equipment); i++)
                Press("Navigate 0 -1");
            Press("Confirm");
            EngineHost.Step(40);

            MonsterSelectMenu selection = UIController.Instance.MonsterSelectMenu;
            Assert.True(selection.IsOpen);
            Assert.Contains("New Equipment", GameHost.Screen());
            Assert.Contains(equipment.ItemInstance.GetName(), GameHost.Screen());
            Press("Cancel");                  // the bought equipment must go somewhere: Cancel doesn't close
            Assert.True(selection.IsOpen);

            Press("Confirm");                 // the first monster takes it
            EngineHost.Step(40);
            Assert.False(selection.IsOpen);
            // Assert.Same checks that the monster holds the very instance that was bought, not an
            // equal copy.
            Assert.Same(equipment.ItemInstance, MonsterManager.Instance.Active[0].Equipment.Equipment);
            Assert.True(UIController.Instance.MerchantMenu.IsOpen);
        }

        [Fact]
        public void TheHudShowsTheResourcesInExplorationAndTheTeamsHealthInCombat()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            StartRun();

            ExplorationHUD hud = UIController.Instance.ExplorationHUD;
            Assert.True(hud.IsVisible);
            // The HUD texts are compared with the plain ToString of the inventory counts.
            Assert.Equal(InventoryManager.Instance.Gold.ToString(), hud.GoldText.text);
            Assert.Equal(InventoryManager.Instance.MonsterSouls.ToString(), hud.MonsterSoulsText.text);

            // Combat is started directly through GameController instead of walking into an
            // encounter. The wait is capped at 3000 steps until the combat menu list is open.
            GameController.Instance.StartCombat(CombatContent.Encounter(), false, -1);
            EngineHost.StepUntil(() => CombatMenu.Instance != null && CombatMenu.Instance.MenuList.IsOpen, 3000);
            Assert.False(hud.IsVisible);
            Assert.True(UIController.Instance.CombatUI.gameObject.activeInHierarchy);
            Monster first = CombatController.Instance.PlayerMonsters[0];
            // The team's health appears as current/max, for example "45/60" for a monster with 45
            // of 60 health.
            Assert.Contains($"{first.CurrentHealth}/{first.MaxHealth}", GameHost.Screen());
        }

        [Fact]
        public void NavigatingUpFromTheFirstEntryWrapsToTheLastShownOne()
        {
            TestGame.Boot();
            EnterPilgrimsRest();

            Press("OpenMenu");
            MenuList options = PauseMenu.Instance.MenuOptions;
            Assert.Equal("Resume", options.CurrentSelected.Text.text);

            // A y of +1 moves up, so from the first entry the selection wraps to the last entry
            // that is still active.
            Press("Navigate 0 1");            // to the last shown entry (the starter's card; the empty slots' cards are hidden)
            // Filtering on activeSelf skips the hidden cards, so this is the entry the wrap should
            // land on.
            MenuListItem last = options.List.Last(item => item.gameObject.activeSelf);
            Assert.Same(last, options.CurrentSelected);

            // Moving down from the last shown entry wraps back to Resume.
            Press("Navigate 0 -1");
            Assert.Equal("Resume", options.CurrentSelected.Text.text);
        }

        [Fact]
        public void ADisabledEntryIgnoresConfirm()
        {
            TestGame.Boot();
            EnterPilgrimsRest();

            OpenPauseMenuEntry(1);            // Map: no map in Pilgrim's Rest
            // Confirm on the disabled Map entry leaves the selection on it, keeps the pause menu
            // open and opens no map.
            Assert.True(PauseMenu.Instance.MenuOptions.CurrentSelected.IsDisabled);
            Assert.True(PauseMenu.Instance.IsOpen);
            Assert.False(UIController.Instance.ExplorationMap.IsOpen);
        }

        [Fact]
        public void ASelectionListOnTopLocksThePageUntilItIsClosed()
        {
            TestGame.Boot();
            EnterPilgrimsRest();
            OpenPauseMenuEntry(5);            // Settings
            Press("RightMonster");
            Press("RightMonster");
            Press("RightMonster");            // Video page
            Press("Navigate 0 -1");           // Resolution
            Press("Confirm");

            MenuList resolutions = UIController.Instance.SettingsMenu.AvailableResolutionsList;
            // MenuStack keeps its top menu last, so the entry second from the end is the settings
            // page under the resolution list.
            MenuList page = MenuList.MenuStack[MenuList.MenuStack.Count - 2];
            Assert.Same(resolutions, MenuList.MenuStack.Last());
            Assert.True(page.IsLocked);
            // The page index is recorded so the next step can prove that navigation did not reach
            // the locked page.
            int pageIndex = page.CurrentIndex;

            Press("Navigate 0 -1");           // moves in the resolution list only (1280x720, 1920x1080)
            Assert.Equal(pageIndex, page.CurrentIndex);
            // One down press from index 0 in the two-entry resolution list gives 1, and the next
            // press wraps to 0.
            Assert.Equal(1, resolutions.CurrentIndex);
            Press("Navigate 0 -1");           // wraps to 1280x720

            // Confirming applies the resolution, closes the list and unlocks the page, whose label
            // then shows the new value.
            Press("Confirm");
            Assert.Equal(new Vector2Int(1280, 720), ScreenSettingsController.Instance.ScreenResolution);
            Assert.False(resolutions.IsOpen);
            Assert.False(page.IsLocked);
            Assert.Contains("Current: 1280x720", GameHost.Screen());
        }
    }
}
