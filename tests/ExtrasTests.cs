// Ads, Game Center, music and sound, the developer keys and the level props on the placeholder
// course (player/TrackScene.cs): one test each with the input it takes, then the rules they rest
// on: interstitial spacing, fade targets, the sound distance cut and the pool of eight sources.
// Screen positions are those of the in-race controls: pause (1088, 580), left control (118, 120),
// right control (1018, 120).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;
using static Play;

public class ExtrasTests
{
	// Where the course's pit begins.
	const float PitLeft = 18f;

	// The music at full on the course: clip volume 0.5, music option 0.6, the game's cap 0.7.
	const float FullMusic = 0.5f * 0.6f * 0.7f;

	static AudioSource Music
	{
		get { return Play.Find<GameOptions>().GetComponent<AudioSource>(); }
	}

	// A fresh start with the menus back at their first screen and Game Center signed out, for a
	// player who has a name and has seen the tutorial.
	static void Start(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		MainMenu.menu = MainMenu.MenuName.MAIN;
		TrackSelectMenu.playMenuWorld = -1;
		TrackSelectMenu.replayGhostId = -1;
		Social.Reset();
		Play.Start(platform);
		PlayerPrefs.SetString("playerName", "Bob");
		PlayerPrefs.SetInt("seenTutorial", 1);
		Play.Find<GameOptions>().LoadOptions();
	}

	static void Load(string track, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		Start(platform);
		EnterTrack(track);
	}

	// A click on a track card in track select, then the frames until that track is loaded.
	static void StartTrack(int track)
	{
		string name = "W" + TrackSelectMenu.playMenuWorld + "T" + track;
		Play.Do("click T_" + track);
		StepUntil(() => Application.loadedLevelName == name);
		EngineHost.Step();
	}

	// What Debug.Log printed while the commands ran.
	static string Logged(params string[] commands)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			Play.Do(commands);
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	static void Near(float expected, float actual)
	{
		Assert.InRange(actual, expected - 0.002f, expected + 0.002f);
	}

	// ---- ads ----

	[Fact]
	public void BannerFollowsTheScreensAndTheInterstitialWaitsItsTimeAndDucksTheMusic()
	{
		Start(RuntimePlatform.Android);
		PlayerPrefs.SetInt("showDebugInfo", 1);
		Play.Find<GameOptions>().LoadOptions();
		Play.Do("wait 1");
		BannerView banner = BannerView.last;
		Assert.True(banner.loaded);
		Assert.False(banner.shown);
		Assert.True(InterstitialAd.last.IsLoaded());
		Play.Do("click WorldBtn1", "wait 0.5");
		Assert.True(banner.shown);
		Assert.Contains("no active button", Play.Do("click LeaderboardBtn"));

		StartTrack(2);
		Play.Do("wait 3");
		Assert.False(banner.shown);
		Play.Do("tap 1088 580");
		Assert.True(banner.shown);
		Play.Do("click PauseResumeBtn", "wait 0.5");
		Assert.False(banner.shown);
		StepUntil(() => Game.IsRaceStage(RaceStage.FAILED));
		Assert.True(banner.shown);

		// Less than two minutes since the track started: no interstitial yet.
		InterstitialAd ad = InterstitialAd.last;
		Play.Do("click FailRetryBtn");
		Assert.False(banner.shown);
		Assert.False(ad.shown);

		Play.Do("wait 120", "click FailRetryBtn", "wait 1");
		Assert.True(ad.shown);
		Assert.True(Game.IsRaceStage(RaceStage.COUNTDOWN));
		Near(0.25f * FullMusic, Music.volume);
		Assert.Matches("TimeTilAd : 11[89]", Play.Do("show"));
		Play.Do("wait 3");
		Assert.True(ad.closed);
		Assert.NotSame(ad, InterstitialAd.last);
		Assert.True(InterstitialAd.last.IsLoaded());
		Near(FullMusic, Music.volume);

		// Owning the hat pack switches the ads off.
		Play.Find<Store>().UnlockPurchase((int)Store.ePurchase.HAT_PACK_1);
		Assert.True(banner.destroyed);
		Assert.True(InterstitialAd.last.destroyed);
		Play.Do("tap 1088 580");
		Assert.Same(banner, BannerView.last);
		Assert.False(bcAds.IsBannerShowing());
	}

