// Stand-in for the Wwise Unity integration's callback types (Audiokinetic Wwise): the delegates and callback-info classes the sound engine hands to the game.
using System;

public class AkCallbackInfo
{
    public object cookie { get; internal set; }
}

public class AkEventCallbackInfo : AkCallbackInfo
{
    public uint playingID { get; internal set; }
    public uint eventID { get; internal set; }
    public ulong gameObjID { get; internal set; }
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info);

    public delegate void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, object in_Cookie);
}
