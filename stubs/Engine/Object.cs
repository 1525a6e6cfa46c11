// Plain stand-in of the Unity engine: the base of every engine object, with Unity's null rule
// (a destroyed object equals null and is false in a test).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		private string objName = string.Empty;

		public string name
		{
			get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : objName; }
			set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else objName = value; }
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : (other == null && IsNull(this));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static Object Instantiate(Object original)
		{
			return Scenes.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Scenes.Instantiate(original, position, rotation);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			Scenes.Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Scenes.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.keepOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Scenes.FindLive(type))
			{
				return o;
			}
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>(Scenes.FindLive(type));
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = found[i];
			}
			return result;
		}
	}
}
