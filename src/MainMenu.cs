// --------------------------------------------------------------------------
// MainMenu
// --------------------------------------------------------------------------

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.EventSystems;

/// <summary>
/// Drives the front-end scene. One panel is active at a time, chosen by the static menu value, and
/// a black overlay fades between panels. It also draws the world-select tiles, times interstitial
/// ads and runs the generic and confirm dialogs.
/// </summary>
public class MainMenu : MonoBehaviour
{
  /// <summary>
  /// Panels the scene can show. START_TUTORIAL and START_TRACK are not panels: they tell GotoMenu
  /// to load a track scene. NONE marks that no fade target is pending.
  /// </summary>
  public enum MenuName
  {
    MAIN,
    SELECT_TRACK,
    CHARACTER,
    PROFILE,
    ACHIEVEMENTS,
    OPTIONS,
    CREDITS,
    ENTER_NAME,
    STORE,
    START_TUTORIAL,
    START_TRACK,

    NONE
  }
  /// <summary>
  /// Static, so the last menu survives the track scene and Start reopens it on return. Its default
  /// is MAIN, the first enum value.
  /// </summary>
  public static MenuName menu;
  /// <summary>
  /// Set by GotoMenu before each switch; OnHomeClick uses it to send the store back to the
  /// character screen.
  /// </summary>
  public static MenuName previousMenu;
  private enum FadeState
  {
    NONE,
    FADE_IN,
    FADE_OUT
  }

  public AudioClip clickSnd;
  public AudioClip unlockSnd;
  public GameObject genericDialog;
  public Text genericTitle;
  public Text genericMessage;
  public GameObject mainMenuObj;
  public GameObject creditsObj;
  public GameObject enterNameObj;
  public GameObject dialogObj;
  public GameObject unlockHelpObj;
  public Text unlockNeededMedals;
  public Text unlockNeededPickups;
  public GameObject unlockMedalsCheck;
  public GameObject unlockPickupsCheck;

  public Image fadeImage;
  public GameObject facebookLogInBtn;
  public GameObject facebookRivalsBtn;
  public TrackSelectMenu trackSelectMenu;
  public AchievementsMenu achievementsMenu;
  public StoreMenu storeMenu;
  public ProfileMenu profileMenu;
  public CharacterMenu characterMenu;
  public OptionsMenu optionsMenu;
  public Canvas myCanvas;
  public EventSystem myEventSystem;
  public int canvasMinScrollPixels = 10;
  /// <summary>
  /// Seconds until the next interstitial, read from the ad system in Awake and handed back to it
  /// when a track starts.
  /// </summary>
  private float timeTilNextAd;

  /// <summary>
  /// The scene opens fully black and fades in: fadeAmount 1 falling at 5 per second clears in 0.2
  /// seconds.
  /// </summary>
  FadeState fadeState = FadeState.FADE_IN;
  float fadeAmount = 1f;
  float fadeSpeed = 5f;
  /// <summary>
  /// Panel to switch to once a fade-out reaches full black; NONE when no switch is pending.
  /// </summary>
  MenuName fadeToMenu = MenuName.NONE;
  HighScores highscores;
  GameOptions options;
  RivalSys rivals;
  TrackInfo trackInfo;
  Achievements achievements;
  bcAds adSys;
  Store store;
  /// <summary>
  /// UI lookups per world, filled in Start from each world button's named children; only worldBtns
  /// is set in the inspector. Slot 0 holds world 1.
  /// </summary>
  [System.Serializable]
  public class MainBtns
  {
    public Button[] worldBtns = new Button[HighScores.kMaxWorlds];
    [System.NonSerialized] public GameObject[] lockIcon = new GameObject[HighScores.kMaxWorlds];
    [System.NonSerialized] public Text[] worldName = new Text[HighScores.kMaxWorlds];
    [System.NonSerialized] public Image[] worldImage = new Image[HighScores.kMaxWorlds];
    
    [System.NonSerialized] public GameObject[] medalIcon = new GameObject[HighScores.kMaxWorlds];
    [System.NonSerialized] public Text[] medalText = new Text[HighScores.kMaxWorlds];
    [System.NonSerialized] public Text[] medalTotalText = new Text[HighScores.kMaxWorlds];

