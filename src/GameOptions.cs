/*
 * Holds the player's settings and profile, loads and saves them through PlayerPrefs, drives music
 * playback and fades, and sends profile changes to the online database. Awake finds the OnlineDB,
 * CharacterCustomization and Store objects and loads the options; Start then checks the saved hat
 * and character against them. Most setters write every setting back with SaveOptions. Music
 * loudness is the product of a per-clip volume, the user's music volume, a fade factor and a fixed
 * cap, and Update steps the fade factor each frame while a fade is active. Online requests carry a
 * check hash that includes the device hash.
 */
using UnityEngine;

public class GameOptions : MonoBehaviour {

	/// <summary>
	/// Stored as an int and used as an index into controlStrings. Values follow declaration order,
	/// which NextControls relies on when it increments and wraps.
	/// </summary>
	public enum ControlScheme {
		TAP_ROLL_JUMP = 0,
		TAP_JUMP_ROLL,
		SWIPE_UP_DOWN
	};

	public enum GhostVisibility {
		TRANSPARENT = 0,
		SOLID,
		HIDDEN
	}

	public enum MusicFade {
		NONE = 0,
		FADE_IN,
		FADE_IN_LONG,
		FADE_OUT,
		DUCK_MUSIC,
		DUCK_MUSIC_AD
	}

	public const string defaultName = "Binturong";
	public const int kMaxNameLength = 14;

	public float soundVolume = 1f;
	public float musicVolume = 1f;
	public string playerName = string.Empty;
	public string facebookId = string.Empty;
	public bool facebookEnabled;
	public CharacterType characterType;
	public CharacterCustomizationData characterCustom;

	public ControlScheme controls;
	public GhostVisibility ghostMode;
	public ScoreType defaultScoreType;
	public bool showDebugInfo = false;
	public bool ratedApp = false;
	public bool setName = false;
	public bool seenTutorial = false;
	public bool forceTutorial = false;
	public bool nameDirty = false;
	public bool customDirty = false;

	/// <summary>
	/// Cap applied to every music volume. With all other factors at 1, the AudioSource volume is
	/// 0.7.
	/// </summary>
	const float kMaxVolume = 0.7f;
	const float kDefaultVolume = 0.6f;

	private OnlineDB onlineDb;
	private CharacterCustomization charCustom;
	private Store store;

    /// <summary>
    /// Indexed by the ControlScheme value, so its order must match the enum.
    /// </summary>
    private string[] controlStrings = {
		"Tap : Roll, Jump",
		"Tap : Jump, Roll",
		"Swipe Up / Down",
	};

	/// <summary>
	/// Indexed by the GhostVisibility value, in enum order.
	/// </summary>
	private string[] ghostModeStrings = {
		"Ghosts : Thin",
		"Ghosts : Solid",
		"Ghosts : Hidden"
	};

	private int defaultCharValue = 8;

    public string deviceHash = string.Empty;
	public string playerRivalCode = string.Empty;

	private AudioClip currentMusic;
	private float currentClipVolume;
	/// <summary>
	/// Fade multiplier from 0 to 1 that DoMusicFade moves toward targetVolume.
	/// </summary>
	private float currentFadeVolume = 1f;
	private MusicFade currentFade;
	private float targetVolume;
	private float fadeSpeed;
	/// <summary>
	/// Fade targets for ducking: half of the normal level, or a quarter for ads.
	/// </summary>
	private float duckedMusicVolume = 0.5f;
	private float duckedMusicAdVolume = 0.25f;
	private AudioSource audioSource;

	void Awake () {
		onlineDb = GameObject.FindObjectOfType(typeof(OnlineDB)) as OnlineDB;
		charCustom = GameObject.FindObjectOfType(typeof(CharacterCustomization)) as CharacterCustomization;
		store = GameObject.FindObjectOfType(typeof(Store)) as Store;

        LoadOptions();
	}

	/// <summary>
	/// Runs after Awake, so the loaded hat and character can be checked against the found objects.
	/// An unowned hat falls back to index 0, and an unowned character to the default.
	/// </summary>
	void Start () {
		// verify that the hat is valid, otherwise do a sanity reset
		if (!charCustom.IsHatOwned(characterCustom.hatIdx))
			characterCustom.hatIdx = 0;

		// verify that the character is owned
		if (!store.IsCharacterOwned(characterType))
			characterType = CharacterType.BINTURONG;
	}
	
