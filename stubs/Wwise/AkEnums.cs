// Stand-in for the Wwise Unity integration's enums (Audiokinetic Wwise): callback types, results, curve interpolations and panning rules, with Wwise's values.
using System;

[Flags]
public enum AkCallbackType
{
    AK_EndOfEvent = 0x1,
    AK_EndOfDynamicSequenceItem = 0x2,
    AK_Marker = 0x4,
    AK_Duration = 0x8,
    AK_SpeakerVolumeMatrix = 0x10,
    AK_Starvation = 0x20,
    AK_MusicPlaylistSelect = 0x40,
    AK_MusicPlayStarted = 0x80,
    AK_MusicSyncBeat = 0x100,
    AK_MusicSyncBar = 0x200,
    AK_MusicSyncEntry = 0x400,
    AK_MusicSyncExit = 0x800,
    AK_MusicSyncGrid = 0x1000,
    AK_MusicSyncUserCue = 0x2000,
    AK_MusicSyncPoint = 0x4000,
    AK_MusicSyncAll = 0x7f00,
    AK_MIDIEvent = 0x10000,
    AK_CallbackBits = 0xfffff,
    AK_EnableGetSourcePlayPosition = 0x100000,
    AK_EnableGetMusicPlayPosition = 0x200000,
    AK_EnableGetSourceStreamBuffering = 0x400000,
    AK_Monitoring = 0x20000000,
    AK_Bank = 0x40000000
}

/// <summary>
/// Only a few of Wwise's result codes are declared here; the real AKRESULT enum has many more
/// members, so a code the integration can return may be missing.
/// </summary>
public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
    AK_PartialSuccess = 3,
    AK_NotCompatible = 4,
    AK_AlreadyConnected = 5,
    AK_InvalidFile = 7,
    AK_BankReadError = 10,
    AK_IDNotFound = 15,
    AK_InvalidID = 16,
    AK_InvalidParameter = 31,
    AK_BankAlreadyLoaded = 49
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3 = 0,
    AkCurveInterpolation_Sine = 1,
    AkCurveInterpolation_Log1 = 2,
    AkCurveInterpolation_InvSCurve = 3,
    AkCurveInterpolation_Linear = 4,
    AkCurveInterpolation_SCurve = 5,
    AkCurveInterpolation_Exp1 = 6,
    AkCurveInterpolation_SineRecip = 7,
    AkCurveInterpolation_Exp3 = 8,
    AkCurveInterpolation_LastFadeCurve = 8,
    AkCurveInterpolation_Constant = 9
}

public enum AkPanningRule
{
    Speakers = 0,
    Headphones = 1
}
