using UnityEngine;
using System;
using System.Diagnostics;

public class bcGame : MonoBehaviour {
	// Time from start to countdown reaching zero
	const float preRaceTime = 2.0f;
	
	// Time from start to countdown reaching zero when restarting from pause menu
	const float preRaceTimeRestart = 1.0f;
	
	// Time from a race completing to the next map's start to fade to black
	const float preRaceFadeoutTime = 0.5f;	

	// In FixedUpdate, scale dt by this factor.  This compensates for the overlap
	// during the phases of the monitor's refresh and FixedUpdate polling - often,
	// consecutive FixedUpdate calls are done with no refresh in between, which
	// has the appearance of stuttering.  Scaling the deltatime by a bit covers that.
	const float fixedDeltaScale = 1.1f;
	
	public const int MAX_GHOSTS = 4;

	public GameOptions options;
	public HighScores highscores;
	public Achievements achievements;
	public RivalSys rivals;
	private bcAds adSys;
	public CharacterCustomization charCustomization;
	public Store store;
	public InGameMenus menu;
	public LevelProperties levelMgr;
	public PhysicsSystem physicsSystem;
	public CameraFollow gameCamera;
	public AudioClip goldSnd;
	public AudioClip finishSnd;
	public AudioClip countdownSnd;
	public AudioClip raceStartSnd;
	public AudioClip UIclickSnd;
	public AudioClip newBestTimeSnd;
	
	public int FPSCounterFPS
	{
		get { return _FPSCounterFPS; }
	}
	
	float FPSCounterTime = 0;
	int FPSCounterFrames = 0;
	int _FPSCounterFPS = 1;
	
	public float advanceFrameTimeMs
	{
		get { return _advanceFrameTimeMs; }
	}
	float _advanceFrameTimeMs = 0;
	
	public bool isFirstFrame = true;		// flag for allowing code to run on the first frame.  needed to avoid OnMouse* events from calling on first frame before Awake()
		
	private float courseTime = -1;			// amount of time this map has been going.  -1 if it's not started yet

	private float countdownTime = 3.0f;		// amount of time from course loading til the race starts
	
	public bool isPaused = false;
	public bool isTutorialPaused = false;	// Is the game paused because of a tutorial step?
	public bool isReplay;					// Playing back a recorded run?
	private bool lastPaused;				// last frame's pause state
	private float unpauseTime = 0;			// Time to unpause at, giving UI time to draw 3,2,1

	private int finishTimeMs = -1;			// Time for finishing this map, -1 if not visible
	private float finishTimeDiff = 0;		// Time difference for finishing this map
	private float bestTime = -1;			// Best Time for this map

	public RaceStage raceStage;

	private bool gotTrackPickup = false;		// Whether we got the secret track pickup this time
	
	enum NewGameParam
	{
		FIRST_START,
		RESTART,
		PLAYBACK,

	};
	
	// Objects
	private PlayerControl player;
	private Ghost[] ghosts = new Ghost[MAX_GHOSTS];
	private int numGhosts = 0;
	public int replayGhostIndex = 0;
	public static int checkReplayGhostIndex = 0;

	// Triggers
	private Vector2 startFlagPos;
	
	// debug info
	int currentTicks = 0;
	private string deathMessage;
	private float deathAnimShowTime = 0;
	private bool lastShowDebugInfo = false;

	// ghost labels
	public Font nameLabelFont;
	public Material nameLabelMat;

	// FX
	private GameObject[] soundClipObjs = new GameObject[8];
	private int soundClipNeedle = 0;
	
	void Awake() {
		// OnlineDB is used as a marker for the persistent objects. If it is missing, this scene
		// was entered directly and the persistent prefab is created before the components below
		// are looked up.
		OnlineDB onlineSys = (OnlineDB)FindObjectOfType(typeof(OnlineDB));
		if(onlineSys == null) {
			Instantiate(Resources.Load("Persistent Game"));
		}

		// Get Global Components
		options = (GameOptions)FindObjectOfType(typeof(GameOptions));
		store = (Store)FindObjectOfType(typeof(Store));
		achievements = (Achievements)FindObjectOfType(typeof(Achievements));
		highscores = (HighScores)FindObjectOfType(typeof(HighScores));
		rivals = (RivalSys)FindObjectOfType(typeof(RivalSys));
		adSys = (bcAds)FindObjectOfType(typeof(bcAds));
		charCustomization = (CharacterCustomization)FindObjectOfType(typeof(CharacterCustomization));
		if(GameObject.FindGameObjectWithTag("Character Types") == null) {
			Instantiate(Resources.Load("Char/Character Types"));
		}
		
		// Get map-specific components
		menu = (InGameMenus)FindObjectOfType(typeof(InGameMenus));
		levelMgr = (LevelProperties)FindObjectOfType(typeof(LevelProperties));
		physicsSystem = (PhysicsSystem)FindObjectOfType(typeof(PhysicsSystem));
		gameCamera = (CameraFollow)FindObjectOfType(typeof(CameraFollow));
		
		// Create the objects
		CreatePlayer(options.characterType, options.characterCustom);
		// All MAX_GHOSTS ghosts are always created, even for empty rival slots. Their data is
		// loaded later in Start.
		for(int i = 0; i < MAX_GHOSTS; i++) {
			CreateGhost(CharacterType.BINTURONG);
		}

		CreateSoundPool();

		achievements.SetMenu(menu);		

		// Get Map triggers
		GameObject startFlagObj = GameObject.FindGameObjectWithTag("StartFlag");
		if(startFlagObj != null) {
			startFlagPos = startFlagObj.transform.position;
		}
	}

