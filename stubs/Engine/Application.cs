// Plain stand-in of the Unity engine: the application, its platform, data folder and scene loads.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WP8Player = 20,
	}

	public static class Application
	{
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
		public static string loadedLevelName { get; internal set; } = string.Empty;
		public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "game-data");
		public static int targetFrameRate { get; set; } = -1;
		internal static bool quitRequested;

		// Frames a background load takes to read the scene, while the current scene keeps running.
		internal const int asyncLoadFrames = 30;

		public static void LoadLevel(string name)
		{
			Scenes.pendingLoad = name;
			Scenes.pendingLoadOp = null;
			Scenes.pendingLoadFrames = 0;
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			LoadLevel(name);
			Scenes.pendingLoadOp = new AsyncOperation();
			Scenes.pendingLoadFrames = asyncLoadFrames;
			return Scenes.pendingLoadOp;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		// Without a renderer the shot is a blank image of the screen's size, written as a PNG.
		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
			File.WriteAllBytes(path, BlankPng.Make(Screen.width * Math.Max(1, superSize), Screen.height * Math.Max(1, superSize)));
		}
	}
}