    /// <summary>
    /// Flat array indexed by world slot times kMaxTracks plus track slot, so world 2, track 3 sits
    /// at 1*kMaxTracks+2.
    /// </summary>
    [System.NonSerialized] public GameObject[] pickupIcons = new GameObject[HighScores.kMaxTracks * HighScores.kMaxWorlds];
  }

  public MainBtns worldSelect;
  /// <summary>
  /// Looks up the shared game objects before any Start in the scene runs. The fade image is enabled
  /// here so the first frame is already black.
  /// </summary>
  void Awake()
  {
    highscores = FindObjectOfType(typeof(HighScores)) as HighScores;
    options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
    trackInfo = FindObjectOfType(typeof(TrackInfo)) as TrackInfo;
    achievements = FindObjectOfType(typeof(Achievements)) as Achievements;
    rivals = FindObjectOfType(typeof(RivalSys)) as RivalSys;
    adSys = FindObjectOfType(typeof(bcAds)) as bcAds;
    store = FindObjectOfType(typeof(Store)) as Store;

    timeTilNextAd = adSys.GetTimeTilNextInterstitial();

    fadeImage.gameObject.SetActive(true);
  }

  void Start()
  {
    // Caches each world button's child widgets by name; a missing child makes FindChild return
    // null and the following .gameObject throws.
    for (int i = 0; i < HighScores.kMaxWorlds; i++)
    {
      Button worldButton = worldSelect.worldBtns[i];
      worldSelect.worldImage[i] = worldButton.transform.FindChild("WorldImage").gameObject.GetComponent<Image>();
      worldSelect.worldName[i] = worldButton.transform.FindChild("WorldName").gameObject.GetComponent<Text>();
      worldSelect.lockIcon[i] = worldButton.transform.FindChild("Lock").FindChild("Lock_0").gameObject;
      worldSelect.medalIcon[i] = worldButton.transform.FindChild("MedalIcon").gameObject;
      worldSelect.medalText[i] = worldButton.transform.FindChild("MedalText").gameObject.GetComponent<Text>();
      worldSelect.medalTotalText[i] = worldButton.transform.FindChild("MedalTotalText").gameObject.GetComponent<Text>();
      // Pickup children are named Pickup-T1 onward, so track slot t maps to Pickup-T(t+1).
      for (int t = 0; t < HighScores.kMaxTracks; t++)
        worldSelect.pickupIcons[(i*HighScores.kMaxTracks)+t] = worldSelect.worldBtns[i].transform.FindChild("Pickup-T"+(t+1)).gameObject;
    }
    Text txt = creditsObj.transform.FindChild("Version").gameObject.GetComponent<Text>();
    txt.text = "v " + bcUtil.GetVersionString();

    // Scores and unlocks are loaded before ShowMenu because the main panel reads them to draw the
    // world tiles.
    highscores.LoadHighscoresFromPrefs (ScoreType.LOCAL);
    highscores.LoadHighscoresFromPrefs (ScoreType.FRIEND);
    highscores.CheckWorldUnlocks ();

    options.UpdateDeviceHashIfNeeded();

    trackSelectMenu.SetTrackScrollPositionToSelected();

    adSys.RequestAdmobBanner();
    UpdateBannerAdVisibility();

    // Reopens whichever menu was current when the scene was left, passing initial so the track
    // menu knows this is its first show.
    ShowMenu(menu, true);

    // When the interval has run out, an interstitial plays now, with music ducked while it shows
    // and faded back in on close, and the timer restarts; otherwise one is only preloaded.
    if (timeTilNextAd <= 0.0)
    {
      adSys.ShowInterstitial(showAdFunc, closeAdFunc);
      timeTilNextAd = adSys.GetTimeTilNextInterstitial();
    }
    else
    {
      adSys.RequestAdmobInterstitial();
    }

    // With no world chosen, a random world from 1 to the button count becomes the backdrop.
    // Random.Range excludes its int maximum, so four buttons give 1 to 4.
    if ((TrackSelectMenu.playMenuWorld) == -1)
    {
      trackSelectMenu.ShowWorldBackground(UnityEngine.Random.Range(1,1 + worldSelect.worldBtns.Length));
    }

    // The drag threshold is given in canvas units and scaled to pixels, e.g. 10 at scale factor 2
    // becomes 20 pixels, so small finger movement on a tap is not read as a drag.
    myEventSystem.pixelDragThreshold = (int)(canvasMinScrollPixels * myCanvas.scaleFactor);

    UpdateFacebookUI();
  }

