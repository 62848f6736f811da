/*
 * A developer cheat menu that lists the boons the exploration controller reports as possible, plus
 * any extra boon prefabs set in the Inspector. A chosen boon that is on the possible list is
 * activated as an aether spring. Anything else, such as one of the extra boons, is activated
 * directly as a boon. After either choice, this menu and the cheat menu close.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheatAetherSpringAddMenu : MonoBehaviour
{
    public MenuList MenuList;
    public List<GameObject> AdditionalBoons;
    
    public bool IsOpen { get; private set; }
    
    private void Start()
    {
        transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        MenuList.OnItemSelected = OnItemSelected;
        MenuList.OnSelectionCancelled = OnSelectionCancelled;
        gameObject.SetActive(false);
    }

    public void Open()
    {
        IsOpen = true;
        ShadeLayer.Instance.Open(gameObject);

        MenuList.Clear(false);
        List<GameObject> possibleBoons = new List<GameObject>();
        possibleBoons.AddRange(ExplorationController.Instance.GetPossibleBoons(true));
        if (AdditionalBoons != null)
        {
            possibleBoons.AddRange(AdditionalBoons);
        }

        foreach (var boonObj in possibleBoons)
        {
            // Each object must carry a Boon component for the list entry to display.
            MenuList.AddDisplayable(boonObj.GetComponent<Boon>());
        }

        MenuList.Open();
    }
    
    public void Close()
    {
        IsOpen = false;
        ShadeLayer.Instance.Close(gameObject);
        MenuList.Close(true);
    }

    private void OnItemSelected(MenuListItem menuItem)
    {
        // Locked first so that no second selection can arrive while the boon is activated.
        MenuList.SetLocked();
        // The possible list is queried again at selection time, and membership decides between the
        // spring path and the direct-boon path.
        if (ExplorationController.Instance.GetPossibleBoons(true).Contains((menuItem.Displayable as Boon).gameObject))
            ExplorationController.Instance.ActivateAetherSpring((menuItem.Displayable as Boon).gameObject);
        else
            ExplorationController.Instance.ActivateBoon((menuItem.Displayable as Boon).gameObject);
        Close();
        UIController.Instance.Cheats.Close();
    }

    private void OnSelectionCancelled()
    {
        Close();
        UIController.Instance.Cheats.ReturnFromSubMenu();
    }
}
