/*
 * Keeps up to three online rivals in PlayerPrefs and downloads their ghost data per world.
 * GetRivalInfo asks the server to resolve rival ids when names are dirty or a slot is an hour old,
 * and ParseRivalIds fills the slots and may reload ghosts. LoadRivalGhosts requests each rival's
 * ghost for a world; ParseOnlineGhost saves each ghost and adds its time to the friend high
 * scores. The id and time last fetched per rival and world decide whether that world must be
 * fetched again, and changes are written back with SaveRivals.
 */
using UnityEngine;
using System;


public class RivalSys : MonoBehaviour {
	// Max number of rivals
	public const int MAX_ONLINE_GHOSTS = 3;
	public const int MAX_WORLDS = 4;
	public bool namesDirty = false;
	public bool doLogging = false;

	private OnlineDB onlineDb;
	private HighScores highscores;

	public struct RivalInfo {
		public int onlineId; // -1 is none, -2 is local player
		public string name;
		public string facebookId;
		public CharacterCustomizationData custom;
		public int lastUpdateTime;
		public bool showGhost;
	}
	public RivalInfo[] rivalInfo = new RivalInfo[MAX_ONLINE_GHOSTS];
	public bool showLocalGhost = true;

	public bool ghostsDirty = true;


	// The last updated time and online ID for each rival/world combination
	public int[] lastUpdateTime = new int[MAX_ONLINE_GHOSTS*MAX_WORLDS];
	/// <summary>
	/// Flat arrays indexed rival*MAX_WORLDS + world, so rival 2 in world 3 is entry 11.
	/// lastUpdateId holds the id whose ghosts were last fetched for that pair, so a changed rival
	/// shows up as a mismatch.
	/// </summary>
	public int[] lastUpdateId = new int[MAX_ONLINE_GHOSTS*MAX_WORLDS];
	public int[] lastRankUpdateTime = new int[MAX_WORLDS];

	/// <summary>
	/// Intervals in the minutes returned by GetCurrentMins: 60 for rival data, 1440 (one day) for
	/// the local rank.
	/// </summary>
	private int kRefreshRivalMins = 60;
	private int kRefreshPlayerRankMins = 1440;

	void Awake() {
		onlineDb = FindObjectOfType(typeof(OnlineDB)) as OnlineDB;
		highscores = FindObjectOfType(typeof(HighScores)) as HighScores;

		LoadRivals();
	}

	void LoadRivals() {

		showLocalGhost = (PlayerPrefs.GetInt("showLocalGhost", 1) == 0 ? false : true);

		for (int w = 0; w < MAX_WORLDS; w++) {
			lastRankUpdateTime[w] = PlayerPrefs.GetInt("rankUpdateTime" + w);
		}
		for (int i = 0; i < MAX_ONLINE_GHOSTS;  i++) {
			// A missing key gives -1 (no rival) and zero stamps, so a fresh install counts as long
			// overdue for refresh; keys embed both indices, such as "updateTime1W2" for flat entry
			// 1*4+2 = 6.
			rivalInfo[i].onlineId = PlayerPrefs.GetInt("ghostId" + i, -1);
			rivalInfo[i].facebookId = PlayerPrefs.GetString("fbId" + i);
			rivalInfo[i].name = PlayerPrefs.GetString("rivalName" + i);
			rivalInfo[i].custom.hatIdx = (byte)PlayerPrefs.GetInt("hatIdx" + i);
			rivalInfo[i].custom.colorIdx = (byte)PlayerPrefs.GetInt("colorIdx" + i);
			rivalInfo[i].custom.value = (byte)PlayerPrefs.GetInt("value" + i);
			rivalInfo[i].lastUpdateTime = PlayerPrefs.GetInt("updateTime" + i);
			rivalInfo[i].showGhost = (PlayerPrefs.GetInt("showGhost" + i, 1) == 0 ? false : true);
			for (int w = 0; w < MAX_WORLDS; w++) {

				lastUpdateTime[i*MAX_WORLDS + w] = PlayerPrefs.GetInt("updateTime" + i + "W" + w);
				lastUpdateId[i*MAX_WORLDS + w] = PlayerPrefs.GetInt("updateId" + i + "W" + w);
			}
		}
	}

