using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded videos for jokers, an interstitial every few games and the gameplay banner; players who
/// bought no-ads see only the videos they ask for.
/// </summary>
public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;

    public string gameId = "YOUR_GAME_ID";
    public string rewardedVideoPlacementId = "rewardedVideo";
    public string interstitialPlacementId = "video";
    public string bannerPlacementId = "banner";

    // An interstitial is shown when the games in a row are a multiple of this
    public int gamesBetweenInterstitials = 3;

    public Action onJokerAdFinished;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            Advertisement.Initialize(gameId);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void PlayRewardedVideo()
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = OnRewardedVideoResult;
        Advertisement.Show(rewardedVideoPlacementId, options);
    }

    private void OnRewardedVideoResult(ShowResult result)
    {
        Debug.Log("Rewarded video result: " + result);

        // Only an ad watched to the end gives the reward.
        if (result == ShowResult.Finished)
        {
            onJokerAdFinished.SafeInvoke();
        }
    }

    public void CheckAndPlayNewGameNotRewardedVideo()
    {
        if (HasPurchased() || gamesBetweenInterstitials <= 0)
        {
            return;
        }

        int gamesInARow = Prefs.levelsCompletedInARow;
        if (gamesInARow > 0 && gamesInARow % gamesBetweenInterstitials == 0)
        {
            ShowOptions options = new ShowOptions();
            options.resultCallback = (ShowResult result) => { Debug.Log("Interstitial result: " + result); };
            Advertisement.Show(interstitialPlacementId, options);
        }
    }

    public void ShowBanner()
    {
        if (HasPurchased())
        {
            return;
        }

        Advertisement.Banner.Show(bannerPlacementId);
    }

    public void HideBanner()
    {
        Advertisement.Banner.Hide();
    }

    private bool HasPurchased()
    {
        return AccountManager.instance != null && AccountManager.instance.playerAccount != null && AccountManager.instance.playerAccount.hasPurchased;
    }
}
