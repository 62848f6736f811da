// Stand-in for the Wwise sound engine API AkSoundEngine (Audiokinetic Wwise): a device that plays nothing; each post, state, switch, RTPC and bank load writes one "[audio] …" log line; a posted event ends after a short fixed time (or when stopped) and then calls its end-of-event callback; an async bank load calls back on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;
    public const uint AK_INVALID_UNIQUE_ID = 0;

    /// <summary>How long a posted event plays, in (unscaled) game seconds.</summary>
    public const float EventDuration = 0.5f;

    private class PlayingEvent
    {
        public uint PlayingId;
        public uint EventId;
        public string EventName;
        public GameObject Target;
        public ulong GameObjectId;
        public uint Flags;
        public AkCallbackManager.EventCallback Callback;
        public object Cookie;
        public float EndTime;
    }

    private class PendingBank
    {
        public uint BankId;
        public AkCallbackManager.BankCallback Callback;
        public object Cookie;
        public int Frame;
    }

    private static readonly List<PlayingEvent> playing = new List<PlayingEvent>();
    private static readonly List<PendingBank> pendingBanks = new List<PendingBank>();
    private static readonly Dictionary<uint, int> loadedBanks = new Dictionary<uint, int>();
    private static uint nextPlayingId = 1;
    private static bool ticking;

    static AkSoundEngine()
    {
        UnityEngine.StandInFrameTicker.RegisterReset(() =>
        {
            playing.Clear();
            pendingBanks.Clear();
            loadedBanks.Clear();
        });
    }

    #region IDs

    /// <summary>Wwise's short id of a name: 32-bit FNV-1 of the lower-case name.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        if (string.IsNullOrEmpty(in_pszString)) return AK_INVALID_UNIQUE_ID;
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in in_pszString.ToLowerInvariant())
            {
                hash *= 16777619;
                hash ^= (byte)c;
            }
            return hash;
        }
    }

    public static ulong GetAkGameObjectID(GameObject gameObject)
    {
        return gameObject == null ? ulong.MaxValue : unchecked((ulong)gameObject.GetInstanceID());
    }

    private static string NameOf(GameObject gameObject) => gameObject == null ? "(global)" : gameObject.name;

    #endregion

    #region Events

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        return PostEvent(in_pszEventName, in_gameObjectID, 0, null, null);
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        // Any non-empty name gets a playing id here, even with no bank loaded. Every instance then
        // lasts EventDuration. In Wwise, posting an event it cannot find returns
        // AK_INVALID_PLAYING_ID, and an instance ends when its sounds finish.
        uint eventId = GetIDFromString(in_pszEventName);
        if (eventId == AK_INVALID_UNIQUE_ID)
        {
            Debug.Log("[audio] event not posted: no name");
            return AK_INVALID_PLAYING_ID;
        }
        return Post(eventId, in_pszEventName, in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie);
    }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID)
    {
        return PostEvent(in_eventID, in_gameObjectID, 0, null, null);
    }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        return Post(in_eventID, "#" + in_eventID, in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie);
    }

    internal static uint Post(uint eventId, string eventName, GameObject target, uint flags, AkCallbackManager.EventCallback callback, object cookie)
    {
        EnsureTicking();
        uint playingId = nextPlayingId++;
        playing.Add(new PlayingEvent
        {
            PlayingId = playingId,
            EventId = eventId,
            EventName = eventName,
            Target = target,
            GameObjectId = GetAkGameObjectID(target),
            Flags = flags,
            Callback = callback,
            Cookie = cookie,
            EndTime = Time.unscaledTime + EventDuration
        });
        Debug.Log("[audio] event " + eventName + " on " + NameOf(target));
        return playingId;
    }

    /// <summary>Stops the instances of an event on a game object (all objects when null) after the transition.</summary>
    internal static void StopEvent(uint eventId, string eventName, GameObject target, int transitionDurationMs)
    {
        ulong objectId = GetAkGameObjectID(target);
        float end = Time.unscaledTime + Mathf.Max(0, transitionDurationMs) / 1000f;
        foreach (PlayingEvent e in playing)
        {
            if (e.EventId == eventId && (target == null || e.GameObjectId == objectId) && e.EndTime > end) e.EndTime = end;
        }
        Debug.Log("[audio] stop " + eventName + " on " + NameOf(target));
    }

    #endregion

    #region States, switches, RTPCs, settings

    /// <summary>
    /// SetState, SetSwitch, SetRTPCValue and SetPanningRule only log and return AK_Success; no
    /// value is stored. In Wwise these change what plays, and an RTPC value set this way can be
    /// read back.
    /// </summary>
    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
    {
        Debug.Log("[audio] state " + in_pszStateGroup + " = " + in_pszState);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    {
        Debug.Log("[audio] switch " + in_pszSwitchGroup + " = " + in_pszSwitchState + " on " + NameOf(in_gameObjectID));
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    {
        Debug.Log("[audio] rtpc " + in_pszRtpcName + " = " + in_value);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
    {
        Debug.Log("[audio] rtpc " + in_pszRtpcName + " = " + in_value + " on " + NameOf(in_gameObjectID));
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValueByPlayingID(string in_pszRtpcName, float in_value, uint in_playingID)
    {
        Debug.Log("[audio] rtpc " + in_pszRtpcName + " = " + in_value + " for playing id " + in_playingID);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetPanningRule(AkPanningRule in_ePanningRule)
    {
        Debug.Log("[audio] panning " + in_ePanningRule);
        return AKRESULT.AK_Success;
    }

    #endregion

    #region Banks

    public static AKRESULT LoadBank(string in_pszString, out uint out_bankID)
    {
        out_bankID = GetIDFromString(in_pszString);
        Debug.Log("[audio] load bank " + in_pszString);
        return AddBank(out_bankID);
    }

    /// <summary>Loads the bank; the callback comes on the next frame, as an async load completes later.</summary>
    public static AKRESULT LoadBank(string in_pszString, AkCallbackManager.BankCallback in_pfnBankCallback, object in_pCookie, out uint out_bankID)
    {
        out_bankID = GetIDFromString(in_pszString);
        Debug.Log("[audio] load bank " + in_pszString);
        AKRESULT result = AddBank(out_bankID);
        if (in_pfnBankCallback != null)
        {
            EnsureTicking();
            pendingBanks.Add(new PendingBank { BankId = out_bankID, Callback = in_pfnBankCallback, Cookie = in_pCookie, Frame = Time.frameCount });
        }
        return result;
    }

    public static AKRESULT UnloadBank(string in_pszString, IntPtr in_pInMemoryBankPtr)
    {
        uint bankId = GetIDFromString(in_pszString);
        Debug.Log("[audio] unload bank " + in_pszString);
        if (!loadedBanks.TryGetValue(bankId, out int count)) return AKRESULT.AK_Fail;
        if (count <= 1) loadedBanks.Remove(bankId);
        else loadedBanks[bankId] = count - 1;
        return AKRESULT.AK_Success;
    }

    private static AKRESULT AddBank(uint bankId)
    {
        loadedBanks.TryGetValue(bankId, out int count);
        loadedBanks[bankId] = count + 1;
        return count == 0 ? AKRESULT.AK_Success : AKRESULT.AK_BankAlreadyLoaded;
    }

    #endregion

    #region Device clock

    private static void EnsureTicking()
    {
        if (ticking) return;
        ticking = true;
        UnityEngine.StandInFrameTicker.Register(Tick);
    }

    /// <summary>Ends the events whose time is over (calling their end-of-event callbacks) and completes async bank loads.</summary>
    private static void Tick()
    {
        if (pendingBanks.Count > 0)
        {
            PendingBank[] banks = pendingBanks.ToArray();
            foreach (PendingBank bank in banks)
            {
                if (bank.Frame >= Time.frameCount) continue;
                pendingBanks.Remove(bank);
                // The callback always gets AK_Success and a zero memory pointer, even when AddBank
                // returned AK_BankAlreadyLoaded. Wwise passes the async load's actual result.
                bank.Callback(bank.BankId, IntPtr.Zero, AKRESULT.AK_Success, bank.Cookie);
            }
        }

        if (playing.Count == 0) return;
        float now = Time.unscaledTime;
        PlayingEvent[] current = playing.ToArray();
        foreach (PlayingEvent e in current)
        {
            if (e.EndTime > now) continue;
            playing.Remove(e);
            // AK_EndOfEvent is the only callback type this stub ever delivers. Other requested
            // flags, such as AK_Duration, AK_Marker or the music sync types, never fire here,
            // though Wwise would send them.
            if (e.Callback != null && (e.Flags & (uint)AkCallbackType.AK_EndOfEvent) != 0)
            {
                e.Callback(e.Cookie, AkCallbackType.AK_EndOfEvent, new AkEventCallbackInfo
                {
                    cookie = e.Cookie,
                    playingID = e.PlayingId,
                    eventID = e.EventId,
                    gameObjID = e.GameObjectId
                });
            }
        }
    }

    #endregion
}
