// Plain stand-in of Unity's UI: texts, images, buttons, toggles, sliders, scroll views, input
// fields and the event system. Nothing is drawn; each keeps the state the scripts set, and the
// host delivers clicks and drags to them.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
		public int fontSize = 14;
	}

	public class Image : Graphic
	{
		public Sprite sprite;

		public void SetNativeSize()
		{
		}
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();
		private bool on = true;

		// Setting the value fires the change event, as in Unity.
		public bool isOn
		{
			get { return on; }
			set
			{
				if (on != value)
				{
					on = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue;
		public float maxValue = 1f;
		private float current;

		public float value
		{
			get { return current; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (current != v)
				{
					current = v;
					onValueChanged.Invoke(v);
				}
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public float horizontalNormalizedPosition;
	}

	public class InputField : Selectable
	{
		public string text = string.Empty;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public int pixelDragThreshold = 5;
	}
}