	void SaveRivals() {
		PlayerPrefs.SetInt("showLocalGhost", showLocalGhost ? 1 : 0);
		for (int w = 0; w < MAX_WORLDS; w++) {
			PlayerPrefs.SetInt("rankUpdateTime" + w, lastRankUpdateTime[w]);
		}
		for (int i = 0; i < MAX_ONLINE_GHOSTS;  i++) {
			PlayerPrefs.SetInt("ghostId" + i, rivalInfo[i].onlineId);
			PlayerPrefs.SetString("fbId" + i, rivalInfo[i].facebookId);
			PlayerPrefs.SetString("rivalName" + i, rivalInfo[i].name);
			PlayerPrefs.SetInt("hatIdx" + i, rivalInfo[i].custom.hatIdx);
			PlayerPrefs.SetInt("colorIdx" + i, rivalInfo[i].custom.colorIdx);
			PlayerPrefs.SetInt("value" + i, rivalInfo[i].custom.value);
			PlayerPrefs.SetInt("updateTime" + i, rivalInfo[i].lastUpdateTime);
			PlayerPrefs.SetInt("showGhost" + i, rivalInfo[i].showGhost ? 1 : 0);
			for (int w = 0; w < MAX_WORLDS; w++) {
				PlayerPrefs.SetInt("updateTime" + i + "W" + w, lastUpdateTime[i*MAX_WORLDS + w]);
				PlayerPrefs.SetInt("updateId" + i + "W" + w, lastUpdateId[i*MAX_WORLDS + w]);
			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A DateTime tick is 100 ns, so 600,000,000 ticks make one minute; current values are around a
	/// billion, inside int range.
	/// </summary>
	public int GetCurrentMins() {
		// Ticks div get minutes
		return (int)(DateTime.UtcNow.Ticks / 600000000L);
	}

	public void GetRivalInfo() {
		// An update is due when names changed locally or any slot's stamp is at least 60 minutes
		// old.
		bool doUpdate = namesDirty;

		// Check if it has been at least the refresh time since last download
		for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
			if (GetCurrentMins() >= (rivalInfo[i].lastUpdateTime + kRefreshRivalMins)) {
				doUpdate = true;
			}
		}

		if (doUpdate) {
			// Make sure there is at least one rival
			bool hasRival = false;
			// Slots without a name are forced to id -1; if no slot has a name, the dirty flag is
			// cleared and state saved without contacting the server.
			for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
				if (rivalInfo[i].name.Length == 0) {
					rivalInfo[i].onlineId = -1;
				} else {
					hasRival = true;
				}
			}
			if (!hasRival) {
				namesDirty = false;
				SaveRivals();
				return;
			}

			WWWForm form = new WWWForm();

			for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
				form.AddField("fbId" + i, rivalInfo[i].facebookId);
				form.AddField("onlineId" + i, rivalInfo[i].onlineId);
			}
			
			onlineDb.DoWebQuery("getRivals", form, ParseRivalIds, 0, string.Empty );
		}
	}

	/// <summary>
	/// Reads numbered props such as "ID1=42" or "HAT1=4" into the slot named by the digit;
	/// customization values are cast to byte, so larger numbers wrap. Only an ID prop restamps a
	/// slot. On failure nothing changes and namesDirty stays set, so the next GetRivalInfo tries
	/// again.
	/// </summary>
	void ParseRivalIds(string[] props, int userData, string userDataStr, bool success) {
		if (success) {
			for (int i = 0; i < props.Length; i++) {
				int num = 0;
				int val = 0;
				if (OnlineDB.GetPropNumberedInt(props[i], "ID", ref num, ref val, 0, MAX_ONLINE_GHOSTS)) {
					rivalInfo[num].onlineId = val;
					rivalInfo[num].lastUpdateTime = GetCurrentMins();
				}
				if (OnlineDB.GetPropNumberedInt(props[i], "HAT", ref num, ref val, 0, MAX_ONLINE_GHOSTS)) {
					rivalInfo[num].custom.hatIdx = (byte)val;
				}
				if (OnlineDB.GetPropNumberedInt(props[i], "COL", ref num, ref val, 0, MAX_ONLINE_GHOSTS)) {
					rivalInfo[num].custom.colorIdx = (byte)val;
				}
				if (OnlineDB.GetPropNumberedInt(props[i], "VAL", ref num, ref val, 0, MAX_ONLINE_GHOSTS)) {
					rivalInfo[num].custom.value = (byte)val;
				}
			}
			namesDirty = false;
			SaveRivals();

			// refresh scoreboard
			if (MainMenu.menu == MainMenu.MenuName.SELECT_TRACK && TrackSelectMenu.playMenuWorld >= 0) {
				// Freshly resolved ids now differ from lastUpdateId, so this call fetches their
				// ghosts for the world open in the menu.
				LoadRivalGhosts(TrackSelectMenu.playMenuWorld, false);
			}
		}
	}

