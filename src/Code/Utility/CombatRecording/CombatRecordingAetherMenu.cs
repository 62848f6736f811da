/*
 * Cheat submenu for editing the player's and the enemy's aether counts in a combat recording. Open
 * stores two Aether objects and copies each of their five element values into a slider. The public
 * Set*Aether methods take a slider's float, cut it to an int and write it into the matching stored
 * Aether. Every way of leaving the menu passes through Close, which hands both Aether objects to
 * CombatRecorder.Instance.SetAether. Confirming also closes the cheats menu, while cancelling
 * returns to it.
 */
using UnityEngine;

public class CombatRecordingAetherMenu : MonoBehaviour {
	public bool IsOpen { get; private set; }

	public MenuList MenuList;
	[Space]
	public MenuListItemSlider PlayerFireSlider;
	public MenuListItemSlider PlayerEarthSlider;
	public MenuListItemSlider PlayerWaterSlider;
	public MenuListItemSlider PlayerWindSlider;
	public MenuListItemSlider PlayerWildSlider;
	[Space]
	public MenuListItemSlider EnemyFireSlider;
	public MenuListItemSlider EnemyEarthSlider;
	public MenuListItemSlider EnemyWaterSlider;
	public MenuListItemSlider EnemyWindSlider;
	public MenuListItemSlider EnemyWildSlider;

	/// <summary>
	/// Set by Open and changed in place by the Set*Aether methods. Close passes these same values
	/// to the recorder.
	/// </summary>
	public Aether PlayerAether;
	public Aether EnemyAether;

	/// <summary>
	/// Connects the list callbacks, then leaves the object inactive until Open is called.
	/// </summary>
	private void Start() {
		MenuList.OnItemSelected = OnItemSelected;
		MenuList.OnSelectionCancelled = OnSelectionCancelled;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Both Aether objects are stored before the sliders are filled, so the list opens showing the
	/// current counts.
	/// </summary>
	public void Open(Aether playerAether, Aether enemyAether) {
		IsOpen = true;
		ShadeLayer.Instance.Open(gameObject);

		PlayerAether = playerAether;
		PlayerFireSlider.SetValue(PlayerAether.Fire, false);
		PlayerEarthSlider.SetValue(PlayerAether.Earth, false);
		PlayerWaterSlider.SetValue(PlayerAether.Water, false);
		PlayerWindSlider.SetValue(PlayerAether.Wind, false);
		PlayerWildSlider.SetValue(PlayerAether.Wild, false);

		EnemyAether = enemyAether;
		EnemyFireSlider.SetValue(EnemyAether.Fire, false);
		EnemyEarthSlider.SetValue(EnemyAether.Earth, false);
		EnemyWaterSlider.SetValue(EnemyAether.Water, false);
		EnemyWindSlider.SetValue(EnemyAether.Wind, false);
		EnemyWildSlider.SetValue(EnemyAether.Wild, false);

		MenuList.Open();
	}

	/// <summary>
	/// Commits the edited aether to the recorder after the UI is closed.
	/// </summary>
	public void Close() {
		IsOpen = false;
		ShadeLayer.Instance.Close(gameObject);
		MenuList.Close(true);

		CombatRecorder.Instance.SetAether(PlayerAether, EnemyAether);
	}

	/// <summary>
	/// Commits, then closes this menu and the whole cheats menu instead of going back to it.
	/// </summary>
	private void OnItemSelected(MenuListItem menuItem) {
		CombatRecorder.Instance.SetAether(PlayerAether, EnemyAether);
		Close();
		UIController.Instance.Cheats.Close();
	}

	/// <summary>
	/// Cancelling still commits the edits, because Close calls SetAether, and then returns to the
	/// parent cheats menu.
	/// </summary>
	private void OnSelectionCancelled() {
		Close();
		UIController.Instance.Cheats.ReturnFromSubMenu();
	}

	/// <summary>
	/// The int cast truncates toward zero, so a slider value of 3.7 stores 3 Fire aether.
	/// </summary>
	public void SetPlayerFireAether(float amount) {
		SetPlayerAetherAmount(EElement.Fire, (int)amount);
	}

	public void SetPlayerEarthAether(float amount) {
		SetPlayerAetherAmount(EElement.Earth, (int)amount);
	}

	public void SetPlayerWaterAether(float amount) {
		SetPlayerAetherAmount(EElement.Water, (int)amount);
	}

	public void SetPlayerWindAether(float amount) {
		SetPlayerAetherAmount(EElement.Wind, (int)amount);
	}

	public void SetPlayerWildAether(float amount) {
		SetPlayerAetherAmount(EElement.Wild, (int)amount);
	}

	private void SetPlayerAetherAmount(EElement element, int amount) {
		PlayerAether.Set(element, amount);
	}

	/// <summary>
	/// The enemy setters mirror the player ones but write into EnemyAether.
	/// </summary>
	public void SetEnemyFireAether(float amount) {
		SetEnemyAetherAmount(EElement.Fire, (int)amount);
	}

	public void SetEnemyEarthAether(float amount) {
		SetEnemyAetherAmount(EElement.Earth, (int)amount);
	}

	public void SetEnemyWaterAether(float amount) {
		SetEnemyAetherAmount(EElement.Water, (int)amount);
	}

	public void SetEnemyWindAether(float amount) {
		SetEnemyAetherAmount(EElement.Wind, (int)amount);
	}

	public void SetEnemyWildAether(float amount) {
		SetEnemyAetherAmount(EElement.Wild, (int)amount);
	}

	private void SetEnemyAetherAmount(EElement element, int amount) {
		EnemyAether.Set(element, amount);
	}
}
