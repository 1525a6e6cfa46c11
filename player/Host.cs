// The host: what the Unity player does for the game. It registers the scenes and prefabs built in
// code, starts at the Loader scene, steps frames of 1/60 s and runs the input commands.
using System;
using System.Globalization;
using System.IO;
using ScoreServerStandIn;
using UnityEngine;

public static class Host
{
	public static void Start(string dataPath, RuntimePlatform platform)
	{
		// The score-server stand-in runs once per process (again if a test stopped it, on the same
		// port). The game's fixed server URL reaches it through the standard proxy setting, which
		// HttpClient reads at the first request.
		int port = ScoreServer.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		EngineHost.Reset(dataPath, platform);
		EngineHost.RegisterScene("Loader", LoaderScene.Build);
		EngineHost.RegisterScene("MainMenu", MainMenuScene.Build);
		for (int world = 1; world <= 3; world++)
		{
			for (int track = 1; track <= 7; track++)
			{
				int w = world, t = track;
				EngineHost.RegisterScene("W" + w + "T" + t, () => TrackScene.Build(w, t));
			}
		}
		Prefabs.Register();
		EngineHost.LoadScene("Loader");
	}

	// Runs one input command and returns what it prints (empty for most).
	public static string Command(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || parts[0].StartsWith("#"))
		{
			return string.Empty;
		}
		string arg1 = parts.Length > 1 ? parts[1] : string.Empty;
		string rest = parts.Length > 2 ? parts[2] : string.Empty;
		switch (parts[0])
		{
			case "wait":
				EngineHost.Run(Number(arg1));
				return string.Empty;
			case "key":
				float hold = rest.Length > 0 ? Number(rest) : 0f;
				EngineHost.Key(KeyNamed(arg1), hold);
				EngineHost.Run(hold + 2 * EngineHost.FrameTime);
				return string.Empty;
			case "tap":
				EngineHost.Tap(Number(arg1), Number(rest));
				EngineHost.Run(3 * EngineHost.FrameTime);
				return string.Empty;
			case "swipe":
				string[] xy = rest.Split(' ');
				EngineHost.Swipe(Number(arg1), Number(xy[0]), Number(xy[1]));
				EngineHost.Run(7 * EngineHost.FrameTime);
				return string.Empty;
			case "click":
				return Then(EngineHost.Click(Rejoin(arg1, rest)), "no active button, toggle or slider named " + Rejoin(arg1, rest));
			case "type":
				return Then(EngineHost.Type(arg1, rest), "no input field named " + arg1 + " and no open keyboard");
			case "set":
				return Then(EngineHost.Set(arg1, Number(rest)), "no slider or scroll view named " + arg1);
			case "show":
				return EngineHost.Show();
			case "pause":
				EngineHost.ApplicationPause(arg1 != "off");
				return string.Empty;
			default:
				return "unknown command: " + parts[0] + "\n";
		}
	}

	private static string Rejoin(string a, string b)
	{
		return b.Length > 0 ? a + " " + b : a;
	}

	private static string Then(bool done, string failure)
	{
		EngineHost.Step();
		return done ? string.Empty : failure + "\n";
	}

	private static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	private static KeyCode KeyNamed(string name)
	{
		if (name.Length == 1 && char.IsDigit(name[0]))
		{
			name = "Alpha" + name;
		}
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}
}

public static class Program
{
	public static int Main(string[] args)
	{
		RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "racer-data");
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--platform")
			{
				platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1], true);
			}
			else if (args[i] == "--data")
			{
				dataPath = args[i + 1];
			}
		}
		Host.Start(dataPath, platform);
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit" && !EngineHost.QuitRequested)
		{
			Console.Write(Host.Command(line));
		}
		PlayerPrefs.Save();
		return 0;
	}
}
