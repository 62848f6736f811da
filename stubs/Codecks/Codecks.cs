// Stand-in for the Codecks bug-report package (Codecks, CodecksRuntime, CodecksTitleBlocker namespaces): the report service is not available here; a report is not sent and the caller is told so.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Codecks
{
    public static class CodecksCardCreator
    {
        public static IEnumerator CreateNewCard(string reportToken, string content, Dictionary<string, byte[]> files, Action<bool, string> onResult)
        {
            Debug.Log("[codecks] report not sent: unavailable");
            onResult?.Invoke(false, "Codecks is not available");
            yield break;
        }
    }
}

namespace CodecksRuntime
{
    /// <summary>The namespace is imported by game files that use none of its types.</summary>
    internal static class CodecksRuntimeNamespace
    {
    }
}

namespace CodecksTitleBlocker
{
    /// <summary>The namespace is imported by game files that use none of its types.</summary>
    internal static class CodecksTitleBlockerNamespace
    {
    }
}
