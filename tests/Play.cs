// Starts the host as the start command does, in a fresh data folder, and runs input commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	public static string DataPath { get; private set; }

	public static void Start(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Host.Start(DataPath, platform);
	}

	// Runs the commands, one a line, and returns what the last one printed.
	public static string Do(params string[] commands)
	{
		string output = string.Empty;
		foreach (string command in commands)
		{
			output = Host.Command(command);
		}
		return output;
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
	}

	public static bcGame Game
	{
		get { return Find<bcGame>(); }
	}

	public static PlayerControl Runner
	{
		get { return Game.GetPlayer(); }
	}

	// Past the loader, then straight into a track.
	public static void EnterTrack(string track)
	{
		Do("wait 1");
		EngineHost.LoadScene(track);
		EngineHost.Step();
	}

	public static void Steps(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineHost.Step();
		}
	}

	public static void StepUntil(Func<bool> done)
	{
		for (int i = 0; i < 60 * 60 && !done(); i++)
		{
			EngineHost.Step();
		}
		Assert.True(done());
	}

	public static void RunTo(float x)
	{
		StepUntil(() => Runner.GetCenterPos().x >= x);
	}
}
