// The start-up and the main menu's screens, driven through the host's scenes with the clicks a user
// makes, then the rules they rest on: hat ownership and its checked save, world unlock thresholds,
// character ownership, the store's purchase string and the options cycles.
using UnityEngine;
using Xunit;

public class MenuTests
{
	// A fresh start, as a new process would have it: the menus' static state back at its start
	// values and the service stand-ins signed out and unpaid.
	internal static void StartFresh()
	{
		// These fields are static, so they outlive each test in the same process. The assembly
		// runs tests one at a time, and every test calls this first so no earlier test's state
		// leaks in.
		MainMenu.menu = MainMenu.MenuName.MAIN;
		MainMenu.previousMenu = MainMenu.MenuName.MAIN;
		TrackSelectMenu.playMenuWorld = -1;
		TrackSelectMenu.playTrack = 1;
		TrackSelectMenu.replayGhostId = -1;
		TrackSelectMenu.UpdateSelectedTrack(-1);
		FB.Reset();
		IAP.Reset();
		// Play.Start comes last: it starts the host in a new data folder, with the state above
		// already in place.
		Play.Start();
	}

	// The "|w.t.v" list HighScores keeps for medals or coins, with its hash in front.
	static void SaveProgress(string key, string list)
	{
		// The first ten characters of the MD5 of the list followed by ClientCryptConstants.kStr3
		// go in front. The prefix matches its own list, as in a save the game wrote, and a list
		// edited afterwards would no longer match it.
		PlayerPrefs.SetString(key, bcUtil.CalculateMD5Hash(list + ClientCryptConstants.kStr3).Substring(0, 10) + list);
	}

	[Fact]
	public void LoaderAnimatesThenOpensTheMainMenu()
	{
		StartFresh();
		// At 0.4 s the loader is still up, showing the first step of its animated text; one more
		// second takes it on to the main menu.
		Assert.Contains("LoadingText: Loading.", Play.Do("wait 0.4", "show"));
		Assert.Contains("[Loader]", Play.Do("show"));

		Assert.Contains("[MainMenu]", Play.Do("wait 1", "show"));
	}

	[Fact]
	public void MainMenuShowsWorldCardsUnlockHelpAndVersion()
	{
		StartFresh();
		string screen = Play.Do("wait 1", "show");
		// 28 is the first world's seven tracks at four points each, the points a star is worth:
		// the race tests reach 16 with four stars.
		Assert.Contains("WorldName: 1 - Race Valley\nMedalText: 0\nMedalTotalText:  / 28\n", screen);
		// The two locked cards count up from zero: 16 points for world 2 and 34 for world 3, the
		// totals the unlock test reaches.
		Assert.Contains("MedalText: 16 more points", screen);
		Assert.Contains("MedalText: 34 more points", screen);

		screen = Play.Do("click WorldBtn2", "show");
		// Clicking a locked card opens its unlock help, which lists both the missing points and
		// the missing coins, instead of opening the world.
		Assert.Contains("UnlockNeededMedals: 16 more points", screen);
		Assert.Contains("UnlockNeededPickups: 2 more coins", screen);

		screen = Play.Do("click UnlockHelpCloseBtn", "click CreditsBtn", "show");
		// The credits replace the world cards, so no WorldName line is left on screen.
		Assert.Contains("Version: v 1.1.2", screen);
		Assert.DoesNotContain("WorldName", screen);
	}

