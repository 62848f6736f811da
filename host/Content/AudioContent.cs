using System;
using System.Collections.Generic;
using AK.Wwise;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace Host
{
    /// <summary>
    /// The game's Wwise project as the WwiseAudioController references it: one sound bank per bank entry, and the events of the
    /// music and bus management, named after their fields.
    /// </summary>
    public static class AudioContent
    {
        /// <summary>
        /// The banks of the exploration areas (unloaded when leaving the area, and the ones whose loading starts the camera's ambience
        /// bed); the global banks (general, music all-in-one, characters, combat) are not among them.
        /// </summary>
        private static readonly HashSet<WwiseAudioController.ESoundbank> ExplorationBanks = new HashSet<WwiseAudioController.ESoundbank>
        {
            WwiseAudioController.ESoundbank.SBExplorationGeneral,
            WwiseAudioController.ESoundbank.SBPilgrimsRest,
            WwiseAudioController.ESoundbank.SBPilgrimagePath,
            WwiseAudioController.ESoundbank.SBForbiddenFortress,
            WwiseAudioController.ESoundbank.SBAlchemicalWoods,
            WwiseAudioController.ESoundbank.SBForgeDistrict,
            WwiseAudioController.ESoundbank.SBGardenDistrict,
            WwiseAudioController.ESoundbank.SBUndergroundCistern,
            WwiseAudioController.ESoundbank.SBCaelum,
            WwiseAudioController.ESoundbank.SBVoid,
        };

        public static void Configure(WwiseAudioController audio)
        {
            List<WwiseAudioController.Soundbank> soundbanks = new List<WwiseAudioController.Soundbank>();
            foreach (WwiseAudioController.ESoundbank bank in Enum.GetValues(typeof(WwiseAudioController.ESoundbank)))
            {
                string name = bank.ToString();
                soundbanks.Add(new WwiseAudioController.Soundbank
                {
                    ESoundbank = bank,
                    SBank = new Bank { Name = name },
                    IsForExploration = ExplorationBanks.Contains(bank) || (name.StartsWith("SBMusic") && bank != WwiseAudioController.ESoundbank.SBMusicAllInOne) || name.StartsWith("SBRS"),
                    IsRestSite = name.StartsWith("SBRS") || name == "SBMusicPPRestSite",
                });
            }
            Serialized.Set(audio, "Soundbanks", soundbanks);

            Serialized.Set(audio, "musicAllInOne", new Event { Name = "Play_Music_AllInOne" });
            Serialized.Set(audio, "stopMusicAllInOne", new Event { Name = "Stop_Music_AllInOne" });
            Serialized.Set(audio, "stopAll_Exploration", new Event { Name = "StopAll_Exploration" });
            Serialized.Set(audio, "pauseAll_Exploration", new Event { Name = "PauseAll_Exploration" });
            Serialized.Set(audio, "resumeAll_Exploration", new Event { Name = "ResumeAll_Exploration" });
            Serialized.Set(audio, "setup_MainMenu", new Event { Name = "Setup_MainMenu" });
            Serialized.Set(audio, "stopAll_Combat", new Event { Name = "StopAll_Combat" });
        }

        /// <summary>The player character's sounds (WwisePlayerSounds on the player object): spawn, dash, jump, land, void blitz, start of run.</summary>
        public static void ConfigurePlayerSounds(WwisePlayerSounds sounds)
        {
            Serialized.Set(sounds, "spawnSFX", new Event { Name = "Play_sfx_player_spawn" });
            Serialized.Set(sounds, "dashSFX", new Event { Name = "Play_sfx_player_dash" });
            Serialized.Set(sounds, "voidBlitzTeleportSFX", new Event { Name = "Play_sfx_player_voidBlitz_teleport" });
            Serialized.Set(sounds, "voidBlitzImpactSFX", new Event { Name = "Play_sfx_player_voidBlitz_impact" });
            Serialized.Set(sounds, "voidBlitzTargetStartSFX", new Event { Name = "Play_sfx_player_voidBlitz_targetStart" });
            Serialized.Set(sounds, "voidBlitzTargetSwitchSFX", new Event { Name = "Play_sfx_player_voidBlitz_targetSwitch" });
            Serialized.Set(sounds, "jumpSFX", new Event { Name = "Play_sfx_player_jump" });
            Serialized.Set(sounds, "landSFX", new Event { Name = "Play_sfx_player_land" });
            Serialized.Set(sounds, "startOfRunSFX_rise", new Event { Name = "Play_sfx_startOfRun_rise" });
            Serialized.Set(sounds, "startOfRunSFX_impact", new Event { Name = "Play_sfx_startOfRun_impact" });
            Serialized.Set(sounds, "startOfRunSFX_flyby", new Event { Name = "Play_sfx_startOfRun_flyby" });
        }

        /// <summary>The ambience beds that the camera's WwiseAmbiencePlayer starts when an area's bank has loaded.</summary>
        public static void ConfigureAmbience(WwiseAmbiencePlayer ambience)
        {
            Serialized.Set(ambience, "Ambience_PilgrimsRest", new Event { Name = "Play_amb_pilgrimsRest" });
            Serialized.Set(ambience, "Ambience_PilgrimagePath", new Event { Name = "Play_amb_pilgrimagePath" });
            Serialized.Set(ambience, "Ambience_PP_RestSite", new Event { Name = "Play_amb_pilgrimagePath_restSite" });
            Serialized.Set(ambience, "Ambience_ForbiddenFortress", new Event { Name = "Play_amb_forbiddenFortress" });
            Serialized.Set(ambience, "Ambience_FF_RestSite", new Event { Name = "Play_amb_forbiddenFortress_restSite" });
            Serialized.Set(ambience, "Ambience_GardenDistrict", new Event { Name = "Play_amb_gardenDistrict" });
        }

        /// <summary>
        /// An inactive child object with a WwiseSFX that posts its event when it first becomes active (as BreakableInteraction's
        /// "WwiseSFX" object does when the prop breaks).
        /// </summary>
        public static GameObject CreateSfxObject(GameObject parent, string eventName, WwiseAudioController.ESoundbank bank = WwiseAudioController.ESoundbank.SBExplorationGeneral)
        {
            GameObject sfxObject = GameScenes.Child(parent, "WwiseSFX");
            WwiseSFX sfx = GameScenes.Add<WwiseSFX>(sfxObject);
            Serialized.Set(sfx, "startEvent", new Event { Name = eventName });
            Serialized.Set(sfx, "oneshotEvent", new Event { Name = eventName });
            Serialized.Set(sfx, "stopEvent", new Event { Name = eventName.Replace("Play_", "Stop_") });
            Serialized.Set(sfx, "playOnStart", true);
            Serialized.Set(sfx, "InSoundbank", bank);
            sfxObject.SetActive(false);
            return sfxObject;
        }

        /// <summary>
        /// The audio listener of the camera rig: the main camera carries Wwise's default listener (AkAudioListener + AkGameObj), the
        /// rig's listener object the game's WwiseAudioListener (WwiseAudioListener.Instance, followed by SoundSphereManager), which
        /// takes the listener role from the camera when it starts.
        /// </summary>
        public static WwiseAudioListener AddListener(GameObject listenerObject, GameObject mainCamera)
        {
            GameScenes.Add<AkGameObj>(mainCamera);
            GameScenes.Add<AkAudioListener>(mainCamera);
            GameScenes.Add<AkGameObj>(listenerObject);
            GameScenes.Add<AkAudioListener>(listenerObject);
            WwiseAudioListener listener = GameScenes.Add<WwiseAudioListener>(listenerObject);
            listener.MainCamera = mainCamera;
            return listener;
        }

        /// <summary>
        /// The prefab PropGenerator places once per map chunk (PropGenerator.SoundSphere): a SoundSphere that SoundSphereManager keeps
        /// at the chunk's edge nearest to the listener, with a WwiseSFX that starts the chunk's ambience loop.
        /// </summary>
        public static GameObject SoundSpherePrefab(string eventName = "Play_amb_chunk_loop")
        {
            GameObject prefab = EngineHost.CreatePrefab("SoundSphere");
            GameScenes.Add<SoundSphere>(prefab);
            WwiseSFX sfx = GameScenes.Add<WwiseSFX>(prefab);
            Serialized.Set(sfx, "startEvent", new Event { Name = eventName });
            Serialized.Set(sfx, "stopEvent", new Event { Name = eventName.Replace("Play_", "Stop_") });
            Serialized.Set(sfx, "playOnStart", true);
            Serialized.Set(sfx, "InSoundbank", WwiseAudioController.ESoundbank.SBExplorationGeneral);
            return prefab;
        }
    }
}
