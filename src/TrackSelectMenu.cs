/*
 * Runs the track-selection screen for one world. OnShow builds a row of track buttons once, plus a
 * trailing next-world button, inside a horizontal scroll view, and refreshes their contents for
 * the current world. OnUpdate turns the scroll position into a selected track and redraws the info
 * panel (friend ghosts, best time, pickup) only when something changed. ScrollToTrack and OnUpdate
 * share startPosX, targetPosX and autoScrollTime, and the eased scroll moves only as OnUpdate is
 * called. Static fields carry the chosen world, track and replay ghost to whatever starts the
 * race.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrackSelectMenu : MonoBehaviour {

    /// <summary>
    /// 1-based track number once OnUpdate has run, and -1 before that; it is static, so every
    /// instance shares it.
    /// </summary>
    private static int selectedTrack = -1;
    public static int playMenuWorld = -1;
    public static int playTrack = 1;
    public static int replayGhostId = -1;

    /// <summary>
    /// Pixel spacing between track buttons, and also the unit OnUpdate divides by to turn a scroll
    /// offset into a track index.
    /// </summary>
    private const int horizontalTrackStep = 230;
    /// <summary>
    /// Converts between pixel offset and the ScrollRect's 0..1 normalized position: normalized 1.0
    /// is 1380 px, which is 6 steps, so track 7 before clamping.
    /// </summary>
    private float trackScrollWidth = 1380f;
    /// <summary>
    /// -1 means no automatic scroll is running; otherwise it holds 0..1 progress through the eased
    /// scroll.
    /// </summary>
    private float autoScrollTime = -1f;
    private float startTrackFadeTime = 0.25f;
    private float startPosX;
    private float targetPosX;
    /// <summary>
    /// Setting Toggle.isOn from code raises its value-changed event, so OnGhostActiveClick skips
    /// its click sound while this is true.
    /// </summary>
    private bool suppressGhostClickSnd;

    public TrackSelectBtns menuObjects;
    private MainMenu mainMenu;
    private RivalSys rivals;
    private HighScores highscores;
    private GameOptions options;
    private GameCenter gameCenter;

    /// <summary>
    /// Each world's thumbnails are indexed by track number minus one; GetTrackSprite picks the
    /// array.
    /// </summary>
    public Sprite[] trackSpritesW1 = new Sprite[HighScores.kMaxTracks];
    public Sprite[] trackSpritesW2 = new Sprite[HighScores.kMaxTracks];
    public Sprite[] trackSpritesW3 = new Sprite[HighScores.kMaxTracks];

    private Color unselectedTrackColor = new Color(0.7f, 0.7f, 0.85f);

    [System.Serializable]
    public class TrackSelectBtns {
        public GameObject tutorialBtn;
        public GameObject coinHelpTip;
        public Text totalTime;
        public Image pickup;
        public Text trackName;
        public Text trackTime;
        public ScrollRect trackScroll;
        public Text medalInfo;
        public Text pickupInfo;
        public Button nextBtn;
        public Button prevBtn;
        public Image tutorialArrow;
        public GameObject trackScrollContent;
        public Text worldName;
        public GameObject rivalInfo;
        public GameObject worldInfo;
        public GameObject[] worldBackgrounds = new GameObject[HighScores.kMaxWorlds];

        [System.NonSerialized]
        public GameObject[] trackBtns = new GameObject[10];
        [System.NonSerialized]
        public GameObject[] ghostObj = new GameObject[4];
        [System.NonSerialized]
        public Text[] ghostName = new Text[4];
        [System.NonSerialized]
        public Text[] ghostTime = new Text[4];
        [System.NonSerialized]
        public Toggle[] ghostCheck = new Toggle[4];
    }


    /// <summary>
    /// Caches the scene's single instances of the helper components, then wires the four ghost rows
    /// by child name: Ghost0..Ghost3 under rivalInfo, each with Name, Time and Active children.
    /// </summary>
    void Awake() {
        highscores = FindObjectOfType(typeof(HighScores)) as HighScores;
        options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
        rivals = FindObjectOfType(typeof(RivalSys)) as RivalSys;
        gameCenter = FindObjectOfType(typeof(GameCenter)) as GameCenter;
        mainMenu = FindObjectOfType(typeof(MainMenu)) as MainMenu;

        for (int i = 0; i < 4; ++i) {
            menuObjects.ghostObj[i] = menuObjects.rivalInfo.transform.FindChild("Ghost" + i).gameObject;
            menuObjects.ghostName[i] = menuObjects.ghostObj[i].transform.FindChild("Name").gameObject.GetComponent<Text>();
            menuObjects.ghostTime[i] = menuObjects.ghostObj[i].transform.FindChild("Time").gameObject.GetComponent<Text>();
            menuObjects.ghostCheck[i] = menuObjects.ghostObj[i].transform.FindChild("Active").gameObject.GetComponent<Toggle>();
        }
    }

    public void OnWorldSelected(int world) {
        playMenuWorld = world;
    }

    public void ShowWorldBackground(int world) { // world is 1-3, not 0-2
        // Only the background at index world-1 stays active; a world outside the array's range
        // leaves all of them off.
        int idx = world - 1;
        for (int i=0; i<menuObjects.worldBackgrounds.Length; ++i) {
            menuObjects.worldBackgrounds[i].SetActive(i == idx);
        }
    }

    /// <summary>
    /// A false initial means a different world was chosen, so selection and scroll go back to track
    /// 1 first. The buttons are created once and reused for later worlds, and only their contents
    /// are refreshed. It ends with OnUpdate(true) to force a full panel redraw.
    /// </summary>
    public void OnShow(bool initial) {

        if (!initial) {
            UpdateSelectedTrack(1);
            ResetScroll(); // selecting a new world.
        }

        rivals.DownloadFriendsGhosts(playMenuWorld);
        rivals.UpdateLocalRank(playMenuWorld);

        menuObjects.worldName.text = playMenuWorld + " - " + TrackInfo.GetWorldName(playMenuWorld);
        int numTracks = TrackInfo.GetNumTracksInWorld(playMenuWorld);
        // The tutorial replay button exists only in world 1 after the tutorial has been seen;
        // before that, the scroll is locked and an arrow is shown instead.
        menuObjects.tutorialBtn.SetActive(playMenuWorld == 1 && options.seenTutorial);

        if (playMenuWorld == 1 && !options.seenTutorial) {
            menuObjects.trackScroll.enabled = false;
            menuObjects.tutorialArrow.enabled = true;
        }
        else {
            menuObjects.trackScroll.enabled = true;
            menuObjects.tutorialArrow.enabled = false;
        }
        
        ShowWorldBackground(playMenuWorld);

        // Resets every pickup object in the scene to its level-start state.
        bcGameObject[] pickups = FindObjectsOfType(typeof(bcGameObject)) as bcGameObject[];
        foreach (bcGameObject p in pickups) {
            p.OnLevelReset();
        }

        // Runs numTracks + 1 times; the last pass handles the next-world frame rather than a
        // track.
        for (int i = 1; i <= numTracks + 1; ++i) {

            bool isNextWorld = i > numTracks;
            GameObject trackBtn = menuObjects.trackBtns[i-1];

            if (trackBtn == null) { // create track hud.
                if (isNextWorld) {
                    trackBtn = Instantiate(Resources.Load("UI/MainMenu/NextWorldFrame")) as GameObject;
                }
                else {
                    trackBtn = Instantiate(Resources.Load("UI/MainMenu/TrackFrame")) as GameObject;
                }
                menuObjects.trackBtns[i-1] = trackBtn;
                trackBtn.name = "T_" + i;

                // Keeping world position here is harmless because anchoredPosition and scale are
                // overwritten right after.
                trackBtn.transform.SetParent(menuObjects.trackScrollContent.transform, true);

                RectTransform rect = trackBtn.GetComponent<RectTransform>();
                var pos = new Vector3(0f, 0f, 0f);
                // Buttons sit 230 px apart from a left offset: i=1 gives -690, i=4 gives 0, i=7
                // gives 690.
                pos.x = (i - 1) * horizontalTrackStep - 690;

                rect.anchoredPosition = pos;
                rect.localScale = Vector3.one;


                if (isNextWorld) {            
                    trackBtn.GetComponent<Button>().onClick.AddListener(() => { OnNextWorldClick(); });
                }
                else {
                    // A C# for-loop variable is shared across iterations, so the lambda needs its
                    // own copy. Capturing i directly would make every button report the last
                    // value.
                    int trackIdx = i;
                    trackBtn.GetComponent<Button>().onClick.AddListener(() => { OnTrackClick(trackIdx); });
                }
            }

            // Set ImageFrame, TrackID
            if (isNextWorld) {

                // A next-world frame appears only when a higher world exists; in the last world it
                // is hidden.
                if (playMenuWorld < HighScores.kMaxWorlds) {    
                    trackBtn.SetActive(true);

                    Image bg = trackBtn.transform.FindChild("Thumbnail").GetComponent<Image>();

                    Text[] texts = trackBtn.GetComponentsInChildren<Text>();
                    int nextWorld = playMenuWorld + 1;
                    // GetComponentsInChildren returns Text components in hierarchy order, so
                    // texts[0] is the first label in the prefab.
                    texts[0].text = "World " + nextWorld;

                    bool isUnlocked = mainMenu.IsWorldUnlocked(nextWorld);

                    // The next world's frame borrows the thumbnail of that world's first track.
                    Sprite iconSprite = GetTrackSprite(playMenuWorld + 1, 1); // world starts from 1
                    if (iconSprite != null) {
                        bg.sprite = iconSprite;
                    }
                    // A locked next world gets a dimmed thumbnail and its Lock child shown.
                    bg.color = isUnlocked ? Color.white : new Color(0.8f, 0.8f, 0.8f);

                    GameObject lockObj = trackBtn.transform.FindChild("Lock").gameObject;
                    lockObj.SetActive(!isUnlocked);
                }
                else { // remove world4 button
                    trackBtn.SetActive(false);
                }
            }
            else {
                Image bg = trackBtn.transform.FindChild("Thumbnail").GetComponent<Image>();
                Text[] texts = trackBtn.GetComponentsInChildren<Text>();

                Sprite iconSprite = GetTrackSprite(playMenuWorld, i);
                if (iconSprite != null) {
                    bg.sprite = iconSprite;
                }

                string trackName = TrackInfo.GetTrackName(playMenuWorld, i, true, false);
                // The first two Text components in hierarchy order both receive the same track
                // name.
                texts[0].text = trackName;
                texts[1].text = trackName;


                AwardedMedals medals = highscores.GetMedalOnTrack(playMenuWorld, i);
                Image medalImg = trackBtn.transform.FindChild("Medal").GetComponent<Image>();
                Image medalShadow = trackBtn.transform.FindChild("MedalShadow").GetComponent<Image>();

                medalImg.sprite = highscores.GetMedalSprite(medals);
                medalShadow.sprite = highscores.GetMedalSprite(medals);  
                // The shadow keeps its sprite even when no medal is awarded; only the medal image
                // itself is hidden.
                medalImg.enabled = medals != AwardedMedals.NONE;
            }
        }

        int numMedals = highscores.GetMedalTotal(playMenuWorld);
        int numPickups = highscores.GetPickupTotal(playMenuWorld);
        // The maximum is one top medal per track, counted by the STAR enum value: if STAR were 3,
        // a 9-track world would show "n / 27".
        string medalText = "" + numMedals + " / " + numTracks * (int)AwardedMedals.STAR;
        string pickupText = "" + numPickups + " / " + numTracks;

        menuObjects.medalInfo.text = medalText;
        menuObjects.pickupInfo.text = pickupText;
        // The world summary panel is hidden while a banner ad is showing.
        menuObjects.worldInfo.SetActive(!bcAds.IsBannerShowing());

        OnUpdate(true);
    }


    /// <summary>
    /// Track is 1-based; any world other than 1-3 yields null, and callers then keep the thumbnail
    /// already set.
    /// </summary>
    private Sprite GetTrackSprite(int world, int track){
        if (world == 1) { 
            return trackSpritesW1[track-1];
        }
        else if (world == 2) {
            return trackSpritesW2[track-1];
        }
        else if (world == 3) {
            return trackSpritesW3[track-1];
        }
        return null;
    }

    public void OnUpdate(bool isInitial) {

        // 1. SmoothStep
        if (autoScrollTime != -1f) {

            // Progress advances at 3 per second, so a scroll takes about a third of a second. Sine
            // easing slows the end: at t=0.5 the view has covered sin(π/4) ≈ 71% of the distance.
            autoScrollTime = Mathf.Clamp01(autoScrollTime + Time.deltaTime * 3f);
            menuObjects.trackScroll.horizontalNormalizedPosition = Mathf.Lerp(startPosX, targetPosX, Mathf.Sin(autoScrollTime * Mathf.PI * 0.5f)) / trackScrollWidth;
            if (autoScrollTime >= 1f) {
                autoScrollTime = -1f;
                // Snapping to the exact target and resetting to -1 lets OnTrackClick accept clicks
                // again.
                menuObjects.trackScroll.horizontalNormalizedPosition = targetPosX / trackScrollWidth;
            }
        }

        // 2. Compute Selected Track
        int numTracks = TrackInfo.GetNumTracksInWorld(playMenuWorld);
        int oldSel = selectedTrack;
        float curPosX = menuObjects.trackScroll.horizontalNormalizedPosition * trackScrollWidth;
        // Example: normalized 0.4 gives 552 px; 552/230 = 2.4, which rounds to 2 and becomes track
        // 3 after the +1. The clamp keeps results inside 1..numTracks even when the view is
        // dragged past either end.
        selectedTrack = Mathf.RoundToInt(curPosX / horizontalTrackStep);
        selectedTrack = Mathf.Clamp(selectedTrack, 0, numTracks - 1) + 1;

        // 3. Refresh GUI
        if (selectedTrack != oldSel || isInitial || rivals.ghostsDirty) {

            rivals.ghostsDirty = false;
            bool isTutorial = playMenuWorld == 1 && options.seenTutorial && selectedTrack == 1;
            menuObjects.tutorialBtn.SetActive(isTutorial);

            if (selectedTrack != oldSel) {
                mainMenu.PlayClickSnd();
            }

            menuObjects.prevBtn.interactable = selectedTrack > 1;
            // In world 1 the next button stays disabled until the tutorial has been seen, matching
            // the locked scroll set up in OnShow.
            menuObjects.nextBtn.interactable = selectedTrack < numTracks && (playMenuWorld != 1 || options.seenTutorial);

            // 4. Update selected track frame color
            for (int i = 1; i <= numTracks; ++i) {

                GameObject trackBtn = menuObjects.trackBtns[i - 1];
                Image bg = trackBtn.transform.FindChild("Thumbnail").GetComponent<Image>();
                Image border = trackBtn.transform.FindChild("LevelFrame").GetComponent<Image>();
                Image medal = trackBtn.transform.FindChild("Medal").GetComponent<Image>();

                bg.color = i == selectedTrack ? Color.white : unselectedTrackColor;
                border.color = i == selectedTrack ? Color.white : unselectedTrackColor;
                medal.color = i == selectedTrack ? Color.white : unselectedTrackColor;

                Text trackNameText = trackBtn.transform.FindChild("Text-TrackName").GetComponentInChildren<Text>();
                trackNameText.color = i == selectedTrack ? Color.white : unselectedTrackColor;
            }

            // 5. Load Info Text
            highscores.CopyBestLocalScoreToFriend(playMenuWorld, selectedTrack, options.playerName);
            suppressGhostClickSnd = true;
            string name, time;
            int numFriendGhosts = 0;
            for (int i = 0; i < 4; ++i) {
                // Fills up to four friend places for this track; any place without data hides its
                // row, and the whole rival panel hides when none are found.
                if (highscores.GetInfoForPlace(playMenuWorld, selectedTrack, i, ScoreType.FRIEND, out name, out time)) {
                    menuObjects.ghostTime[i].text = time;
                    menuObjects.ghostName[i].text = name;
                    int ghostPlayerId = GetPlayerIdAtIndex(i);
                    menuObjects.ghostCheck[i].isOn = rivals.GetShowGhost(ghostPlayerId);
                    // A player id of -2 gets a yellow tint on name and time; every other id is
                    // drawn near-white.
                    menuObjects.ghostName[i].color = ghostPlayerId == -2 ? new Color(1f, 1f, 0.5f) : new Color(0.95f, 0.95f, 0.95f);
                    menuObjects.ghostTime[i].color = menuObjects.ghostName[i].color;
                    menuObjects.ghostObj[i].SetActive( true );
                    numFriendGhosts++;
                }
                else {
                    menuObjects.ghostObj[i].SetActive( false );
                }
            }
            menuObjects.rivalInfo.SetActive(numFriendGhosts > 0);
            suppressGhostClickSnd = false;

            string trackName = TrackInfo.GetTrackName(playMenuWorld, selectedTrack, false, true);
            menuObjects.trackName.text = trackName;

            // The local best time with the global percentile text appended after it.
            string bestScore = highscores.GetCombinedHighscoresString(playMenuWorld, selectedTrack, 1, ScoreType.LOCAL);
            bestScore += highscores.GetPercentile(playMenuWorld, selectedTrack, ScoreType.GLOBAL);
            menuObjects.trackTime.text = bestScore;

            bool hasPickup = highscores.HasPickupForTrack(playMenuWorld, selectedTrack);
            menuObjects.pickup.color = hasPickup ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Maps a ghost row index to a friend player id for the current world and track; callers treat
    /// -1 as no player in that row.
    /// </summary>
    private int GetPlayerIdAtIndex(int idx) {
        return highscores.GetFriendPlayerIdAtIndex(playMenuWorld, selectedTrack, idx);
    }

    /// <summary>
    /// Jumps without animation. OnUpdate derives selectedTrack from the scroll position, so this
    /// keeps the two in agreement after selectedTrack is set from outside.
    /// </summary>
    public void SetTrackScrollPositionToSelected() {

       
        // move to current track without any time delay.
        startPosX = horizontalTrackStep * (selectedTrack - 1);
        targetPosX = horizontalTrackStep * (selectedTrack - 1);
        menuObjects.trackScroll.horizontalNormalizedPosition = targetPosX / trackScrollWidth;
        autoScrollTime = -1f;

    }

    public void ScrollToTrack(int targetTrack) {

        startPosX = menuObjects.trackScroll.horizontalNormalizedPosition * trackScrollWidth;
        targetPosX = horizontalTrackStep * (targetTrack - 1);

        // Exact float comparison; if the view is already at the target, no animation starts and
        // autoScrollTime keeps its current value.
        if (startPosX != targetPosX) { // not at the track already.
            autoScrollTime = 0f;
        }
    }


    /// <summary>
    /// OnUpdate recomputes selectedTrack from the scroll position, so a value set here survives
    /// only if the scroll is moved to match, as OnShow and SetTrackScrollPositionToSelected do.
    /// </summary>
    public static void UpdateSelectedTrack(int newTrack) {
        selectedTrack = newTrack;
    }

    public void ResetScroll() {

        // Normalized 0 maps to track 1 on the next OnUpdate.
        menuObjects.trackScroll.horizontalNormalizedPosition = 0f;
        autoScrollTime = -1f;
    }

    public void OnNextTrackClick() {
        int numTracks = TrackInfo.GetNumTracksInWorld( playMenuWorld );
        // Only starts the scroll; selectedTrack itself changes on the later OnUpdate calls as the
        // view passes each track.
        if (selectedTrack < numTracks) {
            ScrollToTrack(selectedTrack + 1);
        }
    }
    public void OnPrevTrackClick() {

        if (selectedTrack > 1) {
            ScrollToTrack(selectedTrack - 1);
        }
    }
    public void OnTrackClick(int trackClicked ) {

        // Before the tutorial is seen in world 1, only track 1 can be started.
        if (playMenuWorld == 1 && !options.seenTutorial && trackClicked != 1) { // on first level, next level needs to clear popup.
            return;
        }

        // Clicks are ignored while an automatic scroll is running, so a track can't start
        // mid-animation.
        if (autoScrollTime == -1f) { // not still moving
            playTrack = trackClicked;
            mainMenu.StartTransition(MainMenu.MenuName.START_TRACK, startTrackFadeTime);
        }
    }

    public void OnNextWorldClick() {
        mainMenu.OnWorldClick(playMenuWorld + 1);
    }

    public void OnTutorialClick() {
        // The tutorial always uses track 1 of the current world.
        playTrack = 1;
        mainMenu.StartTransition(MainMenu.MenuName.START_TUTORIAL, startTrackFadeTime);
    }

    public void OnGameCenterClick() {
        gameCenter.ShowLeaderboardForTrack( HighScores.GetTrackString(playMenuWorld, selectedTrack) );
    }

    public void OnCoinTooltipClick(bool show) {
        menuObjects.coinHelpTip.SetActive(show);
    }

    public void OnReplayClick(int idx) {

        int playerId = GetPlayerIdAtIndex(idx);
        // Rows with no player id (-1) do nothing; otherwise the transition starts the selected
        // track with that player's ghost id stored in the static replayGhostId.
        if (playerId != -1) {
            Debug.Log("OnReplayClick " + idx + " playerId " + playerId);

            playTrack = selectedTrack;
            replayGhostId = playerId;
            mainMenu.StartTransition(MainMenu.MenuName.START_TRACK, startTrackFadeTime);
        }
    }

    public void OnGhostActiveClick(int idx) {

        int ghostPlayerId = GetPlayerIdAtIndex(idx);

        // Stores the toggle's new state in the rival system, with the click sound suppressed while
        // OnUpdate itself sets the toggles.
        if (ghostPlayerId != -1) {
            rivals.SetShowGhost(ghostPlayerId, menuObjects.ghostCheck[idx].isOn);

            if (!suppressGhostClickSnd) {
                mainMenu.PlayClickSnd();
            }
        }
    }
}