	[Fact]
	public void TrackSelectAfterNameEntryListsTracksScrollsAndStartsOne()
	{
		StartFresh();
		PlayerPrefs.SetInt("seenTutorial", 1);
		// The saved best is in milliseconds: 31250 shows as 31.250 on the first track's panel.
		PlayerPrefs.SetInt("Hs_1.1.0", 31250);
		PlayerPrefs.SetString("Hsn_1.1.0", "Bob");
		// LoadOptions is called again so GameOptions reads the seenTutorial value that was written
		// after the host started.
		Play.Find<GameOptions>().LoadOptions();

		// The world opens through the fade, and the first time through the name screen.
		Assert.Contains("WorldName: 1 - Race Valley", Play.Do("wait 1", "click WorldBtn1", "show"));
		Assert.Contains("EnterNameTitle: Enter your name", Play.Do("wait 0.5", "show"));
		// On a first visit the name screen comes up after the fade; OK saves the typed name under
		// playerName.
		Play.Do("type NameInput Bob", "click NameOkBtn");
		Assert.Equal("Bob", PlayerPrefs.GetString("playerName"));

		string screen = Play.Do("show");
		Assert.Contains("WorldNameTxt: 1 - Race Valley", screen);
		// The track cards run from 1 to 7 for this world.
		Assert.Contains("Text-TrackName: 1-7", screen);
		Assert.Contains("NextWorldName: World 2", screen);
		Assert.Contains("TrackNameTxt: First Steps", screen);
		Assert.Contains("TrackTimeTxt: 31.250", screen);
		Assert.Contains("Name: Bob", screen);
		// With seenTutorial set, the tutorial card offers a replay rather than a first run.
		Assert.Contains("TutorialBtn: Replay Tutorial", screen);

		// The player's own ghost row and its show toggle.
		Play.Do("click Ghost0/Active");
		Assert.False(Play.Find<RivalSys>().GetShowGhost(-2));

		// The panel shows the track picked by the scroll position; NextTrackBtn then moves it on
		// by one track.
		Assert.Contains("TrackNameTxt: Treetops", Play.Do("set TrackScroll 0.5", "show"));
		Assert.Contains("TrackNameTxt: Riverside", Play.Do("click NextTrackBtn", "wait 0.5", "show"));
		Assert.Contains("CoinHelpTxt", Play.Do("click CoinBtn", "show"));

		// A track card sets playTrack and, after the wait, loads the scene named W{world}T{track}.
		Play.Do("click T_5", "wait 0.5");
		Assert.Equal(5, TrackSelectMenu.playTrack);
		Assert.Equal("W1T5", Application.loadedLevelName);
	}

	[Fact]
	public void CharacterScreenChangesOnlyToOwnedLooksAndSavesThem()
	{
		StartFresh();
		string screen = Play.Do("wait 1", "click CharacterBtn", "show");
		Assert.Contains("CharacterNameTxt: Binturong", screen);
		// A new profile owns four of the 17 hats, the headbands, and the Bowler is listed though
		// not owned.
		Assert.Contains("HatsOwnedTxt: 4 / 17 owned", screen);
		Assert.Contains("HatName: Headband\nHatName: Headband(red)\nHatName: Headband(blue)\nHatName: Headband(pink)\nHatName: Bowler", screen);

		// NextCharBtn shows Red Panda only as a store item: characterType stays BINTURONG because
		// that character is not owned.
		Assert.Contains("CharStoreDesc: Red Panda | available in store", Play.Do("click NextCharBtn", "show"));
		GameOptions options = Play.Find<GameOptions>();
		Assert.Equal(CharacterType.BINTURONG, options.characterType);

		// Hat cards are not numbered by hat index: the first card selects hat 17.
		Play.Do("click PrevCharBtn", "click Hat1");
		Assert.Equal(17, options.characterCustom.hatIdx);
		// Hat4 is the unowned Bowler: clicking it shows how to earn it and leaves the chosen hat
		// unchanged.
		Assert.Contains("HatDescTxt: To earn the Bowler hat", Play.Do("click Hat4", "show"));
		Assert.Equal(17, options.characterCustom.hatIdx);

		// Back is what writes the hat, colour and brightness to PlayerPrefs, then returns to the
		// main menu.
		Play.Do("click ColorBtn3", "set BrightnessSlider 5", "click Back");
		Assert.Equal(17, PlayerPrefs.GetInt("charHat"));
		Assert.Equal(3, PlayerPrefs.GetInt("charColor"));
		Assert.Equal(5, PlayerPrefs.GetInt("charValue"));
		Assert.Contains("[MainMenu]\nWorldName", Play.Do("show"));
	}