	public void LoadOptions() {
        // Missing int keys read as 0, the first value of each enum. A first run therefore gets
        // transparent ghosts and the first control scheme.
        ghostMode = (GhostVisibility)PlayerPrefs.GetInt("ghostMode");
        playerName = PlayerPrefs.GetString("playerName", string.Empty);

        // On a first run, music starts at 0.6 and sound at full volume.
        musicVolume = PlayerPrefs.GetFloat("musicVolume", kDefaultVolume);
        soundVolume = PlayerPrefs.GetFloat("soundVolume", 1f);

        controls = (ControlScheme)PlayerPrefs.GetInt("controls");
        defaultScoreType = (ScoreType)PlayerPrefs.GetInt("defaultScoreType");

        showDebugInfo = PlayerPrefs.GetInt("showDebugInfo") != 0;
		seenTutorial = PlayerPrefs.GetInt("seenTutorial") != 0;
		ratedApp = PlayerPrefs.GetInt("ratedApp") != 0;
		facebookEnabled = PlayerPrefs.GetInt("facebookEnabled") != 0;
		facebookId = PlayerPrefs.GetString("facebookId");

        deviceHash = PlayerPrefs.GetString("deviceHash");
		playerRivalCode = PlayerPrefs.GetString("rivalCode", string.Empty);

        characterType = (CharacterType)PlayerPrefs.GetInt("characterType");
		// Stored as an int but narrowed to byte, so only the low 8 bits are kept.
		characterCustom.hatIdx = (byte)PlayerPrefs.GetInt ("charHat");
		characterCustom.colorIdx = (byte)PlayerPrefs.GetInt ("charColor");
		characterCustom.value = (byte) PlayerPrefs.GetInt ("charValue", defaultCharValue);
	}

	public void SaveOptions() {
        PlayerPrefs.SetString("playerName", playerName);

        PlayerPrefs.SetFloat("musicVolume", musicVolume);
        PlayerPrefs.SetFloat("soundVolume", soundVolume);

        PlayerPrefs.SetInt("controls", (int)controls);
        PlayerPrefs.SetInt("ghostMode", (int)ghostMode);
        PlayerPrefs.SetInt("defaultScoreType", (int)defaultScoreType);

        PlayerPrefs.SetInt("showDebugInfo", (showDebugInfo ? 1 : 0));
		PlayerPrefs.SetInt ("seenTutorial", (seenTutorial ? 1 : 0));
		PlayerPrefs.SetInt ("ratedApp", (ratedApp ? 1 : 0));
		PlayerPrefs.SetInt ("facebookEnabled", (facebookEnabled ? 1 : 0));
		PlayerPrefs.SetString ("facebookId", facebookId);

        PlayerPrefs.SetString("deviceHash", deviceHash);
		PlayerPrefs.SetString ("rivalCode", playerRivalCode);

		PlayerPrefs.SetInt("characterType", (int)characterType);
		PlayerPrefs.SetInt ("charHat", characterCustom.hatIdx);
		PlayerPrefs.SetInt ("charColor", characterCustom.colorIdx);
		PlayerPrefs.SetInt ("charValue", characterCustom.value);

        PlayerPrefs.Save();
	}

    public void UpdateDeviceHashIfNeeded() {
        // A hash of any length other than 32 characters, including the empty first-run value, is
        // rebuilt from the device identifier. It is written to PlayerPrefs but only flushed by a
        // later Save.
        if (deviceHash.Length != 32) {
            deviceHash = bcUtil.CalculateMD5Hash(SystemInfo.deviceUniqueIdentifier);
            PlayerPrefs.SetString("deviceHash", deviceHash);
        }
    }

    public void SetMusic(bool newVal) {
        // Any nonzero volume counts as enabled. Turning music on restores the 0.6 default, not an
        // earlier custom level.
        bool musicEnabled = musicVolume != 0f;

        if (newVal != musicEnabled) {
            musicVolume = newVal ? kDefaultVolume : 0f;
			SaveOptions();
			
            // Passing a null track keeps the current clip and its volume, so this only pauses or
            // resumes what is already loaded.
            UpdateMusicState(musicVolume > 0f, null, currentClipVolume, false);
        }
    }

    public void SetMusicVolume(float newVolume) {
        musicVolume = newVolume;
        SaveOptions();
		UpdateMusicState(musicVolume > 0f, null, currentClipVolume, false);
    }

    public void SetSound(bool newVal) {
        bool soundEnabled = soundVolume != 0f;

        if (newVal != soundEnabled) {
            SetSoundVolume(newVal ? 1f : 0f);
        }
    }

    public void SetSoundVolume(float newVolume) {
        soundVolume = newVolume;

        // Every live bcSound is told the new level at once.
        bcSound[] soundFx = GameObject.FindObjectsOfType(typeof(bcSound)) as bcSound[];
        foreach (bcSound fx in soundFx) {
            fx.OnUpdateVolume(soundVolume);
        }

        SaveOptions();
    }

    private float GetMusicVolume() {
		// Example: fade 1, clip 0.8 and music 0.6 give 1 × 0.8 × 0.6 × 0.7 = 0.336.
		return Mathf.Clamp01(currentFadeVolume * currentClipVolume * musicVolume * kMaxVolume);
    }

