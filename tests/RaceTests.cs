// Races on the placeholder course (player/TrackScene.cs): the race, pause, finish, death, ghosts
// and the tutorial, each with the input it takes, then the rules they rest on. Screen positions are
// those of the in-race buttons: pause (1088, 580), left control (118, 120), right control (1018,
// 120), and on the end screen Local (148, 150), Friend (288, 150), Global (428, 150).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class RaceTests
{
	// Where the course's pit begins and its finish line stands.
	const float PitStartX = 18f;
	/// <summary>
	/// Both are world x positions on the placeholder course, used with RunTo.
	/// </summary>
	const float FinishX = 48f;

	// A fresh start, then straight into a track.
	static void Load(string track, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		// Play.Start gives a new data folder; EnterTrack passes the loader and loads the scene
		// directly.
		Play.Start(platform);
		EnterTrack(track);
	}

	static Button EndButton(string name)
	{
		// First throws if no button has the name, which fails the test.
		return UnityEngine.Object.FindObjectsOfType(typeof(Button)).Cast<Button>().First(b => b.name == name);
	}

	// The input of a plain run: a jump at the pit.
	static void JumpThePit()
	{
		// RunTo steps frames until the runner's centre reaches x, so the jump goes in one unit
		// before the pit.
		RunTo(PitStartX - 1f);
		Play.Do("key w");
	}

	// The input of a star run: the jump, then a roll into the boost.
	static void StarRun()
	{
		JumpThePit();
		// The roll goes in at x = 22, after the landing, so the runner rolls into the boost.
		RunTo(22f);
		Play.Do("key s");
		// StepUntil gives up after 3600 steps, 60 s at 60 steps a second, and fails if the race
		// has not finished by then.
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
	}

	[Fact]
	public void RaceCountsDownThenRunsJumpsRollsAndIsFollowed()
	{
		Load("W1T2");
		// The countdown reads 2, then 1 a second later, and the race starts after that.
		Assert.Contains("Countdown: 2", Play.Do("show"));
		Assert.Contains("Countdown: 1", Play.Do("wait 1", "show"));
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS));

		RunTo(6f);
		// The coin lies before x = 6, on the path a runner takes with no input.
		Assert.True(Game.GotPickupThisRun());
		Assert.Contains("Pickup: [coin]", Play.Do("show"));
		// On the desktop the left control rolls and the right one stands; the 0.2 s wait outlasts
		// the 0.15 s block after a change.
		Play.Do("tap 118 120");
		Assert.True(Runner.GetIsRolling());
		Play.Do("wait 0.2", "tap 1018 120");
		Assert.False(Runner.GetIsRolling());

		JumpThePit();
		Assert.True(Runner.GetState().isJumping);
		RunTo(25f);
		// After the jump the runner passes a speed of 8 by x = 25.
		Assert.True(Runner.GetVel().x > 8f);
		Play.Do("key s");
		Assert.True(Runner.GetIsRolling());

		RunTo(38f);
		Assert.True(Runner.GetState().onGround);
		Assert.NotEqual(0f, Runner.GetState().groundVel.x);
		// At x = 38 the runner is on the ground with a nonzero ground velocity, and the camera
		// stays within -1 to 2 units of it.
		Assert.InRange(Camera.main.transform.position.x - Runner.GetCenterPos().x, -1f, 2f);
		Assert.Matches(@"TimeText: 0:0\d\.\d\d", Play.Do("show"));
	}

	[Fact]
	public void TapAndSwipesDriveTheRunnerOnAPhone()
	{
		// On Android the runner is driven by taps and swipes instead of keys.
		Load("W1T2", RuntimePlatform.Android);
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS) && !Game.isPaused);
		Play.Do("tap 118 120");
		Assert.True(Runner.GetIsRolling());

		// Two clicks of ControlsBtn from Tap : Roll, Jump reach Swipe Up / Down.
		Play.Do("tap 1088 580", "click PauseOptionsBtn", "click ControlsBtn", "click ControlsBtn");
		Assert.Contains("ControlsTxt: Swipe Up / Down", Play.Do("show"));
		Play.Do("click OptionsBackBtn", "click PauseResumeBtn", "wait 0.3");
		// A swipe of +120 stands and one of -120 rolls; the 0.3 s waits outlast the block after
		// each change.
		Play.Do("swipe 600 300 120");
		Assert.False(Runner.GetIsRolling());
		Play.Do("wait 0.3", "swipe 600 300 -120");
		Assert.True(Runner.GetIsRolling());
	}

	[Fact]
	public void PauseStopsTimeAndRetryHomeAndNextLoadWhatTheySay()
	{
		Load("W1T2");
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS));
		Play.Do("tap 1088 580");
		float pausedAt = Game.GetCourseTime();
		Assert.Contains("PausedTxt: PAUSED", Play.Do("wait 1", "show"));
		// The course time stays fixed through a second of pause.
		Assert.Equal(pausedAt, Game.GetCourseTime());
		Assert.Contains("ControlsTxt: Tap : Roll, Jump", Play.Do("click PauseOptionsBtn", "show"));
		Assert.DoesNotContain("ControlsTxt", Play.Do("click OptionsBackBtn", "show"));

		Play.Do("click PauseResumeBtn");
		// Resume does not unpause at once; after 0.5 s the race runs again and the time moves on.
		Assert.True(Game.isPaused);
		Play.Do("wait 0.5");
		Assert.False(Game.isPaused);
		Assert.True(Game.GetCourseTime() > pausedAt);

		// Escape also pauses, and Retry returns to the countdown with the runner back at x = 0.
		Play.Do("key Escape", "click PauseRetryBtn");
		Assert.True(Game.IsRaceStage(RaceStage.COUNTDOWN));
		Assert.Equal(0f, Runner.GetCenterPos().x);
		Play.Do("key Escape", "click PauseHomeBtn");
		Assert.Equal("MainMenu", Application.loadedLevelName);

		// With the tutorial marked as seen, W1T1 runs as a plain race, and its Next loads W1T2.
		Play.Find<GameOptions>().SetSeenTutorial(true);
		EngineHost.LoadScene("W1T1");
		JumpThePit();
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		Play.Do("click EndNextBtn");
		Assert.Equal("W1T2", Application.loadedLevelName);

		// W1T7 is the world's last track, so its Next goes back to the main menu.
		EngineHost.LoadScene("W1T7");
		JumpThePit();
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		Play.Do("click EndNextBtn");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void FinishShowsTimeMedalScoresAndNewBestAwardsAndUnlocksWorldTwo()
	{
		Load("W1T2");
		// Two other tracks already hold stars: with two star runs and their coins that makes the
		// 16 points and 2 coins world 2 needs.
		HighScores scores = Play.Find<HighScores>();
		// Two 7000 ms times on tracks 4 and 5 count as stars: 8 points before this test's runs.
		scores.AddScore("Ann", 7000, 1, 4, string.Empty);
		scores.AddScore("Ann", 7000, 1, 5, string.Empty);

		StarRun();
		// The star run takes 8.073 s, under the 8100 ms star limit.
		string end = Play.Do("wait 3", "show");
		Assert.Contains("LastTimeTxt: 8.073", end);
		Assert.Contains("NextMedalTxt: your best 8.073", end);
		Assert.Contains("TimesTxt: 8.073", end);
		Assert.Contains("NEW BEST", end);
		Assert.Contains("Label: PLATINUM STAR", end);
		Assert.Contains("BannerTxt: Finders Keepers", end);
		// The run's ghost is saved in the data folder under a name built from the track.
		Assert.True(File.Exists(Path.Combine(Play.DataPath, "Ghost_W1T2.gst")));
		Achievements achievements = Play.Find<Achievements>();
		Assert.True(achievements.IsUnlocked(TrophyTypes.FIRST_PICKUP));
		Assert.True(achievements.IsUnlocked(TrophyTypes.FIRST_SUB10));
		Assert.True(achievements.IsUnlocked(TrophyTypes.FIRST_PLATINUM));
		CharacterCustomization custom = Play.Find<CharacterCustomization>();
		Assert.True(custom.hatArray[custom.GetHatForTrophy(TrophyTypes.FIRST_PLATINUM)].owned);
		// After one star run there are three stars, 12 points, short of the 16 needed.
		Assert.False(scores.IsWorldUnlocked(2));

		GameOptions options = Play.Find<GameOptions>();
		// Each board button on the end screen sets defaultScoreType.
		Play.Do("tap 288 150");
		Assert.Equal(ScoreType.FRIEND, options.defaultScoreType);
		// The chosen board's button is the one made non-interactive.
		Assert.False(EndButton("FriendBtn").interactable);
		Assert.True(EndButton("LocalBtn").interactable);
		Assert.True(EndButton("GlobalBtn").interactable);
		Play.Do("tap 428 150");
		Assert.Equal(ScoreType.GLOBAL, options.defaultScoreType);
		Play.Do("tap 148 150");
		Assert.Equal(ScoreType.LOCAL, options.defaultScoreType);

		// Next loads W1T3, and its star run brings the total to four stars, 16 points, with the
		// coin counted on each run.
		Play.Do("click EndNextBtn");
		StarRun();
		Assert.True(scores.IsWorldUnlocked(2));
		Assert.True(achievements.IsUnlocked(TrophyTypes.W2_UNLOCKED));
		Assert.Equal(16, scores.GetMedalTotal(1));
	}

	[Fact]
	public void RunnerThatMissesTheJumpDiesAndCanRetry()
	{
		Load("W1T2");
		// Death comes first while the stage is still IN_PROGRESS; FAILED follows later.
		StepUntil(() => Runner.GetState().isDead);
		Assert.True(Game.IsRaceStage(RaceStage.IN_PROGRESS));
		StepUntil(() => Game.IsRaceStage(RaceStage.FAILED));
		string failed = Play.Do("show");
		Assert.Contains("FailedTxt: RACE FAILED", failed);
		Assert.Contains("MessageTxt: Mind the gap!", failed);

		Play.Do("click FailRetryBtn");
		Assert.True(Game.IsRaceStage(RaceStage.COUNTDOWN));
		// Retry returns to the countdown with the runner alive again.
		Assert.False(Runner.GetState().isDead);
	}

	[Fact]
	public void NextAttemptRacesTheSavedGhostAndReplayShowsIt()
	{
		Load("W1T2");
		// This plain run becomes the saved ghost, and the retry races against it.
		JumpThePit();
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		Play.Do("click EndRetryBtn");
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS));
		RunTo(10f);
		Ghost ghost = Game.GetGhost(0);
		Assert.True(ghost.renderer.enabled);
		// Up to x = 10 both runs had the same input, none, so the ghost and the runner are at
		// exactly the same spot.
		Assert.Equal(Runner.GetCenterPos(), ghost.GetCenterPos());

		// Key p switches to the replay, and the camera then follows the ghost.
		Play.Do("key p");
		Assert.True(Game.isReplay);
		Assert.Contains("ReplayText: REPLAY", Play.Do("wait 4", "show"));
		Assert.InRange(Camera.main.transform.position.x - ghost.GetCenterPos().x, -1f, 2f);
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		// 9.071 is the plain run's time, slower than the 8.073 of a star run.
		Assert.Contains("LastTimeTxt: 9.071", Play.Do("show"));
	}

	[Fact]
	public void TutorialPromptsEachStepAndIsMarkedSeenAtTheFinish()
	{
		Load("W1T1");
		// Without seenTutorial, W1T1 starts paused on the controls help.
		Assert.True(Game.isTutorialPaused);
		Assert.Contains("ControlsHelpTxt", Play.Do("show"));
		Play.Do("key w");
		StepUntil(() => Game.isTutorialPaused);
		Assert.Contains("TutorialHint: Mind the gap!", Play.Do("show"));
		// A wrong key acts on nothing and brings up the prompt for the right one.
		Assert.Contains("TutorialHint: Press 'w' to jump.", Play.Do("key s", "show"));
		Play.Do("key w");
		Assert.True(Runner.GetState().isJumping);
		StepUntil(() => Game.isTutorialPaused);
		Assert.Contains("TutorialHint: Roll to keep your speed. Press 's'", Play.Do("show"));
		Play.Do("key s");
		StepUntil(() => Game.isTutorialPaused);
		Assert.Contains("TutorialHint: Press 'w' to stand up again.", Play.Do("show"));
		Play.Do("key w");
		Assert.False(Runner.GetIsRolling());

		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		Assert.True(Play.Find<GameOptions>().seenTutorial);
		Assert.True(Play.Find<Achievements>().IsUnlocked(TrophyTypes.COMPLETE_TUTORIAL));
		// After the tutorial the end screen has no active Next button.
		Assert.Contains("no active button", Play.Do("click EndNextBtn"));
	}

	// ---- the rules they rest on ----

	[Fact]
	public void FinishTimeCountsOnlyThePartOfTheStepBeforeTheLine()
	{
		Load("W1T2");
		JumpThePit();
		RunTo(FinishX - 1f);
		while (!Game.IsRaceStage(RaceStage.FINISHED))
		{
			EngineHost.Step();
		}
		// GetCourseTime counts the whole last step. The expected time takes that step back and
		// adds only the part spent before the line, assuming the speed held over the step. With a
		// step of 1/60 s, a speed of 12 and 0.1 past the line, 0.1 / 0.2 = 0.5, so used is 0.0083
		// s and the time is 0.0083 s below the course time.
		float step = Time.fixedDeltaTime;
		float past = Runner.GetCenterPos().x - FinishX;
		float used = step * (1f - past / (Runner.GetVel().x * step));
		int expected = Mathf.RoundToInt((Game.GetCourseTime() - step + used) * 1000);
		Assert.True(past > 0f);
		Assert.Contains("LastTimeTxt: " + (expected / 1000f).ToString("#,0.000"), Play.Do("show"));
	}

	[Fact]
	public void MedalLimitsIncludeTheirTimeTheBestSixScoresAreKeptInOrderAndAFriendHasOneEntry()
	{
		Load("W1T2");
		HighScores scores = Play.Find<HighScores>();
		// The limits are inclusive: 8100 is still a star and 8101 drops to gold; 12000 is bronze
		// and 12001 earns nothing.
		Assert.Equal(AwardedMedals.STAR, scores.GetMedalForTime(8100));
		Assert.Equal(AwardedMedals.GOLD, scores.GetMedalForTime(8101));
		Assert.Equal(AwardedMedals.SILVER, scores.GetMedalForTime(9500));
		Assert.Equal(AwardedMedals.BRONZE, scores.GetMedalForTime(12000));
		Assert.Equal(AwardedMedals.NONE, scores.GetMedalForTime(12001));

		// Seven times go in with Bob's; only the best six are listed, so 12500 drops out.
		foreach (int time in new[] { 9900, 9000, 11000, 9400, 10500, 12500 })
		{
			scores.AddScore("Ann", time, 1, 3, string.Empty);
		}
		scores.AddScore("Bob", 8900, 1, 3, string.Empty);
		string places, times, names;
		int highlight;
		scores.GetHighscoresString(1, 3, 6, ScoreType.LOCAL, false, out places, out times, out names, out highlight, false);
		Assert.Equal("8.900\n9.000\n9.400\n9.900\n10.500\n11.000\n", times);
		// The track's medal comes from its best time, Bob's 8900.
		Assert.Equal(AwardedMedals.SILVER, scores.GetMedalOnTrack(1, 3));

		scores.AddScore("Bob", 8000, 1, 3, string.Empty);
		scores.AddScore("Bob", 9100, 1, 3, string.Empty);
		// ClearMedals followed by LoadMedals reads the medals back from the save, so the star from
		// 8000 has been written out.
		scores.ClearMedals();
		scores.LoadMedals();
		Assert.Equal(AwardedMedals.STAR, scores.GetMedalOnTrack(1, 3));

		// Cat's better time moves her entry up past Bob's.
		scores.AddScoreFriend("Ann", 5000, 1, 1, 4);
		scores.AddScoreFriend("Bob", 6000, 2, 1, 4);
		scores.AddScoreFriend("Cat", 7000, 3, 1, 4);
		scores.AddScoreFriend("Cat", 5500, 3, 1, 4);
		scores.GetHighscoresString(1, 4, 6, ScoreType.FRIEND, false, out places, out times, out names, out highlight, false);
		Assert.Equal("5.000\n5.500\n6.000", times.TrimEnd('\n'));
		Assert.Equal("Ann\nCat\nBob", names.TrimEnd('\n'));
	}

	[Fact]
	public void ABoostClampsTheSpeedItGivesAndTheNearestCurveAboveOrBelowIsFound()
	{
		Load("W1T2");
		PhysicsSystem physics = Game.physicsSystem;
		PlayerState state = Runner.GetState();
		state.vel = new Vector2(2f, 0f);
		// Starting from 2, the boost of 20 stops at the 10 passed among its limits.
		physics.OnSpeedBoost(ref state, new Vector2(20f, 0f), false, Vector2.zero, 0f, 10f, 0f, 0f, 0f, Time.fixedDeltaTime);
		Assert.Equal(10f, state.vel.x, 3);

		// Halfway through its morph, the wave curve lies under the hill it morphs towards; a point
		// just above the wave is nearer to it than to the hill.
		LevelCurve[] curves = UnityEngine.Object.FindObjectsOfType(typeof(LevelCurve)).Cast<LevelCurve>().ToArray();
		LevelCurve wave = curves.First(c => c.name == "Wave Curve");
		// The morph target is set to collide with everything so the search can find it as well.
		curves.First(c => c.name == "Morph Target").collisionFlags = CollisionFlags.ALL;
		// The wave is advanced 1.5 s into its morph before the search.
		wave.PrePlayerFixedUpdate(1.5f);
		float distance = 0f;
		Vector2 normal = Vector2.zero;
		Assert.True(physics.FindCurveBelowPos(new Vector2(46f, wave.GetWorldPosY(46f) + 0.1f), 1f, CollisionFlags.PLAYER, ref distance, ref normal));
		// A distance of 0.1 shows the search found the wave just below, not the hill.
		Assert.Equal(0.1f, distance, 3);
	}

	[Fact]
	public void ADwellTriggerFiresOnceAStayAndAMoverWithoutLoopTurnsBack()
	{
		Load("W1T2");
		Trigger trigger = UnityEngine.Object.FindObjectsOfType(typeof(Trigger)).Cast<Trigger>().First(t => t.name == "Scenery Trigger");
		// The radius, the dwell time and the sound are set so the trigger fires on this run and
		// its sound can be counted.
		trigger.circleRadius = 3f;
		trigger.timeToTrigger = 0.1f;
		trigger.triggerSnd = Game.goldSnd;
		RunTo(12f);
		// Exactly one AudioSource plays the gold sound: the trigger fired once, even though the
		// runner stayed in range.
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>(), s => s.clip == Game.goldSnd);

		// The platform goes to +0.5, then -0.5 (3 s), and is half way back 1.5 s later.
		MovingObject mover = Play.Find<MovingObject>();
		mover.loop = false;
		mover.ResetVariables();
		// 270 ticks of 1/60 s make 4.5 s, 3 s out and 1.5 s back.
		for (int i = 0; i < 270; i++)
		{
			mover.PrePlayerFixedUpdate(1f / 60f);
		}
		Assert.InRange(mover.GetPivotPosition().x, 38.7f, 38.8f);
	}

	[Fact]
	public void AnInputThatCannotActYetWaitsFiveTicksAtMost()
	{
		Load("W1T2");
		// Held from just before the start, a jump still counts.
		StepUntil(() => Game.GetCountdownTime() < 0.05f);
		Play.Do("key w 0.2");
		Assert.True(Runner.GetState().isJumping);

		// Rolling and standing are blocked for 0.15 s (8 ticks) after a change. A stand held down
		// right after a roll is dropped after five ticks; one held down five frames later waits
		// out the rest of the block and goes through.
		RunTo(6f);
		Play.Do("key s");
		Assert.True(Runner.GetIsRolling());
		// Pressed at once, W would wait the whole 8-tick block, more than the 5 it may wait, so it
		// is dropped and the runner still rolls 15 steps later.
		EngineHost.Key(KeyCode.W, 0.5f);
		Steps(15);
		Assert.True(Runner.GetIsRolling());

		Steps(30);
		Play.Do("key w", "wait 0.2", "key s");
		Assert.True(Runner.GetIsRolling());
		// Four steps in, only the rest of the block is left, so the held W waits it out and the
		// runner stands.
		Steps(4);
		EngineHost.Key(KeyCode.W, 0.5f);
		Steps(10);
		Assert.False(Runner.GetIsRolling());
	}

	[Fact]
	public void EachRetryReloadsTheBestRunIntoGhostZero()
	{
		Load("W1T2");
		JumpThePit();
		StepUntil(() => Game.IsRaceStage(RaceStage.FINISHED));
		Play.Do("click EndRetryBtn");
		Ghost ghost = Game.GetGhost(0);

		// This run rolls into the boost and beats the first, whose ghost does not roll.
		StarRun();
		// During the star run ghost 0 still replays the first run, which never rolls.
		Assert.False(ghost.GetIsRolling());
		Play.Do("click EndRetryBtn");
		JumpThePit();
		StepUntil(() => ghost.GetCenterPos().x >= 23f);
		// After the retry ghost 0 holds the faster star run, which is rolling by x = 23 after its
		// roll at 22.
		Assert.True(ghost.GetIsRolling());
	}

	[Fact]
	public void TutorialLetsOnlyThePromptedInputThrough()
	{
		Load("W1T1");
		Play.Do("key w");
		StepUntil(() => Game.IsRaceStage(RaceStage.IN_PROGRESS));
		// Once the race is under way, a jump that has not been prompted is ignored.
		Play.Do("key w");
		Assert.False(Runner.GetState().isJumping);

		StepUntil(() => Game.isTutorialPaused);
		Play.Do("key s");
		// At the prompt a wrong key is refused, and JUMP stays the only input allowed.
		Assert.Equal(InputType.JUMP, Game.levelMgr.tutorial.allowedInput);
		Play.Do("key s", "wait 1");
		Assert.True(Game.isTutorialPaused);
		Assert.False(Runner.GetIsRolling());
		Play.Do("key w");
		// The prompted key lifts the pause and acts at once: the runner jumps.
		Assert.False(Game.isTutorialPaused);
		Assert.True(Runner.GetState().isJumping);
	}
}