	void OnDestroy() {
		if(achievements != null) {
			achievements.SetMenu(null);
		}
		if(adSys != null) {
			adSys.OnGameDestroyed();
		}
	}

	void OnApplicationPause(bool paused) {
		// The game pauses only when the app is suspended mid-race. Resuming does not unpause it
		// automatically.
		if(paused) {
			if(IsRaceStage(RaceStage.IN_PROGRESS)) {
				SetPaused(true);
			}
		}
	}
	
	void CreatePlayer(CharacterType charType, CharacterCustomizationData charCustomData) {
		GameObject obj = Instantiate(Resources.Load(bcCharacter.characterBaseTemplate)) as GameObject;
		player = obj.AddComponent(typeof(PlayerControl)) as PlayerControl;
		
		player.SetCharType(charType);
		player.SetCustomization(charCustomData, true, this.charCustomization);
		
		// We use a parent object to avoid applying transformations to player even when syncing won't be right
		// We could also just use another script on the main player object, but i'd rather not constantly be checking for a setting
		GameObject parentObj = new GameObject("Player Parent");
		obj.transform.parent = parentObj.transform;
	}

	void CreateGhost(CharacterType charType) {
		if(numGhosts >= MAX_GHOSTS) {
			UnityEngine.Debug.LogError("Exceeded max ghosts");
			return;
		}

		GameObject obj = Instantiate(Resources.Load(bcCharacter.characterBaseTemplate)) as GameObject;
		ghosts[numGhosts] = obj.AddComponent(typeof(Ghost)) as Ghost;
		
		ghosts[numGhosts].SetCharType(charType);
		
		GameObject parentObj = new GameObject("Ghost" + numGhosts + " Parent");
		ghosts[numGhosts].transform.parent = parentObj.transform;

		SpriteRenderer ghostRenderer = obj.GetComponent<SpriteRenderer>();
		if(ghostRenderer != null) {
			// Each ghost is drawn behind the player and behind any lower-numbered ghost. It stays
			// hidden until visibility is applied on reset.
			ghostRenderer.sortingOrder = -(numGhosts + 1);
			ghostRenderer.enabled = false;
		}

		ghosts[numGhosts].DoInitialization();
		ghosts[numGhosts].SetGhostIndex(numGhosts);
		numGhosts++;
	}
	
	// Use this for initialization
	void Start () {
		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			Application.targetFrameRate = 60;
		} else if(Application.platform == RuntimePlatform.Android) {
			Application.targetFrameRate = 60;
		} else {
			Application.targetFrameRate = 60;
		}
	
		// Load Highscores
		highscores.OnTrackLoaded();
		highscores.LoadHighscoresFromPrefs(levelMgr.worldIndex, levelMgr.trackIndex, ScoreType.LOCAL);
		bestTime = highscores.GetBestTimeForCurrentTrack();

		// Create gui
		menu.CreateEndUI();
		
		isFirstFrame = true;		

		// Load the ghosts
		ghosts[0].Load(-2);
		ghosts[0].SetCustomization(options.characterCustom, true, this.charCustomization);
		replayGhostIndex = 0;
		// Only three rival entries are read, which fills ghost slots 1 to MAX_GHOSTS-1. A rival
		// whose onlineId matches the chosen replay id becomes the replay ghost; otherwise slot 0,
		// the player's own run, is replayed.
		for(int i = 0; i < RivalSys.MAX_ONLINE_GHOSTS; i++) {
			if(rivals.rivalInfo[i].onlineId != -1) {
				ghosts[i + 1].Load(rivals.rivalInfo[i].onlineId);				
				ghosts[i + 1].SetCustomization(rivals.rivalInfo[i].custom, true, this.charCustomization);
				if(rivals.rivalInfo[i].onlineId == TrackSelectMenu.replayGhostId) {
					replayGhostIndex = i + 1;
				}
			}
		}
		checkReplayGhostIndex = replayGhostIndex;
		
		// setup the character
		player.DoInitialization();
		
