/*
 * Wraps Unity's Social API for GameCenter: sign-in, achievement reporting, leaderboards and score
 * submission. After a successful sign-in it loads the player's achievement progress into a local
 * cache. UnlockAchievement checks that cache so completed achievements aren't reported again.
 * Successful reports and resets update the cache as well.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameCenter : MonoBehaviour {

	/// <summary>
	/// Cached copy of one achievement's id and percent completed. It comes either from the service
	/// or from a successful report.
	/// </summary>
	private struct localAchievement {
		public string id;
		public double percentCompleted;
		public localAchievement(string inId, double inPercent) {
			id = inId;
			percentCompleted = inPercent;
		}
	}

	private List<localAchievement> savedAchievements = new List<localAchievement> ();

	// Use this for initialization
	void Start () {
		DoAuthentication();
	}

	/// <summary>
	/// DoAuthentication runs again whenever the app resumes. It only asks for sign-in when the user
	/// isn't already authenticated.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if (!paused)
			DoAuthentication();

	}

	public void DoAuthentication() {
		// Sign-in is only requested on iOS; on other platforms nothing is requested here.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if(!Social.localUser.authenticated) {
				Social.localUser.Authenticate (OnAuthentication);
			}
		}
	}

	void OnAuthentication (bool success) {
		if (success) {
			Debug.Log ("Authenticated " + Social.localUser.userName + ", checking achievements");
			// Turns off the platform's own completion banner, leaving the in-game banner from
			// Achievements as the notification.
			GameCenterPlatform.ShowDefaultAchievementCompletionBanner (false);
			Social.LoadAchievements (ProcessLoadedAchievements);
		} else {
			Debug.Log ("Failed to authenticate");
		}
	}

	void ProcessLoadedAchievements (IAchievement[] achievements) {
		Debug.Log ("Got " + achievements.Length + " achievements");
		// Replaces the whole cache with the service's current list.
		savedAchievements.Clear ();
		for (int i = 0; i < achievements.Length; ++i) {
			savedAchievements.Add(new localAchievement(achievements[i].id, achievements[i].percentCompleted));
		}
	}

	public void UnlockAchievement(string achievementId) {
		// 100 means fully complete. The cache is updated only from the success callback.
		if (Social.localUser.authenticated && !IsAchievementCompleted(achievementId)) {
			Social.ReportProgress (achievementId, 100.0f, result => {
				if (result) {
					UnlockLocalAchievement (achievementId);
					Debug.Log ("Successfully reported achievement progress " + achievementId);
				} else
					Debug.Log ("Failed to report achievement" + achievementId);
			});
		}
	}

	public bool IsAchievementCompleted(string achievementId) {
		foreach (localAchievement achievement in savedAchievements) {
			if (achievement.id == achievementId)
				return achievement.percentCompleted >= 100.0f;
		}
		return false;
	}

	public void UnlockLocalAchievement (string achievementId) {
		// check if already unlocked
		for (int i = 0; i < savedAchievements.Count; ++i) {
			// The list holds structs, and reading savedAchievements[i] gives a copy. So the entry
			// is replaced with a new value rather than modified in place.
			if (savedAchievements [i].id == achievementId) {
				if (savedAchievements [i].percentCompleted < 100.0f)
					savedAchievements [i] = new localAchievement (achievementId, 100.0f);
				return;
			}
		}
		savedAchievements.Add (new localAchievement (achievementId, 100.0f));
	}

	public void ResetAllAchievements() {
		if (Social.localUser.authenticated) {
			GameCenterPlatform.ResetAllAchievements (resetResult => {
				if (resetResult)
					Debug.Log ("Reset done.");
				else
					Debug.Log ("Reset failed.");
			});
		}
		// The cache is cleared right away, even when not signed in and before the online reset
		// reports back.
		savedAchievements.Clear ();
	}

	public void ShowAchievements() {
		if (Social.localUser.authenticated) {
			Social.ShowAchievementsUI ();
		}
	}

	public void GetScores(string boardId) {
		Social.LoadScores (boardId, ProcessLoadedScores);
	}

	void ProcessLoadedScores (IScore[] scores) {
		for (int i = 0; i < scores.Length; ++i) {
		}
	}

	public void ShowLeaderboard() {
		if (Social.localUser.authenticated) {
			Social.ShowLeaderboardUI ();
		}
	}

	public void ShowLeaderboardForTrack(string trackName) {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			GameCenterPlatform.ShowLeaderboardUI (trackName, TimeScope.AllTime);
		}
	}

	public void ReportScore (long timeMs, string trackName) {
		if (Social.localUser.authenticated) {
			// sorting by time with this gamecenter api doesn't seems posible
			long divScore = timeMs / 10;

			Social.ReportScore (divScore, trackName, scoreResult => {
				Debug.Log (scoreResult ? "Score reported" : "Score report failed.");
			});
		}
	}
}
