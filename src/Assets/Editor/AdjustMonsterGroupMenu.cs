/*
 * Lets a level designer edit a monster group's encounter: the three enemy slots and the encounter
 * type. Open copies the group's enemy prefabs into a three-slot Monster array and shows it. The
 * slot items and the encounter-type item each open a sub-list that locks the group list until a
 * pick or a cancel unlocks it. Picks write into both the array and the group's encounter data, and
 * Close rebuilds the enemy list from the array and hands the data back to the group. Start must
 * run before Open because it wires the list callbacks and caches the three displays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdjustMonsterGroupMenu : MonoBehaviour
{
    [Header("Group Overview")]
    public MenuList GroupList;
    [Space]
    public MenuListItem TopMonsterItem;
    public MenuListItem CenterMonsterItem;
    public MenuListItem BottomMonsterItem;
    public MenuListItem EncounterTypeItem;

    [Header("Monster Selection")]
    public MenuList MonsterList;
    public MenuListItem MonsterItemPrefab;

    [Header("Encounter Type Selection")]
    public MenuList EncounterTypeList;

    /// <summary>
    /// Cached in Start from the three slot items; UpdateMonsterDisplays maps slot 0, 1 and 2 to
    /// top, center and bottom.
    /// </summary>
    MonsterDisplay topMonsterDisplay;
    MonsterDisplay centerMonsterDisplay;
    MonsterDisplay bottomMonsterDisplay;
    public bool IsOpen { get; private set; }
    MonsterGroup group;
    /// <summary>
    /// Holds exactly three entries after Open, with null for an empty slot; Close turns it back
    /// into the group's enemy list.
    /// </summary>
    Monster[] groupMonsters;

    /// <summary>
    /// Slot chosen in OpenMonsterSelection, read back by OnMonsterSelected to know which slot to
    /// overwrite.
    /// </summary>
    int selectedIndex;

    void Start()
    {
        GroupList.OnSelectionCancelled = OnSelectionCancelled;

        MonsterList.OnItemSelected = OnMonsterSelected;
        MonsterList.OnSelectionCancelled = OnMonsterSelectionCancelled;
        EncounterTypeList.OnItemSelected = OnEncounterTypeSelected;
        EncounterTypeList.OnSelectionCancelled = CloseEncounterTypeSelection;

        topMonsterDisplay = TopMonsterItem.GetComponent<MonsterDisplay>();
        centerMonsterDisplay = CenterMonsterItem.GetComponent<MonsterDisplay>();
        bottomMonsterDisplay = BottomMonsterItem.GetComponent<MonsterDisplay>();

        // Deactivates itself once the wiring is done, so the menu stays hidden until Open is
        // called.
        gameObject.SetActive(false);
    }

    public void Open(MonsterGroup group)
    {
        IsOpen = true;
        ShadeLayer.Instance.Open(gameObject, -1);
        this.group = group;

        groupMonsters = new Monster[3];
        for (int i = 0; i < 3; ++i) // only 3 monster slots per group
        {


            Monster newMonster = null;
            // The enemy list may be shorter than three or hold nulls, so a list of two leaves slot
            // 2 empty.
            if (group.EncounterData.Enemies.Count > i && group.EncounterData.Enemies[i] != null)
            {
                newMonster = group.EncounterData.Enemies[i].GetComponent<Monster>();
            }
            groupMonsters[i] = newMonster;
        }

        UpdateMonsterDisplays();
        EncounterTypeItem.SetText("Encounter Type: " + group.EncounterData.EncounterType.ToString());

        GroupList.Open(true);
    }

    public void Close()
    {
        IsOpen = false;

        // Nulls are kept so every slot keeps its position, e.g. slots [A, null, B] become [A,
        // null, B] game objects rather than a packed list of two.
        List<GameObject> newEnemies = new List<GameObject>();
        foreach (Monster monster in groupMonsters)
        {
            if (monster == null)
            {
                newEnemies.Add(null);
            }
            else
            {
                newEnemies.Add(monster.gameObject);
                monster.gameObject.SetActive(true);
            }
        }
        group.gameObject.SetActive(true);
        group.EncounterData.Enemies = newEnemies;
        // The edited data goes back through AssignEncounterData together with the level
        // generator's map and the generator itself.
        group.AssignEncounterData(group.EncounterData, LevelGenerator.Instance.Map, LevelGenerator.Instance);

        ShadeLayer.Instance.Close(gameObject, -1f);
        GroupList.Close();
        // Releases the lock on the cheats menu list now that this menu is gone.
        UIController.Instance.Cheats.MenuList.SetLocked(false);
    }

    void UpdateMonsterDisplays()
    {
        for (int i = 0; i < 3; ++i)
        {
            Monster monster = null;
            // A monster with an ID of zero or below is shown as an empty slot, the same as null.
            if (groupMonsters[i] != null && groupMonsters[i].ID > 0)
            {
                monster = groupMonsters[i];
            }


            switch (i)
            {
                case 0:
                    topMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
                    break;
                case 1:
                    centerMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
                    break;
                case 2:
                    bottomMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
                    break;
            }
        }
    }

    void OnSelectionCancelled()
    {
        Close();
    }

    public void OpenMonsterSelection(int index)
    {
        selectedIndex = index;
        GroupList.SetLocked(true);

        // The monster list is built only the first time and reused afterwards; its first entry
        // carries a null monster and acts as the choice that clears a slot.
        if (MonsterList.List.Count == 0)
        {
            MenuListItem noneItem = Instantiate(MonsterItemPrefab, MonsterList.gameObject.transform);
            noneItem.GetComponent<MonsterDisplay>().SetMonster(null, MonsterDisplay.EDisplayType.BaseInfo);
            MonsterList.AddMenuItem(noneItem);

            for (int i = 0; i < GameController.Instance.MonsterList.Count; ++i)
            {
                Monster monster = GameController.Instance.MonsterList[i].GetComponent<Monster>();
                MenuListItem item = Instantiate(MonsterItemPrefab, MonsterList.gameObject.transform);
                item.GetComponent<MonsterDisplay>().SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
                MonsterList.AddMenuItem(item);
            }
        }


        MonsterList.Open();
        ShadeLayer.Instance.Open(MonsterList.gameObject, -1f);
    }

    void OnMonsterSelected(MenuListItem item)
    {
        Monster monster = item.GetComponent<MonsterDisplay>().Monster;
        // Pads the enemy list with nulls until the slot index is valid, e.g. a list of one and
        // slot 2 gains two nulls.
        while (group.EncounterData.Enemies.Count <= selectedIndex)
        {
            group.EncounterData.Enemies.Add(null);
        }
        if (monster != null)
        {
            group.EncounterData.Enemies[selectedIndex] = monster.gameObject;
            groupMonsters[selectedIndex] = monster;
        }
        else
        {
            group.EncounterData.Enemies[selectedIndex] = null;
            groupMonsters[selectedIndex] = null;
        }

        UpdateMonsterDisplays();

        MonsterList.Close();
        ShadeLayer.Instance.Close(MonsterList.gameObject, -1f);
        GroupList.SetLocked(false);
    }

    void OnMonsterSelectionCancelled()
    {
        MonsterList.Close();
        ShadeLayer.Instance.Close(MonsterList.gameObject, -1f);
        GroupList.SetLocked(false);
    }

    public void OpenEncounterTypeSelection()
    {
        GroupList.SetLocked(true);

        if (EncounterTypeList.List.Count == 0)
        {
            // Adds one text item per enum value in declaration order, which
            // OnEncounterTypeSelected relies on to map a list index back to a value.
            foreach (MonsterEncounter.EEncounterType encounterType in System.Enum.GetValues(typeof(MonsterEncounter.EEncounterType)).Cast<MonsterEncounter.EEncounterType>().ToArray())
            {
                EncounterTypeList.AddTextItem(encounterType.ToString());
            }
        }

        EncounterTypeList.Open();
        ShadeLayer.Instance.Open(EncounterTypeList.gameObject, -1f);
    }

    void CloseEncounterTypeSelection()
    {
        EncounterTypeList.Close();
        ShadeLayer.Instance.Close(EncounterTypeList.gameObject, -1f);
        GroupList.SetLocked(false);
    }

    void OnEncounterTypeSelected(MenuListItem item)
    {
        // The cast treats the list position as the enum's numeric value, which holds when the
        // values run from zero without gaps.
        int index = EncounterTypeList.CurrentIndex;

        group.EncounterData.EncounterType = (MonsterEncounter.EEncounterType)index;
        EncounterTypeItem.SetText("Encounter Type: " + group.EncounterData.EncounterType.ToString());
        CloseEncounterTypeSelection();
    }
}
