// Plain stand-in of the Unity engine: GameObject, a named holder of components in a hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		internal bool keepOnLoad;
		private bool active = true;
		private Transform ownTransform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			isAsset = Scenes.buildingAsset;
			ownTransform = (Transform)AddComponent(typeof(Transform));
			Scenes.Register(this);
		}

		public Transform transform
		{
			get { return ownTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!active || destroyed)
				{
					return false;
				}
				Transform p = ownTransform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			active = value;
			if (wasActive != activeInHierarchy)
			{
				Scenes.OnActiveChanged(this, !wasActive);
			}
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return ownTransform.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return ownTransform.GetComponentsInChildren<T>();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && ownTransform != null && !(ownTransform is RectTransform))
			{
				// As in Unity, a RectTransform takes the place of the plain Transform.
				RectTransform rect = new RectTransform();
				rect.Attach(this);
				rect.TakeOver(ownTransform);
				components[components.IndexOf(ownTransform)] = rect;
				ownTransform = rect;
				return rect;
			}
			if (type == typeof(TextMesh) && GetComponent<MeshRenderer>() == null)
			{
				// As in Unity, a text mesh brings the mesh renderer it needs.
				AddComponent(typeof(MeshRenderer));
			}
			Component c = (Component)Activator.CreateInstance(type);
			c.Attach(this);
			components.Add(c);
			Scenes.OnComponentAdded(c);
			return c;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Scenes.LiveObjects())
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
