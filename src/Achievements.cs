/*
 * Keeps the game's trophy table, saves which trophies are unlocked, passes awards on to GameCenter
 * and shows each new unlock as a timed banner with a sound. Start fills the table with
 * InitAchievements and then applies saved state with LoadAchievements, so the table must exist
 * before the unlock flags are read. AwardAchievement marks and saves a trophy and adds it to a
 * small fixed queue. Update drains that queue one banner at a time, but only after SetMenu has
 * supplied a menu. Saved state is a string with one character per trophy slot, written by
 * SaveAchievements.
 */
using UnityEngine;

public class Achievements : MonoBehaviour {

	public bool doLogging = true;

	private const float kTimeToShowNotification = 3.0f;
	private const float kTimeBetweenNotifications = 0.65f;
	private const int kMaxQueue = 5;
	private int queueSize = 0;
	/// <summary>
	/// Fixed-size FIFO of trophies waiting for a banner. Entry 0 is the one on screen, and
	/// queueSize counts the valid entries.
	/// </summary>
	private TrophyTypes[] showQueue = new TrophyTypes[kMaxQueue];
	/// <summary>
	/// Seconds left on the current banner. It counts down only once startedShow is true.
	/// </summary>
	private float showTime;
	/// <summary>
	/// Gap after a banner hides before the next one may appear. Update lowers it every frame,
	/// whether or not anything is queued.
	/// </summary>
	private float idleTime;
	private bool startedShow;

    private bool showNewToasts = true;

	private GameCenter gameCenter;
	private GameOptions options;
	private InGameMenus menu;

	/// <summary>
	/// Indexed by the TrophyTypes value. Slots that InitAchievements never fills keep a null name,
	/// and the counting methods use that to skip them.
	/// </summary>
	private Trophy[] achievements = new Trophy[(int)TrophyTypes.NUM_TROPHIES];
    private const string kAchievementKey = "TR";

	public AudioClip achievementSnd;

