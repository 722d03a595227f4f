/*
 * Reports gameplay events to Unity Analytics through a lazily created singleton. Event names are
 * public static strings. Each Send method builds a new parameter dictionary and passes it straight
 * to Analytics.CustomEvent, while purchases go to Analytics.Transaction.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class ElretroAnalytics
{
    public static string ELRETRO_PLAY_GAME = "ELRETRO_PLAY_GAME";
    public static string ELRETRO_SHARE_RESULT = "ELRETRO_SHARE_RESULT";
    public static string ELRETRO_SHARE_CHARACTER = "ELRETRO_SHARE_CHARACTER";
    public static string ELRETRO_PICK = "ELRETRO_PICK";
    public static string ELRETRO_TRIBUTE = "ELRETRO_TRIBUTE";
    public static string ELRETRO_AD = "ELRETRO_AD";
    public static string ELRETRO_FACEBOOK = "ELRETRO_FACEBOOK";
    public static string ELRETRO_RATE = "ELRETRO_RATE";
    public static string ELRETRO_RESULT = "ELRETRO_RESULT";

    static ElretroAnalytics _instance;

    /// <summary>
    /// The instance is created on first read and reused afterwards; the null check is not locked.
    /// </summary>
    public static ElretroAnalytics i
    {
        get {
            if (_instance == null) 
            {
                _instance = new ElretroAnalytics();
            }

            return _instance;
        }
    }

    public ElretroAnalytics() { }


    /// <summary>
    /// The parameter dictionary is empty, so only the event name is recorded.
    /// </summary>
    public void SendCustom(string key)
    {
        Analytics.CustomEvent(key, new Dictionary<string, object>());
    }

    public void SendPick(int value)
    {
        Analytics.CustomEvent(ElretroAnalytics.ELRETRO_PICK, new Dictionary<string, object> 
        {
            { "characterId", value }
        });
    }

    /// <summary>
    /// All five values travel together as one ELRETRO_RESULT event, each under its own parameter
    /// key.
    /// </summary>
    public void SendResult(int infamy, int score, int coins, int characterId, int elapsed)
    {
        Analytics.CustomEvent(ElretroAnalytics.ELRETRO_RESULT, new Dictionary<string, object> 
        {
            { "infamy", infamy },
            { "score", score },
            { "coins", coins },
            { "characterId", characterId },
            { "elapsed", elapsed }
        });
    }

    /// <summary>
    /// The float price is cast to decimal and the currency code is fixed to USD.
    /// </summary>
    public void SendTransaction(string productId, float price)
    {

        Analytics.Transaction(productId, (decimal)price, "USD");
    }
}
