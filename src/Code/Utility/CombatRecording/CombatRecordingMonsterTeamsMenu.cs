/*
 * Cheat submenu showing the three player and three enemy monster slots of a combat recording. Open
 * keeps the two data arrays and shows each slot's monster prefab. OpenMonsterSelection passes one
 * slot to CombatRecordingMonsterMenu, which later calls SetMonsterData to store the edited data
 * and refresh that slot's display. Close hands both arrays to CombatRecorder. Slots share one
 * index range: 0-2 are the player's top, center and bottom slots, and 3-5 are the enemy's.
 */
using UnityEngine;

public class CombatRecordingMonsterTeamsMenu : MonoBehaviour {
	public bool IsOpen { get; private set; }

	public MenuList MenuList;
	[Space]
	public MenuListItem PlayerMonsterTopItem;
	public MenuListItem PlayerMonsterCenterItem;
	public MenuListItem PlayerMonsterBottomItem;
	[Space]
	public MenuListItem EnemyMonsterTopItem;
	public MenuListItem EnemyMonsterCenterItem;
	public MenuListItem EnemyMonsterBottomItem;

	[Space]
	public CombatRecordingMonsterMenu MonsterMenu;

	/// <summary>
	/// Looked up once in Start so that Open and SetMonsterData can update the slot displays
	/// directly.
	/// </summary>
	private MonsterDisplay playerTopMonsterDisplay;
	private MonsterDisplay playerCenterMonsterDisplay;
	private MonsterDisplay playerBottomMonsterDisplay;
	private MonsterDisplay enemyTopMonsterDisplay;
	private MonsterDisplay enemyCenterMonsterDisplay;
	private MonsterDisplay enemyBottomMonsterDisplay;

	/// <summary>
	/// These hold the arrays passed to Open, not copies, so SetMonsterData also changes the
	/// caller's arrays.
	/// </summary>
	private CombatRecordingMonsterData[] playerData;
	private CombatRecordingMonsterData[] enemyData;

	private void Start() {
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;

		playerTopMonsterDisplay = PlayerMonsterTopItem.GetComponent<MonsterDisplay>();
		playerCenterMonsterDisplay = PlayerMonsterCenterItem.GetComponent<MonsterDisplay>();
		playerBottomMonsterDisplay = PlayerMonsterBottomItem.GetComponent<MonsterDisplay>();
		enemyTopMonsterDisplay = EnemyMonsterTopItem.GetComponent<MonsterDisplay>();
		enemyCenterMonsterDisplay = EnemyMonsterCenterItem.GetComponent<MonsterDisplay>();
		enemyBottomMonsterDisplay = EnemyMonsterBottomItem.GetComponent<MonsterDisplay>();

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Each array must have at least three entries. An entry that is null or has an ID of 0 or less
	/// is shown as an empty slot.
	/// </summary>
	public void Open(
		CombatRecordingMonsterData[] playerMonsters,
		CombatRecordingMonsterData[] enemyMonsters
	) {
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);
		UIController.Instance.CombatUI.Menu.Close();

		playerData = playerMonsters;
		Monster topMonster = playerMonsters[0] != null && playerMonsters[0].ID > 0 ? GameController.Instance.GetMonsterPrefab(playerMonsters[0].ID).GetComponent<Monster>() : null;
		playerTopMonsterDisplay.SetMonster(topMonster, MonsterDisplay.EDisplayType.BaseInfo);
		Monster centerMonster = playerMonsters[1] != null && playerMonsters[1].ID > 0 ? GameController.Instance.GetMonsterPrefab(playerMonsters[1].ID).GetComponent<Monster>() : null;
		playerCenterMonsterDisplay.SetMonster(centerMonster, MonsterDisplay.EDisplayType.BaseInfo);
		Monster bottomMonster = playerMonsters[2] != null && playerMonsters[2].ID > 0 ? GameController.Instance.GetMonsterPrefab(playerMonsters[2].ID).GetComponent<Monster>() : null;
		playerBottomMonsterDisplay.SetMonster(bottomMonster, MonsterDisplay.EDisplayType.BaseInfo);

		enemyData = enemyMonsters;
		topMonster = enemyMonsters[0] != null && enemyMonsters[0].ID > 0 ? GameController.Instance.GetMonsterPrefab(enemyMonsters[0].ID).GetComponent<Monster>() : null;
		enemyTopMonsterDisplay.SetMonster(topMonster, MonsterDisplay.EDisplayType.BaseInfo);
		centerMonster = enemyMonsters[1] != null && enemyMonsters[1].ID > 0 ? GameController.Instance.GetMonsterPrefab(enemyMonsters[1].ID).GetComponent<Monster>() : null;
		enemyCenterMonsterDisplay.SetMonster(centerMonster, MonsterDisplay.EDisplayType.BaseInfo);
		bottomMonster = enemyMonsters[2] != null && enemyMonsters[2].ID > 0 ? GameController.Instance.GetMonsterPrefab(enemyMonsters[2].ID).GetComponent<Monster>() : null;
		enemyBottomMonsterDisplay.SetMonster(bottomMonster, MonsterDisplay.EDisplayType.BaseInfo);

		MenuList.Open();
	}

	public void Close() {
		IsOpen = false;

		// Both arrays, including any slots replaced through SetMonsterData, are committed before
		// the UI closes.
		CombatRecorder.Instance.SetMonsterData(playerData, enemyData);

		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close(true);
	}

	private void OnItemSelected(MenuListItem menuItem) {
	}

	private void OnSelectionCancelled() {
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	/// <summary>
	/// Locks this list while the monster menu is open; the monster menu unlocks it again when
	/// cancelled. Indices 3-5 are reduced modulo 3 and marked as enemy slots, so 4 becomes enemy
	/// index 1.
	/// </summary>
	public void OpenMonsterSelection(int index) {
		MenuList.SetLocked(true);
		bool isPlayer = true;
		if (index > 2) {
			index %= 3;
			isPlayer = false;
		}
		CombatRecordingMonsterData monsterData = isPlayer ? playerData[index] : enemyData[index];
		MonsterMenu.Open(monsterData, isPlayer, index);
	}

	/// <summary>
	/// The prefab is looked up only for non-empty data, so null or an ID of 0 or less clears the
	/// display. An index outside 0-5 changes nothing.
	/// </summary>
	public void SetMonsterData(int index, CombatRecordingMonsterData data) {
		Monster monster = null;
		if (data != null && data.ID > 0) {
			monster = GameController.Instance.GetMonsterPrefab(data.ID).GetComponent<Monster>();
		}

		switch (index) {
			case 0:
				playerData[0] = data;
				playerTopMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				break;
			case 1:
				playerData[1] = data;
				playerCenterMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				break;
			case 2:
				playerData[2] = data;
				playerBottomMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				break;
			case 3:
				enemyData[0] = data;
				enemyTopMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				break;
			case 4:
				enemyData[1] = data;
				enemyCenterMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				break;
			case 5:
				enemyData[2] = data;
				enemyBottomMonsterDisplay.SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				break;
		}
	}
}