		// Tell triggers to sync for any ghosts they already passed
		bcTriggerable[] triggers = (bcTriggerable[])FindObjectsOfType(typeof(bcTriggerable));
		foreach(bcTriggerable trigger in triggers) {
			trigger.SetupGhostObjects();
		}

		// The replay request is consumed here, so the next time a track loads it starts normally.
		if(TrackSelectMenu.replayGhostId != -1) {
			ResetGame(bcGame.NewGameParam.PLAYBACK);
			TrackSelectMenu.replayGhostId = -1;
		} else {
			ResetGame(bcGame.NewGameParam.FIRST_START);
		}
	}
	
	public string GetLevelName() {
		return levelMgr.GetLevelName(true);
	}
	
	public float GetCourseTime() {
		return courseTime;
	}
	
	public float GetCountdownTime()	{
		return countdownTime;
	}
	
	public float GetScaledCountdownTime() {
		return countdownTime * fixedDeltaScale;
	}

	// A 1/60s step scaled by fixedDeltaScale
	public float GetFixedDelta() {
		// 1/60 s times fixedDeltaScale (1.1) gives 0.0183333. Changing fixedDeltaScale does not
		// update this value, so both must be kept in step by hand.
		return 0.018333334f;
	}
	
	public int GetTicks() {
		return currentTicks;
	}
	
	public bool IsRaceStage(RaceStage checkStage) {
		return (checkStage == raceStage);
	}

	public PlayerControl GetPlayer() {
		return player;
	}
	
	public Ghost GetGhost(int i) {
		return ghosts[i];
	}

	// Playback ghost is kinda special because it's time also counts
	public bool IsReplayGhost(int ghostIdx) {
		return isReplay && (ghostIdx == replayGhostIndex);
	}


	// Get info on visibility of ghost
	public bool IsGhostShown(int playerId) {
		return rivals.GetShowGhost(playerId);
	}

	public void PlayNewBestTimeSnd() {
		PlaySound(newBestTimeSnd);
	}

	public void OnClickDown(ref UIButtons clickedButton, Vector2 clickPos) {
		if(IsRaceStage(RaceStage.COUNTDOWN) || IsRaceStage(RaceStage.IN_PROGRESS)) {
			if(!isPaused) {
				clickedButton = menu.OnRaceInProgressClick(clickPos, ref player.lastInput);
			}
		}
	}
	
	public void OnClickUp(ref UIButtons clickedButton, Vector2 clickPos) {
		if(IsRaceStage(RaceStage.FINISHED)) {
			clickedButton = menu.OnRaceFinishedClick(clickPos);
		} else if(IsRaceStage(RaceStage.FAILED)) {
			clickedButton = menu.OnRaceFinishedClick(clickPos);
		} else if(isPaused) {
			clickedButton = menu.OnRacePausedClick(clickPos);
		}
	}
	
	// Intercepts Back click on android to also do this
	public void OnBackClick() {
		if(IsRaceStage(RaceStage.FINISHED) || IsRaceStage(RaceStage.FAILED)) {
			PlaySound(UIclickSnd);
			LoadMainMenu();
		} else if(isPaused) {
			HandleClick(UIButtons.UNPAUSE);
		} else {
			HandleClick(UIButtons.PAUSE);
		}
	}
	
	public void HandleClick(UIButtons clickedButton) {
		if( clickedButton == UIButtons.PAUSE ) {
			PlaySound(UIclickSnd);
			PauseGame(true);
		} 
		
		if( clickedButton == UIButtons.UNPAUSE ) {
			menu.PlayUnpauseAnim();		
			PlaySound(UIclickSnd);
			UnpauseGameAfterDelay(0.25f);
		}

		if( clickedButton == UIButtons.RETRY ) {
			ResetGame(NewGameParam.RESTART);
		}

		if( clickedButton == UIButtons.REPLAY ) {
			PlaySound(UIclickSnd);
			ResetGame(NewGameParam.PLAYBACK);
		}

		if( clickedButton == UIButtons.NEXT ) {
			if(!menu.IsTutorialActive()) {
				PlaySound(UIclickSnd);
				NextMap();
			}
		}

		if( clickedButton == UIButtons.HOME ) {
			PlaySound(UIclickSnd);
			LoadMainMenu();
		}

		if( clickedButton == UIButtons.OPTIONS ) {
			PlaySound(UIclickSnd);
			menu.ToggleOptionsMenu();
		}
		
		if( clickedButton == UIButtons.LOCAL_SCORES ) {
			PlaySound(UIclickSnd);
			options.SetDefaultScoreType(ScoreType.LOCAL);
		}
		if( clickedButton == UIButtons.FRIEND_SCORES ) {
			PlaySound(UIclickSnd);
			options.SetDefaultScoreType(ScoreType.FRIEND);
		}
		if( clickedButton == UIButtons.GLOBAL_SCORES ) {
			PlaySound(UIclickSnd);
			options.SetDefaultScoreType(ScoreType.GLOBAL);
		}
	}

	private void SetPaused(bool newPaused) {
		isPaused = newPaused;
		unpauseTime = 0;		
	    menu.ShowPauseMenu(newPaused);
		menu.SetShowOptionsMenu(false);
	
		if(isPaused) {
			adSys.ShowBanner();
		} else {
			adSys.HideBanner();	
		}
	} 

	private void ResetGame(NewGameParam param) {
		// Need to reset everything, including recreating objects
		bool isFromWinScreen = IsRaceStage(RaceStage.FINISHED);
	
		gotTrackPickup = false;		
		SetPaused(false);
		
		isReplay = param == bcGame.NewGameParam.PLAYBACK;				
		deathAnimShowTime = 0;
		ResetTiming(param == bcGame.NewGameParam.RESTART);
		options.StartMusicFade(GameOptions.MusicFade.FADE_IN);
		if(param != NewGameParam.FIRST_START) {
			options.forceTutorial = false;
		}

		// Reset all of the components that don't reside in LevelProperties
		gameCamera.OnLevelReset();
		menu.SetGameCamera(gameCamera.camera);
		bcGameObject[] gameObjects = (bcGameObject[])FindObjectsOfType(typeof(bcGameObject));
		foreach(bcGameObject obj in gameObjects) {
			obj.OnLevelReset();
		}
		
		player.DoInitialization();
		player.OnLevelReset(startFlagPos);
		player.SetCustomization(options.characterCustom, true, this.charCustomization);
		
		// Ghost slot 0 always holds the player's own saved run and is reloaded on every reset, so
		// a best time saved in the last race is picked up. Slots 1 to 3 hold the rivals.
		ghosts[0].Load(-2);
		for(int i = 0; i < numGhosts; i++) {
			ghosts[i].OnLevelReset(startFlagPos);
			if(IsReplayGhost(i)) {
				ghosts[i].CreateNameLabel(ghosts[i].GetName(), nameLabelMat, nameLabelFont, true);
			} else {
				ghosts[i].CreateNameLabel(ghosts[i].GetName(), nameLabelMat, nameLabelFont, false);
			}

		}
		UpdateGhostVisibility();

		// In a replay, the camera follows the replay ghost and the player object is kept out of
		// triggers.
		if(isReplay) {
			gameCamera.SetFollowTarget(ghosts[replayGhostIndex].gameObject);
			player.OnDeactivateTrigger();
		} else {
			gameCamera.SetFollowTarget(player.gameObject);
			if(levelMgr.showDropShadow) {
				player.CreateDropShadow(levelMgr.dropShadowColor);
			}
			player.SetSoundEnabled(true);
		}
		
		// Reset map
		menu.OnLevelReset(levelMgr.IsTutorialActive());
		levelMgr.OnLevelReset();
		
		// Admob actions
		adSys.HideBanner();
		if(!isFromWinScreen) {
			adSys.ShowInterstitial(OnAdShown, OnAdClosed);
		}

		// Force a GC sweep, since we made a ton of garbage with all the things reloading.  We should probably change
		// it so certain things don't get reloaded, but that's a rework of a lot of functionality (triggers, some behavior, etc)
		System.GC.Collect();		
	}

	public void UpdateGhostVisibility() {
		// Ghost Visibility
		for(int i = 0; i < numGhosts; i++) {
			// Need to show this ghost if
			// Ghost mode is solid
			// OR this is the replay ghost
			bool isShown = options.ghostMode == GameOptions.GhostVisibility.SOLID || IsReplayGhost(i);

			// Need to transparent this ghost if
			// This is not the replay ghost
			ghosts[i].SetGhostTransparent(
			    IsReplayGhost(i),			// Replay ghoask opaque
			    !isShown 					// Otherwise, ghost is transparent
			);
			
			// Dropshadow for replay ghost
			// Other ghosts, need to not be hidden
			if(isShown && levelMgr.showDropShadow && ghosts[i].ShouldShowGhost()) {
				ghosts[i].CreateDropShadow(levelMgr.dropShadowColor);
			} else {
				DropShadow dropShadow = ghosts[i].GetComponent<DropShadow>();
				if(dropShadow) {
					dropShadow.HideDropShadow();
				}
			}
		}
	}
	
	void OnAdShown() {
		options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC_AD);
	}
	void OnAdClosed() {
		options.StartMusicFade(GameOptions.MusicFade.FADE_IN);
	}

	private void ResetTiming(bool isRestart) {
		courseTime = 0;
		currentTicks = 0;
		SetRaceStage(RaceStage.COUNTDOWN);
		countdownTime = isRestart ? preRaceTimeRestart : preRaceTime;
		finishTimeMs = -1;
	}
	
	private void PauseGame(bool paused) {
		SetPaused(paused);
	}
	
	private void UnpauseGameAfterDelay(float delay = 0) {
		if(isPaused) {
			unpauseTime = Time.time + delay;
			// The banner is hidden right away, but the pause menu stays until the delay passes in
			// UpdateUI.
			adSys.HideBanner();
		}
	}
	
	private void LoadMainMenu() {
		Application.LoadLevel("MainMenu");
	}
	
	private void NextMap()
	{
		int nextTrackIndex = levelMgr.trackIndex + 1;
		string nextLevelToLoad = "W" + levelMgr.worldIndex + "T" + nextTrackIndex;
		int numTracksInWorld = levelMgr.GetNumTracksInWorld();
		// Track indices appear to be 1-based here. After the last track in the world, the game
		// returns to the main menu.
		if(nextTrackIndex <= numTracksInWorld) {
			Application.LoadLevel(nextLevelToLoad);
		} else {
			LoadMainMenu();
		}
	}

	public void ClearTrackData() {
		// Remove Highscores
		highscores.ClearTrackHighscores(levelMgr.worldIndex, levelMgr.trackIndex, ScoreType.LOCAL);
		highscores.ClearTrackPickup(levelMgr.worldIndex, levelMgr.trackIndex);
		bestTime = -1;
	
		// Remove Tutorial
		if(levelMgr.tutorial != null) {
			options.SetSeenTutorial(false);
		}
	}
			
	// Update is called once per frame
	void Update () {
		// Count frames
        FPSCounterTime += Time.deltaTime;
        FPSCounterFrames++;
        // This refreshes about once a second. FPS is frames divided by the actual elapsed time,
        // for example 61 frames in 1.016 s gives 60.
        if (FPSCounterTime > 1)   {
            _FPSCounterFPS = (int)(FPSCounterFrames / FPSCounterTime);
            FPSCounterFrames = 0;
            FPSCounterTime = 0;
        }

		// Show the UI for the current stage on the first frame
		if(isFirstFrame) {
			isFirstFrame = false;
			menu.ShowUIForStage(raceStage);
		}
		
		
	
		UpdateUI();
	}
	
	void UpdateUI() {
		// Tutorial UI
		// Since we need these to update all the time, they can't live in FixedUpdate or OnRaceTick.  Do it directly in Update.
		if(isTutorialPaused && !isPaused) {
			menu.SetShowTutorialMenu(true);
			menu.ShowTutorialGUI(levelMgr.tutorial.currentMessage, levelMgr.tutorial.allowedInput, isTutorialPaused);
		} else {
			menu.SetShowTutorialMenu(false);
		}
		
		// Ingame UI
		bool visible = (IsRaceStage(RaceStage.COUNTDOWN) || IsRaceStage(RaceStage.IN_PROGRESS)) && !isPaused;
		float showTime = GetCourseTime();
		// finishTimeMs is -1 while racing. Once it is set, the shown time is frozen even though
		// courseTime keeps running.
		if(finishTimeMs >= 0) {
			// Once we finish the race, freeze the incrementing time
			showTime = finishTimeMs * 0.001f;
		}
		menu.UpdateInGameGUI(visible, showTime, gotTrackPickup, isReplay);
		
		// Debug info
		if(options.showDebugInfo) {
			menu.SetInfoText(GetDebugString());
		} else if(lastShowDebugInfo) {
			menu.SetInfoText(String.Empty);
		}
		lastShowDebugInfo = options.showDebugInfo;
	
		// Start info
		bool showStartingUI = 
			IsRaceStage(RaceStage.COUNTDOWN) ||
			(IsRaceStage(RaceStage.IN_PROGRESS) && GetCourseTime() < 0.5f);
		showStartingUI = showStartingUI && !isTutorialPaused;
		menu.UpdateRaceStartGUI(showStartingUI, countdownTime, Time.timeSinceLevelLoad);
		
		// Win Info
		if(IsRaceStage(RaceStage.FINISHED)) {
			menu.UpdateRaceFinishedGUI(finishTimeMs, bestTime, finishTimeDiff, highscores);
		}
		
		// Controls
		if(IsRaceStage(RaceStage.COUNTDOWN) || IsRaceStage(RaceStage.IN_PROGRESS)) {			
			menu.UpdateControlsGUI(options.controls, player.GetIsRolling(), levelMgr.tutorial != null ? levelMgr.tutorial.allowedInput : InputType.NONE, isReplay);
		}
		
		// Timer to unpause game
		if(unpauseTime != 0 && Time.time > unpauseTime) {
			SetPaused(false);
		}
	}
	
	public void PlaySound(AudioClip sndToPlay) {
		if(sndToPlay != null) {
			AudioSource.PlayClipAtPoint(sndToPlay, this.transform.position, options.soundVolume);
		}
	}
	
	public void CreateSoundPool() {
		for(int i = 0; i < soundClipObjs.Length; i++) {
			soundClipObjs[i] = new GameObject("AudioPool" + i);
			AudioSource source = (AudioSource)soundClipObjs[i].AddComponent(typeof(AudioSource));
			source.playOnAwake = false;
		}
	}
	
	public void PlaySoundAtPos(AudioClip sndToPlay, Vector3 pos, float volumeMul = 1f) {
		if(sndToPlay != null) {
			// set z so that it's in the same plane as everything else
			pos.z = -10;
			
			// Don't play sounds too far away from the camera
			if( Vector2.Distance(pos, gameCamera.transform.position) > 14.0f)
				return;
		
			GameObject obj = soundClipObjs[soundClipNeedle];
			// This is a round-robin over 8 pooled sources. A ninth sound in quick succession
			// reuses, and cuts off, the oldest one.
			soundClipNeedle = (soundClipNeedle + 1) % soundClipObjs.Length;

			if(obj != null) {
				obj.transform.position = pos;
				AudioSource source = obj.GetComponent<AudioSource>();
				source.clip = sndToPlay;
				source.volume = options.soundVolume * volumeMul;
				source.minDistance = 3f;
				source.maxDistance = 14.0f;
				source.rolloffMode = AudioRolloffMode.Linear;
				source.Play();
			}
		}
	}
	
	public void SetAmbientSoundVolumes() {
	
	}
	
	public void SetTutorialState(bool paused, bool showImage, string msg) {
		isTutorialPaused = paused;
		menu.ShowTutorialImage(showImage);
	}
	
	private void SetRaceStage(RaceStage newStage) {
		raceStage = newStage;
		menu.ShowUIForStage(raceStage);

		if(raceStage == RaceStage.FINISHED) {
			menu.OnShowRaceFinishedGUI(finishTimeMs, bestTime, finishTimeDiff, highscores);
		}
	}
	
	public void OnGhostRaceFinished(int ghostIdx, float timeInStep) {
		// Only the replay ghost's finish ends a replay, and only once. There is no scoring, so the
		// difference is zero.
		if(IsReplayGhost(ghostIdx) && finishTimeMs <= 0) {
			options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC);
			// The finish was detected during the step that already added Time.fixedDeltaTime to
			// courseTime, so that step is removed and the fraction of it actually used is added
			// back. For example, courseTime 12.02, step 0.02 and timeInStep 0.005 give 12.005 s,
			// stored as 12005 ms.
			float timeSeconds = GetCourseTime() - Time.fixedDeltaTime + timeInStep;
			finishTimeMs = Mathf.RoundToInt( timeSeconds * 1000 );
			finishTimeDiff = 0.0f;
			
			// After a replay, the previous run's score is cleared so the finish screen does not
			// show it as new.
			highscores.ResetLastScore();
		
			// Show Race Finished UI
			SetRaceStage(RaceStage.FINISHED);
		}
	}

	public void OnRaceFinished(float timeInStep) {
		if(finishTimeMs <= 0) {
			options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC);
			// Same step correction as for the replay ghost. finishTimeMs stays -1 until a finish,
			// so the <= 0 check lets only the first finish of a run record a time.
			float timeSeconds = GetCourseTime() - Time.fixedDeltaTime + timeInStep;
			finishTimeMs = Mathf.RoundToInt( timeSeconds * 1000 );

			// When there is no stored best (bestTime is -1), the difference shown is zero rather
			// than a time against -1. A negative value means this run was faster.
			finishTimeDiff = bestTime > 0 ? (timeSeconds - bestTime) : 0;
		
			if(gotTrackPickup) {
				// Unlock that puppy!
				highscores.UnlockPickupForTrack();
				achievements.AwardAchievement(TrophyTypes.FIRST_PICKUP);
				if(highscores.GetPickupTotal() >= 20) {
					achievements.AwardAchievement(TrophyTypes.PICKUPS_20);
				}
			}
			
			// Award achievement for owning 5 hats
			if(charCustomization.GetNumOwnedHats() >= 5) {
				achievements.AwardAchievement(TrophyTypes.GET_5_HATS);
			}
			// Check whether RedPanda is owned
			if(store.CheckOwned(Store.ePurchase.RED_PANDA)) {
				// Award achievement if we're currently playing as RedPanda
				if(options.characterType == CharacterType.RED_PANDA) {
					achievements.AwardAchievement(TrophyTypes.UNLOCK_RED_PANDA);
				}
			}

			
			// Check whether this was a sub 10
			if(timeSeconds < 10f) {
				achievements.AwardAchievement(TrophyTypes.FIRST_SUB10);
			}
			
			// Set tutorial complete
			if(levelMgr.IsTutorialActive())
			{
				levelMgr.tutorial.OnRaceFinished();
				achievements.AwardAchievement(TrophyTypes.COMPLETE_TUTORIAL);

				// Tutorial runs skip the medal and score logic, but a best time still saves a
				// ghost under a fixed name.
				if(highscores.IsBestTime(finishTimeMs, levelMgr.worldIndex, levelMgr.trackIndex)) {
					Ghost.Save(finishTimeMs, "Tutorial", player.GetCharType(), player.recordedGhostInput, Ghost.GetTrackName(levelMgr.worldIndex, levelMgr.trackIndex));
				}
			} else {
				// Save highscores
				menu.gameTimeShown = Time.time;
				menu.newMedal = false;
				achievements.ShowNewToasts(false);
				AwardedMedals previousMedal = highscores.GetMedalOnTrack(levelMgr.worldIndex, levelMgr.trackIndex);
				bool playedNewRecord = highscores.AddScore(options.playerName, finishTimeMs, levelMgr.worldIndex, levelMgr.trackIndex, Ghost.ConvertToAsciiString(player.recordedGhostInput, (CharacterType)player.GetCharType()));
				if(playedNewRecord) {
					// play 'new high score' sound
					PlaySound(goldSnd);

					AwardedMedals newMedal = highscores.GetMedalForTime(finishTimeMs);
					if(previousMedal != newMedal && newMedal != AwardedMedals.NONE) {
						menu.newMedal = true;
						highscores.ReportMedalCount();
					}

					// Track the high-level achievements
					if(newMedal == AwardedMedals.GOLD) {
						achievements.AwardAchievement(TrophyTypes.FIRST_GOLD);
					}
					if(newMedal == AwardedMedals.STAR) {
						achievements.AwardAchievement(TrophyTypes.FIRST_PLATINUM);
					}
				} else {
					PlaySound(finishSnd);
				}
				
				// The saved ghost and bestTime are updated only when AddScore reports a new
				// record, so later finishes compare against this run.
				if(playedNewRecord) {
					bestTime = timeSeconds;
					Ghost.Save(finishTimeMs, options.playerName, player.GetCharType(), player.recordedGhostInput, Ghost.GetTrackName(levelMgr.worldIndex, levelMgr.trackIndex));
				}
				
				// see if we finished a world
				if(highscores.HasMedalForAllTracks(AwardedMedals.GOLD, levelMgr.worldIndex)) {
					// World achievements are found by offsetting from the world 1 entry, so each
					// TrophyTypes group must keep the worlds in order.
					achievements.AwardAchievement(TrophyTypes.W1_ALL_GOLD + Achievements.GetWorldOffset(levelMgr.worldIndex));
				}
				if(highscores.HasMedalForAllTracks(AwardedMedals.STAR, levelMgr.worldIndex)) {
					achievements.AwardAchievement(TrophyTypes.W1_ALL_PLATINUM + Achievements.GetWorldOffset(levelMgr.worldIndex));
				}
				if(highscores.HasPlayedAllTracks(levelMgr.worldIndex)) {
					achievements.AwardAchievement(TrophyTypes.W1_100 + Achievements.GetWorldOffset(levelMgr.worldIndex));
				}
				if(highscores.HasPickupAllTracks(levelMgr.worldIndex)) {
					achievements.AwardAchievement(TrophyTypes.W1_ALL_PICKUP + Achievements.GetWorldOffset(levelMgr.worldIndex));
				}
				
				// Check if we unlocked new worlds
				highscores.CheckWorldUnlocks();
				if(highscores.IsWorldUnlocked(2)) {
					achievements.AwardAchievement(TrophyTypes.W2_UNLOCKED);
				}
				if(highscores.IsWorldUnlocked(3)) {
					achievements.AwardAchievement(TrophyTypes.W3_UNLOCKED);
				}

			}	// tutorial

			charCustomization.AwardHatsFromAchievements();
			SetRaceStage(RaceStage.FINISHED);
		}
	}

	void EnableCharacterAnims(bool enabled) {
		player.SetAnimEnabled(enabled);
		for(int i = 0; i < numGhosts; i++) {
			ghosts[i].SetAnimEnabled(enabled);
		}
	}

	private bool IsPaused() {
		// A running interstitial ad freezes the race in the same way as a pause.
		if(adSys.IsInterstitialActive()) {
			return true;
		}
		return isTutorialPaused || isPaused;
	}
	
	void FixedUpdate () {
		Stopwatch stopwatch = null;

		float delta = GetFixedDelta();

		if(IsRaceStage(RaceStage.COUNTDOWN)) {
			FixedUpdateCountdown();
			return;
		}

		// Pause is checked after the countdown branch because FixedUpdateCountdown does its own
		// pause check. Character animations are toggled only when the pause state changes, not on
		// every tick.
		bool paused = IsPaused();
		if(paused != lastPaused) {
			lastPaused = paused;
			EnableCharacterAnims(!paused);
		}
		
		if(paused) {
			return;
		}
		
		if(options.showDebugInfo) {
			stopwatch = Stopwatch.StartNew();
		}
	
		// deathAnimShowTime counts down in scaled ticks. The race only switches to FAILED once it
		// runs out, so the death animation plays first.
		if(IsRaceStage(RaceStage.IN_PROGRESS) && deathAnimShowTime > 0) {
			deathAnimShowTime -= delta;
			if(deathAnimShowTime <= 0) {
				OnRaceFailed();
			}
		}

		// Update race tick
		courseTime += Time.fixedDeltaTime;
		currentTicks++;

		// Physics
		physicsSystem.TickMovingObjects(delta);
		
		// Player
		player.Tick(delta);
		
		// Update Ghost
		for(int i = 0; i < numGhosts; i++) {
			ghosts[i].Tick(currentTicks, delta);
		}
		
		// Triggers
		physicsSystem.TickTriggers(delta);
	
		// Update Camera
		gameCamera.TrackPlayer();
		
		// Update Menu positions
		menu.UpdatePrefabPositions();

		if(options.showDebugInfo && stopwatch != null) {
			stopwatch.Stop();
			_advanceFrameTimeMs = (float)(stopwatch.Elapsed.TotalSeconds * 1000.0);
		}		
	}
	
	void FixedUpdateCountdown() {
		if(IsPaused()) {
			return;
		}

		// Play countdown sounds
		for(float beat = 1; beat <= 2; beat++) {
			if(countdownTime >= beat && countdownTime - Time.fixedDeltaTime < beat) {
				PlaySound(countdownSnd);
			}
		}
		countdownTime -= Time.fixedDeltaTime;

		
		// Done with the countdown, start the race
		if(countdownTime <= 0) {
			// start race
			SetRaceStage(RaceStage.IN_PROGRESS);
			player.StartAnim();
			for(int i = 0; i < numGhosts; i++) {
				ghosts[i].StartAnim();
			}
			countdownTime = 0;	
			PlaySound(raceStartSnd);

			// Reset moving objects to their pre-race state for platforms that start
			// in the air
			physicsSystem.ResetMovingObjects();
		} else {
			physicsSystem.TickMovingObjectsPreRace(GetFixedDelta());
		}

		gameCamera.TrackPlayer();
		player.CountdownTick();
	}

	public bool HavePickup() {
		return highscores.HasPickupForTrack();
	}
	
	public bool GotPickupThisRun() {
		return gotTrackPickup;
	}
	
	public void UnlockPickup(Vector3 worldPos) {
		if(!HavePickup()) {
			gotTrackPickup = true;
			menu.OnGetPickup(worldPos);
		}
	}
	
	public void OnPlayerDeath(float deathAnimTime, string message) {
		deathMessage = message;
		deathAnimShowTime = deathAnimTime;
		// A zero animation time fails the race at once. Otherwise FixedUpdate fails it when the
		// timer runs out.
		if(deathAnimTime == 0) {
			OnRaceFailed();
		}
	}
	
	public void OnRaceFailed() {	
		// This shows the end-of-run banner. SetPaused(false) on the next reset hides it.
		adSys.ShowBanner();
		
		gameCamera.SetFollowTarget(null);
		
		SetRaceStage(RaceStage.FAILED);
		menu.OnShowRaceFailedGUI(deathMessage);
		
		options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC);
	}
	
	// ============================================================================
	// Debug
	// ============================================================================
	public string GetDebugString() {
		string debugString = string.Empty;
		PlayerState state;
		if(isReplay) {
			state = ghosts[replayGhostIndex].GetState();
		} else {
			state = player.GetState();
		}
		
		// Player speed
		if(IsRaceStage(RaceStage.IN_PROGRESS)) {
			debugString += "Vel : " + state.vel.ToString("#,0.00") + "  speed : " + state.vel.magnitude.ToString("#,0.00");
		}
		if(state.onGround) {
			debugString += " onGround";
			debugString += "( v : " + (state.groundVel.ToString("#,0.00")) + "  n : " + (state.groundNormal) + " )";
		}
		if(state.isGliding) {
			debugString += " isGliding";
		} else if(state.isJumping) {
			debugString += " isJumping";
		}
		debugString += "\n";
		
		// Performance
		debugString += "ghost size : " + Ghost.GetGhostSize(player.recordedGhostInput.Count) + "\n";
		debugString += "FPS : " + FPSCounterFPS + "\n";
		debugString += "advance(ms) : " + advanceFrameTimeMs + "\n";
		debugString += "Screen : " + Screen.width + " x " + Screen.height + "\n";
		debugString += "TimeTilAd : " + (int)adSys.GetTimeTilNextInterstitial();
		
		return debugString;
	}
	
	public void SpawnFXSprite(Vector2 pos, Quaternion rot, Vector2 scale, Vector2 vel, Sprite sprite, Color color)
	{
		GameObject fxObject = (GameObject)Instantiate (Resources.Load("FXSprite"));
		FXSprite fxScript = (FXSprite)fxObject.GetComponent (typeof(FXSprite));
		fxScript.Init(pos, rot, scale, vel, sprite, color);
	}
}