    public void UpdateMusicState(bool playMusic, AudioClip MusicTrack, float clipVolume, bool fadeOnStart) {
        // A null track means reuse the track and clip volume that were last set.
        if (MusicTrack != null) {
			currentMusic = MusicTrack;
			currentClipVolume = clipVolume;
        }

        // Playback needs a request to play, a nonzero user volume and a known track. Otherwise the
        // existing source is paused rather than stopped.
        if (playMusic && musicVolume > 0f && currentMusic != null) {
            audioSource = this.gameObject.GetComponent<AudioSource>();
            if (audioSource == null) {
                audioSource = this.gameObject.AddComponent<AudioSource>();
                audioSource.loop = true;
            }

            if (audioSource != null) {
				audioSource.volume = GetMusicVolume();
				// Restarts only when the clip changed or playback has halted, so repeated calls
				// with the same track don't restart it from the beginning.
				if (audioSource.clip != currentMusic || !audioSource.isPlaying) {
					audioSource.clip = currentMusic;
					audioSource.Play();

					if (fadeOnStart) {
						// Starting from silence before the long fade avoids a jump to full volume
						// on the first frame.
						currentFadeVolume = 0f;
						audioSource.volume = GetMusicVolume();
						StartMusicFade(MusicFade.FADE_IN_LONG);
					}
				}
            }
        } else {
			audioSource = this.gameObject.GetComponent<AudioSource>();
			if (audioSource != null) {
				audioSource.Pause();
			}
        }
    }

	public void SetMusicFadeVolume(float newFadeVolume) {
		currentFadeVolume = newFadeVolume;

		if (audioSource != null) {
			audioSource.volume = GetMusicVolume();
		}
	}

	public void StartMusicFade(MusicFade fadeType) {
		// A short fade-in is ignored while a long one is running, so it doesn't replace the slower
		// ramp.
		if (fadeType == MusicFade.FADE_IN && currentFade == MusicFade.FADE_IN_LONG)
			return;

		// fadeSpeed is in fade units per second. A long fade-in from 0 to 1 at 0.6 takes about 1.7
		// s, and ducking from 1 to 0.5 at 3 takes about 0.17 s. NONE leaves target and speed
		// unchanged.
		switch (fadeType) {
			case MusicFade.FADE_IN:
				targetVolume = 1f;
				fadeSpeed = 1f;
				break;
			case MusicFade.FADE_IN_LONG:
				targetVolume = 1f;
				fadeSpeed = 0.6f;
				break;
			case MusicFade.FADE_OUT:
				targetVolume = 0f;
				fadeSpeed = 1f;
				break;
			case MusicFade.DUCK_MUSIC:
				targetVolume = duckedMusicVolume;
				fadeSpeed = 3f;
				break;
			case MusicFade.DUCK_MUSIC_AD:
				targetVolume = duckedMusicAdVolume;
				fadeSpeed = 2f;
				break;
		}

		currentFade = fadeType;
	}

	private void DoMusicFade() {
		// MoveTowards never overshoots, so the exact equality check below is reached and ends the
		// fade.
		currentFadeVolume=Mathf.MoveTowards(currentFadeVolume,targetVolume,fadeSpeed*Time.deltaTime);

        if (audioSource != null) {
			audioSource.volume = GetMusicVolume();
        }

        if (currentFadeVolume == targetVolume) {
			currentFade = MusicFade.NONE;
        }
    }

    void Update() {
        if (currentFade != MusicFade.NONE) {
            DoMusicFade();
        }
    }

    public void SetShowDebugInfo(bool newVal) {
        showDebugInfo = newVal;
        SaveOptions();
    }

	public void SetSeenTutorial(bool newVal) {
		seenTutorial = newVal;
		SaveOptions();
	}

	public void SetFacebookEnabled(bool newVal) {
		facebookEnabled = newVal;
		SaveOptions();
	}

	public void SetDefaultScoreType(ScoreType scoreType) {
		defaultScoreType = scoreType;
		SaveOptions();
	}

	public void SetCharacter(CharacterType newCharacter) {
		bool owned = store.IsCharacterOwned(newCharacter);
		if (owned)
		{
			characterType = newCharacter;
			SaveOptions ();
		}
	}

    public void NextControls() {
        // The enum increment relies on consecutive values. Stepping past the last value wraps to
        // the first.
        controls++;
        if (controls > ControlScheme.SWIPE_UP_DOWN) {
            controls = ControlScheme.TAP_ROLL_JUMP;
        }

        SaveOptions();
    }

    public string GetControlsText() {
        return controlStrings[(int)controls];
    }

    public void NextGhostMode() {
        ghostMode++;
        if (ghostMode > GhostVisibility.HIDDEN) {
            ghostMode = GhostVisibility.TRANSPARENT;
        }

        SaveOptions();
    }

