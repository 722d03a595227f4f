// Stand-ins for Unity Analytics (each event is printed and kept), Unity Ads (always ready; a shown
// ad reports Finished) and the Standard Assets image effects (the namespace only).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static readonly List<string> Events = new List<string>();

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string line = customEventName + " " + string.Join(" ", eventData.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("Analytics " + line.Trim());
            Events.Add(line.Trim());
        }

        public static void Transaction(string productId, decimal amount, string currency) =>
            CustomEvent("Transaction", new Dictionary<string, object> { { productId, amount + " " + currency } });
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady() => true;

        public static void Show(string placementId, ShowOptions options)
        {
            Console.WriteLine("Advertisement " + placementId + " watched");
            Host.Run(() => options.resultCallback?.Invoke(ShowResult.Finished));
        }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    // The scripts import this namespace but use none of its effects.
    static class Namespace { }
}
