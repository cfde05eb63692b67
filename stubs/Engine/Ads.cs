// Stand-in for Unity Ads (UnityEngine.Advertisements): every ad shown is watched to the end; banners show and hide.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId)
        {
            Debug.Log("Ads: initialized for game " + gameId);
        }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ads: showing " + placementId);
            // Reports Finished at once and shows nothing; Unity Ads calls back only after the ad
            // closes.
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }

        public static class Banner
        {
            public static bool isShowing { get; private set; }

            public static void Show(string placementId)
            {
                isShowing = true;
                Debug.Log("Ads: banner " + placementId + " shown");
            }

            public static void Hide()
            {
                isShowing = false;
                Debug.Log("Ads: banner hidden");
            }
        }
    }
}
