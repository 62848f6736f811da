/*
 * A developer cheat menu that adds aether in combat. It lists one entry per element, named from
 * EElement. Control raises the amount and Alt switches the target between the player and the first
 * enemy. Choosing an entry parses its label back into an element, generates that much aether for
 * the target, refreshes the combat menu and closes the cheat menus.
 */
using Functionality;
using UnityEngine;

public class CheatAetherMenu : MonoBehaviour
{
    public MenuList MenuList;
    public TMPro.TextMeshPro AetherAmount;

    public bool IsOpen { get; private set; }

    public InputActions Input { get; private set; }

    private int amounfOfAetherToAdd;
    private bool isEnemy;
    
    private void Start()
    {
        // Starts at zero scale and inactive. ShadeLayer.Open is relied on to show it.
        transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        MenuList.OnItemSelected = OnItemSelected;
        MenuList.OnSelectionCancelled = OnSelectionCancelled;
        gameObject.SetActive(false);
        Input = new InputActions();
        Input.Main.CheatsUtilityControl.started += _ => InputCheatsUtility();
        Input.Main.CheatsUtilityAlt.started += _ => InputCheatsAlt();
    }

    public void Open()
    {
        IsOpen = true;
        ShadeLayer.Instance.Open(gameObject);

        Input.Enable();
        MenuList.Clear(false);
        // The amount resets to 1 on each open, but the enemy/player choice carries over from the
        // last use.
        amounfOfAetherToAdd = 1;

        UpdateMenuItemText();
        // The element is taken from the index 0 to AetherTypes-1 and named from its EElement name.
        // OnItemSelected depends on these labels matching enum names exactly.
        for (var i = 0; i < Aether.AetherTypes; i++)
        {
            MenuList.AddTextItem(((EElement)i).ToString());
        }

        MenuList.Open();
    }
    
    public void Close()
    {
        IsOpen = false;
        ShadeLayer.Instance.Close(gameObject);
        MenuList.Close(true);
        Input.Disable();
    }

    private void OnItemSelected(MenuListItem menuItem)
    {
        Close();
        // If the label does not parse, no aether is added, but the menus are still refreshed and
        // closed.
        if (System.Enum.TryParse(menuItem.Text.text, out EElement element))
        {
            if (isEnemy)
            {
                CombatController.Instance.EnemyAether.GenerateAether(
                    CombatController.Instance.Enemies[0],
                    new Aether(element, amounfOfAetherToAdd));
            }
            else
            {
                CombatController.Instance.PlayerAether.GenerateAether(
                    CombatController.Instance.Aethermancer,
                    new Aether(element, amounfOfAetherToAdd));
            }
        }

        // Closing and reopening the combat menu redraws it after the aether change.
        UIController.Instance.CombatUI.Menu.Close();
        UIController.Instance.CombatUI.Menu.Open();
        Close();
        UIController.Instance.Cheats.Close();
    }

    private void OnSelectionCancelled()
    {
        Close();
        UIController.Instance.Cheats.ReturnFromSubMenu();
    }
    
    private void InputCheatsUtility()
    {
        amounfOfAetherToAdd++;
        UpdateMenuItemText();
    }

    private void InputCheatsAlt()
    {
        isEnemy = !isEnemy;
        UpdateMenuItemText();
    }

    private void UpdateMenuItemText()
    {
        if (isEnemy)
            AetherAmount.text = string.Format("ENEMY Aether to add: {0} (CTRL: increase, ALT: player aether)", amounfOfAetherToAdd);
        else
            AetherAmount.text = string.Format("Amount of Aether to add: {0} (CTRL: increase, ALT: enemy aether)", amounfOfAetherToAdd);
    }
}