	/// <summary>
	/// Returns the first matching slot or -1; passing -1 matches the first empty slot, since
	/// cleared slots hold -1.
	/// </summary>
	public int FindSlotForRivalId(int playerId) {
		for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
			if (rivalInfo[i].onlineId == playerId) {
				return i;
			}
		}
		return -1;
	}

	public int FindSlotForRivalFB(string facebookId) {
		for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
			if (rivalInfo[i].facebookId == facebookId) {
				return i;
			}
		}
		return -1;
	}

	public int FindEmptyRivalSlot() {
		for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
			if (rivalInfo[i].facebookId == string.Empty && rivalInfo[i].onlineId < 0) {
				return i;
			}
		}
		return -1;
	}

	public bool IsRivalFB(string fbId) {
		for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
			if (rivalInfo[i].facebookId == fbId) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Marks names dirty but does not save; the cleared slot is written the next time SaveRivals
	/// runs, for example from GetRivalInfo.
	/// </summary>
	public void ClearRival(int idx) {
		namesDirty = true;
		rivalInfo[idx].name = string.Empty;
		rivalInfo[idx].facebookId = string.Empty;
		rivalInfo[idx].onlineId = -1;
	}

	public void SetShowGhost(int playerId, bool newVal) {
		// -2 is the local player, kept outside the slots; an id found in no slot changes nothing
		// and is not saved, and GetShowGhost reports false for it.
		if (playerId == -2) {
			showLocalGhost = newVal;
			SaveRivals();
		} else {
			int idx = FindSlotForRivalId(playerId);
			if (idx >= 0) {
				rivalInfo[idx].showGhost = newVal;
				SaveRivals();
			}
		}
	}

	public bool GetShowGhost(int playerId) {
		bool showGhost = false;
		if (playerId == -2) {
			showGhost = showLocalGhost;
		} else {
			int idx = FindSlotForRivalId(playerId);
			if (idx >= 0) {
				showGhost = rivalInfo[idx].showGhost;
			}
		}
		return showGhost;
	}

	/// <summary>
	/// For this world a slot needs fetching when its id differs from the one last fetched, or when
	/// a real rival's data is at least 60 minutes old; any such slot refetches every real rival
	/// after the world's friend scores are cleared.
	/// </summary>
	public void LoadRivalGhosts(int world, bool forceUpdate) {
		int mins = GetCurrentMins();

		bool doUpdate = false;

		for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
			int onlineId = rivalInfo[i].onlineId;
			if (onlineId != lastUpdateId[i*MAX_WORLDS + world]) {
				if (doLogging)
					Debug.Log("Changed Rivals now " + onlineId + " was " + lastUpdateId[i*MAX_WORLDS + world]);
				doUpdate = true;
			} else if (mins >= (lastUpdateTime[i*MAX_WORLDS + world] + kRefreshRivalMins) && onlineId != -1 && onlineId != -2) {
				// If my rival or given time has passed
				doUpdate = true;
			}
		}

		if (doUpdate) {
			ClearFriendScores(world);
			for (int i = 0; i < MAX_ONLINE_GHOSTS; i++) {
				int onlineId = rivalInfo[i].onlineId;
				if (onlineId != -1 && onlineId != -2) {
					GetOnlineGhost(onlineId, world);
				} else {
					// Empty and local slots record their id at once so they stop counting as
					// changed; real rivals record theirs only when ParseOnlineGhost succeeds, so a
					// failed download is retried on the next call.
					lastUpdateId[i*MAX_WORLDS + world] = onlineId;
				}
			}
		}
	}

	public void ClearFriendScores(int world) {
		for (int i = 0; i < TrackInfo.GetNumTracksInWorld(world); i++) {
			highscores.ClearFriendScores(world, i+1);
		}
	}

	// Checks to see if this user saw the last time he was in top10 more than a day ago
	public void UpdateLocalRank(int world) {
		int mins = GetCurrentMins();

		// The stamp is set before the rank request, so the request is made at most once per 1440
		// minutes per world, whatever its outcome.
		if (mins >= (lastRankUpdateTime[world] + kRefreshPlayerRankMins)) {
			lastRankUpdateTime[world] = mins;
			if (doLogging) {
				Debug.Log("UpdateLocalRank " + world);
			}
			highscores.UpdateTrackRank(world);
			SaveRivals();
		}
	}

	public void DownloadFriendsGhosts(int world) {
		if (!namesDirty) {
			LoadRivalGhosts(world, false);
		}
	}

	private void GetOnlineGhost(int playerId, int world) {
		// The world goes to the server as a track number, so world 2 sends 200; it also comes back
		// to the parser as the string user value.
		int track = world * 100;

		WWWForm form = new WWWForm();
		form.AddField( "track", track );
		form.AddField( "playerId", playerId );

		onlineDb.DoWebQuery("getGhost", form, ParseOnlineGhost, playerId, string.Empty + world);
	}

	/// <summary>
	/// Scans the reply in order: TRACK and NAME set the current context, and once both GHOST and
	/// TIME are set a ghost is emitted and name, data and time reset while track carries on to the
	/// next ghost.
	/// </summary>
	private void ParseOnlineGhost(string[] props, int playerId, string worldName, bool success) {
		if (success) {
			int timeMs = 0;
			int track = 0;
			string name = string.Empty;
			string ghostData = string.Empty;
			int world = Convert.ToInt32(worldName);
			for (int i = 0; i < props.Length; i++) {
				OnlineDB.GetPropInt(props[i], "TRACK", ref track);
				OnlineDB.GetPropString(props[i], "NAME", ref name);
				OnlineDB.GetPropInt(props[i], "TIME", ref timeMs);
				OnlineDB.GetPropString(props[i], "GHOST", ref ghostData);

				// if we have all the parts
				if (ghostData != string.Empty && timeMs != 0) {
					OnLoadedOnlineGhost(name, ghostData, timeMs, playerId, Ghost.GetTrackName(world, track));
					ghostData = string.Empty;
					name = string.Empty;
					timeMs  = 0;
				}
			}

			for (int t = 1; t <= TrackInfo.GetNumTracksInWorld(world); t++) {
				highscores.SetScoreboardLoadedFriend(world, t);
			}

			int idx = FindSlotForRivalId(playerId);
			// If the rival left its slot while the request ran, nothing is recorded, so the world
			// stays due for fetching.
			if (idx >= 0 && idx < MAX_ONLINE_GHOSTS) {

				lastUpdateTime[idx*MAX_WORLDS + world] = GetCurrentMins();
				lastUpdateId[idx*MAX_WORLDS + world] = playerId;
				SaveRivals();
			}
		}
	}

	public void OnLoadedOnlineGhost(string name, string ghostStr, int timeMs, int playerId, string trackName) {
		int idx = FindSlotForRivalId(playerId);
		if (idx >= 0 && idx < MAX_ONLINE_GHOSTS) {
			// The locally stored rival name replaces the server's name while the id is still in a
			// slot.
			name = rivalInfo[idx].name;
		}

		Ghost.SaveFromData(timeMs, name, ghostStr, trackName, playerId);

		int world = 0, track = 0;
		LevelProperties.GetIndexFromName(out world, out track, trackName);
		highscores.AddScoreFriend(name, timeMs, playerId, world, track);
		Trigger.UpdateAllCharacterRefs();
		ghostsDirty = true;
	}
}