	[Fact]
	public void AnInterstitialShowsOnlyOnceItsTimeHasComeAndStartsTheNextWait()
	{
		Load("W1T2", RuntimePlatform.Android);
		bcAds ads = Play.Find<bcAds>();
		// Started here without the menu, no wait was set: the first one shows at once.
		Assert.True(ads.IsInterstitialActive());
		Play.Do("wait 3.1");
		Assert.False(ads.IsInterstitialActive());

		ads.SetTimeToNextInterstitial(10f);
		Play.Do("wait 9.9");
		ads.ShowInterstitial(null, null);
		Assert.False(ads.IsInterstitialActive());
		Play.Do("wait 0.2");
		int closed = 0;
		ads.ShowInterstitial(null, () => closed++);
		Assert.True(ads.IsInterstitialActive());
		Assert.InRange(ads.GetTimeTilNextInterstitial(), ads.minTimeInterstitial - 0.01f, ads.minTimeInterstitial);
		// It closes, and the next one fails to load: the closed callback runs once.
		InterstitialAd.failLoads = true;
		try
		{
			Play.Do("wait 3.1");
		}
		finally
		{
			InterstitialAd.failLoads = false;
		}
		Assert.Equal(1, closed);
		ads.ShowInterstitial(null, null);
		Assert.False(ads.IsInterstitialActive());
	}

	// ---- Game Center ----

	[Fact]
	public void GameCenterSignsInReportsAchievementsOnceAndTimesAndShowsItsScreens()
	{
		Start(RuntimePlatform.IPhonePlayer);
		Play.Do("wait 1");
		Assert.True(Social.localUser.authenticated);

		Play.Do("click WorldBtn1", "wait 0.5");
		StartTrack(2);
		RunTo(PitLeft - 1f);
		Play.Do("tap 1018 120");
		RunTo(22f);
		Play.Do("tap 118 120");
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		string[] reported = Social.achievements.Select(a => a.id + " " + a.percentCompleted).ToArray();
		Assert.Equal(new[] { "firstPickup 100", "firstSub10 100", "firstStar 100" }, reported);
		Assert.Equal("W1T2 809", Social.scores[0].leaderboardID + " " + Social.scores[0].value);

		// A slower second run earns the sub-10 achievement again: only its time is reported.
		string log = Logged("click EndRetryBtn", "wait 1");
		RunTo(PitLeft - 1f);
		log += Logged("tap 1018 120", "wait 6");
		Assert.True(Game.IsRaceStage(RaceStage.FINISHED));
		Assert.Contains("Score reported", log);
		Assert.DoesNotContain("achievement progress", log);
		Assert.Equal(2, Social.scores.Count);

		Assert.Contains("Game Center leaderboard W1T2: 2", Logged("click EndHomeBtn", "wait 1", "click LeaderboardBtn"));
		log = Logged("click Back", "click ProfileBtn", "click AchievementsBtn", "click GameCenterBtn");
		Assert.Contains("Game Center achievements: 3", log);
		Assert.Contains("Game Center achievement firstStar 100%", log);
	}

	// ---- music and sound ----

