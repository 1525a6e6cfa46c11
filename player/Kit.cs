// Small helpers the host's scene builders use: objects, UI elements placed in screen pixels from
// the centre of their canvas, and blank art.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class Kit
{
	/// <summary>
	/// Parents with worldPositionStays false, so the new object keeps its identity local transform
	/// under the parent instead of being offset to hold a world position. Activation is set only
	/// after parenting, and passing active false gives the hidden screens and dialogs that the
	/// scene builders show later.
	/// </summary>
	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// The position is applied after parenting, so it is relative to the parent. With a null
	/// parent, as for the menu camera at z -10, it is a world position.
	/// </summary>
	public static GameObject Obj(string name, Transform parent, Vector3 localPos)
	{
		GameObject go = Obj(name, parent);
		go.transform.localPosition = localPos;
		return go;
	}

	public static T Add<T>(this GameObject go) where T : Component
	{
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Runs setup on the new component before returning it, which lets callers fill fields inline,
	/// e.g. Add&lt;LevelProperties&gt;(p =&gt; p.menuLevel = true).
	/// </summary>
	public static T Add<T>(this GameObject go, Action<T> setup) where T : Component
	{
		T c = go.AddComponent<T>();
		setup(c);
		return c;
	}

	// A UI element: a RectTransform of w x h pixels at (x, y) from its parent's centre.
	public static GameObject Ui(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 40, bool active = true)
	{
		GameObject go = Obj(name, parent, active);
		RectTransform rt = go.AddComponent<RectTransform>();
		rt.anchoredPosition = new Vector2(x, y);
		rt.sizeDelta = new Vector2(w, h);
		return go;
	}

	/// <summary>
	/// The canvas takes the screen size read at build time; it is not resized if the screen changes
	/// later.
	/// </summary>
	public static GameObject Canvas(string name, Transform parent = null)
	{
		GameObject go = Ui(name, parent, 0, 0, Screen.width, Screen.height);
		go.AddComponent<Canvas>();
		return go;
	}

	public static Text Label(Transform parent, string name, string text = "", float x = 0, float y = 0, bool active = true)
	{
		Text t = Ui(name, parent, x, y, 200, 30, active).AddComponent<Text>();
		t.text = text;
		return t;
	}

	/// <summary>
	/// Each image gets its own blank sprite named after the object.
	/// </summary>
	public static Image Img(Transform parent, string name, float x = 0, float y = 0, float w = 100, float h = 100, bool active = true)
	{
		Image i = Ui(name, parent, x, y, w, h, active).AddComponent<Image>();
		i.sprite = Blank(name);
		return i;
	}

	/// <summary>
	/// The Image goes on before the Button, so the button has a graphic on the same object. With a
	/// null onClick no listener is added, which is what the list-item prefabs pass.
	/// </summary>
	public static Button Btn(Transform parent, string name, UnityAction onClick = null, float x = 0, float y = 0, float w = 160, float h = 60, bool active = true)
	{
		GameObject go = Ui(name, parent, x, y, w, h, active);
		go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		if (onClick != null)
		{
			b.onClick.AddListener(onClick);
		}
		return b;
	}

	public static Toggle Tog(Transform parent, string name, UnityAction<bool> onChange = null, float x = 0, float y = 0, bool active = true)
	{
		Toggle t = Ui(name, parent, x, y, 60, 60, active).AddComponent<Toggle>();
		if (onChange != null)
		{
			t.onValueChanged.AddListener(onChange);
		}
		return t;
	}

	/// <summary>
	/// The range is set before the listener is bound, so onChange is wired only once the slider is
	/// configured.
	/// </summary>
	public static Slider Sld(Transform parent, string name, UnityAction<float> onChange = null, float min = 0, float max = 1, float x = 0, float y = 0)
	{
		Slider s = Ui(name, parent, x, y, 300, 40).AddComponent<Slider>();
		s.minValue = min;
		s.maxValue = max;
		if (onChange != null)
		{
			s.onValueChanged.AddListener(onChange);
		}
		return s;
	}

	public static Sprite Blank(string name)
	{
		return new Sprite(name);
	}

	/// <summary>
	/// Names run from name + 0 upward, e.g. Blanks("Hat", 3) gives Hat0, Hat1 and Hat2; a count of
	/// zero gives an empty array.
	/// </summary>
	public static Sprite[] Blanks(string name, int count)
	{
		Sprite[] sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
		{
			sprites[i] = Blank(name + i);
		}
		return sprites;
	}

	public static AudioClip Clip(string name, float length = 0.5f)
	{
		return new AudioClip(name, length);
	}

	public static Material Mat(string shader = "Sprites/Default")
	{
		return new Material(Shader.Find(shader));
	}
}