	private void InitAchievements() {
		// Trophy is a value type here, so each assignment into achievements copies it. Reusing
		// tempTrophy for the next entry leaves earlier entries untouched.
		Trophy tempTrophy;
		tempTrophy.unlocked = false;
		tempTrophy.gameCenterUnlocked = false;
		tempTrophy.description = string.Empty;
		tempTrophy.onlineId = string.Empty;

		tempTrophy.type = TrophyTypes.COMPLETE_TUTORIAL;
		tempTrophy.name = "Most Improved Racer";
		tempTrophy.description = "Complete the tutorial.";
		tempTrophy.onlineId = "tutorial";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.UNLOCK_RED_PANDA;
		tempTrophy.name = "Panda Commander";
		tempTrophy.description = "Unlock and play as the Red Panda.";
		tempTrophy.onlineId = "unlockCharRP";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.GET_5_HATS;
		tempTrophy.name = "Stylish Binturong";
		tempTrophy.description = "Unlock 5 or more hats.";
		tempTrophy.onlineId = "get5Hats";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.FIRST_GOLD;
		tempTrophy.name = "Golden One";
		tempTrophy.description = "Earn a gold medal on any track.";
		tempTrophy.onlineId = "firstGold";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.FIRST_PLATINUM;
		tempTrophy.name = "You're a Star";
		tempTrophy.description = "Earn a platinum star on any track.";
		tempTrophy.onlineId = "firstStar";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.FIRST_SUB10;
		tempTrophy.name = "Single Digit Club";
		tempTrophy.description = "Finish any track in under 10 seconds.";
		tempTrophy.onlineId = "firstSub10";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.FIRST_PICKUP;
		tempTrophy.name = "Finders Keepers";
		tempTrophy.description = "Get the ancient coin on any track.";
		tempTrophy.onlineId = "firstPickup";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.PICKUPS_20;
		tempTrophy.name = "Coin master";
		tempTrophy.description = "Get 20 or more ancient coins.";
		tempTrophy.onlineId = "pickups20";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.W2_UNLOCKED;
		tempTrophy.name = "Jungle Ruins Unlocked";
		tempTrophy.description = "Unlock world 2.";
		tempTrophy.onlineId = "unlockW2";
		achievements[(int)tempTrophy.type] = tempTrophy;

		tempTrophy.type = TrophyTypes.W3_UNLOCKED;
		tempTrophy.name = "Volcano Island Unlocked";
		tempTrophy.description = "Unlock world 3.";
		tempTrophy.onlineId = "unlockW3";
		achievements[(int)tempTrophy.type] = tempTrophy;

		// The per-world trophies share four base types and are shifted by GetWorldOffset. For
		// world 2 the gold entry lands at ALL_GOLD + 4.
		for (int world = 1; world <= HighScores.kMaxWorlds; ++world) {
			int offset = GetWorldOffset(world);

			tempTrophy.type = (TrophyTypes)((int)TrophyTypes.ALL_UNLOCKED + offset);
			tempTrophy.name = "Explorer (world " + world + ")";
			tempTrophy.description = "Complete all world " + world + " tracks.";
			tempTrophy.onlineId = "playedAllW" + world;
			achievements[(int)tempTrophy.type] = tempTrophy;

			tempTrophy.type = (TrophyTypes)((int)TrophyTypes.ALL_GOLD + offset);
			tempTrophy.name = "Golden One (world " + world + ")";
			tempTrophy.description = "Earn a gold medal on all world " + world + " tracks.";
			tempTrophy.onlineId = "goldAllW" + world;
			achievements[(int)tempTrophy.type] = tempTrophy;

			tempTrophy.type = (TrophyTypes)((int)TrophyTypes.ALL_PLATINUM + offset);
			tempTrophy.name = "All-Star (world " + world + ")";
			tempTrophy.description = "Earn a platinum star on all world " + world + " tracks.";
			tempTrophy.onlineId = "starAllW" + world;
			achievements[(int)tempTrophy.type] = tempTrophy;

			tempTrophy.type = (TrophyTypes)((int)TrophyTypes.ALL_PICKUPS + offset);
			tempTrophy.name = "Coin Collector (world " + world + ")";
			tempTrophy.description = "Get the ancient coin on all world " + world + " tracks.";
			tempTrophy.onlineId = "pickupAllW" + world;
			achievements[(int)tempTrophy.type] = tempTrophy;
		}
	}

	public int GetNumTrophies() {
		int numTrophies = 0;
		for (int i = 0; i < (int)TrophyTypes.NUM_TROPHIES; i++) {
			// Counts only filled slots, so gaps in the enum range don't inflate the total.
			if (achievements[i].name != null) {
				numTrophies++;
            }
        }

		return numTrophies;
    }

	public int GetNumUnlockedTrophies() {
		int numTrophies = 0;
		for (int i = 0; i < (int)TrophyTypes.NUM_TROPHIES; i++) {
			if (achievements[i].name != null && achievements[i].unlocked) {
				numTrophies++;
            }
        }

		return numTrophies;
    }

    /// <summary>
    /// Maps worlds 1, 2 and 3 to slot offsets 0, 4 and 8, one block per four per-world trophies. An
    /// out-of-range world is logged and then returns 0, the same as world 1.
    /// </summary>
    public static int GetWorldOffset(int world) {
		if (world < 1 || world > HighScores.kMaxWorlds)
			Debug.LogError("Invalid world in GetWorldOffset : " + world);

		if (world == 2)
			return 4;

        if (world == 3)
            return 8;

		return 0;
	}

	// Use this for initialization
	void Start () {
		gameCenter = GameObject.FindObjectOfType(typeof(GameCenter)) as GameCenter;
		options = GameObject.FindObjectOfType(typeof(GameOptions)) as GameOptions;

		InitAchievements();
		// Must follow InitAchievements, which would otherwise overwrite the loaded unlock flags
		// with false.
		LoadAchievements();
	}

    private void LoadAchievements() {
		// An absent key gives an empty string here, so every trophy starts locked. A shorter saved
		// string leaves the slots past its end locked.
		string tempString = PlayerPrefs.GetString(kAchievementKey);

		for (int i = 0; i < achievements.Length; i++) {
			if (i >= tempString.Length) {
				achievements[i].unlocked = false;
				continue;
			}

			// Each character position matches one trophy index. Only '|' means unlocked; any other
			// character reads as locked.
			achievements[i].unlocked = tempString.Substring(i, 1) == "|";
		}
    }

