// Name entry, global scores, rival ghosts and adding a rival by code, driven through the host's
// scenes with the clicks a user makes, then the parsing rules they rest on. The score-server
// stand-in that Host.Start starts keeps its data for the whole test process, so each device has an
// id of its own and each race its own track.
using System;
using ScoreServerStandIn;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	// The input of a star run from the track select screen: the jump at the pit, then a roll into
	// the boost, then the finish (8.079 s).
	private static readonly string[] StarRun = { "wait 6.7", "key w", "wait 1", "key s", "wait 5.5" };

	private static void Race(string card)
	{
		Play.Do("click " + card);
		Play.Do(StarRun);
	}

	[Fact]
	public void NameEntryOnFirstPlaySavesTheNameAndShowsTheRivalCodeTheServerAnswered()
	{
		GameOptions options = StartWithNewDevice();
		Assert.Contains("EnterNameTitle: Enter your name", Play.Do("click WorldBtn1", "wait 0.5", "show"));
		Play.Do("click NameOkBtn", "wait 0.5");
		Assert.Equal(GameOptions.defaultName, PlayerPrefs.GetString("playerName"));
		Assert.True(bcUtil.IdFromRivalCode(options.playerRivalCode) > 0);

		string profile = Play.Do("click Back", "wait 1", "click ProfileBtn", "show");
		Assert.Contains("NameField: Binturong", profile);
		Assert.Contains("RivalCodeTxt: Your rival code is : <size=30>" + options.playerRivalCode + "</size>", profile);
	}

	[Fact]
	public void FinishedRunIsPlacedOnTheGlobalBoardRankedAndItsMedalReported()
	{
		// W2T3 is this test's track on the stand-in: Bob holds it at 7.9 s.
		StartWithNewDevice();
		Play.Find<HighScores>().AddScore("Bob", 7900, 2, 3, string.Empty);
		Play.Do("wait 1");

		StartWithNewDevice();
		Play.Find<HighScores>().UnlockAllWorlds();
		string annData = Play.DataPath;
		Play.Do("click WorldBtn2", "wait 0.5", "type NameInput Ann", "click NameOkBtn");
		Race("T_3");
		string end = Play.Do("tap 428 150", "show");
		Assert.Contains("PlacesTxt: 1. | 2. | \n", end);
		Assert.Contains("TimesTxt: 7.900 | 8.079 | \n", end);
		Assert.Contains("NamesTxt: Bob | Ann | \n", end);
		Assert.Equal(4, PlayerPrefs.GetInt("AckedMedalCount"));
		Assert.Contains("TrackTimeTxt: 8.079 | Rank 2 (top 50%)", Play.Do("click EndHomeBtn", "wait 2", "show"));

		ScoreServer.Stop();
		try
		{
			Race("T_3");
			end = Play.Do("show");
			Assert.Contains("TimesTxt:  | (Server", end);
			Assert.Contains("NamesTxt:  | Unreachable)", end);
		}
		finally
		{
			ScoreServer.Start();
		}

		// Cat beats Ann's time; a day later Ann opens the world again and getPlace ranks her third.
		StartWithNewDevice();
		Play.Find<HighScores>().AddScore("Cat", 8000, 2, 3, string.Empty);
		Play.Do("wait 1");
		Host.Start(annData, RuntimePlatform.LinuxPlayer);
		Play.Do("wait 1");
		Play.Find<RivalSys>().lastRankUpdateTime[2] = 0;
		Play.Do("click WorldBtn2", "wait 0.5", "set TrackScroll 0.3333");
		Assert.Contains("TrackTimeTxt: 8.079 | Rank 3 (bottom 34%)", Play.Do("show"));
	}

	[Fact]
	public void RivalAddedByCodeHasItsGhostsListedRacedAndReplayedUntilCleared()
	{
		// Bob races W1T6 (this test's track on the stand-in): his run and its ghost go to the server.
		GameOptions bob = StartWithNewDevice();
		bob.SetSeenTutorial(true);
		Play.Do("click WorldBtn1", "wait 0.5", "type NameInput Bob", "click NameOkBtn");
		Race("T_6");
		string bobCode = bob.playerRivalCode;

		StartWithNewDevice().SetSeenTutorial(true);
		Play.Do("click ProfileBtn", "click AddRivalBtn", "type keyboard " + bobCode, "wait 0.5");
		Assert.Contains("RivalName0: Bob", Play.Do("show"));
		Play.Do("click DialogCloseBtn", "click Back", "wait 1", "click WorldBtn1", "wait 0.5", "type NameInput Ann", "click NameOkBtn");
		string select = Play.Do("wait 0.5", "set TrackScroll 0.8333", "show");
		Assert.Contains("Name: Bob\nTime: 8.079 | \nActive: on\nReplay0: Replay", select);
		RivalSys rivals = Play.Find<RivalSys>();
		int bobId = bcUtil.IdFromRivalCode(bobCode);
		Play.Do("click Ghost0/Active");
		Assert.False(rivals.GetShowGhost(bobId));
		Play.Do("click Ghost0/Active");
		Assert.True(rivals.GetShowGhost(bobId));

		// The race runs Bob's ghost: it rolls into the boost as his run did.
		Play.Do("click T_6", "wait 8.5");
		Ghost ghost = Play.Find<bcGame>().GetGhost(1);
		Assert.True(ghost.renderer.enabled);
		Assert.True(ghost.GetIsRolling());
		Assert.Contains("Character Label: Bob", Play.Do("show"));

		Play.Do("key q", "click PauseHomeBtn", "wait 2", "click Replay0", "wait 1");
		Assert.True(Play.Find<bcGame>().IsReplayGhost(1));
		Assert.Contains("ReplayText: REPLAY", Play.Do("show"));

		Play.Do("key q", "click PauseHomeBtn", "wait 2", "click Back", "wait 1", "click ProfileBtn", "click ClearRival0");
		Assert.DoesNotContain("RivalName0", Play.Do("show"));
		Assert.DoesNotContain("Name: Bob", Play.Do("click Back", "wait 1", "click WorldBtn1", "wait 0.5", "set TrackScroll 0.8333", "show"));
	}

	[Fact]
	public void RivalCodeMustBeKnownNewAndFitAnEmptySlot()
	{
		// Four players known to the stand-in, each with the code its setName answered.
		GameOptions options = StartWithNewDevice();
		string[] codes = new string[4];
		for (int i = 0; i < codes.Length; i++)
		{
			options.deviceHash = Guid.NewGuid().ToString("N");
			options.UpdateOnlineProfile("Rival" + i, options.characterCustom);
			Play.Do("wait 0.5");
			codes[i] = options.playerRivalCode;
		}
		string AddRival(string code) => Play.Do("click DialogCloseBtn", "click AddRivalBtn", "type keyboard " + code, "wait 0.5", "show");

		Play.Do("click ProfileBtn");
		Assert.Contains("GenericMessage: Invalid Rival Code : " + bcUtil.RivalCodeFromId(999999), AddRival(bcUtil.RivalCodeFromId(999999)));
		Assert.Contains("GenericMessage: Rival0 has been added as a rival.", AddRival(codes[0]));
		Assert.Contains("GenericMessage: The rival Rival0 is already on your list.", AddRival(codes[0]));
		AddRival(codes[1]);
		Assert.Contains("RivalName2: Rival2", AddRival(codes[2]));
		Assert.Contains("GenericMessage: No empty rival slots.", AddRival(codes[3]));
	}

	// ---- the parsing rules ----

	[Fact]
	public void NumberedIntPropTakesOneDigitInsideTheBounds()
	{
		int num = -1, val = -1;
		Assert.True(OnlineDB.GetPropNumberedInt("TIME5=83456", "TIME", ref num, ref val, 0, 6));
		Assert.Equal(5, num);
		Assert.Equal(83456, val);

		// The upper bound is exclusive: slot 6 of a six-slot board and slot 3 of three rivals are out.
		Assert.False(OnlineDB.GetPropNumberedInt("TIME6=1", "TIME", ref num, ref val, 0, 6));
		Assert.False(OnlineDB.GetPropNumberedInt("ID3=7", "ID", ref num, ref val, 0, RivalSys.MAX_ONLINE_GHOSTS));
		Assert.False(OnlineDB.GetPropNumberedInt("TIME=1", "TIME", ref num, ref val, 0, 6));
		Assert.False(OnlineDB.GetPropNumberedInt("POS2=x", "POS", ref num, ref val, 0, 6));
	}

	[Fact]
	public void NumberedStringPropKeepsEverythingAfterTheFirstEquals()
	{
		int num = -1;
		string name = string.Empty;
		Assert.True(OnlineDB.GetPropNumberedString("NAME0=Ann=B", "NAME", ref num, ref name, 0, 6));
		Assert.Equal(0, num);
		Assert.Equal("Ann=B", name);

		Assert.False(OnlineDB.GetPropNumberedString("NAME6=Bob", "NAME", ref num, ref name, 0, 6));
		Assert.False(OnlineDB.GetPropNumberedString("NUMSCORES=4", "NAME", ref num, ref name, 0, 6));
		Assert.Equal("Ann=B", name);
	}

	[Fact]
	public void SuccessMustBeSetAndNonZero()
	{
		Assert.False(OnlineDB.IsSuccessVarSet(new[] { "PID=12", "NAME=Ann" }));
		Assert.False(OnlineDB.IsSuccessVarSet("".Split('&')));
		Assert.False(OnlineDB.IsSuccessVarSet(new[] { "SUCCESS=0", "PID=12" }));
		Assert.True(OnlineDB.IsSuccessVarSet(new[] { "NAME=Ann", "SUCCESS=1" }));
	}

	[Fact]
	public void AcknowledgedTimeAndRankFollowTheServersAddTime()
	{
		StartWithNewDevice();
		HighScores scores = Play.Find<HighScores>();
		// W3T6 is this test's own track on the stand-in, so this device is alone on it.
		int trackIdx = 2 * 7 + 5;
		HighScores.ScoreRank Rank() => scores.GetScorelist(ScoreType.GLOBAL).trackRank[trackIdx];

		// The first answer is taken: nothing was acknowledged yet.
		scores.AddScore("Tester", 50000, 3, 6, "0A");
		Play.Do("wait 1");
		Assert.Equal(50000, PlayerPrefs.GetInt("Ack_time_3.6."));
		Assert.Equal(1, Rank().rank);
		Assert.Equal(1, Rank().totalPlayers);

		// A faster run goes out and its ADDTIME replaces the acknowledged time.
		scores.AddScore("Tester", 45000, 3, 6, "0B");
		Play.Do("wait 1");
		Assert.Equal(45000, PlayerPrefs.GetInt("Ack_time_3.6."));

		// getPlace: a rank whose ADDTIME is slower than the acknowledged time is not taken ...
		AcknowledgeLocally(scores, 40000);
		scores.UpdateTrackRank(3);
		Play.Do("wait 1");
		Assert.Equal(0, Rank().rank);

		// ... and one at least as good is.
		AcknowledgeLocally(scores, 45000);
		scores.UpdateTrackRank(3);
		Play.Do("wait 1");
		Assert.Equal(1, Rank().rank);
		Assert.Equal(1, Rank().totalPlayers);
	}

	// A fresh start, on the main menu, as a device of its own.
	private static GameOptions StartWithNewDevice()
	{
		MenuTests.StartFresh();
		Play.Do("wait 1");
		GameOptions options = Play.Find<GameOptions>();
		options.deviceHash = Guid.NewGuid().ToString("N");
		return options;
	}

	// The saved acknowledgement for W3T6, as an earlier answer would have left it, with no rank.
	private static void AcknowledgeLocally(HighScores scores, int timeMs)
	{
		PlayerPrefs.SetInt("Ack_time_3.6.", timeMs);
		PlayerPrefs.SetInt("Ack_rank_3.6.", 0);
		PlayerPrefs.SetInt("Ack_total_3.6.", 0);
		scores.LoadBestAcked();
	}
}
