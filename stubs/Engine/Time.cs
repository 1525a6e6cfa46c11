// Plain stand-in of the Unity engine: game time, stepped by the host's frame loop.
namespace UnityEngine
{
	public static class Time
	{
		private static float levelLoadTime;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 1f / 60f;
		public static float timeScale { get; set; } = 1f;

		public static float timeSinceLevelLoad
		{
			get { return time - levelLoadTime; }
		}

		internal static void OnLevelLoaded()
		{
			levelLoadTime = time;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			levelLoadTime = 0f;
			fixedDeltaTime = 1f / 60f;
			timeScale = 1f;
		}
	}
}
