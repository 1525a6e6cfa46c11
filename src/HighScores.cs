/*
 * Keeps race results and progress for a fixed grid of 3 worlds by 7 tracks: a local, a friend and
 * a global top-6 table per track, plus per-track medals and pickups, world unlocks, and the best
 * result the server has acknowledged. Every per-track array uses the flat index from
 * GetTrackIndex, and the current track's index is cached by OnTrackLoaded. Awake loads the saved
 * state from PlayerPrefs. AddScore then writes a finished run into all three tables and reports it
 * online. Server replies come back through OnlineDB callbacks (ParseScores, ParseRank,
 * ParseReportMedalCount), which fill the global table and the acknowledged values and persist
 * them. Medal and pickup strings are saved with a 10-character hash prefix, and LoadMedals and
 * LoadPickups ignore the whole string when that prefix does not match.
 */
using UnityEngine;
using System;
using BCCC = ClientCryptConstants;

public class HighScores : MonoBehaviour
{
	public bool doLogging;

	/// <summary>
	/// One table of scores plus per-track bookkeeping, sized for every world and track. All arrays
	/// share the index from GetTrackIndex, and scores is [track, slot] with slot 0 holding the
	/// fastest time.
	/// </summary>
	public class ScoreList {
		public Score[,] scores;
		public LastScore[] last;
		public AckedScore[] bestAcked;
		public ScoreRank[] trackRank;
		public ScoreLoadState[] loadState;

		public ScoreList()
		{
			Init();
		}

		/// <summary>
		/// Reallocates every array, so any earlier contents are dropped. Times are milliseconds
		/// where 0 means an empty slot, playerId -1 marks an entry with no player, and each track
		/// starts UNLOADED.
		/// </summary>
		public void Init() {
			scores = new Score[kMaxWorlds * kMaxTracks, kScoresPerTrack];
			last = new LastScore[kMaxWorlds * kMaxTracks];
			bestAcked = new AckedScore[kMaxWorlds * kMaxTracks];
			trackRank = new ScoreRank[kMaxWorlds * kMaxTracks];
			loadState = new ScoreLoadState[kMaxWorlds * kMaxTracks];


			int numTracks = kMaxWorlds * kMaxTracks;
			for (int i = 0; i<numTracks; i++)
			{
				for (int j = 0; j < kScoresPerTrack; j++) {
					scores[i, j].name = "";
					scores[i, j].time = 0;
					scores[i, j].place = 0;
					scores[i, j].playerId = -1;
				}
				bestAcked[i].time = 0;
				trackRank[i].rank = 0;
				trackRank[i].totalPlayers = 0;
				loadState[i] = ScoreLoadState.UNLOADED;

				ResetLastScore(i);
			}
		}

		/// <summary>
		/// Clears the record of the most recent run on one track, so that no extra "last run" row
		/// is drawn for it.
		/// </summary>
		public void ResetLastScore(int trackIdx) {
			last[trackIdx].time = 0;
			last[trackIdx].place = 0;
			last[trackIdx].scoreAdded = false;
		}

		/// <summary>
		/// Blanks name, time and place in all 6 slots but leaves playerId as it was. ParseScores
		/// calls this before checking whether the reply succeeded, so a failed reply also empties
		/// the table.
		/// </summary>
		public void ResetTrackScores(int trackIdx) {
			for (int i=0; i < kScoresPerTrack; i++) {
				scores[trackIdx, i].name = string.Empty;
				scores[trackIdx, i].time = 0;
				scores[trackIdx, i].place = 0;
			}
		}

