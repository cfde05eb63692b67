using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager Instance;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// where: the screen that offered the ad; amount: the jokers it gives.
    /// </summary>
    public void AnalyticsRewardedVideo(string where, int amount)
    {
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "where", where },
            { "amount", amount }
        };

        Analytics.CustomEvent("rewarded_video", data);
    }
}