	[Fact]
	public void MusicFadesInDucksAtTheEndOfARaceAndFollowsTheVolumeOptions()
	{
		Start();
		Play.Do("wait 1", "click WorldBtn1", "wait 0.5");
		Assert.Equal("Menu Music", Music.clip.name);
		Assert.True(Music.isPlaying);
		StartTrack(2);
		Assert.Equal("Music W1", Music.clip.name);
		Assert.True(Music.isPlaying);
		Assert.InRange(Music.volume, 0f, 0.01f);
		Play.Do("wait 2");
		Near(FullMusic, Music.volume);

		StepUntil(() => Game.IsRaceStage(RaceStage.FAILED));
		Play.Do("wait 0.5");
		Near(FullMusic / 2, Music.volume);
		Play.Do("click FailRetryBtn", "wait 0.6");
		Near(FullMusic, Music.volume);

		// The in-race options: music to full, sound to half.
		Play.Do("tap 1088 580", "click PauseOptionsBtn", "set MusicSlider 5", "set SoundSlider 2.5");
		Near(FullMusic / 0.6f, Music.volume);
		Assert.Equal(0.5f, Play.Find<bcSound>().GetComponent<AudioSource>().volume);
		Play.Do("click OptionsBackBtn", "click PauseResumeBtn");
		RunTo(PitLeft - 1f);
		Play.Do("key w");
		AudioSource jump = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().First(s => s.clip != null && s.clip.name == "BinturongJump");
		Assert.Equal(0.5f, jump.volume);

		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		Play.Do("wait 0.5");
		Near(FullMusic / 0.6f / 2f, Music.volume);

		// Home again: the menu's music, no longer ducked.
		Play.Do("click EndHomeBtn", "wait 3");
		Assert.Equal("Menu Music", Music.clip.name);
		Near(FullMusic / 0.6f, Music.volume);
	}

	[Fact]
	public void EachMusicFadeMovesToItsTargetAtItsSpeedAndTheLongFadeInIsNotCutShort()
	{
		Load("W1T2");
		GameOptions options = Play.Find<GameOptions>();
		Play.Do("wait 2", "tap 1088 580");
		options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC);
		Play.Do("wait 0.1");
		Near(FullMusic * 0.7f, Music.volume);
		Play.Do("wait 0.2");
		Near(FullMusic * 0.5f, Music.volume);
		options.StartMusicFade(GameOptions.MusicFade.DUCK_MUSIC_AD);
		Play.Do("wait 0.5");
		Near(FullMusic * 0.25f, Music.volume);
		options.StartMusicFade(GameOptions.MusicFade.FADE_OUT);
		Play.Do("wait 0.5");
		Near(0f, Music.volume);

