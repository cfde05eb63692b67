// Stand-in for Google Play Games (GooglePlayGames): the social platform that takes scores and shows leaderboards.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public enum UIStatus { Valid = 1, InternalError = -2, UserClosedUI = -6 }

    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Always reports success in this stub; Play Games reports false when the score can't be
        /// posted, such as when no one is signed in.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Play Games: score " + score + " reported to " + board);
            callback?.Invoke(true);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            Debug.Log("Play Games: leaderboard " + leaderboardId + " shown");
            callback?.Invoke(UIStatus.Valid);
        }
    }
}
