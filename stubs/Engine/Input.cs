// Plain stand-in of the Unity engine: keyboard, mouse and touch input, answered from what the
// host fed for the current frame, and the on-screen keyboard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Space = 32,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		C = 99,
		D = 100,
		N = 110,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		W = 119,
		Escape = 27,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		// The project's input settings: each button and the keys that press it.
		private static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
		{
			{ "Jump", new[] { KeyCode.W, KeyCode.Space } },
			{ "Roll", new[] { KeyCode.S } },
			{ "Quit", new[] { KeyCode.Q } },
			{ "RetryTrack", new[] { KeyCode.R } },
			{ "NextTrack", new[] { KeyCode.N } },
		};

		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		internal static bool mouseDown;
		internal static bool mouseUp;
		internal static readonly List<Touch> touches = new List<Touch>();

		public static Vector3 mousePosition { get; internal set; }

		public static int touchCount
		{
			get { return touches.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return Array.Exists(Keys(buttonName), k => keysDown.Contains(k));
		}

		public static bool GetButtonUp(string buttonName)
		{
			return Array.Exists(Keys(buttonName), k => keysUp.Contains(k));
		}

		private static KeyCode[] Keys(string buttonName)
		{
			KeyCode[] keys;
			if (!buttons.TryGetValue(buttonName, out keys))
			{
				throw new ArgumentException("Input Button " + buttonName + " is not setup.");
			}
			return keys;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && mouseUp;
		}

		internal static void ClearFrame()
		{
			keysDown.Clear();
			keysUp.Clear();
			mouseDown = false;
			mouseUp = false;
			touches.Clear();
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default,
	}

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard open;

		public static bool hideInput { get; set; }

		public string text { get; set; }
		public bool done { get; internal set; }
		public bool wasCanceled { get; internal set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			open = new TouchScreenKeyboard { text = text };
			return open;
		}
	}
}