		options.StartMusicFade(GameOptions.MusicFade.FADE_IN_LONG);
		Play.Do("wait 0.5");
		options.StartMusicFade(GameOptions.MusicFade.FADE_IN);
		Play.Do("wait 0.5");
		Near(FullMusic * 0.6f, Music.volume);
		Play.Do("wait 1");
		Near(FullMusic, Music.volume);
	}

	[Fact]
	public void SoundsFarFromTheCameraAreCutAndTheEightSourcesAreUsedInTurn()
	{
		Load("W1T2");
		AudioSource[] pool = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>()
			.Where(s => s.gameObject.name.StartsWith("AudioPool")).ToArray();
		Assert.Equal(8, pool.Length);
		Vector3 cam = Camera.main.transform.position;
		Game.PlaySoundAtPos(Game.goldSnd, cam + new Vector3(14.1f, 0f, 0f));
		Game.PlaySoundAtPos(Game.goldSnd, cam + new Vector3(0f, -14.1f, 0f));
		Assert.DoesNotContain(pool, s => s.clip == Game.goldSnd);

		for (int i = 0; i < 9; i++)
		{
			Game.PlaySoundAtPos(Game.goldSnd, cam + new Vector3(i, 0f, 0f));
		}
		int[] offsets = pool.Where(s => s.clip == Game.goldSnd && s.isPlaying)
			.Select(s => (int)Math.Round(s.transform.position.x - cam.x)).OrderBy(x => x).ToArray();
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, offsets);
	}

	// ---- developer keys ----

	[Fact]
	public void DeveloperKeysShowDebugInfoTakeScreenshotsReplayAndClearTheTrack()
	{
		Load("W1T1");
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS));
		Assert.Matches(@"InfoText: Vel : .*onGround.* \| FPS : \d+ .*TimeTilAd : \d+", Play.Do("key d", "show"));
		Assert.DoesNotContain("InfoText", Play.Do("key d", "show"));

		string log = Logged("key 2", "key 3", "key 4", "key t");
		string[] shots = Regex.Matches(log, "Screenshot saved to (.*)").Select(m => m.Groups[1].Value.Trim()).ToArray();
		Assert.Equal(4, shots.Length);
		Assert.All(shots, file => Assert.Equal("PNG", Encoding.ASCII.GetString(File.ReadAllBytes(file), 1, 3)));
		Assert.Equal(-1, Camera.main.cullingMask);
		Assert.Contains("Textures loaded: ", log);

		RunTo(PitLeft - 1f);
		Play.Do("key w");
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		HighScores scores = Play.Find<HighScores>();
		Assert.True(scores.GetBestTimeForCurrentTrack() > 0f);
		Play.Do("key p");
		Assert.True(Game.isReplay);
		Play.Do("key c");
		Assert.False(scores.GetBestTimeForCurrentTrack() > 0f);
		Assert.False(Game.HavePickup());
		Assert.False(Play.Find<GameOptions>().seenTutorial);
	}

	// ---- level props ----

	[Fact]
	public void LevelPropsSwayWanderFollowSquashPlayAndScrollAlongTheRun()
	{
		Load("W1T2");
		Transform bush = Play.Find<Foliage>().transform;
		Transform butterfly = Play.Find<Creature>().transform;
		float[] angles = new float[60];
		float[] wander = new float[60];
		for (int i = 0; i < angles.Length; i++)
		{
			EngineHost.Step();
			float z = bush.localEulerAngles.z;
			angles[i] = z > 180f ? z - 360f : z;
			wander[i] = butterfly.localPosition.x;
			// Its box, plus the flicker and one frame's step past the edge.
			Assert.InRange(butterfly.localPosition.x, 10f - 1.07f, 10f + 1.07f);
			Assert.InRange(butterfly.localPosition.y, 2.5f - 0.57f, 2.5f + 0.57f);
		}
		Assert.True(angles.Max() - angles.Min() > 2f);
		Assert.All(angles, a => Assert.InRange(a, -50f / Mathf.PI, 50f / Mathf.PI));
		Assert.True(wander.Max() - wander.Min() > 0.2f);

		AudioSource birds = Play.Find<bcSound>().GetComponent<AudioSource>();
		StepUntil(() => Game.GetCourseTime() >= 1.95f);
		Assert.False(birds.isPlaying);
		Play.Do("wait 0.1");
		Assert.True(birds.isPlaying);

		RunTo(8f);
		Transform hills = Play.Find<ParallaxLayer>().transform;
		Vector3 cam = Camera.main.transform.position;
		Assert.Equal(cam.x * 0.7f, hills.position.x, 3);
		Assert.Equal(cam.y * 0.2f, hills.position.y, 3);
		SpriteRenderer shadow = UnityEngine.Object.FindObjectsOfType(typeof(SpriteRenderer)).Cast<SpriteRenderer>()
			.Where(s => s.sprite != null && s.sprite.name == "DropShadow")
			.OrderBy(s => Math.Abs(s.transform.position.x - Runner.GetCenterPos().x)).First();
		Assert.Equal(Runner.GetCenterPos().x - 0.05f, shadow.transform.position.x, 3);
		Assert.Equal(-0.03f, shadow.transform.position.y, 3);

		// The trigger before the bump set the waterfall scrolling and lit the clouds.
		Material water = Play.Find<QuadExtras>().renderer.material;
		Vector4 scroll = (Vector4)water.properties["_TexScrollStart"];
		Assert.True(scroll.x < 0f);
		Play.Do("wait 0.2");
		Assert.True(((Vector4)water.properties["_TexScrollStart"]).x < scroll.x);
		Assert.Equal("CloudsLit", Play.Find<SpriteExtras>().GetComponent<SpriteRenderer>().sprite.name);

		// A jump over the pit, then one after the boost that lands on the moving platform's
		// springboard.
		RunTo(PitLeft - 1f);
		Play.Do("key w");
		RunTo(24.5f);
		Play.Do("key w");
		Transform spring = Play.Find<bcContactAction>().transform;
		float squashed = 1f;
		while (Runner.GetCenterPos().x < 41.5f)
		{
			EngineHost.Step();
			squashed = Math.Min(squashed, spring.localScale.x);
		}
		Assert.True(squashed < 1f);
		Play.Do("wait 0.5");
		Assert.Equal(Vector3.one, spring.localScale);

		// The last stretch morphs and waves under the runner and draws its line.
		LevelCurve wave = UnityEngine.Object.FindObjectsOfType(typeof(LevelCurve)).Cast<LevelCurve>().First(c => c.name == "Wave Curve");
		LineRenderer line = wave.GetComponent<LineRenderer>();
		float surface = wave.GetWorldPosY(Runner.GetCenterPos().x);
		float lineY = line.positions[200].y;
		Play.Do("wait 0.3");
		Assert.NotEqual(surface, wave.GetWorldPosY(Runner.GetCenterPos().x));
		Assert.NotEqual(lineY, line.positions[200].y);
		Assert.InRange(Runner.GetCenterPos().y - wave.GetWorldPosY(Runner.GetCenterPos().x), 0f, 0.6f);

		// Generate Mesh again keeps the one line; a new point count frees the mesh it replaces.
		wave.GenerateMesh();
		Assert.Single(wave.GetComponents<LineRenderer>());
		MeshFilter filter = wave.GetComponent<MeshFilter>();
		Mesh first = filter.sharedMesh;
		wave.optimizeCurve = true;
		StepUntil(() => !ReferenceEquals(filter.sharedMesh, first));
		EngineHost.Step();
		Assert.True(first == null);
	}

	[Fact]
	public void ResetRestartsParticlesAndTriggeredPropsAndADeathDropsTheHat()
	{
		Load("W1T2");
		CharacterCustomization custom = Play.Find<CharacterCustomization>();
		custom.AwardHatFromSpecialEvent(UnlockType.FACEBOOK_CONNECT);
		Play.Find<GameOptions>().SetCharHat(8);
		ParticleSystem dust = Play.Find<ParticleExtras>().particleSystem;
		Assert.True(dust.isPlaying);
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS));
		Play.Do("key r");
		SpriteRenderer worn = Runner.transform.FindChild("hatTest").GetComponent<SpriteRenderer>();
		Assert.True(worn.enabled);

		RunTo(PitLeft);
		StepUntil(() => Runner.GetState().isDead);
		FXSprite hat = Play.Find<FXSprite>();
		Assert.Same(worn.sprite, hat.GetComponent<SpriteRenderer>().sprite);
		float y = hat.transform.position.y;
		Play.Do("wait 3");
		Assert.True(hat.transform.position.y < y - 5f);
		Assert.False(worn.enabled);

		// The run lit the clouds and set the waterfall scrolling; a retry puts both back, restarts
		// the dust and, set so, removes it.
		StepUntil(() => Game.IsRaceStage(RaceStage.FAILED));
		dust.Stop();
		Play.Find<ParticleExtras>().destroyOnLevelReset = true;
		Play.Do("click FailRetryBtn");
		Assert.True(dust.isPlaying);
		Assert.Equal("Clouds", Play.Find<SpriteExtras>().GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(Vector4.zero, Play.Find<QuadExtras>().renderer.material.properties["_TexScrollStart"]);
		Assert.Null(Play.Find<ParticleExtras>());
	}
}
