/*
 * A ScriptableObject with one field per value shown in the settings menu. Assets made from the
 * Create menu act as the reset defaults, and the menu builds unsaved runtime instances of it as
 * its rollback point.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "SettingsSnapshot_Default", menuName = "Custom/Settings Snapshot")]
public class SettingsSnapshot : ScriptableObject
{
	[Header("Audio")]
	public bool MasterEnabled = true;
	public float MasterVolume = 1f;
	public bool MusicEnabled = true;
	public float MusicVolume = 1f;
	public bool SfxEnabeld = true;
	public float SfxVolume = 1f;
	public bool PlaySoundInBackground = true;
	public bool UseHeadphones = true;
	
	[Header("Video")]
	public bool WindowedMode;
	/// <summary>
	/// The menu's video apply skips the resolution while this is negative.
	/// </summary>
	public int ResolutionIndex = -1; // < 0 signifies unassigned
    public bool ScreenShakeEnabled = true;
	
	[Header("General")]
	public bool SkipBaseIntro;
	public bool DisableTutorialPopups;
	public ELanguage CurrentLanguage;
	
	[Header("Accessibility")]
	public bool AccessibilityReduceEnemyLevel;
	public bool AccessibilityDisableResetActions;
	public bool AccessibilityReduceCorruption;
	public bool AccessibilityDisableCorruption;
	public bool AccessibilityColorblindAether;
	public bool AllowDataTracking = true;
}