  /// <summary>
  /// Shows either the log-in button or the rivals button, never both, according to the profile
  /// menu's log-in state.
  /// </summary>
  public void UpdateFacebookUI()
  {
    bool fbLoggedIn = profileMenu.IsFacebookLoggedIn();
    if (!fbLoggedIn)
    {
      facebookLogInBtn.SetActive(true);
      facebookRivalsBtn.SetActive(false);
    }
    else
    {
      facebookLogInBtn.SetActive(false);
      facebookRivalsBtn.SetActive(true);
    }    
  }

  /// <summary>
  /// Reads the static menu, so GotoMenu calls it after menu has been updated.
  /// </summary>
  void UpdateBannerAdVisibility()
  {
    //hide banner on the start screen
    if (menu != MenuName.MAIN)
      adSys.ShowBanner();
    else
      adSys.HideBanner();
  }

  /// <summary>
  /// Passed to ShowInterstitial: this one ducks music when the ad appears, and closeAdFunc fades it
  /// back in when it closes.
  /// </summary>
  void showAdFunc()
  {
    options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC_AD);
  }

  void closeAdFunc()
  {
    options.StartMusicFade(GameOptions.MusicFade.FADE_IN);
  }

  void OnApplicationPause(bool paused)
  {

  }

  /// <summary>
  /// Static entry point for callers without a MainMenu reference; it does nothing when no MainMenu
  /// exists in the loaded scene.
  /// </summary>
  public static void ShowDialog(string title, string message)
  {
    MainMenu mm = FindObjectOfType(typeof(MainMenu)) as MainMenu;
    if (mm != null)
    {
      mm.ShowGenericDialog(title, message);
    }
  }

  public static void HideDialog(string title)
  {
    MainMenu mm = FindObjectOfType(typeof(MainMenu)) as MainMenu;
    if (mm != null)
    {
      mm.HideGenericDialog(title);
    }
  }

  public void OnGenericalDialogClose()
  {
    genericDialog.SetActive(false);
  }

  public void ShowGenericDialog(string title, string message)
  {
    genericDialog.SetActive(true);
    genericMessage.text = message;
    genericTitle.text = title;
  }

  /// <summary>
  /// Closes only when the title matches the one on screen, or when an empty title is given, so a
  /// caller does not close a different dialog that replaced its own.
  /// </summary>
  public void HideGenericDialog(string title)
  {
    if ((title == string.Empty) || (genericTitle.text == title))
    {
      OnGenericalDialogClose();      
    }
  }

  /// <summary>
  /// Ignored, click sound included, while a fade is running. A positive time fades to black at
  /// 1/timeToFade per second before switching; e.g. 0.15 seconds gives about 6.67 per second. Zero
  /// or less switches at once.
  /// </summary>
  public void StartTransition(MenuName targetMenu, float timeToFade)
  {
    if (fadeState == FadeState.NONE)
    {
      PlayClickSnd();
      if (timeToFade > 0)
      {
        fadeState = FadeState.FADE_OUT;
        fadeAmount = 0;
        fadeSpeed = 1.0f / timeToFade;
        fadeToMenu = targetMenu;
      }
      else
      {
        GotoMenu(targetMenu);
      }
    }
  }

  void HandleTransitions()
  {
    // Clamping the step to 0.05 seconds keeps one long frame from jumping through the fade: at
    // speed 5 a frame moves at most 0.25.
    float deltaTime = Mathf.Clamp(Time.deltaTime, 0, 0.05f);

    if (fadeState == FadeState.FADE_OUT)
    {
      fadeAmount = Mathf.Clamp01(fadeAmount + (deltaTime * fadeSpeed));

      // At full black the panel switches while hidden, then the fade reverses.
      if (fadeAmount >= 1.0f)
      {
        if (fadeToMenu != MenuName.NONE)
        {
          // Do the actual menu switch here
          GotoMenu(fadeToMenu);
        }

        // Start fade in
        if (fadeToMenu != MenuName.START_TRACK)
        {
          // For START_TRACK the state stays at full black while GotoMenu loads the track scene;
          // every other target fades back in.
          fadeState = FadeState.FADE_IN;
          fadeToMenu = MenuName.NONE;
        }
      }
    }
    else if (fadeState == FadeState.FADE_IN)
    {
      fadeAmount = Mathf.Clamp01(fadeAmount - (deltaTime * fadeSpeed));
      if (fadeAmount <= 0.0f)
      {
        if (fadeToMenu != MenuName.NONE)
        {
          GotoMenu(fadeToMenu);
        }

        fadeState = FadeState.NONE;
      }
    }

    // At zero alpha the overlay is disabled, so it neither draws nor catches UI raycasts over the
    // panel below.
    if (fadeAmount > 0)
    {
      fadeImage.enabled = true;
      fadeImage.color = new Color(0, 0, 0, fadeAmount);
    }
    else
    {
      fadeImage.enabled = false;
    }
  }
  /// <summary>
  /// Hides every panel first so at most one is active, then shows the requested one. START_TRACK,
  /// START_TUTORIAL and NONE leave all panels hidden; initial is only passed on to the track menu.
  /// </summary>
  void ShowMenu(MenuName showMenu, bool initial)
  {
    mainMenuObj.SetActive(false);
    creditsObj.SetActive(false);
    enterNameObj.SetActive (false);
    dialogObj.SetActive (false);
    trackSelectMenu.gameObject.SetActive(false);
    achievementsMenu.gameObject.SetActive(false);
    profileMenu.gameObject.SetActive(false);
    optionsMenu.gameObject.SetActive(false);
    characterMenu.gameObject.SetActive(false);
    storeMenu.gameObject.SetActive(false);

    switch (showMenu)
    {
    case MenuName.SELECT_TRACK:
      trackSelectMenu.gameObject.SetActive(true);
      trackSelectMenu.OnShow(initial);
      break;
    case MenuName.MAIN:
      mainMenuObj.SetActive(true);
      OnShowMainMenu();
      break;
    case MenuName.ENTER_NAME:
      enterNameObj.SetActive(true);
      break;
    case MenuName.PROFILE:
      profileMenu.gameObject.SetActive(true);
      profileMenu.OnShow();
      break;
    case MenuName.CHARACTER:
      characterMenu.gameObject.SetActive(true);
      characterMenu.OnShow();
      break;
    case MenuName.ACHIEVEMENTS:
      achievementsMenu.gameObject.SetActive(true);
      achievementsMenu.OnShow();
      break;
    case MenuName.OPTIONS:
      optionsMenu.gameObject.SetActive(true);
      optionsMenu.SetOptionsChecks();
      break;
    case MenuName.STORE:
      storeMenu.gameObject.SetActive(true);
      StoreMenu.RefreshItems();
      break;
    case MenuName.CREDITS:
      creditsObj.SetActive(true);
      break;
    default:
      break;
    }

    // Platform-specific buttons re-check their visibility after each switch, since unlock state
    // may have changed.
    PlatformSpecificBtn[] btns = FindObjectsOfType(typeof(PlatformSpecificBtn)) as PlatformSpecificBtn[];
    for (int i = 0; i < btns.Length; i++)
    {
      btns[i].RefreshState();
    }
  }

  /// <summary>
  /// Leaving the character or profile screen calls its OnHide first, even when the target is that
  /// same screen.
  /// </summary>
  void GotoMenu(MenuName newMenu)
  {
    if (menu == MenuName.CHARACTER)
    {
      characterMenu.OnHide();
    }

    if (menu == MenuName.PROFILE)
    {
      profileMenu.OnHide();
    }

    // Track starts leave menu unchanged, so coming back reopens the panel that launched the track.
    // The scene name is built from world and track, e.g. world 2, track 3 loads W2T3.
    if ((newMenu == MenuName.START_TRACK) || (newMenu == MenuName.START_TUTORIAL))
    {
      adSys.HideBanner ();
      adSys.SetTimeToNextInterstitial (timeTilNextAd);
      options.forceTutorial = (newMenu == MenuName.START_TUTORIAL);
      options.StartMusicFade(GameOptions.MusicFade.FADE_OUT);
      Application.LoadLevel("W" + TrackSelectMenu.playMenuWorld + "T" + TrackSelectMenu.playTrack);
    }
    else
    {
      previousMenu = menu;
      menu = newMenu;

      // The menu handles showing/hiding banner ads
      UpdateBannerAdVisibility();

      //if name isn't set then we need to enter it to create the online profile entry
      if ((menu == MenuName.SELECT_TRACK) && (!options.HasNameBeenSet()))
      {
        // The redirect comes after previousMenu and banner state were set for SELECT_TRACK;
        // OnFinishedEnterName later returns to track select once a name exists.
        menu = MenuName.ENTER_NAME;
      }

      // Reset this when leaving the track menu
      if ((menu != MenuName.SELECT_TRACK) && (menu != MenuName.ENTER_NAME))
      {
        TrackSelectMenu.playMenuWorld = -1;
      }

      ShowMenu(menu, false);

      if (menu == MenuName.SELECT_TRACK)
      {
        trackSelectMenu.SetTrackScrollPositionToSelected();
      }
    }
  }

  /// <summary>
  /// Escape doubles as the Android back key. D toggles debug info on every platform, while the
  /// screenshot keys work only in the Windows player and editor.
  /// </summary>
  void Update()
  {
    HandleTransitions();

    if (menu == MenuName.CHARACTER)
    {
      characterMenu.OnUpdate();
    }

    if (menu == MenuName.SELECT_TRACK)
    {
      trackSelectMenu.OnUpdate(false);
    }

    if(Input.GetKeyDown(KeyCode.Escape))
    {
      HandleBackButton();
    }

    //toggle debug mode
    if (Input.GetKeyDown(KeyCode.D))
    {
      options.SetShowDebugInfo(!options.showDebugInfo);
    }

    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
    {
      if (Input.GetKeyDown(KeyCode.Alpha2))
      {
        bcUtil.TakeScreenshot();
      }
      if (Input.GetKeyDown(KeyCode.Alpha4))
      {
        bcUtil.TakeIphoneScreenshots();
      }
    }
  }

  /// <summary>
  /// Acts only on Android. The main menu quits, achievements goes straight back to profile without
  /// a fade, and any other panel goes home through OnHomeClick.
  /// </summary>
  public void HandleBackButton()
  {
    if (Application.platform == RuntimePlatform.Android)
    {
      if (menu == MenuName.MAIN)
      {
        Application.Quit();
      }
      else
      {
        if (menu == MenuName.ACHIEVEMENTS)
          GotoMenu(MenuName.PROFILE);
        else
          OnHomeClick();
      }
    }
  }

  /// <summary>
  /// Only opens the confirmation; the wipe itself runs in OnDialogOk.
  /// </summary>
  public void ClearAllLocalData()
  {
    dialogObj.SetActive(true);
  }

  public void UnlockAllWorlds()
  {
    highscores.UnlockAllWorlds();
    options.SetSeenTutorial(true);
  }

  /// <summary>
  /// World numbers start at 1. Worlds 2 and 3 also count as unlocked when the early-unlock purchase
  /// is owned, even if scores have not reached them.
  /// </summary>
  public bool IsWorldUnlocked(int world)
  {
    bool unlocked = highscores.IsWorldUnlocked(world);

    //check early unlocks
    if (!unlocked && (world >= 2) && (world <= 3))
    {
      unlocked = store.CheckOwned(Store.ePurchase.EARLY_UNLOCK_W2_W3);
    }

    return unlocked;
  }

  /// <summary>
  /// Redraws every world tile: unlocked worlds show medals and pickups, locked ones show what is
  /// still needed.
  /// </summary>
  void OnShowMainMenu()
  {
    // Refresh list (use same man as challenge)
    rivals.GetRivalInfo();

    // i is the 1-based world number; uiIndex is its 0-based slot in the UI arrays and the world
    // name list.
    for (int i = 1; i <= HighScores.kMaxWorlds; i++)
    {
      bool unlocked = IsWorldUnlocked(i);
      int uiIndex = i - 1;

      // Set name and medal number

      worldSelect.worldName[uiIndex].text = "" + i + " - " + trackInfo.worldNames[uiIndex] ;

      worldSelect.worldBtns [uiIndex].interactable = true;
      if (unlocked)
      {
        int tracks = TrackInfo.GetNumTracksInWorld(i);
        int medals = highscores.GetMedalTotal(i);
        string medalsText = "" + medals;
        // Padding after the count widens for two-digit totals; e.g. 12 medals gives "12" and "   /
        // " followed by STAR times the track count as the maximum.
        string medalsOutOfText = medals > 9 ? "   " : " ";
        medalsOutOfText = medalsOutOfText + "/ " + (int)AwardedMedals.STAR * tracks;

        worldSelect.medalIcon[uiIndex].SetActive(true);
        worldSelect.medalText[uiIndex].text = medalsText;
        worldSelect.medalText[uiIndex].fontSize = 28;
        worldSelect.medalText[uiIndex].color = Color.white;
        worldSelect.medalTotalText[uiIndex].text = medalsOutOfText;
        worldSelect.worldName[uiIndex].color = Color.white;
        worldSelect.worldImage[uiIndex].color = Color.white;

        for (int t = 0; t < HighScores.kMaxTracks; t++)
        {
          bool havePickup = highscores.HasPickupForTrack(i, t + 1);
          worldSelect.pickupIcons[(uiIndex * HighScores.kMaxTracks) + t].SetActive(havePickup);
        }

        // The unlock sound and animation play once per world. The stored flag makes later visits
        // hide the lock instead.
        if (!highscores.PlayedWorldUnlockAnim(i))
        {
          if (unlockSnd != null)
          {
            AudioSource.PlayClipAtPoint(unlockSnd, Vector3.zero, options.soundVolume);
          }

          Animator anim =  worldSelect.lockIcon[uiIndex].GetComponent<Animator>();
          anim.SetBool("Unlocked", true);
          highscores.SetPlayedWorldUnlockAnim(i);
          worldSelect.lockIcon[uiIndex].gameObject.SetActive(true);
        }
        else
        {
          //the reason we explicitly hide the lock is the anim set true for 1 frame
          worldSelect.lockIcon[uiIndex].gameObject.SetActive(false);
        }
      }
      else
      {

        // Locked tiles compare overall totals across all worlds with this world's thresholds. The
        // points text wins while any points are missing, e.g. threshold 30 with 28 held shows "2
        // more points"; otherwise the coins text is shown.
        int curMedals = highscores.GetMedalTotal();
        int medalsToU = HighScores.medalsToUnlock[uiIndex] - curMedals;

        int curPick = highscores.GetPickupTotal();
        int pickupToU = HighScores.pickupsToUnlock[uiIndex] - curPick;

        string medalsText = medalsToU == 1 ? "1 more point" : "" + medalsToU + " more points";
        string pickupsText = pickupToU == 1 ? "1 more coin" : "" + pickupToU + " more coins";
        worldSelect.medalText[uiIndex].text = medalsToU > 0 ? medalsText : pickupsText;
        worldSelect.medalText[uiIndex].color = new Color(0.2f, 0.2f, 0.2f);
        worldSelect.medalText[uiIndex].fontSize = 22;
        worldSelect.medalTotalText[uiIndex].text = string.Empty;
        worldSelect.worldImage[uiIndex].color = new Color(0.8f, 0.8f, 0.8f);
        worldSelect.worldName[uiIndex].color = new Color(0.8f, 0.8f, 0.8f);
        worldSelect.lockIcon[uiIndex].gameObject.SetActive(true);
        worldSelect.medalIcon[uiIndex].gameObject.SetActive(false);
        for (int t = 0; t < HighScores.kMaxTracks; t++)
        {
          worldSelect.pickupIcons[(uiIndex * HighScores.kMaxTracks) + t].SetActive(false);
        }
      }
    }
  }

  /// <summary>
  /// An unlocked world is stored in the track menu before a 0.15-second fade to track select; a
  /// locked one opens the help dialog instead.
  /// </summary>
  public void OnWorldClick(int world)
  {
    bool unlocked = IsWorldUnlocked (world);

    if (unlocked)
    {
      trackSelectMenu.OnWorldSelected(world);
      StartTransition(MenuName.SELECT_TRACK, 0.15f);
    }
    else
    {
      ShowUnlockHelpDialog(world);
    }
  }

  /// <summary>
  /// Each requirement is checked on its own, so one can read DONE while the other lists a
  /// shortfall; e.g. 34 medals against 30 shows "DONE!  (34/30)". The color tags are rich-text
  /// markup.
  /// </summary>
  public void ShowUnlockHelpDialog(int world)
  {
    PlayClickSnd();
    unlockHelpObj.SetActive(true);

    // Get gaps to unlocking the next part
    int curMedals = highscores.GetMedalTotal();
    int medalsToU = HighScores.medalsToUnlock [world - 1] - curMedals;

    int curPick = highscores.GetPickupTotal();
    int pickupToU = HighScores.pickupsToUnlock [world - 1] - curPick;

    if (medalsToU <= 0)
    {
      unlockMedalsCheck.SetActive (true);
      unlockNeededMedals.text = "<color=#2F5>DONE!</color>  (" + curMedals + "/" + HighScores.medalsToUnlock [world - 1] + ")";
    }
    else
    {
      unlockMedalsCheck.SetActive (false);
      unlockNeededMedals.text = medalsToU == 1 ? "1 more point" : "" + medalsToU + " more points";
    }

    if (pickupToU <= 0)
    {
      unlockPickupsCheck.SetActive (true);
      unlockNeededPickups.text = "<color=#2F2>DONE!</color>  (" + curPick + "/" + HighScores.pickupsToUnlock [world - 1] + ")" ;
    }
    else
    {
      unlockPickupsCheck.SetActive (false);
      unlockNeededPickups.text = pickupToU == 1 ? "1 more coin" : "" + pickupToU + " more coins";
    }
  }

  public void OnOptionsClick()
  {
    StartTransition(MenuName.OPTIONS, 0f);
  }

  public void OnProfileClick()
  {
    StartTransition(MenuName.PROFILE, 0.0f);
  }

  public void OnCharacterClick()
  {
    StartTransition(MenuName.CHARACTER, 0.0f);
  }

  public void OnStoreClick()
  {
    StartTransition(MenuName.STORE, 0.0f);
  }

  public void OnAchievementsClick()
  {
    StartTransition(MenuName.ACHIEVEMENTS, 0.0f);
  }

  public void OnCreditsClick()
  {
    StartTransition(MenuName.CREDITS, 0f);
  }

  /// <summary>
  /// Leaving the character screen uploads the profile only when the customisation changed. The
  /// store returns to the character screen when it was opened from there; every other panel goes to
  /// main.
  /// </summary>
  public void OnHomeClick()
  {
    if (menu == MenuName.CHARACTER)
    {
      if (options.customDirty)
      {
        options.UpdateOnlineProfile(options.playerName, options.characterCustom);
      }
    }

    if ((menu == MenuName.STORE)  && (previousMenu == MenuName.CHARACTER))
    {
      StartTransition(previousMenu, 0);
    }
    else
    {
      StartTransition(MenuName.MAIN, 0);
    }
  }

  public void PlayClickSnd()
  {
    AudioSource.PlayClipAtPoint(clickSnd, Vector3.zero, options.soundVolume);
  }

  public InputField nameInput;
  /// <summary>
  /// If the typed name still does not count as set, the default name is used, so the name-entry
  /// redirect in GotoMenu does not repeat. The switch to track select is immediate, with no fade.
  /// </summary>
  public void OnFinishedEnterName()
  {
    options.SetName(nameInput.text);
    if (!options.HasNameBeenSet())
      options.SetName(GameOptions.defaultName);

    if (options.nameDirty)
    {
      options.UpdateOnlineProfile(options.playerName, options.characterCustom);
    }

    GotoMenu(MenuName.SELECT_TRACK);
  }

  /// <summary>
  /// In-memory records are cleared first, then every PlayerPrefs key is deleted, and options and
  /// best-acked data are reloaded after the delete.
  /// </summary>
  public void OnDialogOk()
  {
    highscores.ClearAllHighscores ();
    highscores.ClearPickups (true);
    highscores.ClearMedals ();
    highscores.ClearWorldUnlocks ();
    highscores.ClearAllGhosts ();

    achievements.ResetAllAchievements (true, false);
    options.SetSeenTutorial (false);

    PlayerPrefs.DeleteAll ();

    options.LoadOptions ();
    highscores.LoadBestAcked ();

    dialogObj.SetActive (false);
  }

  public void OnDialogCancel()
  {
    dialogObj.SetActive (false);
  }

  public void OnUnlockHelpClose()
  {
    unlockHelpObj.SetActive (false);
  }

  /// <summary>
  /// Opens this game's store page through the platform's URL handler.
  /// </summary>
  public void ViewInAppstore()
  {
    Application.OpenURL("https://itunes.apple.com/app/bintu-run/idAPP_STORE_ID?ls=1&mt=8");
  }
}
