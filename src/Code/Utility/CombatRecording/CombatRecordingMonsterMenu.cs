/*
 * Cheat submenu for editing one monster slot of a combat recording: its species, health, poise,
 * actions and traits. Open receives the slot's data, its side and its index, and UpdateMenuItems
 * rebuilds the sliders and the action and trait rows from that data. All edits go into
 * currentData, which is replaced by a new object when the species changes. Picking a monster,
 * type, action or trait opens a nested list that locks its parent list, and closing or cancelling
 * the nested list unlocks the parent again. Cancelling the main list writes currentData back into
 * the teams menu and unlocks it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class CombatRecordingMonsterMenu : MonoBehaviour {
	/// <summary>
	/// Tells OnTypeSelected whether the chosen monster type should open the action list or the
	/// trait list.
	/// </summary>
	public enum SkillType {
		Action,
		Trait
	}
	public bool IsOpen { get; private set; }

	[Header("Scene References")]
	public CombatRecordingMonsterTeamsMenu TeamsMenu;
	[Header("Monster Overview")]
	public MenuList MenuList;
	[Space]
	public MenuListItem MonsterSelectionItem;
	public MenuListItemSlider MaxHealthSlider;
	public MenuListItemSlider CurrentHealthSlider;
	[Space]
	public MenuListItemSlider MaxPoiseSlider;
	public MenuListItemSlider RemainingPoiseSlider;

	[Space]
	public MenuListItem AddActionItem;
	public Transform ActionContainer;
	public MenuListItem ActionItemPrefab;
	public float ActionItemHeight = 18;
	[Space]
	public MenuListItem AddTraitItem;
	public Transform TraitContainer;
	public MenuListItem TraitItemPrefab;
	public float TraitItemHeight = 18;

	[Header("Monster Selection")]
	public MenuList MonsterList;
	public MenuListItem MonsterItemPrefab;

	[Header("Action and Trait Selection")]
	public MenuList TypeList;
	public MenuList ActionList;
	public MenuList TraitList;

	/// <summary>
	/// Null or an ID of 0 or less means an empty slot. The sliders and the add items are then
	/// disabled.
	/// </summary>
	private CombatRecordingMonsterData currentData;
	private bool isPlayerMonster;
	private int monsterIndex;

	/// <summary>
	/// Set by ShowMonsterTypeSelection and read once the type list confirms a choice.
	/// </summary>
	private SkillType currentlySelecting;

	/// <summary>
	/// Each of the five lists gets its own confirm and cancel handlers.
	/// </summary>
	private void Start() {
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;

		MonsterList.OnItemSelected = OnMonsterSelected;
		MonsterList.OnSelectionCancelled = OnMonsterSelectionCancelled;

		TypeList.OnItemSelected = OnTypeSelected;
		TypeList.OnSelectionCancelled = OnTypeSelectionCancelled;

		ActionList.OnItemSelected = OnActionSelected;
		ActionList.OnSelectionCancelled = OnActionSelectionCancelled;

		TraitList.OnItemSelected = OnTraitSelected;
		TraitList.OnSelectionCancelled = OnTraitSelectionCancelled;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// monsterData may be null. The species display then shows no monster, and UpdateMenuItems
	/// disables the editing controls.
	/// </summary>
	public void Open(CombatRecordingMonsterData monsterData, bool isPlayerMonster, int monsterIndex) {
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);

		currentData = monsterData;
		this.isPlayerMonster = isPlayerMonster;
		this.monsterIndex = monsterIndex;

		UpdateMenuItems();

		Monster monster = null;
		if (monsterData != null && monsterData.ID > 0) {
			monster = GameController.Instance.GetMonsterPrefab(monsterData.ID).GetComponent<Monster>();
		}
		MonsterSelectionItem.GetComponent<MonsterDisplay>().SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);

		MenuList.Open();
	}

	public void Close() {
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close(true);
	}

	/// <summary>
	/// Does nothing. Each action or trait row removes its entry through the listener added when the
	/// row was built.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem) {
	}

	private void OnSelectionCancelled() {
		// Turns side and index into the teams menu's combined index: player slots stay 0-2 and
		// enemy slots move to 3-5, so enemy index 1 becomes 4.
		TeamsMenu.SetMonsterData(isPlayerMonster ? monsterIndex : monsterIndex + 3, currentData);
		TeamsMenu.MenuList.SetLocked(false);
		Close();
	}

	/// <summary>
	/// Rebuilds every editable control from currentData. It runs after any change to the data.
	/// </summary>
	private void UpdateMenuItems() {
		UpdateSliders();
		UpdateActionList();
		UpdateTraitList();
	}

	private void UpdateSliders() {
		if (currentData != null && currentData.ID > 0) {
			MaxHealthSlider.SetValue(currentData.MaxHealth, false);
			MaxHealthSlider.SetDisabled(false);
			MaxHealthSlider.UpdateBar();

			// The current slider's maximum is set from the max health before its value, so its
			// range already matches when the value is shown.
			CurrentHealthSlider.MaxValue = currentData.MaxHealth;
			CurrentHealthSlider.SetValue(currentData.CurrentHealth, false);
			CurrentHealthSlider.SetDisabled(false);
			CurrentHealthSlider.UpdateBar();

			MaxPoiseSlider.SetValue(currentData.MaxPoise, false);
			MaxPoiseSlider.SetDisabled(false);
			MaxPoiseSlider.UpdateBar();

			RemainingPoiseSlider.MaxValue = currentData.MaxPoise;
			RemainingPoiseSlider.SetValue(currentData.CurrentPoise, false);
			RemainingPoiseSlider.SetDisabled(false);
			RemainingPoiseSlider.UpdateBar();
		} else {
			MaxHealthSlider.SetDisabled(true);
			CurrentHealthSlider.SetDisabled(true);
			MaxPoiseSlider.SetDisabled(true);
			RemainingPoiseSlider.SetDisabled(true);
		}
	}

	private void UpdateActionList() {
		// Each row is removed from MenuList before Destroy, so the list stops navigating to it.
		// DetachChildren then empties the container at once, because Destroy only takes effect
		// later in the frame.
		foreach (Transform child in ActionContainer) {
			MenuList.RemoveMenuItem(child.GetComponent<MenuListItem>());
			Destroy(child.gameObject);
		}
		ActionContainer.DetachChildren();

		if (currentData == null || currentData.ID <= 0) {
			AddActionItem.SetDisabled(true);
			return;
		}
		AddActionItem.SetDisabled(false);

		for (int j = 0; j < currentData.Actions.Count; j++) {
			// The SkillInstance is built only to get the skill's display name for the row.
			SkillInstance skill = new SkillInstance(WorldData.Instance.GetReferenceable(currentData.Actions[j].ID, true), null);
			MenuListItem item = Instantiate(ActionItemPrefab, ActionContainer);
			item.SetText(skill.GetName());
			// A new local is declared on each pass, so each row's listener removes its own action
			// and not the last one in the loop.
			SerializableAction action = currentData.Actions[j];
			item.OnItemSelected.AddListener((menuItem) => {
				RemoveAction(action);
			});

			// Rows stack downward from the prefab position. With the default height of 18, the
			// third row (j = 2) sits 36 units lower.
			item.transform.localPosition += Vector3.down * (j * ActionItemHeight);
			MenuList.AddMenuItem(item);
		}
	}

	private void UpdateTraitList() {
		foreach (Transform child in TraitContainer) {
			MenuList.RemoveMenuItem(child.GetComponent<MenuListItem>());
			Destroy(child.gameObject);
		}
		TraitContainer.DetachChildren();

		if (currentData == null || currentData.ID <= 0) {
			AddTraitItem.SetDisabled(true);
			return;
		}
		AddTraitItem.SetDisabled(false);

		for (int j = 0; j < currentData.Traits.Count; j++) {
			PassiveInstance trait = new PassiveInstance(WorldData.Instance.GetReferenceable(currentData.Traits[j].ID, true), null);
			MenuListItem item = Instantiate(TraitItemPrefab, TraitContainer);
			item.SetText(trait.GetName());
			// This is captured per row for the same reason as in UpdateActionList.
			SerializableTrait togoTrait = currentData.Traits[j];
			item.OnItemSelected.AddListener((menuItem) => {
				RemoveTrait(togoTrait);
			});

			item.transform.localPosition += Vector3.down * (j * TraitItemHeight);
			MenuList.AddMenuItem(item);
		}
	}

	/// <summary>
	/// The monster list is built only on the first call and reused afterward. Its first entry holds
	/// a null monster so the slot can be cleared, and one entry follows for each non-null prefab in
	/// GameController.MonsterList.
	/// </summary>
	public void ShowMonsterSelection() {
		MenuList.SetLocked(true);

		if (MonsterList.List.Count == 0) {
			MenuListItem noMonsterItem = Instantiate(MonsterItemPrefab, MonsterList.gameObject.transform);
			noMonsterItem.GetComponent<MonsterDisplay>().SetMonster(null, MonsterDisplay.EDisplayType.BaseInfo);
			MonsterList.AddMenuItem(noMonsterItem);

			for (int j = 0; j < GameController.Instance.MonsterList.Count; j++) {
				if (GameController.Instance.MonsterList[j] == null) continue;
				Monster monster = GameController.Instance.MonsterList[j].GetComponent<Monster>();
				MenuListItem monsterItem = Instantiate(MonsterItemPrefab, MonsterList.gameObject.transform);
				monsterItem.GetComponent<MonsterDisplay>().SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);
				MonsterList.AddMenuItem(monsterItem);
			}
		}

		MonsterList.Open();
		ShadeLayer.Instance.Open(MonsterList.gameObject);
	}

	public void StartActionSelection() {
		ShowMonsterTypeSelection(SkillType.Action);
	}

	public void StartTraitSelection() {
		ShowMonsterTypeSelection(SkillType.Trait);
	}

	/// <summary>
	/// The type list is filled once. Each item keeps its MonsterType's GameObject in
	/// AdditionalElements, and OnTypeSelected reads it back from index 0.
	/// </summary>
	private void ShowMonsterTypeSelection(SkillType skillType) {
		currentlySelecting = skillType;

		MenuList.SetLocked(true);
		if (TypeList.List.Count == 0) {
			List<MonsterType> types = new List<MonsterType>(GameController.Instance.MonsterTypes);
			for (int j = 0; j < types.Count; j++) {
				TypeList.AddTextItem(types[j].GetName()).AdditionalElements.Add(types[j].gameObject);
			}
		}

		TypeList.Open();
		ShadeLayer.Instance.Open(TypeList.gameObject);
	}

	/// <summary>
	/// Unlike the type list, this list is cleared and refilled on each call with the chosen type's
	/// actions. Maverick skills are colored with ColorInfo and all others white.
	/// </summary>
	public void ShowActionSelection(MonsterType type) {
		TypeList.SetLocked(true);
		ActionList.Clear();
		foreach (BaseAction action in type.Actions) {
			MenuListItem listItem = ActionList.AddDisplayable(action);
			if (!action.MaverickSkill) {
				SpriteColor.SetColor(listItem.Text.gameObject, Color.white, this);
			} else {
				SpriteColor.SetColor(listItem.Text.gameObject, ColorCodes.Instance.ColorInfo, this);
			}
		}
		ActionList.Open();
		ShadeLayer.Instance.Open(ActionList.gameObject);
	}

	/// <summary>
	/// Contains and Remove compare against the object captured by the row, so the exact entry is
	/// removed. The follow-up refresh rebuilds all rows with new positions.
	/// </summary>
	private void RemoveAction(SerializableAction action) {
		if (action == null) return;
		if (!currentData.Actions.Contains(action)) return;

		currentData.Actions.Remove(action);
		UpdateMenuItems();
	}

	public void ShowTraitSelection(MonsterType type) {
		TypeList.SetLocked(true);
		TraitList.Clear();
		foreach (Trait trait in type.Traits) {
			MenuListItem listItem = TraitList.AddDisplayable(trait);
			if (!trait.MaverickSkill) {
				SpriteColor.SetColor(listItem.Text.gameObject, Color.white, this);
			} else {
				SpriteColor.SetColor(listItem.Text.gameObject, ColorCodes.Instance.ColorInfo, this);
			}
		}
		TraitList.Open();
		ShadeLayer.Instance.Open(TraitList.gameObject);
	}

	private void RemoveTrait(SerializableTrait trait) {
		if (trait == null) return;
		if (!currentData.Traits.Contains(trait)) return;

		currentData.Traits.Remove(trait);
		UpdateMenuItems();
	}

	/// <summary>
	/// The chosen prefab is copied into a temporary instance, which learns and sets up its base
	/// skills and gets its side. A snapshot of it becomes the new currentData, and the copy is then
	/// destroyed. This throws away earlier edits to the slot. The null entry makes empty data.
	/// </summary>
	private void OnMonsterSelected(MenuListItem item) {
		Monster monster = item.GetComponent<MonsterDisplay>().Monster;

		if (monster != null) {
			Monster tempMonster = Instantiate(monster);
			tempMonster.SkillManager.LearnBaseSkills(false, false);
			tempMonster.SkillManager.InitBaseSkills();

			tempMonster.BelongsToPlayer = isPlayerMonster;

			currentData = new CombatRecordingMonsterData(tempMonster);
			Destroy(tempMonster.gameObject);
		} else {
			currentData = new CombatRecordingMonsterData(null);
		}

		MonsterSelectionItem.GetComponent<MonsterDisplay>().SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);

		UpdateMenuItems();

		MonsterList.Close(true);
		ShadeLayer.Instance.Close(MonsterList.gameObject);
		MenuList.SetLocked(false);
	}

	private void OnMonsterSelectionCancelled() {
		MonsterList.Close(true);
		ShadeLayer.Instance.Close(MonsterList.gameObject);
		MenuList.SetLocked(false);
	}

	/// <summary>
	/// Lowering the max pulls current health down with it: with max 100 and current 80, setting max
	/// to 60 leaves current at 60. Raising the max does not change current health.
	/// </summary>
	public void OnMaxHealthChanged(float newValue) {
		currentData.MaxHealth = (int)newValue;
		CurrentHealthSlider.MaxValue = currentData.MaxHealth;
		if (currentData.CurrentHealth > currentData.MaxHealth) {
			currentData.CurrentHealth = currentData.MaxHealth;
			CurrentHealthSlider.SetValue(currentData.CurrentHealth, false);
		}
		CurrentHealthSlider.UpdateBar();
	}

	public void OnCurrentHealthChanged(float newValue) {
		currentData.CurrentHealth = (int)newValue;
	}

	/// <summary>
	/// The same clamping as for health, applied to remaining poise.
	/// </summary>
	public void OnMaxPoiseChanged(float newValue) {
		currentData.MaxPoise = (int)newValue;
		RemainingPoiseSlider.MaxValue = currentData.MaxPoise;
		if (currentData.CurrentPoise > currentData.MaxPoise) {
			currentData.CurrentPoise = currentData.MaxPoise;
			RemainingPoiseSlider.SetValue(currentData.CurrentPoise, false);
		}
		RemainingPoiseSlider.UpdateBar();
	}

	public void OnRemainingPoiseChanged(float newValue) {
		currentData.CurrentPoise = (int)newValue;
	}

	private void OnTypeSelected(MenuListItem item) {
		MonsterType type = item.AdditionalElements[0].GetComponent<MonsterType>();
		// If the item has no MonsterType, nothing happens and the type list stays open.
		if (type == null) return;

		switch (currentlySelecting) {
			case SkillType.Action:
				ShowActionSelection(type);
				break;
			case SkillType.Trait:
				ShowTraitSelection(type);
				break;
		}
	}

	private void OnTypeSelectionCancelled() {
		TypeList.Close(true);
		ShadeLayer.Instance.Close(TypeList.gameObject);
		MenuList.SetLocked(false);
	}

	/// <summary>
	/// The chosen action is appended by ID. Nothing checks whether that ID is already in the list.
	/// </summary>
	private void OnActionSelected(MenuListItem item) {
		BaseAction action = item.Displayable as BaseAction;
		if (action == null) return;
		currentData.Actions.Add(new SerializableAction {
			ID = action.ID
		});

		// The type list and the action list are both closed, so control goes straight back to the
		// unlocked main list.
		TypeList.Close(true);
		ActionList.Close(true);
		ShadeLayer.Instance.Close(TypeList.gameObject);
		ShadeLayer.Instance.Close(ActionList.gameObject);

		UpdateMenuItems();
		MenuList.SetLocked(false);
	}

	/// <summary>
	/// Cancelling closes only the action list and returns to the type list, so another type can be
	/// chosen.
	/// </summary>
	private void OnActionSelectionCancelled() {

		ActionList.Close(true);
		ShadeLayer.Instance.Close(ActionList.gameObject);
		TypeList.SetLocked(false);
	}

	/// <summary>
	/// Mirrors OnActionSelected: it appends the trait by ID and closes both nested lists.
	/// </summary>
	private void OnTraitSelected(MenuListItem item) {
		Trait trait = item.Displayable as Trait;
		if (trait == null) return;
		currentData.Traits.Add(new SerializableTrait {
			ID = trait.ID
		});

		TypeList.Close(true);
		TraitList.Close(true);
		ShadeLayer.Instance.Close(TypeList.gameObject);
		ShadeLayer.Instance.Close(TraitList.gameObject);

		UpdateMenuItems();
		MenuList.SetLocked(false);
	}

	private void OnTraitSelectionCancelled() {
		TraitList.Close(true);
		ShadeLayer.Instance.Close(TraitList.gameObject);
		TypeList.SetLocked(false);
	}
}