	public void AwardAchievement(TrophyTypes trophy, bool forceShow = false) {
		// Reported on every call, even when the trophy is already unlocked locally. GameCenter
		// itself skips the report when not signed in or when its cache shows the achievement
		// complete.
		gameCenter.UnlockAchievement(achievements[(int)trophy].onlineId);

		// forceShow re-saves and re-queues a banner for a trophy that is already unlocked.
		if (!achievements[(int)trophy].unlocked || forceShow) {
			if (doLogging) {
				Debug.Log("Unlocked Achievement " + trophy + " name : " + achievements[(int)trophy].name);
			}

			achievements[(int)trophy].unlocked = true;
			SaveAchievements();

			// When five banners are already waiting, the trophy is still saved as unlocked but
			// gets no banner.
			if (queueSize < kMaxQueue) {
				showQueue[queueSize++] = trophy;

                // Only the first queued item starts the timer here. Update starts each later item
                // once the one ahead of it expires.
                if (queueSize == 1) {
					NextAchievement();
				}
			}
		}
	}

	private void NextAchievement() {
		showTime = kTimeToShowNotification;
		startedShow = false;
	}

	// Update is called once per frame
	void Update () {
		// Without a menu nothing is shown and the queue just waits, while idleTime still runs down
		// below.
		if (queueSize > 0 && menu != null) {
			// A banner starts only when toasts are enabled and the gap after the previous banner
			// has elapsed. With 0.65 s of idle time left, roughly that long passes before the next
			// one shows.
			if (!startedShow && showNewToasts && idleTime <= 0.0f) {
				startedShow = true;
				PlayAchievementSnd();
				menu.ShowAchievementBanner(achievements[(int)showQueue[0]].name, showQueue[0]);
			}

			if (startedShow) {
				showTime = Mathf.Max(0.0f, showTime - Time.deltaTime);
				if (showTime <= 0.0f) {
                    // remove top
					for (int i = 0; i < kMaxQueue - 1; ++i) {
						showQueue[i] = showQueue[i + 1];
					}
					queueSize--;

					menu.HideAchievementBanner();
					idleTime = kTimeBetweenNotifications;

					if (queueSize > 0) {
						NextAchievement();
					}
				}
			}
		}
		idleTime = Mathf.Max(0.0f, idleTime - Time.deltaTime);

	}

	public void SetMenu(InGameMenus levelMenu) {
		menu = levelMenu;
	}

	private void SaveAchievements() {
		string tempString = string.Empty;

		// Writes one character for every slot, including empty ones. The string length therefore
		// equals the table length, and LoadAchievements can read it by index.
		for (int i = 0; i < achievements.Length; i++) {
			if (achievements[i].unlocked)
				tempString += "|";
			else
				tempString += "-";
		}

        PlayerPrefs.SetString(kAchievementKey, tempString);
        PlayerPrefs.Save();
	}

	public Trophy GetAchievement(TrophyTypes trophy) {
		return achievements[(int)trophy];
	}

	public bool IsUnlocked(TrophyTypes trophy) {
		return achievements[(int)trophy].unlocked;
	}

	public void ResetAllAchievements(bool local, bool online) {
		if (local) {
		    // Clearing the stored string and reloading also relocks every trophy in memory.
		    PlayerPrefs.SetString(kAchievementKey, string.Empty);
            PlayerPrefs.Save();

			LoadAchievements();
		}

		if (online) {
			gameCenter.ResetAllAchievements();
		}
	}

	public void PlayAchievementSnd() {
		if (achievementSnd != null) {
			// Plays at this object's position, scaled by the sound volume from the GameOptions
			// that Start looked up.
			AudioSource.PlayClipAtPoint(achievementSnd, transform.position, options.soundVolume);
		}
	}

	public void ShowNewToasts(bool enabled) {
		showNewToasts = enabled;
	}
}