    public string GetShowGhostsText() {
        return ghostModeStrings[(int)ghostMode];
    }

    // Helpers for UI

    public void UISetMusic(bool newVal) { SetMusic(!newVal); }
    /// <summary>
    /// These helpers, like UISetMusic above, pass the negated toggle value. A true from the caller
    /// therefore turns the setting off.
    /// </summary>
    public void UISetSound(bool newVal) {  SetSound(!newVal); }
    public void UISetDeveloperMode(bool newVal) { SetShowDebugInfo(!newVal); }

    public void SetName(string newName) {
        // Names are cut to 14 characters, so a 20-character name keeps only its first 14.
        string capped = newName.Substring(0, Mathf.Min(kMaxNameLength, newName.Length));
        // nameDirty marks that the online profile still needs the new name.
        // ParseUpdateOnlineProfile clears it after a successful upload.
        if (capped != playerName) {
            nameDirty = true;
            playerName = capped;
            SaveOptions();
        }
    }

    public bool HasNameBeenSet() {
        return playerName != string.Empty;
    }

    // Customized Binturong Only

	public bool SetCharHat(int newHatIdx) {
		bool changed = false;
		if (characterCustom.hatIdx != newHatIdx) {
            // check if this hat is actually owned
            if (newHatIdx == 0 || charCustom.IsHatOwned(newHatIdx)) {
                characterCustom.hatIdx = (byte)newHatIdx;
                customDirty = true;
                SaveOptions();
				changed = true;
            }
		}
		return changed;
	}

	public bool SetCharColor(int newColorIdx, int newBrightness) {
		// A change in either value marks the customization dirty and saves it. Both values are
		// stored as bytes.
		if (newColorIdx != characterCustom.colorIdx || newBrightness != characterCustom.value) {
			characterCustom.colorIdx = (byte)newColorIdx;
			characterCustom.value = (byte)newBrightness;
            customDirty = true;
            SaveOptions();
			return true;
		}
		return false;
	}

	public void UpdateOnlineProfile(string newName, CharacterCustomizationData custom) {
		// Without a device hash nothing is sent, and the dirty flags stay set.
		if (deviceHash != string.Empty) {
			// The check field hashes the name, the app id, a fixed string and the device hash
			// together, tying the request to this device's hash.
			string checkStr = bcUtil.CalculateMD5Hash (newName + OnlineDB.kAppId + "CHECK_SALT_PLACEHOLDER" + deviceHash);
			WWWForm form = new WWWForm ();
			form.AddField ("hat", custom.hatIdx);
			form.AddField ("color", custom.colorIdx);
			form.AddField ("value", custom.value);
			form.AddField ("name", newName);
			form.AddField ("check", checkStr);
			form.AddField ("id", deviceHash);
			onlineDb.DoWebQuery ("setName", form, ParseUpdateOnlineProfile, 0, string.Empty);
		}
	}
	
	void ParseUpdateOnlineProfile(string[] props, int userData, string userDataStr, bool success) {
		// The dirty flags are cleared only when the request succeeded and the reply carries the
		// success variable.
		if (success && OnlineDB.IsSuccessVarSet (props)) {
			nameDirty = false;
			customDirty = false;

            for (int i = 0; i < props.Length; ++i) {
                int val = 0;
                // Any reply entry that carries a PID becomes the player's rival code and is saved
                // at once.
                if (OnlineDB.GetPropInt(props[i], "PID", ref val)) {
                    playerRivalCode = bcUtil.RivalCodeFromId (val);
                    SaveOptions();
                }
            }
		}
	}

	public void SetOnlineFacebookId(string newFacebookId) {
		// Skips the request when there is no device hash or when the id hasn't changed.
		if (deviceHash != string.Empty && newFacebookId != facebookId) {
			string checkStr = bcUtil.CalculateMD5Hash (newFacebookId + OnlineDB.kAppId + "CHECK_SALT_PLACEHOLDER" + deviceHash);
			WWWForm form = new WWWForm ();
			form.AddField ("check", checkStr);
			form.AddField ("id", deviceHash);
			form.AddField ("FBid", newFacebookId);
			// The new id travels as the callback's string user data, so facebookId changes only
			// after the server reports success.
			onlineDb.DoWebQuery ("setFBid", form, ParseSetFacebookId, 0, newFacebookId);
		}
	}

	void ParseSetFacebookId(string[] props, int userData, string userDataStr, bool success) {
		if (success && OnlineDB.IsSuccessVarSet (props)) {
			facebookId = userDataStr;
			SaveOptions();
		}
	}

	// Not currently used.
	private bool TestUnlock(string unlockName) {
		string tempVal = string.Empty;

		if (tempVal == bcUtil.CalculateMD5Hash (deviceHash + unlockName))
			return true;

		return false;
	}
}
