// Plain stand-in of the engine's social platform API backed by Game Center (Social,
// UnityEngine.SocialPlatforms, UnityEngine.SocialPlatforms.GameCenter): only what the game calls.
// On an iPhone the local user signs in; elsewhere sign-in fails. Reported achievements and
// scores are kept in memory and loaded back; the achievement and leaderboard screens print what
// they hold, one line each; a reset clears the achievements. Answers come at once.
// Social is in namespace UnityEngine because PlatformSpecificBtn.cs names it with only `using UnityEngine;`.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope { Today, Week, AllTime }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }

    public interface IScore
    {
        string leaderboardID { get; }
        long value { get; }
        string userID { get; }
    }

    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        internal class LocalUser : ILocalUser
        {
            public bool authenticated { get; internal set; }
            public string userName { get; internal set; } = string.Empty;

            public void Authenticate(Action<bool> callback)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    authenticated = true;
                    // The name is fixed in this stub, where Game Center gives the signed-in
                    // player's own alias.
                    userName = "Player";
                }
                callback?.Invoke(authenticated);
            }
        }

        internal class Achievement : IAchievement
        {
            public string id { get; internal set; }
            public double percentCompleted { get; internal set; }
        }

        internal class Score : IScore
        {
            public string leaderboardID { get; internal set; }
            public long value { get; internal set; }
            public string userID { get; internal set; }
        }

        internal static readonly LocalUser user = new LocalUser();
        internal static readonly List<Achievement> achievements = new List<Achievement>();
        internal static readonly List<Score> scores = new List<Score>();

        internal static void Reset()
        {
            user.authenticated = false;
            user.userName = string.Empty;
            achievements.Clear();
            scores.Clear();
        }

        public static ILocalUser localUser
        {
            get { return user; }
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(achievements.ToArray());
        }

        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            callback?.Invoke(scores.FindAll(s => s.leaderboardID == leaderboardID).ToArray());
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            Achievement a = achievements.Find(x => x.id == achievementID);
            if (a == null)
            {
                a = new Achievement { id = achievementID };
                achievements.Add(a);
            }
            a.percentCompleted = Math.Max(a.percentCompleted, progress);
            callback?.Invoke(true);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            // Each report adds a new entry, so one player can hold several scores on a board,
            // unlike Game Center, which keeps one best score per player.
            scores.Add(new Score { leaderboardID = board, value = score, userID = user.userName });
            callback?.Invoke(true);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Game Center achievements: " + achievements.Count);
            foreach (Achievement a in achievements)
            {
                Debug.Log("Game Center achievement " + a.id + " " + a.percentCompleted + "%");
            }
        }

        public static void ShowLeaderboardUI()
        {
            PrintScores(null);
        }

        // Prints the scores of one board, or of every board when board is null.
        internal static void PrintScores(string board)
        {
            List<Score> shown = scores.FindAll(s => board == null || s.leaderboardID == board);
            Debug.Log("Game Center leaderboard " + (board ?? "(all)") + ": " + shown.Count);
            foreach (Score s in shown)
            {
                Debug.Log("Game Center score " + s.leaderboardID + " " + s.value + " " + s.userID);
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public static class GameCenterPlatform
    {
        internal static bool showCompletionBanner = true;

        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
            // Only the flag is stored and nothing reads it, so no banner is ever shown in this
            // stub, while Unity turns the iOS completion banner on or off.
            showCompletionBanner = value;
        }

        public static void ResetAllAchievements(Action<bool> callback)
        {
            Social.achievements.Clear();
            callback?.Invoke(true);
        }

        public static void ShowLeaderboardUI(string leaderboardID, TimeScope timeScope)
        {
            // The time scope is ignored in this stub, while Unity opens the leaderboard screen on
            // the given scope.
            Social.PrintScores(leaderboardID);
        }
    }
}
