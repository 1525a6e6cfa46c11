// Plain stand-in of the Unity engine, host part: what only the host calls. It registers scenes
// and prefabs, loads the first scene, steps frames, feeds input and reads the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine.UI;

[assembly: InternalsVisibleTo("Player")]
[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameTime = 1f / 60f;
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static readonly List<KeyValuePair<int, Action>> inputs = new List<KeyValuePair<int, Action>>();
		private static readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();
		private static float fixedTime;
		private static int frame;

		public static bool QuitRequested
		{
			get { return Application.quitRequested; }
		}

		// Starts a fresh engine: no objects, no scenes, time at zero, data kept in dataPath.
		public static void Reset(string dataPath, RuntimePlatform platform)
		{
			Scenes.Reset();
			Resources.Reset();
			scenes.Clear();
			inputs.Clear();
			later.Clear();
			Input.ClearFrame();
			Time.Reset();
			fixedTime = 0f;
			frame = 0;
			Application.persistentDataPath = dataPath;
			Application.platform = platform;
			Application.loadedLevelName = string.Empty;
			Application.quitRequested = false;
			Directory.CreateDirectory(dataPath);
		}

		public static void RegisterScene(string name, Action builder)
		{
			scenes[name] = builder;
		}

		public static void RegisterPrefab(string path, Func<GameObject> builder)
		{
			Resources.prefabs[path] = builder;
		}

		public static void LoadScene(string name)
		{
			Action builder;
			if (!scenes.TryGetValue(name, out builder))
			{
				throw new ArgumentException("Scene '" + name + "' is not registered.");
			}
			Scenes.LoadScene(name, builder);
		}

		internal static void Later(float seconds, Action action)
		{
			later.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
		}

		// One frame of 1/60 s.
		public static void Step()
		{
			Input.ClearFrame();
			foreach (KeyValuePair<int, Action> input in inputs.FindAll(i => i.Key <= frame))
			{
				input.Value();
			}
			inputs.RemoveAll(i => i.Key <= frame);
			frame++;

			float delta = FrameTime * Time.timeScale;
			Time.time += delta;
			Scenes.Broadcast("Start", true);
			while (Time.time - fixedTime >= Time.fixedDeltaTime - 1e-5f)
			{
				fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Scenes.Broadcast("FixedUpdate", false);
			}
			Time.deltaTime = delta;
			Scenes.Broadcast("Start", true);
			Scenes.Broadcast("Update", false);
			Scenes.StepCoroutines();
			Scenes.Broadcast("LateUpdate", false);
			foreach (KeyValuePair<float, Action> entry in later.FindAll(e => e.Key <= Time.time))
			{
				later.Remove(entry);
				entry.Value();
			}
			Scenes.RunDestroys();
			if (Scenes.pendingLoad != null && Scenes.pendingLoadFrames-- <= 0)
			{
				string name = Scenes.pendingLoad;
				AsyncOperation op = Scenes.pendingLoadOp;
				Scenes.pendingLoad = null;
				LoadScene(name);
				if (op != null)
				{
					op.isDone = true;
				}
			}
		}

		public static void Run(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int i = 0; i < frames && !QuitRequested; i++)
			{
				Step();
			}
		}

		public static void ApplicationPause(bool paused)
		{
			foreach (GameObject go in Scenes.LiveObjects())
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c.awoken)
					{
						Scenes.Call(c, "OnApplicationPause", paused);
					}
				}
			}
		}

		// ---- input, delivered from the next frame on ----

		public static void Key(KeyCode key, float holdSeconds = 0f)
		{
			int held = Math.Max(1, Mathf.RoundToInt(holdSeconds / FrameTime));
			At(0, () => Input.keysDown.Add(key));
			At(held, () => Input.keysUp.Add(key));
		}

		private static bool Phone
		{
			get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
		}

		public static void Tap(float x, float y)
		{
			Vector2 pos = new Vector2(x, y);
			if (Phone)
			{
				At(0, () => Input.touches.Add(new Touch { position = pos, phase = TouchPhase.Began }));
				At(1, () => Input.touches.Add(new Touch { position = pos, phase = TouchPhase.Ended }));
			}
			else
			{
				At(0, () => { Input.mousePosition = pos; Input.mouseDown = true; });
				At(1, () => { Input.mousePosition = pos; Input.mouseUp = true; });
			}
		}

		// A touch that starts at (x, y) and moves dy pixels up (or down) over a few frames.
		public static void Swipe(float x, float y, float dy)
		{
			const int steps = 4;
			At(0, () => Input.touches.Add(new Touch { position = new Vector2(x, y), phase = TouchPhase.Began }));
			for (int i = 1; i <= steps; i++)
			{
				Vector2 pos = new Vector2(x, y + dy * i / steps);
				At(i, () => Input.touches.Add(new Touch { position = pos, phase = TouchPhase.Moved }));
			}
			At(steps + 1, () => Input.touches.Add(new Touch { position = new Vector2(x, y + dy), phase = TouchPhase.Ended }));
		}

		private static void At(int framesFromNow, Action apply)
		{
			inputs.Add(new KeyValuePair<int, Action>(frame + framesFromNow, apply));
		}

		// By name, or by a path of names ("Ghost1/Active") that ends at the object, for objects that
		// share a name.
		private static T FindActive<T>(string name) where T : Component
		{
			foreach (Object o in Scenes.FindLive(typeof(T)))
			{
				T c = (T)o;
				if (PathMatches(c.transform, name) && (!(c is Behaviour b) || b.enabled))
				{
					return c;
				}
			}
			return null;
		}

		private static bool PathMatches(Transform t, string path)
		{
			string[] names = path.Split('/');
			for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
			{
				if (t == null || t.gameObject.name != names[i])
				{
					return false;
				}
			}
			return true;
		}

		// A click on the active, interactable button, toggle or slider of that name, as the UI
		// event system delivers it. False when there is none.
		public static bool Click(string name)
		{
			Button button = FindActive<Button>(name);
			if (button != null && button.interactable)
			{
				Deliver(() => button.onClick.Invoke());
				return true;
			}
			Toggle toggle = FindActive<Toggle>(name);
			if (toggle != null && toggle.interactable)
			{
				Deliver(() => toggle.isOn = !toggle.isOn);
				return true;
			}
			Slider slider = FindActive<Slider>(name);
			if (slider != null && slider.interactable)
			{
				Deliver(() => slider.onValueChanged.Invoke(slider.value));
				return true;
			}
			return false;
		}

		// As the event system does, an exception in a listener is logged and the program goes on.
		private static void Deliver(Action send)
		{
			try
			{
				send();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Text typed into the named input field, or into the open on-screen keyboard, which then
		// closes as done.
		public static bool Type(string name, string text)
		{
			InputField field = FindActive<InputField>(name);
			if (field != null)
			{
				field.text = text;
				return true;
			}
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.open;
			if (keyboard != null && !keyboard.done)
			{
				keyboard.text = text;
				keyboard.done = true;
				return true;
			}
			return false;
		}

		// A slider's value, or a scroll view's horizontal position, as a drag would leave it.
		public static bool Set(string name, float value)
		{
			Slider slider = FindActive<Slider>(name);
			if (slider != null)
			{
				Deliver(() => slider.value = value);
				return true;
			}
			ScrollRect scroll = FindActive<ScrollRect>(name);
			if (scroll != null)
			{
				scroll.horizontalNormalizedPosition = value;
				return true;
			}
			return false;
		}

		// The scene name, then every active text on screen (texts, input fields' text, rendered text
		// meshes) and every active toggle's state and slider's value, one a line, in hierarchy order.
		public static string Show()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("[" + Application.loadedLevelName + "]");
			foreach (GameObject go in Scenes.LiveObjects())
			{
				if (go.transform.parent == null)
				{
					ShowTexts(go.transform, sb);
				}
			}
			return sb.ToString();
		}

		private static void ShowTexts(Transform t, StringBuilder sb)
		{
			if (!t.gameObject.activeSelf)
			{
				return;
			}
			Text text = t.GetComponent<Text>();
			if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
			{
				sb.AppendLine(t.gameObject.name + ": " + text.text.Replace("\n", " | "));
			}
			InputField field = t.GetComponent<InputField>();
			if (field != null && field.enabled && !string.IsNullOrEmpty(field.text))
			{
				sb.AppendLine(t.gameObject.name + ": " + field.text);
			}
			TextMesh mesh = t.GetComponent<TextMesh>();
			MeshRenderer meshRenderer = t.GetComponent<MeshRenderer>();
			if (mesh != null && !string.IsNullOrEmpty(mesh.text) && (meshRenderer == null || meshRenderer.enabled))
			{
				sb.AppendLine(t.gameObject.name + ": " + mesh.text.Replace("\n", " | "));
			}
			Toggle toggle = t.GetComponent<Toggle>();
			if (toggle != null && toggle.enabled)
			{
				sb.AppendLine(t.gameObject.name + ": " + (toggle.isOn ? "on" : "off"));
			}
			Slider slider = t.GetComponent<Slider>();
			if (slider != null && slider.enabled)
			{
				sb.AppendLine(t.gameObject.name + ": " + slider.value.ToString(CultureInfo.InvariantCulture));
			}
			foreach (Transform child in t.children.ToArray())
			{
				ShowTexts(child, sb);
			}
		}
	}
}
