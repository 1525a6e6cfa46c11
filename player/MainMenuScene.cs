// The MainMenu scene: the camera, the event system, Facebook, the character types for the
// preview, the level's properties with the menu music, and one canvas with the world cards and
// every menu (track select, character, profile, achievements, options, store, credits, name entry)
// and dialog, each button, toggle and slider bound to the menu methods as the scene binds them.
// Menus other than the main one are stored hidden; MainMenu shows the one it is on.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class MainMenuScene
{
	/// <summary>
	/// Static, so one clip instance is made per process and every rebuild of this scene hands the
	/// same clip to LevelProperties.
	/// </summary>
	static readonly AudioClip menuMusic = Kit.Clip("Menu Music", 60f);

	public static void Build()
	{
		// No parent, so the position is in world space; the MainCamera tag is what Camera.main
		// looks up.
		GameObject cameraObj = Kit.Obj("Main Camera", null, new Vector3(0, 0, -10));
		cameraObj.tag = "MainCamera";
		cameraObj.Add<Camera>();
		EventSystem events = Kit.Obj("EventSystem").Add<EventSystem>();
		Kit.Obj("Facebook").Add<bcFaceBook>();
		// The character types, which the character screen's preview takes its looks from.
		Prefabs.CharacterTypes();
		Kit.Obj("Level").Add<LevelProperties>(props =>
		{
			props.menuLevel = true;
			props.Music = menuMusic;
		});

		// MainMenu is created first and bound into every button below through its methods, but its
		// object fields are filled only at the end of Build, after every part exists.
		MainMenu main = Kit.Obj("MainMenu").Add<MainMenu>();
		GameObject canvasObj = Kit.Canvas("Canvas");
		Transform canvas = canvasObj.transform;

		// Built before every other child of the canvas, so the backgrounds are its first siblings
		// and draw behind the menus. The same three images are later handed to the track-select
		// menu.
		GameObject backgrounds = Kit.Ui("Backgrounds", canvas, 0, 0, Screen.width, Screen.height);
		GameObject[] worldBackgrounds = new GameObject[3];
		for (int w = 0; w < 3; w++)
		{
			// w is zero-based for the array but the name is one-based: WorldBackground1 to
			// WorldBackground3.
			worldBackgrounds[w] = Kit.Img(backgrounds.transform, "WorldBackground" + (w + 1), 0, 0, Screen.width, Screen.height).gameObject;
		}

		GameObject mainMenuObj = Kit.Ui("MainMenuObj", canvas, 0, 0, Screen.width, Screen.height);
		Button[] worldBtns = new Button[3];
		for (int w = 1; w <= 3; w++)
		{
			// The loop runs worlds 1 to 3 and stores each card at world - 1, so worldBtns[0] is
			// world 1.
			worldBtns[w - 1] = WorldCard(mainMenuObj.transform, w, main);
		}

		// Each menu builds its own hidden root under the canvas. Profile must exist before the
		// bottom row, because the connect button below calls the profile menu's handler.
		TrackSelectMenu trackSelect = TrackSelect(canvas, main, worldBackgrounds);
		CharacterMenu character = Character(canvas, main);
		ProfileMenu profile = Profile(canvas, main);
		AchievementsMenu achievements = Achievements(canvas, main);
		OptionsMenu options = Options(canvas, main);
		StoreMenu store = Store(canvas, main);

		Transform menu = mainMenuObj.transform;
		// The bottom row steps by 170 pixels from x -420 to 430: -420, -250, -80, 90, 260, 430.
		TextBtn(menu, "CharacterBtn", "Character", main.OnCharacterClick, -420, -230);
		TextBtn(menu, "ProfileBtn", "Profile", main.OnProfileClick, -250, -230);
		TextBtn(menu, "StoreBtn", "Store", main.OnStoreClick, -80, -230);
		TextBtn(menu, "OptionsBtn", "Options", main.OnOptionsClick, 90, -230);
		TextBtn(menu, "CreditsBtn", "Credits", main.OnCreditsClick, 260, -230);
		// Connect and Rivals sit on the same spot at (430, -230), and both are handed to main as
		// facebookLogInBtn and facebookRivalsBtn. Connect calls ProfileMenu.OnFacebookClick, while
		// Rivals calls main.OnProfileClick.
		GameObject facebookLogInBtn = TextBtn(menu, "FacebookLoginBtn", "Connect", profile.OnFacebookClick, 430, -230).gameObject;
		GameObject facebookRivalsBtn = TextBtn(menu, "FacebookRivalsBtn", "Rivals", main.OnProfileClick, 430, -230).gameObject;
		// The PlatformSpecificBtn is added after TextBtn returns and is configured in its setup
		// action: platform IOS here, devOnly on the unlock-all button.
		TextBtn(menu, "RateBtn", "Rate", main.ViewInAppstore, 430, 260).gameObject
			.Add<PlatformSpecificBtn>(p => p.platform = PlatformSpecificBtn.Platforms.IOS);
		TextBtn(menu, "UnlockAllBtn", "Unlock All", main.UnlockAllWorlds, -430, 260).gameObject
			.Add<PlatformSpecificBtn>(p => p.devOnly = true);

		// Created inactive like the other screens and dialogs below; the Version label starts
		// empty.
		GameObject creditsObj = Kit.Ui("Credits", canvas, 0, 0, Screen.width, Screen.height, false);
		Kit.Label(creditsObj.transform, "CreditsTitle", "Credits", 0, 200);
		Kit.Label(creditsObj.transform, "CreditsTxt", "Design, code and art by the game's makers.", 0, 60);
		Kit.Label(creditsObj.transform, "Version", string.Empty, 0, -200);
		TextBtn(creditsObj.transform, "Back", "Back", main.OnHomeClick, -460, 260);

		GameObject enterNameObj = Kit.Ui("EnterName", canvas, 0, 0, Screen.width, Screen.height, false);
		Kit.Label(enterNameObj.transform, "EnterNameTitle", "Enter your name", 0, 120);
		// The name field is an InputField on a bare UI object with no text child, handed to main
		// as nameInput.
		InputField nameInput = Kit.Ui("NameInput", enterNameObj.transform, 0, 40, 400, 60).Add<InputField>();
		TextBtn(enterNameObj.transform, "NameOkBtn", "OK", main.OnFinishedEnterName, 0, -60);

		GameObject unlockHelpObj = Kit.Ui("UnlockHelp", canvas, 0, 0, 700, 400, false);
		Kit.Img(unlockHelpObj.transform, "UnlockHelpBG", 0, 0, 700, 400);
		Kit.Label(unlockHelpObj.transform, "UnlockHelpTitle", "To unlock this world you need", 0, 140);
		// The check images sit at x -200, left of the text they go with, at the same heights 50
		// and -20.
		Text unlockNeededMedals = Kit.Label(unlockHelpObj.transform, "UnlockNeededMedals", string.Empty, 40, 50);
		GameObject unlockMedalsCheck = Kit.Img(unlockHelpObj.transform, "UnlockMedalsCheck", -200, 50, 40, 40).gameObject;
		Text unlockNeededPickups = Kit.Label(unlockHelpObj.transform, "UnlockNeededPickups", string.Empty, 40, -20);
		GameObject unlockPickupsCheck = Kit.Img(unlockHelpObj.transform, "UnlockPickupsCheck", -200, -20, 40, 40).gameObject;
		TextBtn(unlockHelpObj.transform, "UnlockHelpCloseBtn", "OK", main.OnUnlockHelpClose, 0, -140);

		// OK and Cancel sit 120 pixels either side of the centre.
		GameObject dialogObj = Kit.Ui("ClearDataDialog", canvas, 0, 0, 700, 400, false);
		Kit.Img(dialogObj.transform, "ClearDataBG", 0, 0, 700, 400);
		Kit.Label(dialogObj.transform, "ClearDataTxt", "Clear all local data?\nScores, medals, coins, ghosts, achievements and options will be lost.", 0, 60);
		TextBtn(dialogObj.transform, "DialogOkBtn", "OK", main.OnDialogOk, -120, -120);
		TextBtn(dialogObj.transform, "DialogCancelBtn", "Cancel", main.OnDialogCancel, 120, -120);

		GameObject genericDialog = Kit.Ui("GenericDialog", canvas, 0, 0, 700, 400, false);
		Kit.Img(genericDialog.transform, "GenericBG", 0, 0, 700, 400);
		// Title and message start empty; the dialog is handed to main together with both texts.
		Text genericTitle = Kit.Label(genericDialog.transform, "GenericTitle", string.Empty, 0, 140);
		Text genericMessage = Kit.Label(genericDialog.transform, "GenericMessage", string.Empty, 0, 30);
		TextBtn(genericDialog.transform, "DialogCloseBtn", "OK", main.OnGenericalDialogClose, 0, -140);

		// Added last under the canvas, so it is the last sibling and draws over every other
		// element; it starts opaque black across the whole screen.
		Image fadeImage = Kit.Img(canvas, "Fade", 0, 0, Screen.width, Screen.height);
		fadeImage.color = Color.black;

		// From here main gets references to everything it drives; the dialogs, credits and name
		// entry it gets are the inactive objects built above.
		main.clickSnd = Kit.Clip("click");
		main.unlockSnd = Kit.Clip("unlock", 1.5f);
		main.genericDialog = genericDialog;
		main.genericTitle = genericTitle;
		main.genericMessage = genericMessage;
		main.mainMenuObj = mainMenuObj;
		main.creditsObj = creditsObj;
		main.enterNameObj = enterNameObj;
		main.dialogObj = dialogObj;
		main.unlockHelpObj = unlockHelpObj;
		main.unlockNeededMedals = unlockNeededMedals;
		main.unlockNeededPickups = unlockNeededPickups;
		main.unlockMedalsCheck = unlockMedalsCheck;
		main.unlockPickupsCheck = unlockPickupsCheck;
		main.fadeImage = fadeImage;
		main.facebookLogInBtn = facebookLogInBtn;
		main.facebookRivalsBtn = facebookRivalsBtn;
		main.trackSelectMenu = trackSelect;
		main.achievementsMenu = achievements;
		main.storeMenu = store;
		main.profileMenu = profile;
		main.characterMenu = character;
		main.optionsMenu = options;
		// Kit.Canvas added the Canvas component to canvasObj, so this lookup finds it.
		main.myCanvas = canvasObj.GetComponent<Canvas>();
		main.myEventSystem = events;
		main.nameInput = nameInput;
		// Only worldBtns is filled in the MainBtns object.
		main.worldSelect = new MainMenu.MainBtns { worldBtns = worldBtns };
	}

	// A world card: picture, name, lock, medal count and the seven coin icons.
	static Button WorldCard(Transform parent, int world, MainMenu main)
	{
		// Cards sit at x = 340 * (world - 2), giving -340, 0 and 340; each is 320 wide, leaving 20
		// pixels between them. The lambda captures the parameter world, a separate copy per call,
		// so each card passes its own number.
		Button card = Kit.Btn(parent, "WorldBtn" + world, () => main.OnWorldClick(world), 340 * (world - 2), 40, 320, 300);
		Transform t = card.transform;
		Kit.Img(t, "WorldImage", 0, 20, 300, 200);
		Kit.Label(t, "WorldName", string.Empty, 0, 135);
		// Lock is a holder for the Lock_0 image, which carries the Animator.
		GameObject lockObj = Kit.Ui("Lock", t, 0, 20, 80, 80);
		Kit.Img(lockObj.transform, "Lock_0", 0, 0, 80, 80).gameObject.Add<Animator>();
		Kit.Img(t, "MedalIcon", -60, -100, 40, 40);
		Kit.Label(t, "MedalText", string.Empty, 0, -100);
		Kit.Label(t, "MedalTotalText", string.Empty, 60, -100);
		for (int p = 1; p <= 7; p++)
		{
			// Seven icons named Pickup-T1 to Pickup-T7, 40 pixels apart from x -120 to 120.
			Kit.Img(t, "Pickup-T" + p, -120 + 40 * (p - 1), -135, 30, 30);
		}
		return card;
	}

	static TrackSelectMenu TrackSelect(Transform canvas, MainMenu main, GameObject[] worldBackgrounds)
	{
		// The root starts inactive. The TrackSelectBtns object collects the parts and is assigned
		// to menu.menuObjects once filled.
		GameObject root = Kit.Ui("TrackSelect", canvas, 0, 0, Screen.width, Screen.height, false);
		TrackSelectMenu menu = root.Add<TrackSelectMenu>();
		Transform t = root.transform;
		TrackSelectMenu.TrackSelectBtns m = new TrackSelectMenu.TrackSelectBtns();

		m.worldName = Kit.Label(t, "WorldNameTxt", string.Empty, 0, 270);
		// WorldInfo is a container at (380, 270), so the medal and coin texts below are placed
		// relative to it.
		m.worldInfo = Kit.Ui("WorldInfo", t, 380, 270, 300, 60);
		m.medalInfo = Kit.Label(m.worldInfo.transform, "MedalInfoTxt", string.Empty, -70, 0);
		m.pickupInfo = Kit.Label(m.worldInfo.transform, "PickupInfoTxt", string.Empty, 80, 0);

		GameObject scrollObj = Kit.Ui("TrackScroll", t, 0, 80, Screen.width, 220);
		m.trackScroll = scrollObj.Add<ScrollRect>();
		// The content is 1380 + 230 = 1610 pixels wide and 200 high, inside a 220-high scroll view
		// as wide as the screen.
		m.trackScrollContent = Kit.Ui("TrackContent", scrollObj.transform, 0, 0, 1380 + 230, 200);
		m.prevBtn = TextBtn(t, "PrevTrackBtn", "<", menu.OnPrevTrackClick, -520, 80, 60, 80);
		m.nextBtn = TextBtn(t, "NextTrackBtn", ">", menu.OnNextTrackClick, 520, 80, 60, 80);
		m.tutorialArrow = Kit.Img(t, "TutorialArrow", 0, -50, 60, 60);

		m.trackName = Kit.Label(t, "TrackNameTxt", string.Empty, -200, -80);
		m.trackTime = Kit.Label(t, "TrackTimeTxt", string.Empty, -200, -120);
		// The coin button's own Image is kept as m.pickup. The button opens the help tip with
		// true, and the tip's OK button closes it with false; the tip starts inactive.
		Button coinBtn = Kit.Btn(t, "CoinBtn", () => menu.OnCoinTooltipClick(true), -380, -100, 50, 50);
		m.pickup = coinBtn.GetComponent<Image>();
		m.coinHelpTip = Kit.Ui("CoinHelpTip", t, -300, -20, 400, 160, false);
		Kit.Img(m.coinHelpTip.transform, "CoinHelpBG", 0, 0, 400, 160);
		Kit.Label(m.coinHelpTip.transform, "CoinHelpTxt", "Find the ancient coin hidden on each track.\nCoins help unlock new worlds.", 0, 20);
		TextBtn(m.coinHelpTip.transform, "CoinHelpCloseBtn", "OK", () => menu.OnCoinTooltipClick(false), 0, -50);
		m.tutorialBtn = TextBtn(t, "TutorialBtn", "Replay Tutorial", menu.OnTutorialClick, -200, -190, 220, 60).gameObject;

		m.rivalInfo = Kit.Ui("RivalInfo", t, 280, -150, 420, 200);
		for (int i = 0; i < 4; i++)
		{
			// The copy is needed because C# shares one for-loop variable across iterations:
			// lambdas capturing i would all see 4 by click time.
			int idx = i;
			// Rows step down by 45 pixels: y = 70, 25, -20 and -65 for rows 0 to 3.
			GameObject ghost = Kit.Ui("Ghost" + i, m.rivalInfo.transform, 0, 70 - 45 * i, 420, 40);
			Kit.Label(ghost.transform, "Name", string.Empty, -80, 0);
			Kit.Label(ghost.transform, "Time", string.Empty, 80, 0);
			// The toggle's new value is ignored; only the row index reaches the menu.
			Kit.Tog(ghost.transform, "Active", isOn => menu.OnGhostActiveClick(idx), 170, 0);
			TextBtn(ghost.transform, "Replay" + i, "Replay", () => menu.OnReplayClick(idx), 240, 0, 80, 40);
		}

		TextBtn(t, "LeaderboardBtn", "Leaderboard", menu.OnGameCenterClick, 460, -260).gameObject
			.Add<PlatformSpecificBtn>(p => p.platform = PlatformSpecificBtn.Platforms.IOS);
		TextBtn(t, "Back", "Back", main.OnHomeClick, -460, 260);

		m.worldBackgrounds = worldBackgrounds;
		menu.menuObjects = m;
		// Each world gets seven blank sprites, named W1T1 through W3T7, the same names Host
		// registers as track scenes.
		menu.trackSpritesW1 = TrackSprites(1);
		menu.trackSpritesW2 = TrackSprites(2);
		menu.trackSpritesW3 = TrackSprites(3);
		return menu;
	}

	static Sprite[] TrackSprites(int world)
	{
		Sprite[] sprites = new Sprite[7];
		for (int track = 1; track <= 7; track++)
		{
			sprites[track - 1] = Kit.Blank("W" + world + "T" + track);
		}
		return sprites;
	}

	static CharacterMenu Character(Transform canvas, MainMenu main)
	{
		GameObject root = Kit.Ui("Character", canvas, 0, 0, Screen.width, Screen.height, false);
		CharacterMenu menu = root.Add<CharacterMenu>();
		Transform t = root.transform;
		CharacterMenu.CharacterBtns m = new CharacterMenu.CharacterBtns();

		m.characterType = Kit.Label(t, "CharacterNameTxt", string.Empty, -150, 200);
		m.prevBtn = TextBtn(t, "PrevCharBtn", "<", menu.OnPrevCharacter, -330, 60, 60, 80);
		m.nextBtn = TextBtn(t, "NextCharBtn", ">", menu.OnNextCharacter, 30, 60, 60, 80);
		// The store buttons on this screen start inactive; their description labels are children
		// with empty text.
		m.charStoreBtn = Kit.Btn(t, "CharStoreBtn", main.OnStoreClick, -150, -60, 260, 80, false).gameObject;
		m.charStoreDesc = Kit.Label(m.charStoreBtn.transform, "CharStoreDesc");

		m.colorBtns = Kit.Ui("ColorBtns", t, 250, 150, 140, 140);
		// Nine swatches in a 3 x 3 grid: x = 46 * (c % 3) and y = -46 * (c / 3) with integer
		// division, so c = 5 sits at (92, -46).
		for (int c = 0; c < 9; c++)
		{
			int colorIdx = c;
			Kit.Btn(m.colorBtns.transform, "ColorBtn" + c, () => menu.OnColorClick(colorIdx), 46 * (c % 3), -46 * (c / 3), 40, 40);
		}
		// The check mark is a sibling of the swatches, offset 3 pixels from the first swatch's
		// position.
		m.colorCheck = Kit.Img(m.colorBtns.transform, "ColorCheck", -3, -3, 40, 40).gameObject;
		// The slider runs 0 to 10, but its value is dropped and OnDragValue always gets 0.
		m.brightnessSlider = Kit.Sld(t, "BrightnessSlider", value => menu.OnDragValue(0), 0, 10, 300, 0);

		m.hatsText = Kit.Label(t, "HatsOwnedTxt", string.Empty, 400, -70);
		GameObject hatScroll = Kit.Ui("HatScroll", t, 0, -160, Screen.width, 160);
		m.hatScroller = hatScroll.Add<ScrollRect>();
		// The hat content is 2400 + 150 = 2550 pixels wide.
		m.hatScrollContent = Kit.Ui("HatContent", hatScroll.transform, 0, 0, 2400 + 150, 150);
		m.hatDesc = Kit.Label(t, "HatDescTxt", string.Empty, 0, -260);
		// The hat store button shares the hat description's spot at (0, -260) and starts inactive.
		m.hatStoreBtn = Kit.Btn(t, "HatStoreBtn", main.OnStoreClick, 0, -260, 500, 50, false).gameObject;
		m.hatStoreDesc = Kit.Label(m.hatStoreBtn.transform, "HatStoreDesc");
		TextBtn(t, "RemoveHatBtn", "No Hat", menu.OnRemoveHatClick, 400, -20);
		TextBtn(t, "Back", "Back", main.OnHomeClick, -460, 260);

		menu.menuObjects = m;
		menu.clickSnd = Kit.Clip("click");
		return menu;
	}

	static ProfileMenu Profile(Transform canvas, MainMenu main)
	{
		GameObject root = Kit.Ui("Profile", canvas, 0, 0, Screen.width, Screen.height, false);
		ProfileMenu menu = root.Add<ProfileMenu>();
		Transform t = root.transform;
		ProfileMenu.ProfileBtns m = new ProfileMenu.ProfileBtns();

		m.nameField = Kit.Ui("NameField", t, -300, 220, 300, 50).Add<InputField>();
		Kit.Label(t, "MedalsTitle", "Medals", -400, 140);
		m.medalInfo = Kit.Label(t, "ProfileMedals", string.Empty, -250, 140);
		m.medalPercent = Kit.Label(t, "ProfileMedalPercent", string.Empty, -120, 140);
		Kit.Label(t, "CoinsTitle", "Coins", -400, 90);
		m.pickupInfo = Kit.Label(t, "ProfileCoins", string.Empty, -250, 90);
		m.pickupPercent = Kit.Label(t, "ProfileCoinPercent", string.Empty, -120, 90);
		Kit.Label(t, "AchievementsTitle", "Achievements", -400, 40);
		m.achievementInfo = Kit.Label(t, "ProfileAchievements", string.Empty, -250, 40);
		TextBtn(t, "AchievementsBtn", "Achievements", main.OnAchievementsClick, -120, 40, 200, 50);

		Kit.Label(t, "RivalsTitle", "Rivals", -300, -30);
		GameObject[] rivalClear = new GameObject[3];
		Text[] rivalName = new Text[3];
		// Three rival rows step down by 50 pixels: y = -80, -130 and -180. Each row has its clear
		// button at x -180, bound to the row index through the idx copy.
		for (int i = 0; i < 3; i++)
		{
			int idx = i;
			rivalName[i] = Kit.Label(t, "RivalName" + i, string.Empty, -350, -80 - 50 * i);
			rivalClear[i] = TextBtn(t, "ClearRival" + i, "X", () => menu.OnClearRivalClick(idx), -180, -80 - 50 * i, 50, 40).gameObject;
		}
		m.rivalName = rivalName;
		m.rivalClear = rivalClear;
		TextBtn(t, "AddRivalBtn", "Add Rival", menu.OnAddRivalCodeClick, -300, -240, 200, 50);
		m.rivalCodeText = Kit.Label(t, "RivalCodeTxt", string.Empty, -300, -285);

		// Log in and log out share one position at (300, 220); both are stored in the menu
		// objects.
		m.facebookLogin = TextBtn(t, "FBLoginBtn", "Connect to Facebook", menu.OnFacebookClick, 300, 220, 280, 60).gameObject;
		m.facebookLogout = TextBtn(t, "FBLogoutBtn", "Log out", menu.OnFacebookLogoutClick, 300, 220, 280, 60).gameObject;
		m.facebookUser = Kit.Label(t, "FBUserTxt", string.Empty, 240, 160);
		m.facebookFriends = Kit.Ui("FBFriends", t, 300, -60, 350, 250);
		Kit.Label(m.facebookFriends.transform, "FBFriendsTitle", "Friends", 90, 140);
		// The scroll view is added to the friends container after its title, and its content is
		// the same 350 x 250 as the container.
		m.facebookFriends.Add<ScrollRect>();
		m.facebookFriendContent = Kit.Ui("FBFriendContent", m.facebookFriends.transform, 0, 0, 350, 250);
		TextBtn(t, "Back", "Back", main.OnHomeClick, -460, 260);

		menu.menuObjects = m;
		menu.clickSnd = Kit.Clip("click");
		return menu;
	}

	static AchievementsMenu Achievements(Transform canvas, MainMenu main)
	{
		GameObject root = Kit.Ui("Achievements", canvas, 0, 0, Screen.width, Screen.height, false);
		AchievementsMenu menu = root.Add<AchievementsMenu>();
		Transform t = root.transform;
		GameObject scroll = Kit.Ui("AchievementScroll", t, 0, -30, 760, 540);
		scroll.Add<ScrollRect>();
		// The list content is 27 * 90 = 2430 pixels high.
		menu.scrollContent = Kit.Ui("AchievementContent", scroll.transform, 0, 0, 720, 27 * 90);
		TextBtn(t, "GameCenterBtn", "Game Center", menu.OnGameCenterClick, 460, 260).gameObject
			.Add<PlatformSpecificBtn>(p => p.platform = PlatformSpecificBtn.Platforms.IOS);
		// Back here calls main.OnProfileClick rather than OnHomeClick like the other screens.
		TextBtn(t, "Back", "Back", main.OnProfileClick, -460, 260);
		return menu;
	}

	static OptionsMenu Options(Transform canvas, MainMenu main)
	{
		GameObject root = Kit.Ui("Options", canvas, 0, 0, Screen.width, Screen.height, false);
		OptionsMenu menu = root.Add<OptionsMenu>();
		Transform t = root.transform;

		Kit.Label(t, "OptionsTitle", "Options", 0, 260);
		Kit.Label(t, "SoundTitle", "Sound", -350, 160);
		// Three toggles go through LabelTog. The two volume sliders run 0 to 5 and pass their
		// value straight to the menu.
		LabelTog(t, "SoundBtn", "Mute", menu, -200, 160);
		Kit.Sld(t, "SoundSlider", menu.OnDragSoundVolume, 0, 5, 150, 160);
		Kit.Label(t, "MusicTitle", "Music", -350, 80);
		LabelTog(t, "MusicBtn", "Mute", menu, -200, 80);
		Kit.Sld(t, "MusicSlider", menu.OnDragMusicVolume, 0, 5, 150, 80);
		// The controls and ghosts buttons get empty labels. The ghost button carries the GhostX
		// image as a child at x 120, handed to the menu as ghostX.
		TextBtn(t, "ControlsBtn", string.Empty, menu.OnClickControls, -150, 0, 300, 60);
		Button ghostBtn = TextBtn(t, "GhostBtn", string.Empty, menu.OnClickGhosts, 200, 0, 300, 60);
		menu.ghostX = Kit.Img(ghostBtn.transform, "GhostX", 120, 0, 40, 40).gameObject;
		LabelTog(t, "DeveloperBtn", "Hide debug info", menu, -200, -80);
		// Clear data calls main.ClearAllLocalData, not a method of the options menu.
		TextBtn(t, "ClearDataBtn", "Clear All Local Data", main.ClearAllLocalData, 0, -180, 300, 60);
		TextBtn(t, "Back", "Back", main.OnHomeClick, -460, 260);

		menu.clickSnd = Kit.Clip("click");
		return menu;
	}

	static StoreMenu Store(Transform canvas, MainMenu main)
	{
		GameObject root = Kit.Ui("Store", canvas, 0, 0, Screen.width, Screen.height, false);
		StoreMenu menu = root.Add<StoreMenu>();
		Transform t = root.transform;
		Kit.Label(t, "StoreTitle", "Store", 0, 260);
		GameObject scroll = Kit.Ui("StoreScroll", t, 0, 0, 760, 400);
		scroll.Add<ScrollRect>();
		// The store content starts 800 pixels below centre and is 2000 high, inside a 400-high
		// scroll view.
		menu.itemScrollContent = Kit.Ui("StoreContent", scroll.transform, 0, -800, 720, 2000);
		TextBtn(t, "RestoreBtn", "Restore Purchases", menu.OnRestorePurchasesClick, 0, -250, 300, 60);
		TextBtn(t, "Back", "Back", main.OnHomeClick, -460, 260);

		menu.clickSnd = Kit.Clip("click");
		menu.purchaseSnd = Kit.Clip("purchase", 1f);
		return menu;
	}

	// A button with its label as a child text of the same name, so `show` names what `click` takes.
	static Button TextBtn(Transform parent, string name, string label, UnityAction onClick, float x, float y, float w = 160, float h = 60, bool active = true)
	{
		Button b = Kit.Btn(parent, name, onClick, x, y, w, h, active);
		// The label gets the button's own name and the default 200 x 30 label box, centred on the
		// button.
		Kit.Label(b.transform, name, label);
		return b;
	}

	// An options toggle bound to OnUpdateOptions, which reads every toggle itself.
	static Toggle LabelTog(Transform parent, string name, string label, OptionsMenu menu, float x, float y)
	{
		Toggle t = Kit.Tog(parent, name, isOn => menu.OnUpdateOptions(), x, y);
		// The label sits 80 pixels right of the 60-pixel toggle.
		Kit.Label(t.transform, name, label, 80, 0);
		return t;
	}
}