	[Fact]
	public void ProfileSignsInToFacebookTakesAFriendAsRivalAndSavesTheName()
	{
		StartFresh();
		try
		{
			// With no accountJson set, the login click does not sign in and the button keeps
			// offering to connect.
			string screen = Play.Do("wait 1", "click ProfileBtn", "click FBLoginBtn", "show");
			Assert.Contains("ProfileMedals: 0<color=#AAA> / 84 </color>", screen);
			Assert.Contains("FBLoginBtn: Connect to Facebook", screen);
			Assert.False(FB.IsLoggedIn);

			FB.accountJson = "{\"id\":\"100\",\"first_name\":\"Ann\",\"last_name\":\"Lee\",\"friends\":[{\"id\":\"200\",\"first_name\":\"Cat\",\"last_name\":\"Moss\"}]}";
			screen = Play.Do("click FBLoginBtn", "show");
			Assert.Contains("FBUserTxt: Ann's", screen);
			Assert.Contains("Name: Cat Moss", screen);
			// Signing in awards hat 8, the same hat the FACEBOOK_CONNECT award gives in the hat
			// test.
			Assert.True(Play.Find<CharacterCustomization>().IsHatOwned(8));

			// The first click on the friend makes Cat rival 0; the second click removes her.
			Assert.Contains("RivalName0: Cat Moss", Play.Do("click Friend_0", "show"));
			Assert.DoesNotContain("RivalName0", Play.Do("click Friend_0", "show"));
			Assert.Contains("FBLoginBtn: Connect to Facebook", Play.Do("click FBLogoutBtn", "show"));

			// A name typed on the profile is saved when Back is clicked.
			Play.Do("type NameField Alice", "click Back");
			Assert.Equal("Alice", PlayerPrefs.GetString("playerName"));
		}
		finally
		{
			FB.Reset();
		}
	}

	[Fact]
	public void AchievementsListUnlockedTrophiesFirst()
	{
		StartFresh();
		Play.Do("wait 1");
		// The trophy is awarded directly once the menu is up, so exactly one is unlocked.
		Play.Find<Achievements>().AwardAchievement(TrophyTypes.FIRST_PICKUP);

		string screen = Play.Do("click ProfileBtn", "click AchievementsBtn", "show");
		// The unlocked trophy is listed first, ahead of the locked ones.
		Assert.Contains("[MainMenu]\nTrophyTitle: Finders Keepers\nTrophyTxt: Get the ancient coin on any track.\nTrophyTitle: Most Improved Racer", screen);
		// Splitting on TrophyTitle gives one more piece than there are matches, so subtracting one
		// counts the 22 trophies on screen.
		Assert.Equal(22, screen.Split("TrophyTitle").Length - 1);
		Transform first = Play.Find<AchievementsMenu>().scrollContent.transform.FindChild("Trophy0");
		// The first row, which is the unlocked trophy, has a light grey background.
		Assert.Equal(new Color(0.8f, 0.8f, 0.8f), first.FindChild("BG").GetComponent<UnityEngine.UI.Image>().color);
	}

	[Fact]
	public void OptionsChangeAndSaveSettingsAndClearAllLocalData()
	{
		StartFresh();
		GameOptions options = Play.Find<GameOptions>();
		// One click each moves the controls and the ghost mode one step on from their start
		// values, Tap : Roll, Jump and Ghosts : Thin.
		string screen = Play.Do("wait 1", "click OptionsBtn", "click ControlsBtn", "click GhostBtn", "show");
		Assert.Contains("ControlsBtn: Tap : Jump, Roll", screen);
		Assert.Contains("GhostBtn: Ghosts : Solid", screen);

		// SoundBtn takes the sound volume to 0, the music slider at 2 saves 0.4, and DeveloperBtn
		// turns debug info on.
		Play.Do("click SoundBtn", "set MusicSlider 2", "click DeveloperBtn");
		Assert.Equal(0f, PlayerPrefs.GetFloat("soundVolume"));
		Assert.Equal(0.4f, PlayerPrefs.GetFloat("musicVolume"), 3);
		Assert.True(options.showDebugInfo);

		Assert.Contains("ClearDataTxt: Clear all local data?", Play.Do("click ClearDataBtn", "show"));
		// Confirming the clear puts the options back to their defaults and deletes the saved keys:
		// controls is gone, so GetInt returns its -1 fallback.
		Play.Do("click DialogOkBtn");
		Assert.Equal(GameOptions.ControlScheme.TAP_ROLL_JUMP, options.controls);
		Assert.Equal(1f, options.soundVolume);
		Assert.False(options.showDebugInfo);
		Assert.Equal(-1, PlayerPrefs.GetInt("controls", -1));
	}

