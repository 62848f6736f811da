using System;
using System.Collections.Generic;
using AK.Wwise;

namespace Host
{
    /// <summary>
    /// The game's Wwise project as the WwiseAudioController references it: one sound bank per bank entry, and the events of the
    /// music and bus management, named after their fields.
    /// </summary>
    public static class AudioContent
    {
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
                    IsForExploration = name.StartsWith("SBExploration") || name.StartsWith("SBMusic") || name.StartsWith("SBRS"),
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
    }
}