		/// <summary>
		/// Finds the slot whose place equals the last run's place. It returns -1 when the last run
		/// did not place (place 0) or when no slot carries that place number.
		/// </summary>
		public int FindLastPlaceIndex(int trackIdx) {
			if (last[trackIdx].place == 0) return -1;
			for (int i=0; i<kScoresPerTrack; i++) {
				if (scores[trackIdx, i].place == last[trackIdx].place) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Converts slot 0's milliseconds to seconds, e.g. 61234 gives 61.234. An empty track gives
		/// 0.
		/// </summary>
		public float GetBestTime(int trackIdx) {
			return scores[trackIdx,0].time * 0.001f;
		}
	}

	public struct ScoreRank {
		// which place
		public int rank;
		// how many players
		public int totalPlayers;
	}

	// Structure to hold last score in case it isn't in the top scores
	public struct LastScore {
		/// <summary>
		/// Milliseconds, with 0 meaning no run recorded.
		/// </summary>
		public int time;
		/// <summary>
		/// 1-based place in the table. 0 or -1 means the run did not make the table, depending on
		/// which Add method wrote it.
		/// </summary>
		public int place;
		public bool scoreAdded; // True if added to scorelist
	}


	public struct AckedScore {
		public int time; // 0 if unknown
	}


	/// <summary>
	/// A table entry: time in milliseconds (0 means empty), a 1-based place, and playerId (-1 by
	/// default, -2 for the local player in the friend table).
	/// </summary>
	public struct Score {
		public int time;
		public int place;
		public int playerId;
		public string name;
	}


	/// <summary>
	/// Size of each table per track. It bounds the slot loops and the numbered server fields
	/// accepted by ParseScores.
	/// </summary>
	private const int kScoresPerTrack = 6;
	private const int kEmptyValue = 0;
	public const int kMaxWorlds = 3;
	public const int kMaxTracks = 7;
	private const string kEmptyName = "";
	
	private const int kSaltNum = 19371;

	private bool[] worldUnlocked = new bool[kMaxWorlds];
	private bool[] playedWorldUnlockAnim = new bool[kMaxWorlds];

	/// <summary>
	/// Thresholds indexed by 0-based world. CheckWorldUnlocks starts at index 1, so the first world
	/// needs nothing; e.g. the second world needs 16 medals and 2 pickups.
	/// </summary>
	public static int[] medalsToUnlock = new int[kMaxWorlds] {0, 16, 34};
	public static int[] pickupsToUnlock = new int[kMaxWorlds] {0, 2, 4};

	
	// Index by (world - 1) * kMaxTracks + (track - 1)
	private ScoreList local = new ScoreList();
	/// <summary>
	/// Friend and global tables use the same layout. Their PlayerPrefs keys differ from the local
	/// ones only by the suffix from GetPrefsName.
	/// </summary>
	private ScoreList friend = new ScoreList();
	private ScoreList global = new ScoreList();

	private const string kPickupKey = "Pickups";
	private const string kMedalKey = "Medals";
	private const string kAckedMedalCountKey = "AckedMedalCount";
	private const string kAckedPickupCountKey = "AckedPickupCount";
	
	/// <summary>
	/// Holds (int)AwardedMedals for the best local time on each track. GetMedalTotal sums these
	/// numbers, so a higher medal counts for more.
	/// </summary>
	private int[] medalArray = new int[kMaxWorlds * kMaxTracks];
	/// <summary>
	/// 1 when the track's pickup has been collected, otherwise 0.
	/// </summary>
	private int[] pickupArray = new int[kMaxWorlds * kMaxTracks];
	public Sprite[] MedalSpritesSmall = new Sprite[5];
	
	/// <summary>
	/// Counts last confirmed by the server. ReportMedalCount sends only when the current totals
	/// exceed these.
	/// </summary>
	private int bestAckedMedalCount;
	private int bestAckedPickupCount;


	private LevelProperties levelMgr;
	private GameOptions options;
	private int currentTrackIdx;

	private OnlineDB onlineDb;
	private GameCenter gameCenter;

	/// <summary>
	/// Appended to the saved medal and pickup strings before hashing. The same value must be used
	/// on save and load, or every saved string is discarded.
	/// </summary>
	private const string kCatString = ClientCryptConstants.kStr3;

	/// <summary>
	/// Load order matters only in that OnTrackLoaded runs last and needs no saved state. If no
	/// LevelProperties exists yet, currentTrackIdx stays 0, which is world 1, track 1.
	/// </summary>
	void Awake() {
		onlineDb = FindObjectOfType(typeof(OnlineDB)) as OnlineDB;
		gameCenter = FindObjectOfType(typeof(GameCenter)) as GameCenter;
		options = FindObjectOfType(typeof(GameOptions)) as GameOptions;

		LoadWorldUnlocks();
		LoadMedals();
		LoadPickups();
		LoadBestAcked();
		OnTrackLoaded();
	}

	/// <summary>
	/// Run again after each level loads so that currentTrackIdx follows the active LevelProperties.
	/// An out-of-range world or track is logged, but the index is still computed from it.
	/// </summary>
	public void OnTrackLoaded() {
		levelMgr = FindObjectOfType(typeof(LevelProperties)) as LevelProperties;
		if (levelMgr != null) {
			if (levelMgr.worldIndex > kMaxWorlds ||
			    levelMgr.trackIndex > TrackInfo.GetNumTracksInWorld(levelMgr.worldIndex) ||
				levelMgr.trackIndex > kMaxTracks) {
				Debug.LogError("Track overflow " + levelMgr.worldIndex + "-" + levelMgr.trackIndex);
			}
			currentTrackIdx = GetTrackIndex(levelMgr.worldIndex, levelMgr.trackIndex);
		}
	}

	// Unique string for track based on world and track number
	public static string GetTrackString(int world, int track) {
		// E.g. world 2, track 3 gives "W2T3". This string identifies the score sent to gameCenter.
		return "W" + world + "T" + track;
	}

	private int GetTrackIndex(int world, int track){
		// Maps 1-based world and track to a flat 0-based index, e.g. world 2, track 3 gives 1*7 +
		// 2 = 9. A world with fewer tracks still reserves 7 slots.
		return ((world - 1) * kMaxTracks) + (track - 1);
	}

	private string GetKey(int world, int track, int place) {
		// Per-slot time key, e.g. world 1, track 4, slot 0 gives "Hs_1.4.0". Callers append the
		// GetPrefsName suffix.
		return "Hs_" + world.ToString() + "." + track.ToString() + "." + place.ToString();
	}

	private string GetNameKey(int world, int track, int place) {
		return "Hsn_" + world.ToString() + "." + track.ToString() + "." + place.ToString();
	}

	private string GetPlayerKey(int world, int track, int place) {
		return "Hsid_" + world.ToString() + "." + track.ToString() + "." + place.ToString();
	}

	private string GetAckedKey(int world, int track, string extra) {
		// E.g. GetAckedKey(1, 2, "rank") gives "Ack_rank_1.2."; only the global table's values are
		// stored under these keys.
		return "Ack_" + extra + "_" + world.ToString() + "." + track.ToString() + ".";
	}


	/// <summary>
	/// Marks the current track's pickup and saves only on the first collection, so repeat pickups
	/// cause no write.
	/// </summary>
	public void UnlockPickupForTrack() {
		if (pickupArray[currentTrackIdx] == 0) {
			pickupArray[currentTrackIdx] = 1;
			SavePickups();
		}
	}


	/// <summary>
	/// Builds one "|w.t.v" entry per track, e.g. "|1.1.0|1.2.1…" for all 21 tracks. It then
	/// prefixes the first 10 characters of the hash of that string plus kCatString and saves the
	/// result under kPickupKey.
	/// </summary>
	public void SavePickups() {
		string allStr = string.Empty;
		for (int w=1; w <= kMaxWorlds; w++)
		{
			for (int t = 1; t <= kMaxTracks; t++)
			{
				allStr += "|" + w + "." + t + "." +
					pickupArray[GetTrackIndex(w, t)];
			}
		}
		string hash = bcUtil.CalculateMD5Hash(allStr + kCatString);
		allStr = hash.Substring(0, 10) + allStr;
		PlayerPrefs.SetString(kPickupKey, allStr);
		PlayerPrefs.Save();
	}

	public void LoadPickups() {
		// Clears first, so a missing, short or mismatched save leaves every pickup at 0.
		ClearPickups(false);

		string allStr = PlayerPrefs.GetString(kPickupKey);
		// 10 characters or fewer means there is no data beyond the hash prefix.
		if (allStr.Length <= 10) {
			return;
		}
		string hash = allStr.Substring(0, 10);
		// Recomputes the prefix the same way SavePickups does. Any edit to the data makes the two
		// prefixes differ, and the whole string is rejected.
		string checkHash = bcUtil.CalculateMD5Hash(allStr.Substring(10) + kCatString). Substring(0, 10);
		if (hash != checkHash) {
			return;
		}
		// Element 0 is the hash prefix before the first '|', so parsing starts at 1.
		string[] pickups = allStr.Split('|');
		for (int p = 1; p < pickups.Length; p++) {
			if (pickups[p].Length <= 4) {
				continue;
			}
			// Reads single digits at positions 0, 2 and 4 by subtracting the character code of
			// '0', e.g. "1.2.1" gives world 1, track 2, value 1. Entries of 4 characters or fewer
			// were skipped just above.
			int world = pickups[p][0] - 48;
			int track = pickups[p][2] - 48;
			if (world < 1 || world > kMaxWorlds || track < 1 || track > kMaxTracks) {
				continue;
			}
			pickupArray[GetTrackIndex(world, track)] = pickups[p][4] - 48;
		}
	}

	public bool HasPickupForTrack() {
		return (pickupArray[currentTrackIdx] != 0);
	}

	public bool HasPickupForTrack(int world, int track) {
		return (pickupArray[GetTrackIndex(world, track)] != 0);
	}


	/// <summary>
	/// Counts tracks with a pickup across all worlds. CheckWorldUnlocks and ReportMedalCount
	/// compare this count against thresholds.
	/// </summary>
	public int GetPickupTotal() {
		int total = 0;
		for (int world = 1; world <= kMaxWorlds; world++) {
			total += GetPickupTotal(world);
		}
		return total;
	}

	public int GetPickupTotal(int world) {
		int total = 0;
		for (int track = 1; track <= kMaxTracks; track++) {
			int idx = GetTrackIndex(world, track);
			if (pickupArray[idx] != 0) {
				total++;
			}
		}
		return total;
	}

	/// <summary>
	/// Pass false when a load will follow, so the save is not overwritten with zeros.
	/// </summary>
	public void ClearPickups(bool save) {
		for (int world = 1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {
				pickupArray[GetTrackIndex(world, track)] = 0;
			}
		}
		if (save) {
			SavePickups();
		}
	}

	public void ClearTrackPickup(int world, int track) {
		pickupArray[GetTrackIndex(world, track)] = 0;
		SavePickups();
	}

	/// <summary>
	/// Resets memory only. SaveMedals must follow to persist the change.
	/// </summary>
	public void ClearMedals() {
		for (int world = 1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {
				medalArray[GetTrackIndex(world, track)] = 0;
			}
		}
	}

	/// <summary>
	/// Same layout and hash prefix as SavePickups, stored under kMedalKey. Each value is a single
	/// digit, because LoadMedals reads one character.
	/// </summary>
	public void SaveMedals() {
		string allStr = string.Empty;
		for (int world=1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {
				allStr += "|" + world + "." + track + "." +
				    medalArray[GetTrackIndex(world, track)];
			}
		}
		string hash = bcUtil.CalculateMD5Hash(allStr + kCatString);
		allStr = hash.Substring(0, 10) + allStr;
		PlayerPrefs.SetString(kMedalKey, allStr);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Mirrors LoadPickups: a missing, short or mismatched string leaves every medal at NONE (0).
	/// </summary>
	public void LoadMedals() {
		ClearMedals();

		string allStr = PlayerPrefs.GetString(kMedalKey);
		if (allStr.Length <= 10) {
			return;
		}
		string hash = allStr.Substring(0, 10);
		string checkHash = bcUtil.CalculateMD5Hash(allStr.Substring(10) + kCatString).Substring(0, 10);
		if (hash != checkHash) {
			return;
		}
		string[] medals = allStr.Split('|');
		for (int m = 1; m < medals.Length; m++) {
			if (medals[m].Length <= 4) {
				continue;
			}
			int world = medals[m][0] - 48;
			int track = medals[m][2] - 48;
			if (world < 1 || world > kMaxWorlds || track < 1 || track > kMaxTracks) {
				continue;
			}
			medalArray[GetTrackIndex(world, track)] = medals[m][4] - 48;
		}
	}

	/// <summary>
	/// Takes a 0-based world index, unlike the public 1-based accessors below.
	/// </summary>
	private void UnlockWorld(int w) {
		worldUnlocked[w] = true;
		SaveWorldUnlocks();
	}

	/// <summary>
	/// Compares the combined medal and pickup totals to each locked world's thresholds. Unlocking
	/// only ever sets flags; nothing here relocks a world.
	/// </summary>
	public void CheckWorldUnlocks() {
		int medalTotal = GetMedalTotal();
		int pickupTotal = GetPickupTotal();
		for (int i=1; i < kMaxWorlds; i++) {
			if (!worldUnlocked[i] &&
			    medalTotal >= medalsToUnlock[i] &&
			    pickupTotal >= pickupsToUnlock[i]) {
				UnlockWorld(i);
			}
		}
	}

	/// <summary>
	/// Keys use the 0-based index, e.g. the first world is "W0_Unlock".
	/// </summary>
	private string GetWorldUnlockKey(int w) {
		return "W" + w + "_Unlock";
	}

	private string GetWorldUnlockAnimKey(int w) {
		return "W" + w + "_UnlockAnim";
	}

	/// <summary>
	/// Takes a 1-based world. A world past the end reports locked instead of reading outside the
	/// array.
	/// </summary>
	public bool IsWorldUnlocked(int w) {
		if (w-1 >= kMaxWorlds) return false;
		return worldUnlocked[w-1];
	}

	public bool PlayedWorldUnlockAnim(int w) {
		return playedWorldUnlockAnim[w-1];
	}

	public void SetPlayedWorldUnlockAnim(int w) {
		playedWorldUnlockAnim[w-1] = true;
		SaveWorldUnlocks();
	}

	public void SaveWorldUnlocks() {
		for (int i=0; i < kMaxWorlds; i++) {
			PlayerPrefs.SetInt(GetWorldUnlockKey(i), worldUnlocked[i]? 1:0);
			PlayerPrefs.SetInt(GetWorldUnlockAnimKey(i), playedWorldUnlockAnim[i]? 1:0);
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A missing key reads as 0, so it is treated as locked. The first world and its animation are
	/// then forced on, so world 1 is always open.
	/// </summary>
	public void LoadWorldUnlocks() {
		for (int i=0; i < kMaxWorlds; i++) {
			worldUnlocked[i] = (PlayerPrefs.GetInt(GetWorldUnlockKey(i)) == 1);
			playedWorldUnlockAnim[i] = (PlayerPrefs.GetInt(GetWorldUnlockAnimKey(i)) == 1);
		}
		worldUnlocked[0] = true;
		playedWorldUnlockAnim[0] = true;
	}

	public void UnlockAllWorlds() {
		for (int i=0; i < kMaxWorlds; i++) {
			worldUnlocked[i] = true;
		}
		SaveWorldUnlocks();
	}

	/// <summary>
	/// Deletes the saved flags and reloads them, which leaves only the first world unlocked.
	/// </summary>
	public void ClearWorldUnlocks() {
		for (int i=0; i < kMaxWorlds; i++) {
			PlayerPrefs.DeleteKey(GetWorldUnlockKey(i));
			PlayerPrefs.DeleteKey(GetWorldUnlockAnimKey(i));
		}
		LoadWorldUnlocks();
	}

	/// <summary>
	/// DEFAULT resolves to the type chosen in GameOptions. Any other unknown type is logged and
	/// returns null, which callers here do not check.
	/// </summary>
	public ScoreList GetScorelist(ScoreType type) {
		if (type == ScoreType.DEFAULT) {
			type = options.defaultScoreType;
		}
		if (type == ScoreType.LOCAL) {
			return local;
		} else if (type == ScoreType.GLOBAL) {
			return global;
		} else if (type == ScoreType.FRIEND) {
			return friend;
		} else Debug.LogError("Invalid Score Type " + type);
		return null;
	}

	/// <summary>
	/// LOCAL returns an empty suffix, so local keys are the bare ones such as "Hs_1.4.0".
	/// </summary>
	public string GetPrefsName(ScoreType type) {
		if (type == ScoreType.GLOBAL) {
			return "global";
		} else if (type == ScoreType.FRIEND) {
			return "friend";
		}
		return string.Empty;
	}

	/// <summary>
	/// Inserts the local best into the friend table as playerId -2, the same id AddScore uses.
	/// Nothing happens when the track has no local time.
	/// </summary>
	public void CopyBestLocalScoreToFriend(int world, int track, string localPlayerName) {
		int trackIdx = GetTrackIndex(world, track);
		int time = local.scores[trackIdx, 0].time;
		if (time > 0) {
			AddScoreFriend(localPlayerName, time, -2, world, track);
		}
	}

	public int GetFriendPlayerIdAtIndex(int world, int track, int idx) {
		int trackIdx = GetTrackIndex(world, track);
		return friend.scores[trackIdx, idx].playerId;
	}

	/// <summary>
	/// place is a 0-based slot here. The time comes back as seconds with three decimals and a
	/// trailing newline, e.g. 61234 ms gives "61.234\n". The method returns false for an empty
	/// slot.
	/// </summary>
	public bool GetInfoForPlace(int world, int track, int place, ScoreType scoretype,
	                               out string nameStr, out string timeStr) {
		timeStr = string.Empty;
		nameStr = string.Empty;
		
		// Get Score list based on type
		ScoreList scorelist = GetScorelist(scoretype);
		int trackIdx = GetTrackIndex(world, track);
		if (scorelist.scores[trackIdx, place].time > 0) {
			nameStr = scorelist.scores[trackIdx, place].name;
			float time = scorelist.scores[trackIdx, place].time * 0.001f;
			timeStr += time.ToString("#,0.000") + "\n";
			return true;
		}
		return false;
	}

	public int GetPlacementIndex(ScoreType type) {
		ScoreList scorelist = GetScorelist(type);
		return scorelist.FindLastPlaceIndex(currentTrackIdx);
	}

	/// <summary>
	/// Returns only the time column, without the last-run row and without highlighting.
	/// </summary>
	public string GetCombinedHighscoresString(int world, int track, int maxScores, ScoreType scoretype) {
		string placeStr, timeStr, nameStr;
		int highlightIdx;
		GetHighscoresString(world, track, maxScores, scoretype, false,
		                    out placeStr, out timeStr, out nameStr, out highlightIdx, false);
		return (timeStr);
	}

	/// <summary>
	/// Depends on levelMgr having been found by OnTrackLoaded. It always shows the last run, with a
	/// separator line before it.
	/// </summary>
	public bool GetHighscoresStringForCurrentTrack(int maxScores, 
	                                               out string placeStr,
	                                               out string timeStr,
	                                               out string nameStr,
	                                               out int highlightIdx) {
		return GetHighscoresString(levelMgr.worldIndex, levelMgr.trackIndex, maxScores,
		                           options.defaultScoreType, true,
		                           out placeStr, out timeStr, out nameStr, out highlightIdx, true);
	}

	/// <summary>
	/// Fills three parallel column strings separated by newlines, one line per shown row.
	/// highlightIdx is the 0-based row of the player's run, or -1. It returns false with a status
	/// message when the table is not READY.
	/// </summary>
	public bool GetHighscoresString(int world, int track, int maxScores, ScoreType scoretype,
	                                bool showLastRun,
	                                 out string placeStr, out string timeStr, out string nameStr,
	                                out int highlightIdx, bool showLineForLast) {
		placeStr = string.Empty;
		timeStr = string.Empty;
		nameStr = string.Empty;
		highlightIdx = -1;

		// Get Score list based on type
		ScoreList scorelist = GetScorelist(scoretype);
		// The index is computed before the world check, but it is used only after that check
		// passes.
		int trackIdx = GetTrackIndex(world, track);
		if (world < 1 || world > kMaxWorlds) {
			Debug.LogError("Invalid World : " + world + " track " + track);
			return false;
		}
		if (scorelist.loadState[trackIdx] == ScoreLoadState.IN_PROGRESS) {
			nameStr = "\nLOADING...";
			return false;
		}
		if (scorelist.loadState[trackIdx] == ScoreLoadState.UNLOADED) {
			timeStr = "\n(Scores";
			nameStr = "\nUnavailable)";
			return false;
		}
		if (scorelist.loadState[trackIdx] == ScoreLoadState.FAILED) {
			timeStr = "\n(Server";
			nameStr = "\nUnreachable)";
			return false;
		}

		int numShown = 0;
		for (int i = 0; i < kScoresPerTrack && i < maxScores; i++)
		{
			Score score = scorelist.scores[trackIdx, i];

			// An unplaced last run that beats this row's time is drawn inline before it, with no
			// place number, at most once. numShown is not increased for it.
			if (showLastRun && !scorelist.last[trackIdx].scoreAdded && 
			              	scorelist.last[trackIdx].time != 0 &&
			              	scorelist.last[trackIdx].time < score.time &&
			              	highlightIdx == -1) {
				placeStr += "\n";
				nameStr += options.playerName + "\n";
				float seconds = scorelist.last[trackIdx].time * 0.001f;
				timeStr += seconds.ToString("#,0.000") + "\n";
				highlightIdx = numShown;
			}
			// Empty slots are skipped, so rows and slots no longer line up once a gap appears.
			if (score.time != kEmptyValue) {
				placeStr += score.place + ".\n";
				float seconds = score.time * 0.001f;
				timeStr += seconds.ToString("#,0.000") + "\n";
				nameStr += score.name + "\n";
				numShown++;
			}
		}
		if (highlightIdx == -1) {
			// When nothing was drawn inline, the highlight falls back to the slot that matches the
			// last run's place.
			highlightIdx = scorelist.FindLastPlaceIndex(trackIdx);
		}


		// compare to last score, add if there
		if (showLastRun) {
			// A last run that was not highlighted within the shown rows is appended at the bottom,
			// e.g. after 4 shown rows it gets index 4, or 5 when the "..." separator line comes
			// first.
			if (highlightIdx == -1 || highlightIdx >= numShown) {
				if (scorelist.last[trackIdx].time != 0) {
					if (showLineForLast) {
						placeStr += "\n";
						nameStr += "...\n";
						timeStr += "---\n";
					}
					int place = scorelist.last[trackIdx].place;
					placeStr += (place > 0 ? place + "." : string.Empty);
					nameStr += options.playerName;
					float seconds = scorelist.last[trackIdx].time * 0.001f;
					timeStr += seconds.ToString("#,0.000");
					highlightIdx = numShown;
					if (showLineForLast) {
						highlightIdx++;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Sums local best times in seconds for all 7 track slots of the world. It returns 0 as soon as
	/// any slot has no time, so a partly played world has no total.
	/// </summary>
	public float GetTotalTimeForWorld(int world) {
		float totalTime = 0.0f;
		for (int track = 1; track <= kMaxTracks; track++) {
			int trackIdx = GetTrackIndex(world, track);
			float trackTime = local.GetBestTime(trackIdx);
			if (trackTime > 0) {
				totalTime += trackTime;
			} else {
				return 0.0f;
			}
		}
		return totalTime;
	}

	public int GetMedalTotal(int world) {
		int total = 0;
		for (int track = 1; track <= kMaxTracks; track++) {
			int trackIdx = GetTrackIndex(world, track);
			total += medalArray[trackIdx];
		}
		return total;
	}

	public int GetMedalTotal() {
		int total = 0;
		for (int w = 1; w <= kMaxWorlds; w++) {
			total += GetMedalTotal(w);
		}
		return total;
	}

	/// <summary>
	/// Medal values are summed, so each branch checks whether the per-track average reaches that
	/// medal. STAR needs an exact match, meaning every track has STAR. Checks run from highest to
	/// lowest.
	/// </summary>
	public AwardedMedals GetWorldAvgMedal(int w, int numWorldMedals) {
		int numTracks = TrackInfo.GetNumTracksInWorld(w);
		AwardedMedals medal = AwardedMedals.NONE;
		if (numWorldMedals == numTracks * (int) AwardedMedals.STAR) {
			medal = AwardedMedals.STAR;
		} else if (numWorldMedals >= numTracks * (int) AwardedMedals.GOLD) {
			medal = AwardedMedals.GOLD;
		} else if (numWorldMedals >= numTracks * (int) AwardedMedals.SILVER) {
			medal = AwardedMedals.SILVER;
		} else if (numWorldMedals >= numTracks * (int) AwardedMedals.BRONZE) {
			medal = AwardedMedals.BRONZE;
		}
		return medal;
	}

	/// <summary>
	/// Indexes the sprite array with the medal's numeric value.
	/// </summary>
	public Sprite GetMedalSprite(AwardedMedals medal) {
		return MedalSpritesSmall[(int) medal];
	}

	public AwardedMedals GetMedalOnTrack(int world, int track) {
		int hsIndex = GetTrackIndex(world, track);
		return (AwardedMedals) medalArray[hsIndex];
	}

	/// <summary>
	/// The level's thresholds are in seconds and are scaled to milliseconds, e.g. starTime 30 means
	/// 30000 ms or less earns STAR. The first threshold met, from strictest to loosest, wins.
	/// </summary>
	public AwardedMedals GetMedalForTime(int timeMs) {
		if (levelMgr == null) {
			Debug.LogError("levelMgr should not be null in GetMedalForTime");
			return AwardedMedals.NONE;
		}
		if (timeMs <= levelMgr.starTime * 1000) {
			return AwardedMedals.STAR;
		} else if (timeMs <= levelMgr.goldTime * 1000) {
			return AwardedMedals.GOLD;
		} else if (timeMs <= levelMgr.silverTime * 1000) {
			return AwardedMedals.SILVER;
		} else if (timeMs <= levelMgr.bronzeTime * 1000) {
			return AwardedMedals.BRONZE;
		}
		return AwardedMedals.NONE;
	}

	/// <summary>
	/// Returns the threshold in seconds for the medal one above the track's current one. It returns
	/// 0 once the track already has STAR.
	/// </summary>
	public float GetNextMedalTimeForCurrentTrack() {
		AwardedMedals medal = GetMedalOnTrack(levelMgr.worldIndex, levelMgr.trackIndex);
		if (medal == AwardedMedals.NONE) {
			return levelMgr.bronzeTime;
		} else if (medal == AwardedMedals.BRONZE) {
			return levelMgr.silverTime;
		} else if (medal == AwardedMedals.SILVER) {
			return levelMgr.goldTime;
		} else if (medal == AwardedMedals.GOLD) {
			return levelMgr.starTime;
		}
		return 0.0f;
	}

	public string GetNextMedalNameForCurrentTrack() {
		AwardedMedals medal = GetMedalOnTrack(levelMgr.worldIndex, levelMgr.trackIndex);
		if (medal == AwardedMedals.NONE) {
			return "Bronze";
		} else if (medal == AwardedMedals.BRONZE) {
			return "Silver";
		} else if (medal == AwardedMedals.SILVER) {
			return "Gold";
		} else if (medal == AwardedMedals.GOLD) {
			// STAR is shown to the player as "Platinum".
			return "Platinum";
		}
		return string.Empty;
	}

	/// <summary>
	/// Relies on AwardedMedals being ordered from lowest to highest. It checks only the tracks the
	/// world really has, per TrackInfo.
	/// </summary>
	public bool HasMedalForAllTracks(AwardedMedals medal, int world) {
		int numTracks = TrackInfo.GetNumTracksInWorld(world);
		for (int track = 1; track <= numTracks; track++) {
			AwardedMedals m = GetMedalOnTrack(world, track);
			if (m < medal) {
				return false;
			}
		} 
		return true;
	}

	/// <summary>
	/// A track counts as played when its best local slot has a time.
	/// </summary>
	public bool HasPlayedAllTracks(int world) {
		int numTracks = TrackInfo.GetNumTracksInWorld(world);
		for (int track = 1; track <= numTracks; track++) {
			int hsIndex = GetTrackIndex(world, track);
			int time = local.scores[hsIndex, 0].time;
			if (time == 0) {
				return false;
			}
		} 
		return true;
	}

	public bool HasPickupAllTracks(int world) {
		int numTracks = TrackInfo.GetNumTracksInWorld(world);
		for (int track = 1; track <= numTracks; track++) {
			int hsIndex = GetTrackIndex(world, track);
			if (pickupArray[hsIndex] == 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reloads the local table from prefs first, so the comparison uses saved data. An empty best
	/// slot counts as beaten by any time.
	/// </summary>
	public bool IsBestTime(int timeMs, int world, int track) {
		LoadHighscoresFromPrefs(world, track, ScoreType.LOCAL);
		int trackIdx = GetTrackIndex(world, track);
		if (local.scores[trackIdx, 0].time == kEmptyValue || timeMs < local.scores[trackIdx, 0].time) {
			return true;
		}
		return false;
	}

	public float GetBestTimeForCurrentTrack() {
		return local.GetBestTime(currentTrackIdx);
	}

	/// <summary>
	/// Clears the last-run record for the current track in all three tables, so no stale last-run
	/// row is drawn.
	/// </summary>
	public void ResetLastScore() {
		local.ResetLastScore(currentTrackIdx);
		friend.ResetLastScore(currentTrackIdx);
		global.ResetLastScore(currentTrackIdx);
	}

	/// <summary>
	/// Updates the local, friend and global tables in that order and reports the time to
	/// gameCenter. The return value is true when the run took local place 1, read at
	/// currentTrackIdx.
	/// </summary>
	public bool AddScore(string name, int timeMs, int world, int track, string ghostStr) {

		AddScoreLocal(name, timeMs, world, track);
		AddScoreFriend(name, timeMs, -2, world, track);
		AddScoreGlobal(name, timeMs, world, track, ghostStr);

		gameCenter.ReportScore(timeMs, GetTrackString(world, track));
		return (local.last[currentTrackIdx].place == 1);
	}

	private void AddScoreLocal(string name, int timeMs, int world, int track) {
		// Reloads first, so the insertion works on the saved table.
		LoadHighscoresFromPrefs(world, track, ScoreType.LOCAL);
		
		int trackIdx = GetTrackIndex(world, track);
		int pos = -1;
		// Finds the first empty slot or the first slot with a slower time, e.g. [50000, 60000, 0,
		// …] with 55000 gives pos 1.
		for (int i = 0; i < kScoresPerTrack; i++) {
			if (local.scores[trackIdx, i].time == kEmptyValue || timeMs < local.scores[trackIdx, i].time) {
				pos = i;
				break;
			}
		}
		local.last[trackIdx].scoreAdded = false;
		if (pos != -1) {
			local.last[trackIdx].scoreAdded = true;
			
			// Shifts the slots below pos down by one, which drops slot 5.
			for (int i = kScoresPerTrack - 1; i > pos; i--) {
				local.scores[trackIdx, i] = local.scores[trackIdx, i - 1];
			}
			
			local.scores[trackIdx, pos].time = timeMs;
			local.scores[trackIdx, pos].name = name;
			
			// Only a new best time can change the track's medal. The medal is set from this time
			// even if it is lower than the one stored.
			if (pos == 0) {
				int currentMedal = medalArray[trackIdx];
				int medal = (int)GetMedalForTime(timeMs);
				if (medal != currentMedal) {
					medalArray[trackIdx] = medal;
					SaveMedals();
				}
			}
			
			SetPlaceForScores(trackIdx, ScoreType.LOCAL);
			SaveHighscoresToPrefs(world, track, ScoreType.LOCAL);
		}
		// pos -1 gives place 0, which FindLastPlaceIndex and GetHighscoresString read as "not in
		// the table".
		local.last[trackIdx].place = pos + 1;
		local.last[trackIdx].time = timeMs;
	}


	/// <summary>
	/// Blanks the friend table for one track and marks it UNLOADED, so it shows as unavailable
	/// until SetScoreboardLoadedFriend runs.
	/// </summary>
	public void ClearFriendScores(int world, int track) {
		int trackIdx = GetTrackIndex(world, track);
		for (int pos = 0; pos < kScoresPerTrack; pos++) {
			friend.scores[trackIdx, pos].name = string.Empty;
			friend.scores[trackIdx, pos].time = 0;
			friend.scores[trackIdx, pos].playerId = 0;
		}
		friend.loadState[trackIdx] = ScoreLoadState.UNLOADED;
	}


	/// <summary>
	/// Inserts a friend's time, keeping at most one entry per playerId. If that id already has an
	/// equal or faster time, the method returns early and leaves last.scoreAdded false and
	/// last.place -1.
	/// </summary>
	public void AddScoreFriend(string name, int timeMs, int playerId, int world, int track) {
		int trackIdx = GetTrackIndex(world, track);
		int pos = -1;

		friend.last[trackIdx].scoreAdded = false;
		friend.last[trackIdx].time = timeMs;
		friend.last[trackIdx].place = pos;

		for (int i = 0; i < kScoresPerTrack; i++) {

			// Test for playerId already at this spot.
			if (friend.scores[trackIdx, i].playerId == playerId) {
				// It's already here and it's better.. Don't bother?
				if (friend.scores[trackIdx,i].time <= timeMs) { return; }
				// Otherwise shift everyone left over this score.
				for (int j = i; j < (kScoresPerTrack - 1); j++) {
					// Removes the slower existing entry by pulling later slots up. The slot being
					// examined now holds the next entry, which is tested just below.
					friend.scores[trackIdx, j] = friend.scores[trackIdx, j+1];
				}
			}
			if (friend.scores[trackIdx, i].time == kEmptyValue || timeMs < friend.scores[trackIdx, i].time) {
				pos = i;
				break;
			}
		}
		if (pos != -1) {
			// A slower entry for this id further down is overwritten by the shift instead of kept.
			int last = kScoresPerTrack - 1;
			// The scan stops before the final slot; if no later duplicate is found, the shift
			// below ends at slot 5 and drops it.
			for (int i = pos + 1; i < last; i++) {
				if (friend.scores[trackIdx, i].playerId == playerId) { last = i; break; }
			}
			for (int i = last; i > pos; i--) {
				friend.scores[trackIdx,i] = friend.scores[trackIdx,i - 1];
			}
			
			friend.scores[trackIdx,pos].time = timeMs;
			friend.scores[trackIdx,pos].name = name;
			friend.scores[trackIdx,pos].playerId = playerId;

			friend.last[trackIdx].scoreAdded = true;
			friend.last[trackIdx].place = pos + 1;
		}

		SetPlaceForScores(trackIdx, ScoreType.FRIEND);
	}

	/// <summary>
	/// Call after the friend entries for a track have been added. It renumbers them, saves them
	/// under the "friend" suffix and marks the table READY.
	/// </summary>
	public void SetScoreboardLoadedFriend(int world, int track) {
		int trackIdx = GetTrackIndex(world, track);
		SetPlaceForScores(trackIdx, ScoreType.FRIEND);
		SaveHighscoresToPrefs(world, track, ScoreType.FRIEND);
		friend.loadState[trackIdx] = ScoreLoadState.READY;
	}

	/// <summary>
	/// Places always equal slot order (1 to 6), including empty slots.
	/// </summary>
	public void SetPlaceForScores(int trackIdx, ScoreType type) {
		ScoreList scorelist = GetScorelist(type);
		for (int i = 0; i < kScoresPerTrack; i++) {
			scorelist.scores[trackIdx, i].place = i + 1;
		}
	}
		
	public void LoadHighscoresFromPrefs(ScoreType type) {
		for (int world = 1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {
				LoadHighscoresFromPrefs(world, track, type);
			}
		}
	}
	
	/// <summary>
	/// Missing keys give time 0, an empty name and playerId -1. The table is marked READY even when
	/// nothing was stored.
	/// </summary>
	public bool LoadHighscoresFromPrefs(int world, int track, ScoreType type) {
		if (world <= 0 || track <= 0) {
			Debug.LogError("Invalid World/Track " + world + " " + track);
			return false;
		}
		
		int trackIdx = GetTrackIndex(world, track);
		string ext = GetPrefsName(type);
		ScoreList scorelist = GetScorelist(type);
		
			for (int i = 0; i < kScoresPerTrack; i++) {
				scorelist.scores[trackIdx, i].time =
					PlayerPrefs.GetInt(GetKey(world, track, i) + ext, kEmptyValue);
				scorelist.scores[trackIdx, i].name =
					PlayerPrefs.GetString(GetNameKey(world, track, i) + ext, string.Empty);
				scorelist.scores[trackIdx, i].playerId =
					PlayerPrefs.GetInt(GetPlayerKey(world, track, i) + ext, -1);
				scorelist.scores[trackIdx, i].place = i + 1;
			}
		
		scorelist.loadState[trackIdx] = ScoreLoadState.READY;
		
		
		return true;
	}
	
	/// <summary>
	/// Writes all 6 slots, empty ones included, so a shorter table overwrites old entries.
	/// </summary>
	public void SaveHighscoresToPrefs(int world, int track, ScoreType type) {
		int trackIdx = GetTrackIndex(world, track);
		string ext = GetPrefsName(type);
		ScoreList scorelist = GetScorelist(type);
		
			for (int i = 0; i < kScoresPerTrack; i++) {
				PlayerPrefs.SetInt(GetKey(world, track, i) + ext, scorelist.scores[trackIdx, i].time);
				PlayerPrefs.SetString(GetNameKey(world, track, i) + ext, scorelist.scores[trackIdx, i].name);
				PlayerPrefs.SetInt(GetPlayerKey(world, track, i) + ext, scorelist.scores[trackIdx, i].playerId);
			}
		
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Stores the acknowledged counts and the global table's acknowledged time and rank for every
	/// track. Friend table values are not written.
	/// </summary>
	public void SaveBestAcked() {
		PlayerPrefs.SetInt(kAckedMedalCountKey, bestAckedMedalCount);
		PlayerPrefs.SetInt(kAckedPickupCountKey, bestAckedPickupCount);
		for (int world = 1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {
				int trackIdx = GetTrackIndex(world, track);
				
				PlayerPrefs.SetInt(GetAckedKey(world, track, "time"), global.bestAcked[trackIdx].time);
				PlayerPrefs.SetInt(GetAckedKey(world, track, "rank"), global.trackRank[trackIdx].rank);
				PlayerPrefs.SetInt(GetAckedKey(world, track, "total"), global.trackRank[trackIdx].totalPlayers);
			}
		}
		PlayerPrefs.Save();
	}


	/// <summary>
	/// Missing keys read as 0, meaning no acknowledged time and no rank.
	/// </summary>
	public void LoadBestAcked() {
		bestAckedMedalCount = PlayerPrefs.GetInt(kAckedMedalCountKey);
		bestAckedPickupCount = PlayerPrefs.GetInt(kAckedPickupCountKey);
		for (int world = 1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {				
				int trackIdx = GetTrackIndex(world, track);


				global.bestAcked[trackIdx].time = PlayerPrefs.GetInt(GetAckedKey(world, track, "time"), 0);
				global.trackRank[trackIdx].rank = PlayerPrefs.GetInt(GetAckedKey(world, track, "rank"), 0);
				global.trackRank[trackIdx].totalPlayers = PlayerPrefs.GetInt(GetAckedKey(world, track, "total"), 0);
			}
		}
	}

	


	/// <summary>
	/// Builds text such as "Rank 3 (top 1%)". p = (rank-1)*100/total, clamped to 1..99. E.g. rank
	/// 150 of 200 gives 74, shown as "bottom 26%". Rank 0 gives an empty string.
	/// </summary>
	public string GetPercentile(int world, int track, ScoreType scoretype) {
		string percentile = string.Empty;
		int trackIdx = GetTrackIndex(world, track);
		
		percentile = string.Empty;
		ScoreRank trackRank = GetScorelist(scoretype).trackRank[trackIdx];
		if (trackRank.rank != 0) {
			percentile += "Rank " + trackRank.rank;
			int p = ((trackRank.rank - 1) * 100) / trackRank.totalPlayers;
			p = Mathf.Clamp(p, 1, 99);
			if (p <= 50) {
				percentile += " (top " + p + "%)";
			} else {
				percentile += " (bottom " + (100 - p) + "%)";
			}
		}
		
		return percentile;
	}

	/// <summary>
	/// Each per-track clear also resets and saves that track's medal. The last two calls reload the
	/// local and friend tables for every track.
	/// </summary>
	public void ClearAllHighscores() {
		for (int world = 1; world <= kMaxWorlds; world++) {
			for (int track = 1; track <= kMaxTracks; track++) {
				ClearTrackHighscores(world, track, ScoreType.LOCAL);
				ClearTrackHighscores(world, track, ScoreType.FRIEND);
				ClearTrackHighscores(world, track, ScoreType.GLOBAL);
			}
		}
		
		LoadHighscoresFromPrefs(ScoreType.LOCAL);
		LoadHighscoresFromPrefs(ScoreType.FRIEND);
	}
	
	/// <summary>
	/// Deletes the saved slots for one table type, then reloads them as empty and resets the
	/// track's medal to NONE.
	/// </summary>
	public void ClearTrackHighscores(int world, int track, ScoreType type) {
		string ext = GetPrefsName(type);
		
		for (int i = 0; i < kScoresPerTrack; i++) {
			PlayerPrefs.DeleteKey(GetKey(world, track, i) + ext);
			PlayerPrefs.DeleteKey(GetNameKey(world, track, i) + ext);
			PlayerPrefs.DeleteKey(GetPlayerKey(world, track, i) + ext);
		}
		PlayerPrefs.Save();
		
		LoadHighscoresFromPrefs(world, track, type);
		medalArray[GetTrackIndex(world, track)] = (int)AwardedMedals.NONE;
		SaveMedals();
	}
	
	/// <summary>
	/// trackCode packs world and track, e.g. world 2, track 3 gives 203. last.place starts at -1
	/// until the server replies.
	/// </summary>
	private void AddScoreGlobal(string name, int timeMs, int world, int track, string ghostStr) {
		int trackCode = world * 100 + track;
		int trackIdx = GetTrackIndex(world, track);
		global.last[trackIdx].place = -1;
		global.last[trackIdx].time = timeMs;
		global.last[trackIdx].scoreAdded = false;
		
		// A time slower than an already acknowledged best is not sent. If the global table is not
		// READY, the scores for the current level are requested instead.
		if (timeMs > global.bestAcked[trackIdx].time && global.bestAcked[trackIdx].time != kEmptyValue) {
			if (doLogging)
			    Debug.Log("Not sending, time is " + timeMs + " bestAcked is "
			              + global.bestAcked[trackIdx].time
			              + " score state " + global.loadState[trackIdx]);
			if (global.loadState[trackIdx] != ScoreLoadState.READY) {
				GetGlobalScores();
			}
			return;

		} else {
			if (doLogging)
				Debug.Log("new best score " + timeMs + " was "
				          + global.bestAcked[trackIdx].time);
		}


		// The check value hashes name, time, the literal 5, BCCC.kStr1 and trackCode, joined as
		// strings in that order.
		string check =
			bcUtil.CalculateMD5Hash(name + timeMs + 5 + BCCC.kStr1 + trackCode); 
		
		WWWForm form = new WWWForm();
		form.AddField("name", name);
		form.AddField("time", timeMs);
		form.AddField("check", check);
		form.AddField("track", trackCode);
		form.AddField("id", options.deviceHash);
		form.AddField("ghost", ghostStr);

		// Marked IN_PROGRESS until ParseScoresGlobal sets READY or FAILED. Meanwhile
		// GetHighscoresString shows "LOADING...".
		global.loadState[trackIdx] = ScoreLoadState.IN_PROGRESS;
		
		onlineDb.DoWebQuery ("insert", form, ParseScoresGlobal,
		                     trackIdx, string.Empty);
	}

	/// <summary>
	/// Queries the top scores for the current level only, not for an arbitrary track. Does nothing
	/// if no level is loaded.
	/// </summary>
	public void GetGlobalScores() {
		if (levelMgr == null) {
			Debug.LogError("levelMgr is null on GetGlobalScores");
			return;
		}
		int trackIdx = GetTrackIndex(levelMgr.worldIndex, levelMgr.trackIndex);
		int trackCode = levelMgr.worldIndex * 100 + levelMgr.trackIndex;
		
		WWWForm form = new WWWForm();
		form.AddField("type", "global");
		form.AddField("track", trackCode);
		form.AddField("id", options.deviceHash);
		
		global.loadState[trackIdx] = ScoreLoadState.IN_PROGRESS;
		onlineDb.DoWebQuery ("query", form, ParseScoresGlobal, trackIdx, string.Empty);
	}

	/// <summary>
	/// Adapts the OnlineDB callback signature. trackIdx is the userData passed to DoWebQuery.
	/// </summary>
	private void ParseScoresGlobal(string[] props, int trackIdx, string userDataStr, bool success) {
		ParseScores(global, props, trackIdx, success);
	}

	private void ParseScoresFriend(string[] props, int trackIdx, string userDataStr, bool success) {
		ParseScores(friend, props, trackIdx, success);
	}

	
	/// <summary>
	/// trackCode is world*100 with track 0, e.g. 200. It sends "time1" to "time7" for tracks with a
	/// local best and skips the request when there are none. The reply comes to ParseRank with the
	/// world as userData.
	/// </summary>
	public void UpdateTrackRank(int world) {
		int trackCode = world * 100;
		
		WWWForm form = new WWWForm();
		form.AddField("track", trackCode);
		form.AddField("id", options.deviceHash);
		bool scoreExists = false;
		for (int t = 1; t <= kMaxTracks; t++) {
			int trackIdx = GetTrackIndex(world, t);
			int timeMs = local.scores[trackIdx, 0].time;
			if (timeMs > 0) {
				form.AddField("time" + t, timeMs);
				scoreExists = true;
			}
		}
		if (scoreExists) {
			onlineDb.DoWebQuery("getPlace", form, ParseRank, world, string.Empty);
		}
	}
	
	/// <summary>
	/// place and numplaces carry over between properties. ADDTIME triggers the update and is reset
	/// after each use, so each update needs its own ADDTIME.
	/// </summary>
	void ParseRank(string[] props, int world, string userDataStr, bool success) {
		int place = 0;
		int numplaces = 1;
		int addtime = 0;
		int t = 0;
		ScoreList scoreList = global;
		if (success) {
			for (int i = 0; i < props.Length; i++) {
				OnlineDB.GetPropInt (props[i], "TRACK", ref t);
				OnlineDB.GetPropInt (props[i], "PLACEMENT", ref place);
				OnlineDB.GetPropInt (props[i], "NUMSCORES", ref numplaces);
				OnlineDB.GetPropInt (props[i], "ADDTIME", ref addtime);
				
				if (addtime != 0) {
					//importantly, don't update if newer score not reported!
					int trackIdx = GetTrackIndex(world, t % 100);
					if (scoreList.bestAcked[trackIdx].time == 0 ||
					    addtime <= scoreList.bestAcked[trackIdx].time) {
						OnUpdateTrackRank(scoreList, trackIdx, place, numplaces);
					}
					addtime = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Numbered NAME, TIME and POS properties fill slots 0 to 5. PLACEMENT, BEST, NUMSCORES and
	/// ADDTIME keep the last value seen and are applied after the loop.
	/// </summary>
	private void ParseScores(ScoreList scoreList, string[] props, int trackIdx, bool success) {
		int place = 0;
		int numplaces = 1;
		int addTime = 0;
		int bestTime = 0;
		scoreList.ResetTrackScores(trackIdx);
		
		if (!success) {
			scoreList.loadState[trackIdx] = ScoreLoadState.FAILED;
			return;
		}
		if (!OnlineDB.IsSuccessVarSet(props)) {
			scoreList.loadState[trackIdx] = ScoreLoadState.FAILED;
			return;
		}
		scoreList.loadState[trackIdx] = ScoreLoadState.READY;
		
		for (int i = 0; i < props.Length; i++) {
			
			int idx = 0;
			string name = string.Empty;
			if (OnlineDB.GetPropNumberedString(props[i], "NAME", ref idx, ref name, 0, kScoresPerTrack)) {
				scoreList.scores[trackIdx, idx].name = name;
			}
			int t = 0;
			if (OnlineDB.GetPropNumberedInt(props[i], "TIME", ref idx, ref t, 0, kScoresPerTrack)) {
				scoreList.scores[trackIdx, idx].time = t;
			}
			int p = 0;
			if (OnlineDB.GetPropNumberedInt(props[i], "POS", ref idx, ref p, 0, kScoresPerTrack)) {
				scoreList.scores[trackIdx, idx].place = p;
			}
			
			OnlineDB.GetPropInt(props[i], "PLACEMENT", ref place);
			OnlineDB.GetPropInt(props[i], "BEST", ref bestTime);
			OnlineDB.GetPropInt(props[i], "NUMSCORES", ref numplaces);
			OnlineDB.GetPropInt(props[i], "ADDTIME", ref addTime);
			
		}
		scoreList.last[trackIdx].place = place;
		// A nonzero BEST from the server counts as the run having made the table.
		scoreList.last[trackIdx].scoreAdded = (bestTime != 0);
		
		// Records a new acknowledged time when none is known or the reported ADDTIME is faster.
		// This also updates the rank and saves.
		if (scoreList.bestAcked[trackIdx].time == 0 ||
		    addTime < scoreList.bestAcked[trackIdx].time) {
			OnUpdateBestAcked(scoreList, trackIdx, addTime, place, numplaces);
		}
	}
	
	
	/// <summary>
	/// Stores the acknowledged time and rank on the given table, but SaveBestAcked persists only
	/// the global table's values.
	/// </summary>
	public void OnUpdateBestAcked(ScoreList scoreList, int trackIdx,
	                               int timeMs, int placement, int numPlaces) {
		scoreList.bestAcked[trackIdx].time = timeMs;
		scoreList.trackRank[trackIdx].rank = placement;
		scoreList.trackRank[trackIdx].totalPlayers = numPlaces;
		SaveBestAcked();
	}

	public void OnUpdateTrackRank(ScoreList scoreList, int trackIdx, int placement, int numPlaces) {
		scoreList.trackRank[trackIdx].rank = placement;
		scoreList.trackRank[trackIdx].totalPlayers = numPlaces;
		SaveBestAcked();
	}

	/// <summary>
	/// Sends the totals only when either exceeds what the server last confirmed. medalCount is
	/// passed as userData, but the reply handler does not use it.
	/// </summary>
	public void ReportMedalCount() {
		int medalCount = GetMedalTotal();
		int pickupCount = GetPickupTotal();
		if (medalCount > bestAckedMedalCount || pickupCount > bestAckedPickupCount) {
			if (doLogging)
				Debug.Log("new best medal count m: " + medalCount
				          + " p: " + pickupCount);

			string check =
				bcUtil.CalculateMD5Hash(options.deviceHash + medalCount + pickupCount + 5 + BCCC.kStr1); 
			
			WWWForm form = new WWWForm();
			form.AddField("id", options.deviceHash);
			form.AddField("medals", medalCount);
			form.AddField("pickups", pickupCount);
			form.AddField("check", check);
			
			onlineDb.DoWebQuery ("setMedals", form, ParseReportMedalCount,
			                     medalCount, string.Empty);
		}
	}

	/// <summary>
	/// Takes the confirmed counts from the reply's MEDALS and PICKUPS properties and saves them. A
	/// failed reply leaves the old counts, so a later call sends again.
	/// </summary>
	void ParseReportMedalCount(string[] props, int userData, string userDataStr, bool success) {
		if (success && OnlineDB.IsSuccessVarSet(props)) {
			for (int i = 0; i < props.Length; i++) {
				OnlineDB.GetPropInt(props[i], "MEDALS", ref bestAckedMedalCount);
				OnlineDB.GetPropInt(props[i], "PICKUPS", ref bestAckedPickupCount);
			}
			SaveBestAcked();
		}
	}

	public void ClearAllGhosts() {
		// Web player builds return before any file access.
		if (Application.platform == RuntimePlatform.OSXWebPlayer ||
		    Application.platform == RuntimePlatform.WindowsWebPlayer) {
			return;
		}
		for (int w = 1; w <= kMaxWorlds; w++) {
			for (int t = 1; t <= kMaxTracks; t++) {
				string name = Ghost.GetGhostFileName(Ghost.GetTrackName(w, t), "");
				// The directory check matters because File.Delete throws when the directory is
				// missing, but does nothing when only the file is missing.
				if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(name))) {
					System.IO.File.Delete(name);
				}
			}
		}
	}
}
