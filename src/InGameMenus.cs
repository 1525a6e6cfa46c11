/*
 * Drives the in-game canvas: a pre-race countdown overlay that fades a black background, the
 * in-race timer with its pickup icon and tap buttons, the pause, options and tutorial panels, and
 * the end screen with its animated medal, score tables, new-best flag and achievement banner.
 * Start caches the medal prefabs, finds the bcGame and caches the game panel's children, and
 * CreateEndUI must run before the end-screen methods because it is what finds those objects by
 * tag. The game calls the Update methods each frame and passes in screen positions, which
 * GetButtonRect and ClickedRect turn into UIButtons or InputType results. The public gameTimeShown
 * and newMedal feed GetMedalLerp, which places the medal and also decides when score buttons,
 * toasts and the new-best flag may appear.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class InGameMenus : MonoBehaviour 
{
	/// <summary>
	/// Seconds after gameTimeShown during which a new medal stays at screen centre before it starts
	/// moving; it is also part of the toast delay in UpdateRaceFinishedGUI.
	/// </summary>
	private const float kMedalShowTime	= 1.2f;
	// Lerps from 0 to 1
	private const float kMedalLerpTime	= 0.5f;
	// When to show additional UI elements after the player
	// has first gotten the medal
	private const float kAchievementDelay = 0.5f;
	private const float kNewBestTimeDelay = 0.5f;

	/// <summary>
	/// Indexed by (int)AwardedMedals. Slot 0 stays null. ShowMedal loops up to
	/// (int)AwardedMedals.STAR, so that value must stay below the array length of 5.
	/// </summary>
	private GameObject[] medalDisplay = new GameObject[5]; // Used to store bronze, silver, gold, star.  Array starts at level 1.
	
	/// <summary>
	/// UpdateControlsGUI swaps these sprites into the two on-screen control buttons, and StandBtn
	/// takes the jump button's place while the player is rolling.
	/// </summary>
	public Sprite RollBtn;
	public Sprite JumpBtn;
	public Sprite StandBtn;

	/// <summary>
	/// Found by tag in CreateEndUI and null until then, so ShowUIForStage(FINISHED) and the
	/// end-screen updates depend on that call having run.
	/// </summary>
	private GameObject newBestTimeObj;
	private GameObject gotPickupObj;

	private GameObject retryHighlight;
	private GameObject highlightObj;

	private GameObject tutorialImage;

	//button's game objects.

	private GameObject nextButton;
	private GameObject localScoresButton;
	private GameObject friendScoresButton;
	private GameObject globalScoresButton;

	//achievement&character trophies.

	private GameObject hatToast;

	public GameObject InGameCanvas;

	//ui scoring objects.

	private GameObject achievementBanner;

	private GameObject inGamePickupObj;
	private Text inGameTimeText;
	private Text inGameTimeShadowText;

	private Text infoText;
	private GameObject replayTextObj;

	private Image leftControlBtn;
	private Image rightControlBtn;

	private GameObject restartBtn;
	private GameObject pauseBtn;

	private GameObject tutLeftArrow;
	private GameObject tutRightArrow;
	private GameObject tutUpArrow;
	private GameObject tutDownArrow;
	private GameObject tutNextBtn;

	private GameObject tutHintObj;
	private Text tutText;

	/// <summary>
	/// Rich-text colours for the time difference on the end screen: the negative colour marks a
	/// slower run (positive difference) and the positive colour a faster one.
	/// </summary>
	private string positiveColor = "#22EE22";
	private string negativeColor = "#EE2222";

	/// <summary>
	/// Control buttons sit at 66% opacity, and the one the tutorial asks for is drawn fully opaque.
	/// </summary>
	private Color defaultControlBtnColor			= new Color(1f, 1f, 1f, 0.66f);
	private Color highlightedControlBtnColor	 	= Color.white;

	/// <summary>
	/// Reused every frame by UpdateInGameGUI, which empties it by setting Length to 0 and so avoids
	/// building a new string builder per frame.
	/// </summary>
	private StringBuilder timeStringBuilder = new StringBuilder(16);

	public OptionsMenu optionsMenu;
	public GameObject pauseMenuObj;
	public GameObject endScreenUI;
	public GameObject raceFailedUI;
	public GameObject tutorialMenuObj;
	public GameObject gamePanelObj;
	public GameObject preRaceUI;
	public Image solidBackground;

	public Text levelNameText;

	private bool showingNewBest;

	private bool endScreenActive;
	private bool raceFailedActive;
	private bool preRaceActive;
	public PreRaceUI preRace;

	/// <summary>
	/// Refreshed from the buttons' RectTransforms on each click, because the screen positions
	/// follow the canvas camera and layout.
	/// </summary>
	private Rect pauseRect;
	private Rect restartRect;
	private Rect rollRect;
	private Rect jumpRect = new Rect();

	private struct ButtonInfo
	{
		public Rect rect;
		public Texture tex;
		public UIButtons action;
	};

	private bcGame game;
	private GameOptions options;
	private Achievements achievements;

	/// <summary>
	/// Time.time from which the medal animation, toast and new-best delays are measured; this class
	/// only reads it. A value of 0 or less makes GetMedalLerp skip the animation.
	/// </summary>
	[HideInInspector]
	public float gameTimeShown;
	[HideInInspector]
	public bool newMedal;
	
	private bool isTutorialActive = false;
	
	private bool showOptions = false;
	
	private AwardedMedals showMedal = AwardedMedals.NONE;

	/// <summary>
	/// Score type the tables were last filled for; UpdateRaceFinishedGUI refills them when
	/// options.defaultScoreType differs from it.
	/// </summary>
	private ScoreType lastDefaultScoreType = ScoreType.DEFAULT;
	/// <summary>
	/// Replaced in GetInGameObjects by the pickup icon's own anchored position, which is where the
	/// icon comes to rest. The start is set by OnGetPickup.
	/// </summary>
	private Vector2 endPickupScreenPos = new Vector3(0f, -34f);
	private Vector2 startPickupScreenPos = Vector3.zero;
	/// <summary>
	/// Advances at 2 per second, so the fly-in lasts 0.5 s. Starting at -1 only clamps to 0, which
	/// leaves the icon at its start until OnGetPickup resets it to 0.
	/// </summary>
	private float pickupLerpTime = -1;
	/// <summary>
	/// False after a failed or pending score fetch, which makes UpdateRaceFinishedGUI retry the
	/// fetch every frame.
	/// </summary>
	private bool lastScoresLoaded = false;

	private RectTransform pickupRectTransform;

	// Use this for initialization
	void Start () 
	{
		// The order matters: game must be found before SetPreraceActive, because
		// SetRaceStartStrings reads game.levelMgr. The panel lookups must run before any per-frame
		// update uses them.
		PrecacheAnimatedMedals();

		game = FindObjectOfType(typeof(bcGame)) as bcGame;
		achievements = game.achievements;
		options = game.options;
		
		SetShowOptionsMenu( false );
		SetShowTutorialMenu( false );
		
		SetPreraceActive();
		
		GetInGameObjects();

		levelNameText.text = game.GetLevelName();
		// The screen starts covered, and UpdateRaceStartGUI then fades the alpha down while the
		// countdown runs.
		solidBackground.enabled = true;
	}
	
	/// <summary>
	/// Each medal prefab is instantiated once here, and ShowMedal only toggles which one is active.
	/// </summary>
	public void PrecacheAnimatedMedals()
	{
		medalDisplay[1] = Instantiate( Resources.Load( "UI/Bronze_Coin" ) ) as GameObject; 
		medalDisplay[2] = Instantiate( Resources.Load( "UI/Silver_Coin" ) ) as GameObject;
		medalDisplay[3] = Instantiate( Resources.Load( "UI/Gold_Coin" ) ) as GameObject; 
		medalDisplay[4] = Instantiate( Resources.Load( "UI/Star_Coin" ) ) as GameObject; 
	}
	
	/// <summary>
	/// Immediate-mode GUI helper that draws the text twice: first in black at the text's alpha,
	/// offset by xOffset and yOffset, then in textColor on top. It leaves style.normal.textColor
	/// set to textColor.
	/// </summary>
	public static void DrawTextDropShadow( string message, Rect textRect, GUIStyle style, 
	                                      Color textColor, float xOffset = 1, float yOffset = 2 )
	{
		Rect shadowRect = new Rect( textRect.x+xOffset, textRect.y+yOffset, textRect.width, textRect.height );
		style.normal.textColor = new Color(0f, 0f, 0f, textColor.a);
		GUI.Label( shadowRect, message, style );
		style.normal.textColor = textColor;
		GUI.Label( textRect, message, style );
	}

	/// <summary>
	/// Uses strict comparisons on a rect grown by margin on every side. For a rect spanning x 100
	/// to 200 with margin 10, x from 91 to 209 is accepted, but not 90 or 210.
	/// </summary>
	public bool ClickedRect(Vector2 clickPos, Rect rect, float	margin)
	{
		return ( clickPos.y > rect.yMin - margin && clickPos.y < rect.yMax + margin &&
		        clickPos.x > rect.xMin - margin && clickPos.x < rect.xMax + margin );
	}

	/// <summary>
	/// Screens under 420 px tall get 0.66. Otherwise the scale is height/640 clamped to 1..2, so
	/// 960 px gives 1.5 and 480 px is raised to 1.
	/// </summary>
	public float GetFontScale()
	{
		if (Screen.height < 420f){
			return 0.66f;
		}else{
			return Mathf.Clamp(Screen.height / 640f, 1f, 2f);
		}
	}

	/// <summary>
	/// Only calls SetActive when the state actually changes. Progress is tracked with activeSelf
	/// checks so the panel, icon and replay label are toggled just once per transition.
	/// </summary>
	public void UpdateInGameGUI( bool inProgress, float currentTime, bool gotPickup, bool isReplay )
	{
		if (!inProgress){
			if (gamePanelObj.activeSelf){
				gamePanelObj.SetActive(false);
			}
		}else
		{
			if (!gamePanelObj.activeSelf){
				gamePanelObj.SetActive(true);
			}

			//Display pickup image in guiFeedback
			bool isPickupVisible = gotPickup && !isReplay;
			// A pickup collected during a replay is never shown.
			if (inGamePickupObj.activeSelf != isPickupVisible){
				inGamePickupObj.SetActive(isPickupVisible);
			}

			if (isPickupVisible){
				// Sine ease-out: at pickupLerpTime 0.5 the factor is sin(π/4) ≈ 0.71, so the icon
				// is 71% of the way to its resting place after a quarter second.
				pickupLerpTime = Mathf.Clamp01(pickupLerpTime + Time.deltaTime * 2f);
				pickupRectTransform.anchoredPosition = Vector2.Lerp(startPickupScreenPos, endPickupScreenPos, Mathf.Sin(pickupLerpTime * Mathf.PI * 0.5f));
			}
			
			// Update round timer
			int minutes = (int)currentTime / 60;
			// The cast binds to currentTime before the integer division. For 75.436 this gives
			// minutes 1, seconds 15 and fraction 43 (hundredths are truncated), and the text reads
			// "1:15.43".
			int seconds = (int)(currentTime - (minutes * 60));
			int fraction = (int)((currentTime - (minutes * 60) - seconds) * 100);
			timeStringBuilder.Length = 0;
			timeStringBuilder.Append(minutes).Append(":");

			// Zero-pads seconds and hundredths so that 65.05 shows as "1:05.05" and not "1:5.5".
			if (seconds < 10){
				timeStringBuilder.Append("0");
			}
			timeStringBuilder.Append(seconds).Append(".");

			if (fraction < 10){
				timeStringBuilder.Append("0");
			}
			timeStringBuilder.Append(fraction);

			string stringTime = timeStringBuilder.ToString();

			if (replayTextObj.activeSelf != isReplay){
				replayTextObj.SetActive(isReplay);
			}
			
			// Time
			inGameTimeText.text = stringTime;
			inGameTimeShadowText.text = stringTime;
		}
	}

	/// <summary>
	/// Projects the pickup's world position to screen and then into the icon parent's local space,
	/// and restarts the fly-in from there. Camera.main serves as both the world camera and the
	/// canvas camera.
	/// </summary>
	public void OnGetPickup(Vector3 worldPos){
		Vector3 pickupScreenPos = Camera.main.WorldToScreenPoint(worldPos);	

		RectTransform canvasRectTransform = inGamePickupObj.transform.parent.gameObject.GetComponent<RectTransform>();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, pickupScreenPos, Camera.main, out startPickupScreenPos);

		pickupLerpTime = 0f;
	}

	/// <summary>
	/// Looks up the children by exact name under gamePanelObj. A renamed child makes FindChild
	/// return null, and the .gameObject access that follows then throws.
	/// </summary>
	public void GetInGameObjects()
	{
		inGamePickupObj 	= gamePanelObj.transform.FindChild("Pickup").gameObject;
		pickupRectTransform = inGamePickupObj.GetComponent<RectTransform>();
		// Captured before any fly-in has moved the icon, so the end point is the layout position.
		endPickupScreenPos = pickupRectTransform.anchoredPosition;

		inGameTimeText 	= gamePanelObj.transform.FindChild("TimeText").gameObject.GetComponent<Text>();
		inGameTimeShadowText 	= gamePanelObj.transform.FindChild("TimeTextShadow").gameObject.GetComponent<Text>();

		infoText		= gamePanelObj.transform.FindChild("InfoText").gameObject.GetComponent<Text>();

		leftControlBtn 	= gamePanelObj.transform.FindChild("LeftControlBtn").gameObject.GetComponent<Image>();
		rightControlBtn = gamePanelObj.transform.FindChild("RightControlBtn").gameObject.GetComponent<Image>();

		pauseBtn 		= gamePanelObj.transform.FindChild("Pause").gameObject;
		restartBtn 		= gamePanelObj.transform.FindChild("Restart").gameObject;

		replayTextObj 	= gamePanelObj.transform.FindChild("ReplayText").gameObject;

		infoText.text = string.Empty;
	}

	/// <summary>
	/// Under the swipe scheme, or during a replay, both buttons are hidden. Otherwise TAP_ROLL_JUMP
	/// puts roll on the left and jump on the right, and every other tap scheme mirrors that.
	/// </summary>
	public void UpdateControlsGUI( GameOptions.ControlScheme scheme, bool isRolling, InputType tutorialInput, bool isReplay )
	{
		if (scheme == GameOptions.ControlScheme.SWIPE_UP_DOWN || isReplay)
		{
			leftControlBtn.gameObject.SetActive(false);
			rightControlBtn.gameObject.SetActive(false);
		}else
		{
			leftControlBtn.gameObject.SetActive(true);
			rightControlBtn.gameObject.SetActive(true);
			
			// While rolling, the jump button shows the stand sprite.
			Sprite otherBtnSprite = isRolling ? StandBtn : JumpBtn;

			Color jumpBtnColor 	= (tutorialInput == InputType.JUMP) ? highlightedControlBtnColor : defaultControlBtnColor; 
			Color rollBtnColor 	= (tutorialInput == InputType.ROLL) ? highlightedControlBtnColor : defaultControlBtnColor; 

			if (scheme == GameOptions.ControlScheme.TAP_ROLL_JUMP){
				leftControlBtn.sprite 	= RollBtn;
				leftControlBtn.color	= rollBtnColor;

				rightControlBtn.sprite 	= otherBtnSprite;
				rightControlBtn.color	= jumpBtnColor;
			}else{
				leftControlBtn.sprite 	= otherBtnSprite;
				leftControlBtn.color	= jumpBtnColor;

				rightControlBtn.sprite	= RollBtn;
				rightControlBtn.color	= rollBtnColor;
			}
		}
	}

	public UIButtons OnRaceInProgressClick(Vector2 mousePos, ref InputType inputClick)
	{
		// Both margins scale with screen height: at 1280 px the control margin is 192 px and the
		// pause/restart margin is 144 px.
		float clickMargin = 96f * Screen.height / 640f;

		float buttonMargin = clickMargin * 0.75f;

		// Pause is tested before restart, and either one returns at once, so a tap that hits both
		// counts as pause.
		if (GetButtonRect(pauseBtn, ref pauseRect) && ClickedRect(mousePos, pauseRect, buttonMargin)){
			return UIButtons.PAUSE;
		}

		if (GetButtonRect(restartBtn, ref restartRect) && ClickedRect(mousePos, restartRect, buttonMargin)){
			return UIButtons.RETRY;
		}
		
		// A control hit is reported only through inputClick, which is left unchanged when nothing
		// is hit. Because jump is checked after roll, a tap inside both enlarged rects ends up as
		// JUMP.
		if ( options.controls == GameOptions.ControlScheme.TAP_ROLL_JUMP || options.controls == GameOptions.ControlScheme.TAP_JUMP_ROLL ){
			GetButtonRect( options.controls == GameOptions.ControlScheme.TAP_ROLL_JUMP ? leftControlBtn.gameObject : rightControlBtn.gameObject, ref rollRect );
			GetButtonRect( options.controls == GameOptions.ControlScheme.TAP_ROLL_JUMP ? rightControlBtn.gameObject : leftControlBtn.gameObject, ref jumpRect );

			if ( ClickedRect( mousePos, rollRect, clickMargin ) ){
				inputClick = InputType.ROLL;
			}
			if ( ClickedRect( mousePos, jumpRect, clickMargin ) ){
				inputClick = InputType.JUMP;
			}
		}

		// Returned whenever neither pause nor restart was hit, including when a control button
		// was.
		return UIButtons.TUTORIAL_CONTINUE;
	}

	public void ShowPauseMenu(bool showPauseMenu)
	{
		pauseMenuObj.SetActive(showPauseMenu);
	}
	
	/// <summary>
	/// Taps on the pause screen go through the end-screen hit test, so only the score-type buttons
	/// produce a result here.
	/// </summary>
	public UIButtons OnRacePausedClick( Vector2 mousePos )
	{
		return OnRaceFinishedClick(mousePos);
	}
	
	public void OnShowRaceFailedGUI( string message )
	{
		// Concatenating with an empty string turns a null message into an empty one.
		string messageToShow = string.Empty + message;
		
		Text raceFailMessage = raceFailedUI.transform.FindChild("MessageTxt").GetComponent<Text>();
		raceFailMessage.text = messageToShow;
	}
	
	public void SetRaceStartStrings()
	{
		string levelName = game.levelMgr.GetLevelName(false);
		// Gives "world-track", for example "2-5" for world 2 and track 5. Each value is written to
		// both Text fields in PreRaceUI.
		string levelNumber = game.levelMgr.worldIndex + "-" + game.levelMgr.trackIndex;

		preRace.levelName1.text = levelName;
		preRace.levelName2.text = levelName;

		preRace.levelNumber1.text = levelNumber;
		preRace.levelNumber2.text = levelNumber;
	}
	
	/// <summary>
	/// The flag makes sure the show animation starts only once per activation. UpdateRaceStartGUI
	/// clears it when the overlay is hidden.
	/// </summary>
	public void SetPreraceActive()
	{
		if (!preRaceActive)
		{
			preRaceActive = true;
			preRaceUI.SetActive(true);
			
			SetRaceStartStrings();

			Animator anim = preRaceUI.GetComponent<Animator>();
			anim.Play( "PreRaceShow" );
		}
	}
	
	public void UpdateRaceStartGUI(bool show, float countdown, float fadeInAmount)
	{
		if (show)
		{
			SetPreraceActive();

			// Rounds up, so 2.3 seconds left shows "3" and only exactly 0 shows "0".
			string countdownString = Mathf.CeilToInt( countdown ) + "";

			preRace.countdown1.text = countdownString;
			preRace.countdown2.text = countdownString;

			// The fade is twice as fast as fadeInAmount: 0.25 gives alpha 0.5, and anything from
			// 0.5 up is fully transparent.
			float targetAlpha = Mathf.Clamp01(1f - fadeInAmount * 2f);
			solidBackground.enabled = true;
			solidBackground.color = new Color(0f, 0f, 0f, targetAlpha);
		}
		else if (preRaceActive)
		{
			// Runs only on the first call after the overlay was shown, which also turns the
			// background off.
			preRaceActive = false;
			preRaceUI.SetActive(false);
			solidBackground.enabled = false;
		}
	}

	/// <summary>
	/// Returns a value from -1 to 1. The first 1.2 s give t = 0, and t then reaches 1 over 0.5 s.
	/// The cosine maps t = 0 to -1, t = 0.5 to 0 and t = 1 to 1.
	/// </summary>
	public float GetMedalLerp()
	{
		if ( !newMedal ){
			return 1f;
		}
		
		float targetLerp = 1f;
		
		// With no show time recorded, t stays at 1 and the cosine returns 1, so no animation
		// plays.
		if (gameTimeShown > 0f){
			targetLerp = Mathf.Clamp((Time.time - gameTimeShown - kMedalShowTime)/ kMedalLerpTime, 0f, 1f);
		}
		
		// Vector2.Lerp and Mathf.Lerp clamp negative factors to 0, so the medal stays centred
		// until about 1.45 s, and callers that wait for 1 wait the full 1.7 s.
		targetLerp = Mathf.Cos( (1f - targetLerp) * Mathf.PI );
		
		return targetLerp;
	}
	
	public void UpdatePrefabPositions()
	{
		// Pixels Per Unit
		float defaultSpriteSize = (Camera.main.orthographicSize / 5f);

		// Medals
		if (showMedal != AwardedMedals.NONE && medalDisplay[(int)showMedal].activeInHierarchy )
		{
			// A centred square with the screen height as its side. On 1920x1080 it starts at x
			// 420, and the resting spot is at screen point (717, 718.2), up and to the left, since
			// screen y grows upward.
			Rect screenRect = new Rect( (Screen.width - Screen.height) / 2f, 0, Screen.height, Screen.height );
			Vector2 centerScreenPos = Camera.main.ScreenToWorldPoint( new Vector3(Screen.width / 2f, Screen.height / 2f, 1f) );
			Vector2 medalScreenPos = Camera.main.ScreenToWorldPoint( new Vector3(screenRect.x + (screenRect.width * 0.275f), screenRect.y + (screenRect.height * 0.665f), 1f));
			
			// Moves from the screen centre to the resting spot and shrinks from full to 0.45 size.
			// The size is also multiplied by orthographicSize/5, so a size of 10 doubles the
			// scale.
			float targetLerp = GetMedalLerp();
			medalDisplay[ (int)showMedal ].transform.position = Vector2.Lerp(centerScreenPos, medalScreenPos, targetLerp);
			
			// With the clamped lerp, a negative medal lerp keeps the scale at 1.
			float medalScale = Mathf.Lerp(1f, 0.45f, targetLerp);
			medalDisplay[ (int)showMedal ].transform.localScale = new Vector3(medalScale*defaultSpriteSize, medalScale*defaultSpriteSize, medalScale*defaultSpriteSize);
		}
	}
	
	/// <summary>
	/// Resets for a new attempt: it hides the medal, returns to the countdown overlay and allows
	/// "NEW BEST" to show again.
	/// </summary>
	public void OnLevelReset(bool tutorialActive)
	{
		ShowMedal (AwardedMedals.NONE);
		ShowUIForStage( RaceStage.COUNTDOWN );
		showingNewBest = false;
		
		achievements.ShowNewToasts(true);
		
		isTutorialActive = tutorialActive;
		SetShowTutorialMenu( isTutorialActive );
		ShowTutorialImage( false );
	}

	public void ToggleOptionsMenu()
	{
		SetShowOptionsMenu(!showOptions);
	}

	public void SetShowOptionsMenu(bool val)
	{
		showOptions = val;
		optionsMenu.gameObject.SetActive(showOptions);

		if (showOptions){
			optionsMenu.SetOptionsChecks();
		}
	}
	
	/// <summary>
	/// All medals are deactivated first, so at most one is ever active. The new one is placed right
	/// away, not on the next position update.
	/// </summary>
	public void ShowMedal( AwardedMedals medal )
	{
		showMedal = medal;
		
		for (int i = 1; i <= (int)AwardedMedals.STAR; ++i){
			medalDisplay[i].SetActive(false);
		}
		
		// NONE leaves everything hidden and never indexes the array.
		if ( medal != AwardedMedals.NONE ){
			medalDisplay[ (int)showMedal ].SetActive(true);
			UpdatePrefabPositions();
		}
	}
	
	/// <summary>
	/// Before Start has found the game, or on its first frame, this only repositions the medal and
	/// leaves the panel states alone.
	/// </summary>
	public void ShowUIForStage( RaceStage stage )
	{
		// NOTE: we allow this to happen in the first frame for the ui to get enabled
		if (game == null || game.isFirstFrame){
			UpdatePrefabPositions();
			return;
		}
		
		// The end and failed panels can never both be shown here, since the stage selects at most
		// one of them.
		endScreenActive = (stage == RaceStage.FINISHED);
		raceFailedActive = (stage == RaceStage.FAILED);

		if (endScreenActive)
		{
			newBestTimeObj.SetActive(false);
			gotPickupObj.SetActive(game.GotPickupThisRun());
			retryHighlight.SetActive(isTutorialActive);
			
			Button b = nextButton.GetComponent<Button>();
			if (b != null){
				b.interactable = !isTutorialActive;
			}
		}

		endScreenUI.SetActive(endScreenActive);
		raceFailedUI.SetActive(raceFailedActive);
		
		// Only starts the hide animation; preRaceUI stays active until UpdateRaceStartGUI is
		// called with show false.
		if (preRaceActive && stage == RaceStage.IN_PROGRESS)
		{
			Animator anim = preRaceUI.GetComponent<Animator>();
			anim.Play( "PreRaceHide" );
		}

		if (stage == RaceStage.COUNTDOWN)
		{
			SetPreraceActive();
		}
		
		UpdatePrefabPositions();
	}

	/// <summary>
	/// Switches the canvas to screen-space camera rendering with the given camera.
	/// </summary>
	public void SetGameCamera(Camera gameCamera)
	{
		Canvas canvas = InGameCanvas.GetComponent<Canvas>();
		canvas.worldCamera = gameCamera;
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		// Forces the layout to be rebuilt now, so button rects read through GetButtonRect are
		// current.
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Both end panels are switched on first, because GameObject.FindGameObjectWithTag only returns
	/// active objects. ShowUIForStage later sets each panel's real visibility.
	/// </summary>
	public void CreateEndUI()
	{
		InGameCanvas.SetActive(true);
		endScreenActive = true;
		raceFailedActive = true;

		endScreenUI.SetActive(true);
		raceFailedUI.SetActive(true);

		newBestTimeObj 	= GameObject.FindGameObjectWithTag("NewBest");
		gotPickupObj 	= GameObject.FindGameObjectWithTag("PickupUI");
		retryHighlight 	= GameObject.FindGameObjectWithTag( "RetryHighlight" );
		highlightObj	= endScreenUI.transform.FindChild("HighlightPlace").gameObject;
		
		achievementBanner 	= GameObject.FindGameObjectWithTag("TrophyUI");
		hatToast 			= GameObject.FindGameObjectWithTag( "HatToast" );
		
		nextButton 			= GetButton( "Next" );
		localScoresButton 	= GetButton( "Local" );
		friendScoresButton 	= GetButton( "Friend" );
		globalScoresButton 	= GetButton( "Global" );

		achievementBanner.SetActive(false);
		hatToast.SetActive(false);

		UpdatePrefabPositions();
	}
	
	/// <summary>
	/// A finishTimeMs of 83456 becomes 83.456 and is shown as "83.456". The format adds a group
	/// separator above 999, for example "1,234.500".
	/// </summary>
	public void OnShowRaceFinishedGUI(int finishTimeMs, float bestTime, float finishTimeDiff, HighScores highscores )
	{
		string lastTimeString = string.Empty;
		string diffText = string.Empty;
		string timesFormat = "#,0.000";
		
		Text endTime = endScreenUI.transform.FindChild("LastTimeTxt").GetComponent<Text>();
		Text endDiff = endScreenUI.transform.FindChild("TimeDiffTxt").GetComponent<Text>();
		Text endMedalTime = endScreenUI.transform.FindChild("NextMedalTxt").GetComponent<Text>();

		float finishTime = finishTimeMs / 1000f;
		lastTimeString = finishTime.ToString( timesFormat );
			
		// A difference is shown only when a previous best exists and the run did not tie it. A
		// slower run gets a "+" prefix, and a faster one carries its own minus sign from the
		// format.
		if (bestTime > 0f && finishTimeDiff != 0f)
		{
			if (finishTimeDiff >= 0f){
				diffText = "<color=" + negativeColor + ">(+" + finishTimeDiff.ToString( timesFormat ) + ")</color>";
			}else{
				diffText = "<color=" + positiveColor + ">(" + finishTimeDiff.ToString( timesFormat ) + ")</color>";
			}
		}

		endTime.text = lastTimeString;
		endDiff.text = diffText;

		string currBestTimeText = string.Empty;
		string nextMedalTimeText = string.Empty;

		float currBestTime = highscores.GetBestTimeForCurrentTrack();
		float nextMedalTime = highscores.GetNextMedalTimeForCurrentTrack();

		if (currBestTime > 0f ){
			currBestTimeText = "your best " + currBestTime.ToString(timesFormat) + "\n";
		}
		if (nextMedalTime > 0f){
			// The medal time is not formatted with timesFormat and uses the default float text.
			nextMedalTimeText = "next medal @ " + nextMedalTime;
		}

		endMedalTime.text = currBestTimeText + nextMedalTimeText;

		// The flag is cleared so that a failed fetch here is retried every frame by
		// UpdateRaceFinishedGUI.
		lastScoresLoaded = false;
		UpdateRaceFinishedScores();
	}

	public void UpdateRaceFinishedScores()
	{
		HighlightScoreTypeButton();
	
		Text scoreTimes		= endScreenUI.transform.FindChild("TimesTxt").GetComponent<Text>();
		Text scorePlaces 	= endScreenUI.transform.FindChild("PlacesTxt").GetComponent<Text>();
		Text scoreNames		= endScreenUI.transform.FindChild("NamesTxt").GetComponent<Text>();

		string placeTexts;
		string timeTexts;
		string nameTexts;
		int placementIndex;
		// Asks for five entries. placementIndex is the player's row, and a negative value means
		// the player is not in the shown list.
		lastScoresLoaded = game.highscores.GetHighscoresStringForCurrentTrack( 5, out placeTexts, out timeTexts, out nameTexts, out placementIndex);
		
		if (placementIndex >= 0)
		{
			highlightObj.SetActive(true);
			RectTransform rectTransform = highlightObj.GetComponent<RectTransform>();
			// Rows are 23 units apart and start at -14, so row 2 puts the highlight at y -60.
			rectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x, (-14 - 23 * placementIndex));
		}else{
			highlightObj.SetActive(false);
		}

		scorePlaces.text = placeTexts;
		scoreTimes.text = timeTexts;
		scoreNames.text = nameTexts;

		lastDefaultScoreType = options.defaultScoreType;
	}

	/// <summary>
	/// The button for the selected score type is made non-interactable, which marks it as the
	/// current tab.
	/// </summary>
	public void HighlightScoreTypeButton()
	{
		Button button = localScoresButton.GetComponent<Button>();
		if (button != null){
			button.interactable = options.defaultScoreType != ScoreType.LOCAL;
		}
		button = friendScoresButton.GetComponent<Button>();
		if (button != null){
			button.interactable = options.defaultScoreType != ScoreType.FRIEND;
		}
		button = globalScoresButton.GetComponent<Button>();
		if (button != null){
			button.interactable = options.defaultScoreType != ScoreType.GLOBAL;
		}
	}

	public void UpdateRaceFinishedGUI(int finishTimeMs, float bestTime, float finishTimeDiff, HighScores highscores )
	{
		// Hides the score tabs until the medal animation has fully settled, which is when
		// GetMedalLerp reaches 1.
		if (GetMedalLerp() < 1f){
			// Disable high scores while that medal is animating
			localScoresButton.SetActive(false);
			friendScoresButton.SetActive(false);
			globalScoresButton.SetActive(false);
		}else{
			localScoresButton.SetActive(true);
			friendScoresButton.SetActive(true);
			globalScoresButton.SetActive(true);

			// Refills the tables when the player switches type or when the last fetch failed.
			if (lastDefaultScoreType != options.defaultScoreType || !lastScoresLoaded){
				UpdateRaceFinishedScores();
			}

			// Toasts wait 0.5 s, plus 1.7 s for a new medal, plus 0.5 s for a new local best. With
			// all three, that adds up to 2.7 s after gameTimeShown.
			float medalDelay = newMedal ? kMedalShowTime + kMedalLerpTime : 0f;
			float newBestTimeDelay = highscores.GetPlacementIndex(ScoreType.LOCAL) == 0 ? kNewBestTimeDelay : 0f;

			if (Time.time - gameTimeShown > kAchievementDelay + medalDelay + newBestTimeDelay){
				achievements.ShowNewToasts(true);
			}
			
			// If this is our new best time, show "NEW BEST" on the ui.
			if (!showingNewBest && highscores.GetPlacementIndex(ScoreType.LOCAL) == 0 && Time.time - gameTimeShown > kNewBestTimeDelay){
				// The flag limits the sound and the label to once per run; OnLevelReset clears it.
				showingNewBest = true;
				newBestTimeObj.SetActive(true);
				game.PlayNewBestTimeSnd();
			}
		}
		
		// Show the medal, if any
		AwardedMedals aqMedal = highscores.GetMedalForTime(finishTimeMs);
		// The medal follows the finish time and is only switched when it changes, so the active
		// medal is not reset every frame.
		if (aqMedal != showMedal){
			ShowMedal(aqMedal);
		}

	}
	
	/// <summary>
	/// Returns the first object tagged "Button" whose name contains the text, or null if none does.
	/// Matching is by substring, and the order of FindGameObjectsWithTag results is not fixed.
	/// </summary>
	public GameObject GetButton( string searchStr )
	{
		GameObject[] objArr = GameObject.FindGameObjectsWithTag("Button");
		
		for (int i = 0; i < objArr.Length; ++i)
		{
			if (objArr[i].name.Contains(searchStr)){
				return objArr[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is the minimum and
	/// index 2 the maximum. Returns false and leaves buttonRect unchanged if there is no
	/// RectTransform.
	/// </summary>
	public bool GetButtonRect( GameObject buttonObj, ref Rect buttonRect)
	{
		Vector3[] buttonCorners = new Vector3[4];
		RectTransform rectTransform = buttonObj.GetComponent<RectTransform>();
		if(rectTransform != null)
		{
			rectTransform.GetWorldCorners(buttonCorners);
			// The corners are converted to screen pixels through Camera.main, so they match mouse
			// coordinates.
			buttonRect.min = Camera.main.WorldToScreenPoint(buttonCorners[0]);
			buttonRect.max = Camera.main.WorldToScreenPoint(buttonCorners[2]);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Uses a fixed 10 px margin. A tagged button whose name matches none of the three types is
	/// skipped, and the search carries on.
	/// </summary>
	public UIButtons OnRaceFinishedClick(Vector2 mousePos)
	{
		int clickMargin = 10;
		Rect buttonRect = new Rect();

		GameObject[] objArr = GameObject.FindGameObjectsWithTag("Button");

		for (int i = 0; i < objArr.Length; ++i)
		{
			if (GetButtonRect(objArr[i], ref buttonRect) && ClickedRect(mousePos, buttonRect, clickMargin) ){
				
				if (objArr[i].name.Contains("Local")){
					return UIButtons.LOCAL_SCORES;
				}else if (objArr[i].name.Contains("Friend")){
					return UIButtons.FRIEND_SCORES;
				}else if (objArr[i].name.Contains("Global")){
					return UIButtons.GLOBAL_SCORES;
				}
			
			}

		}
		
		return UIButtons.NONE;
	}

	public void OnPlayClick()
	{
		game.HandleClick( UIButtons.UNPAUSE );
	}
	
	public void OnRetryTrackClick()
	{
		game.HandleClick( UIButtons.RETRY );
	}
	
	public void OnNextTrackClick()
	{
		game.HandleClick( UIButtons.NEXT );
	}

	public void OnHomeClick()
	{
		game.HandleClick( UIButtons.HOME );
	}

	public void OnOptionsClick()
	{
		game.HandleClick( UIButtons.OPTIONS );
	}
	
	/// <summary>
	/// Plays only the hide animation and closes the options menu; ShowPauseMenu(false) is what
	/// deactivates the panel.
	/// </summary>
	public void PlayUnpauseAnim() 
	{
		Animator anim = pauseMenuObj.GetComponent<Animator>();
		anim.Play( "PauseMenuHide" );
		SetShowOptionsMenu( false );
	}
	
	/// <summary>
	/// Fetches the tutorial children again on each call, so it works even if
	/// SetShowTutorialMenu(true) has never run.
	/// </summary>
	public void ShowTutorialImage( bool show )
	{
		if (tutorialMenuObj)
		{
			GetTutorialObjects();
			
			if (show){
				tutorialImage.SetActive(true);
			}else{
				tutorialImage.SetActive(false);
			}
		}
	}
	
	public bool IsTutorialActive()
	{
		return isTutorialActive;
	}
	
	/// <summary>
	/// Child references are cached only when the menu is shown. ShowTutorialGUI relies on them
	/// having been fetched.
	/// </summary>
	public void SetShowTutorialMenu( bool show ) 
	{
		if (tutorialMenuObj)
		{
			tutorialMenuObj.SetActive(show);
			
			if (show){
				GetTutorialObjects();
			}
		}
	}
	
	public void GetTutorialObjects()
	{
		tutorialImage 	= tutorialMenuObj.transform.FindChild("ControlsImg").gameObject;
		tutHintObj 		= tutorialMenuObj.transform.FindChild("TutorialHint").gameObject;
		
		tutLeftArrow		= tutHintObj.transform.FindChild("LeftArrow").gameObject;
		tutRightArrow		= tutHintObj.transform.FindChild("RightArrow").gameObject;
		tutNextBtn			= tutHintObj.transform.FindChild("NextBtn").gameObject;
		tutUpArrow		= tutHintObj.transform.FindChild("UpArrow").gameObject;
		tutDownArrow		= tutHintObj.transform.FindChild("DownArrow").gameObject;
	}
	
	/// <summary>
	/// All four arrows are cleared first, and only the ones matching the requested input are
	/// switched back on.
	/// </summary>
	public void ShowTutorialGUI( string message, InputType highlightedInput, bool waitingForInput ) 
	{
		tutRightArrow.SetActive(false);
		tutLeftArrow.SetActive(false);
		tutUpArrow.SetActive(false);
		tutDownArrow.SetActive(false);

		// An empty message hides the hint panel. The show animation plays only when the panel goes
		// from hidden to visible.
		if (message != string.Empty){
			if (!tutHintObj.activeSelf){
				tutHintObj.SetActive(true);
				Animator anim = tutHintObj.GetComponent<Animator>();
				anim.Play( "TutorialHintShow" );
			}

			tutText = tutHintObj.GetComponentInChildren<Text>();
			tutText.text = message;
		}else if (tutHintObj.activeSelf){
			tutHintObj.SetActive(false);
		}
	
		// A Next button appears when the tutorial waits for a tap that is not a specific control.
		tutNextBtn.SetActive(waitingForInput && highlightedInput == InputType.NONE);

		if (waitingForInput)
		{
			// The arrows point to the side where UpdateControlsGUI puts each button: under
			// TAP_ROLL_JUMP jump is on the right and roll on the left, and TAP_JUMP_ROLL swaps
			// them.
			if (highlightedInput == InputType.JUMP && options.controls == GameOptions.ControlScheme.TAP_ROLL_JUMP ||
			    highlightedInput == InputType.ROLL && options.controls == GameOptions.ControlScheme.TAP_JUMP_ROLL){
				tutRightArrow.SetActive(true);
				
			}
				
			if (highlightedInput == InputType.JUMP && options.controls == GameOptions.ControlScheme.TAP_JUMP_ROLL ||
			    highlightedInput == InputType.ROLL && options.controls == GameOptions.ControlScheme.TAP_ROLL_JUMP){
				tutLeftArrow.SetActive(true);
				
			}

			// Under swipes, up stands for jump and down for roll.
			if (options.controls == GameOptions.ControlScheme.SWIPE_UP_DOWN){
				if (highlightedInput == InputType.JUMP){
					tutUpArrow.SetActive(true);
				}
				
				if (highlightedInput == InputType.ROLL){
					tutDownArrow.SetActive(true);
				}
			}

		}
	}

	/// <summary>
	/// Plays the show animation and switches the banner on. A hat reward from GetHatForTrophy adds
	/// the hat toast, and any other value hides it.
	/// </summary>
	public void ShowAchievementBanner( string achievementName, TrophyTypes trophyType ) 
	{
		Animator anim = achievementBanner.GetComponent<Animator>();
		anim.Play( "BannerShow" );
		achievementBanner.SetActive(true);
		achievementBanner.transform.FindChild("Banner").gameObject.SetActive(true);

		// The banner can still be hidden by an inactive parent, and in that case its text and the
		// hat toast are left as they are.
		if (achievementBanner.activeInHierarchy){

			Text achievementDisplay = achievementBanner.GetComponentInChildren<Text>();
			achievementDisplay.text = achievementName;
			
			int hatIdx = game.charCustomization.GetHatForTrophy(trophyType);
			if (hatIdx >= 0){
				ShowHatBanner(hatIdx);
			}else{
				HideHatBanner();
			}
		}
	}
	
	public void HideAchievementBanner() 
	{
		Animator anim = achievementBanner.GetComponent<Animator>();
		anim.Play( "BannerHide" );
	}
	
	/// <summary>
	/// hatIdx indexes both hatSprites and hatArray, so it must be valid for both. SetNativeSize
	/// resizes the image to fit each hat sprite.
	/// </summary>
	public void ShowHatBanner( int hatIdx ) 
	{
		hatToast.SetActive(true);

		Image hatImage = hatToast.GetComponent<Image>();
		if (hatImage != null)
		{
			hatImage.sprite = game.charCustomization.hatSprites[ hatIdx ];
			hatImage.SetNativeSize();
		}

		Text hatName = hatToast.GetComponentInChildren<Text>();
		if (hatName != null)
		{
			hatName.text = game.charCustomization.hatArray[hatIdx].name;
		}
	}
	
	public void HideHatBanner(){
		hatToast.SetActive(false);
	}

	public void SetInfoText(string newText)
	{
		infoText.text = newText;
	}
	
	/// <summary>
	/// Serialized so the paired labels can be assigned in the inspector. Every setter writes the
	/// same string to both fields of each pair.
	/// </summary>
	[System.Serializable]
	public struct PreRaceUI
	{
		public Text levelName1;
		public Text levelName2;

		public Text levelNumber1;
		public Text levelNumber2;

		public Text countdown1;
		public Text countdown2;
	};
}