	[Fact]
	public void StoreAnswersUnpaidUnlocksTheFreeItemAndFailsTheRestoreCall()
	{
		StartFresh();
		string screen = Play.Do("wait 1", "click StoreBtn", "show");
		Assert.Contains("TitleTxt: Hat Pack", screen);
		Assert.Contains("PriceTxt: Buy | <color=#2F4>$0.99</color>", screen);

		Assert.Contains("GenericTitle: Cannot purchase", Play.Do("click StoreItem_0", "show"));
		// Item 2 is the free one: one click owns it, and a second click reports it as already
		// owned. The last assert shows it is EARLY_UNLOCK_W2_W3.
		Assert.Contains("PriceTxt: Owned", Play.Do("click DialogCloseBtn", "click StoreItem_2", "show"));
		Assert.Contains("GenericTitle: Already Owned", Play.Do("click StoreItem_2", "show"));
		Assert.Contains("GenericTitle: Restore Call Failed", Play.Do("click DialogCloseBtn", "click RestoreBtn", "show"));
		Assert.True(Play.Find<Store>().CheckOwned(Store.ePurchase.EARLY_UNLOCK_W2_W3));
	}

	[Fact]
	public void CompletedPurchaseUnlocksItemHatsAndSwitchesOffAds()
	{
		StartFresh();
		// Before the store starts (on the first frame), so it finds billing supported.
		IAP.billingSupported = true;
		IAP.completePurchases = true;
		try
		{
			// Buying item 0 marks it Owned and turns ads off.
			Assert.Contains("PriceTxt: Owned", Play.Do("wait 1", "click StoreBtn", "click StoreItem_0", "show"));
			Assert.True(Store.adsDisabled);

			Play.Do("click Back", "click CharacterBtn");
			// The same purchase also grants hat 9, which the character screen then shows as owned.
			Assert.True(Play.Find<CharacterCustomization>().IsHatOwned(9));
		}
		finally
		{
			IAP.Reset();
		}
	}

	[Fact]
	public void HatOwnershipIsSavedAndATamperedSaveIsRejected()
	{
		StartFresh();
		CharacterCustomization custom = Play.Find<CharacterCustomization>();
		Assert.False(custom.IsHatOwned(8));

		// The award is saved, so reloading from PlayerPrefs still shows hat 8 owned.
		custom.AwardHatFromSpecialEvent(UnlockType.FACEBOOK_CONNECT);
		custom.LoadOwnedHats();
		Assert.True(custom.IsHatOwned(8));

		// Claiming the Bowler instead of the Propeller breaks the hash: only the starting hats stay.
		PlayerPrefs.SetString("hats", PlayerPrefs.GetString("hats").Replace("|7|", "|0|"));
		// The edited save no longer matches its hash, and the reload drops the whole list: hats 8
		// and 1 are not owned, while hat 16 still is.
		custom.LoadOwnedHats();
		Assert.False(custom.IsHatOwned(8));
		Assert.False(custom.IsHatOwned(1));
		Assert.True(custom.IsHatOwned(16));
	}

