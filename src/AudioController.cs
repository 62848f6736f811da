/*
 * Keeps the player's audio settings (master, music and SFX on/off and volume, background play and
 * headphone mode), stores each one through PlayerPrefsManager and applies it to the Wwise sound
 * engine. LoadSettings reads every stored value, falling back to the inspector defaults, and
 * passes it to the matching setter, so loading also writes the value back and pushes it to the
 * engine. Each setter updates its property, stores the value, and then applies it. Volumes go to
 * the engine as RTPC values and on/off flags as states. The background-play flag is only stored
 * and kept in a property; nothing here sends it to the engine.
 */
using AK.Wwise;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	/// <summary>
	/// Nothing is stored here; every access reads the Audio member of GameController.Instance, so
	/// that controller must exist first.
	/// </summary>
	public static AudioController Instance => GameController.Instance.Audio;

	/// <summary>
	/// Each volume key is used both as the preference key and as the Wwise RTPC name. Each state
	/// key is used both as the preference key and as the Wwise state group, and the muted and
	/// playing constants are state names within that group.
	/// </summary>
	private const string MASTER_VOLUME = "Master_Volume";
	private const string MASTER_STATE = "stg_user_setting_master";
	private const string MASTER_MUTED = "st_deactivated_master";
	private const string MASTER_PLAYING = "st_activated_master";

	private const string MUSIC_VOLUME = "Music_Volume";
	private const string MUSIC_STATE = "stg_user_setting_music";
	private const string MUSIC_MUTED = "st_deactivated_music";
	private const string MUSIC_PLAYING = "st_activated_music";

	private const string SFX_VOLUME = "SFX_Volume";
	private const string SFX_STATE = "stg_user_setting_sfx";
	private const string SFX_MUTED = "st_deactivated_sfx";
	private const string SFX_PLAYING = "st_activated_sfx";

	private const string PLAY_IN_BACKGROUND = "Play_In_Background";
	private const string USING_HEADPHONES = "Using_Headphones";

	public bool IsMasterPlaying { get; private set; }
	public float MasterVolume { get; private set; }

	public bool IsMusicPlaying { get; private set; }
	public float MusicVolume { get; private set; }

	public bool IsSfxPlaying { get; private set; }
	public float SfxVolume { get; private set; }

	public bool PlaySoundInBackground { get; private set; }
	public bool UsingHeadphones { get; private set; }

	/// <summary>
	/// These values are used only by LoadSettings, and only for keys that have no stored value yet.
	/// </summary>
	[Header("Default Audio Settings")]
	public bool DefaultIsMasterPlaying = true;
	public float DefaultMasterVolume = 1f;
	public bool DefaultIsMusicPlaying = true;
	public float DeafultMusicVolume = 0.7f;
	public bool DefaultIsSfxPlaying = true;
	public float DefaultSfxVolume = 0.8f;
	public bool DefaultPlayInBackground = false;
	public bool DefaultUsingHeadphones = true;
	
	/// <summary>
	/// Initialization is just a load, so every setter runs once and the engine receives the stored
	/// state.
	/// </summary>
	public void Initialize()
	{
		LoadSettings();
	}
	
	/// <summary>
	/// Flags are stored as ints: the default becomes 1 or 0, and any stored value above zero reads
	/// back as true. For example, a stored 0 for the music key calls SetMusicPlaying(false) and
	/// switches the music group to its muted state.
	/// </summary>
	public void LoadSettings()
	{
		// Master sound
		SetMasterPlaying(PlayerPrefsManager.GetInt(MASTER_STATE, DefaultIsMasterPlaying ? 1 : 0) > 0);
		SetMasterVolume(PlayerPrefsManager.GetFloat(MASTER_VOLUME, DefaultMasterVolume));

		// Music
		SetMusicPlaying(PlayerPrefsManager.GetInt(MUSIC_STATE, DefaultIsMusicPlaying ? 1 : 0) > 0);
		SetMusicVolume(PlayerPrefsManager.GetFloat(MUSIC_VOLUME, DeafultMusicVolume));

		// SFX
		SetSfxPlaying(PlayerPrefsManager.GetInt(SFX_STATE, DefaultIsSfxPlaying ? 1 : 0) > 0);
		SetSfxVolume(PlayerPrefsManager.GetFloat(SFX_VOLUME, DefaultSfxVolume));
		
		// General
		SetPlayingSoundInBackground(PlayerPrefsManager.GetInt(PLAY_IN_BACKGROUND, DefaultPlayInBackground ? 1 : 0) > 0);
		SetUsingHeadphones(PlayerPrefsManager.GetInt(USING_HEADPHONES, DefaultUsingHeadphones ? 1 : 0) > 0);
	}

	/// <summary>
	/// No clamping happens here, so whatever value the caller passes is stored and sent to the RTPC
	/// unchanged.
	/// </summary>
	public void SetMasterVolume(float volume)
	{
		MasterVolume = volume;
		PlayerPrefsManager.SetFloat(MASTER_VOLUME, volume);
		AkSoundEngine.SetRTPCValue(MASTER_VOLUME, volume);
	}

	public void SetMasterPlaying(bool shouldPlay)
	{
		IsMasterPlaying = shouldPlay;
		PlayerPrefsManager.SetInt(MASTER_STATE, shouldPlay ? 1 : 0);
		// A mute does not change the stored volume; it only switches the state group, so unmuting
		// brings back the previous level.
		if (shouldPlay)
			AkSoundEngine.SetState(MASTER_STATE, MASTER_PLAYING);
		else
			AkSoundEngine.SetState(MASTER_STATE, MASTER_MUTED);
	}
	
	public void SetMusicVolume(float volume)
	{
		MusicVolume = volume;
		PlayerPrefsManager.SetFloat(MUSIC_VOLUME, volume);
		AkSoundEngine.SetRTPCValue(MUSIC_VOLUME, volume);
	}

	public void SetMusicPlaying(bool shouldPlay)
	{
		IsMusicPlaying = shouldPlay;
		PlayerPrefsManager.SetInt(MUSIC_STATE, shouldPlay ? 1 : 0);
		if (shouldPlay)
			AkSoundEngine.SetState(MUSIC_STATE, MUSIC_PLAYING);
		else
			AkSoundEngine.SetState(MUSIC_STATE, MUSIC_MUTED);
	}

	public void SetSfxVolume(float volume)
	{
		SfxVolume = volume;
		PlayerPrefsManager.SetFloat(SFX_VOLUME, volume);
		AkSoundEngine.SetRTPCValue(SFX_VOLUME, volume);
	}

	public void SetSfxPlaying(bool shouldPlay)
	{
		IsSfxPlaying = shouldPlay;
		PlayerPrefsManager.SetInt(SFX_STATE, shouldPlay ? 1 : 0);
		if (shouldPlay)
			AkSoundEngine.SetState(SFX_STATE, SFX_PLAYING);
		else
			AkSoundEngine.SetState(SFX_STATE, SFX_MUTED);
	}

	/// <summary>
	/// Only the property and the stored preference change; the Wwise engine is not called here.
	/// </summary>
	public void SetPlayingSoundInBackground(bool shouldPlay)
	{
		PlaySoundInBackground = shouldPlay;
		PlayerPrefsManager.SetInt(PLAY_IN_BACKGROUND, shouldPlay ? 1 : 0);
	}

	public void SetUsingHeadphones(bool useHeadphones)
	{
		UsingHeadphones = useHeadphones;
		PlayerPrefsManager.SetInt(USING_HEADPHONES, useHeadphones ? 1 : 0);
		// The flag chooses the engine's panning rule, either Headphones or Speakers.
		if (useHeadphones)
			AkSoundEngine.SetPanningRule(AkPanningRule.Headphones);
		else
			AkSoundEngine.SetPanningRule(AkPanningRule.Speakers);
	}
}
