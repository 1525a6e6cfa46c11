// Plain stand-in of the Unity engine: Component, Behaviour and MonoBehaviour with the lifecycle
// state that the frame loop drives.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		private GameObject owner;
		internal bool awoken;
		internal bool started;
		internal bool enableCalled;
		internal bool inBatch;

		internal virtual void Attach(GameObject go)
		{
			owner = go;
		}

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return owner.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			foreach (T t in GetComponentsInChildren<T>())
			{
				return t;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in Scenes.InChildren(transform, typeof(T)))
			{
				list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> list = new List<Component>(Scenes.InChildren(transform, type));
			Component[] result = (Component[])Array.CreateInstance(type, list.Count);
			list.CopyTo(result);
			return result;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					Component c = t.gameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					Scenes.OnEnabledChanged(this);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine(this, routine);
			coroutines.Add(co);
			Scenes.StartCoroutine(co);
			return co;
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