	[Fact]
	public void WorldsUnlockAtTheirPointAndCoinThresholds()
	{
		StartFresh();
		HighScores scores = Play.Find<HighScores>();
		// Each step saves both lists with fresh hashes, then loads them and checks unlocks again.
		void Progress(string medals, string coins)
		{
			SaveProgress("Medals", medals);
			SaveProgress("Pickups", coins);
			scores.LoadMedals();
			scores.LoadPickups();
			scores.CheckWorldUnlocks();
		}

		// 4 + 4 + 4 + 3 = 15 points with 2 coins: one point short of 16.
		Progress("|1.1.4|1.2.4|1.3.4|1.4.3", "|1.1.1|1.2.1");
		Assert.False(scores.IsWorldUnlocked(2));
		// 16 points, but only 1 coin of the 2 needed.
		Progress("|1.1.4|1.2.4|1.3.4|1.4.4", "|1.1.1");
		Assert.False(scores.IsWorldUnlocked(2));
		// 16 points and 2 coins open world 2, but not world 3.
		Progress("|1.1.4|1.2.4|1.3.4|1.4.4", "|1.1.1|1.2.1");
		Assert.True(scores.IsWorldUnlocked(2));
		Assert.False(scores.IsWorldUnlocked(3));

		// Seven stars in world 1 make 28, plus 4 and 2 in world 2 give 34, with four coins; world
		// 3 opens.
		Progress("|1.1.4|1.2.4|1.3.4|1.4.4|1.5.4|1.6.4|1.7.4|2.1.4|2.2.2", "|1.1.1|1.2.1|1.3.1|1.4.1");
		Assert.Equal(34, scores.GetMedalTotal());
		Assert.True(scores.IsWorldUnlocked(3));
	}

	[Fact]
	public void OnlyAnOwnedCharacterCanBeChosen()
	{
		StartFresh();
		Play.Do("wait 1");
		GameOptions options = Play.Find<GameOptions>();
		Store store = Play.Find<Store>();

		// SetCharacter ignores a character that is not owned.
		options.SetCharacter(CharacterType.RED_PANDA);
		Assert.Equal(CharacterType.BINTURONG, options.characterType);

		// Owning the purchase is what lets SetCharacter take the character and save it under
		// characterType.
		store.UnlockPurchase((int)Store.ePurchase.RED_PANDA);
		options.SetCharacter(CharacterType.RED_PANDA);
		Assert.Equal(CharacterType.RED_PANDA, options.characterType);
		Assert.Equal((int)CharacterType.RED_PANDA, PlayerPrefs.GetInt("characterType"));
	}

	[Fact]
	public void PurchaseStringSurvivesItsRoundTripAndATamperedOneOwnsNothing()
	{
		StartFresh();
		Store store = Play.Find<Store>();
		// UnlockPurchase writes the purchase string under the IP key.
		store.UnlockPurchase((int)Store.ePurchase.EARLY_UNLOCK_W2_W3);
		string saved = PlayerPrefs.GetString("IP");

		// Reloading the untouched string restores exactly the one purchase.
		store.LoadLocalPurchases();
		Assert.True(store.CheckOwned(Store.ePurchase.EARLY_UNLOCK_W2_W3));
		Assert.False(store.CheckOwned(Store.ePurchase.HAT_PACK_1));

		// Changing one entry breaks the whole string: after the reload neither the saved purchase
		// nor any other is owned.
		PlayerPrefs.SetString("IP", saved.Replace("|2", "|0"));
		store.LoadLocalPurchases();
		Assert.False(store.CheckOwned(Store.ePurchase.HAT_PACK_1));
		Assert.False(store.CheckOwned(Store.ePurchase.EARLY_UNLOCK_W2_W3));
	}

	[Fact]
	public void ControlsAndGhostModesCycleAndWrap()
	{
		StartFresh();
		GameOptions options = Play.Find<GameOptions>();
		string[] controls = new string[4];
		string[] ghosts = new string[4];
		// Four reads of a cycle of three states: the fourth equals the first.
		for (int i = 0; i < 4; i++)
		{
			controls[i] = options.GetControlsText();
			ghosts[i] = options.GetShowGhostsText();
			options.NextControls();
			options.NextGhostMode();
		}
		Assert.Equal(new[] { "Tap : Roll, Jump", "Tap : Jump, Roll", "Swipe Up / Down", "Tap : Roll, Jump" }, controls);
		Assert.Equal(new[] { "Ghosts : Thin", "Ghosts : Solid", "Ghosts : Hidden", "Ghosts : Thin" }, ghosts);
		// Four NextControls calls from TAP_ROLL_JUMP leave it 4 mod 3 = 1 step on, at
		// TAP_JUMP_ROLL, and each step is saved under controls.
		Assert.Equal((int)GameOptions.ControlScheme.TAP_JUMP_ROLL, PlayerPrefs.GetInt("controls"));
	}
}
