// The online code's parsing rules, and round trips through the game's own code to the score-server
// stand-in that Host.Start starts. Each round trip uses a device id of its own, since the stand-in
// keeps its data for the whole test process.
using System;
using ScoreServerStandIn;
using UnityEngine;
using Xunit;

public class OnlineTests
{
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
	public void SetNameReachesTheServerAndSetsTheRivalCode()
	{
		GameOptions options = StartWithNewDevice();
		Assert.Equal(string.Empty, options.playerRivalCode);

		options.UpdateOnlineProfile("Tester", options.characterCustom);
		Play.Do("wait 1");

		Assert.NotEqual(string.Empty, options.playerRivalCode);
		Assert.True(bcUtil.IdFromRivalCode(options.playerRivalCode) > 0);
		Assert.Equal(options.playerRivalCode, PlayerPrefs.GetString("rivalCode"));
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

	[Fact]
	public void BoardShowsUnreachableWhenTheServerIsDown()
	{
		StartWithNewDevice();
		HighScores scores = Play.Find<HighScores>();
		ScoreServer.Stop();
		try
		{
			scores.AddScore("Tester", 50000, 2, 4, "0A");
			Play.Do("wait 1");
			string place, time, name;
			int highlight;
			Assert.False(scores.GetHighscoresString(2, 4, 6, ScoreType.GLOBAL, false, out place, out time, out name, out highlight, false));
			Assert.Equal("\n(Server", time);
			Assert.Equal("\nUnreachable)", name);
		}
		finally
		{
			ScoreServer.Start();
		}
	}

	private static GameOptions StartWithNewDevice()
	{
		Play.Start();
		Play.Do("wait 2");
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
