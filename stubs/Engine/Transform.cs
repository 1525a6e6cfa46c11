// Plain stand-in of the Unity engine: Transform with a real parent/child hierarchy, and the
// RectTransform of UI objects, laid out in screen pixels from the centre of their canvas.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		private Vector3 localPos = Vector3.zero;
		private Quaternion localRot = Quaternion.identity;
		private Vector3 localScl = Vector3.one;

		internal void TakeOver(Transform old)
		{
			localPos = old.localPos;
			localRot = old.localRot;
			localScl = old.localScl;
			parentTransform = old.parentTransform;
			if (parentTransform != null)
			{
				parentTransform.children[parentTransform.children.IndexOf(old)] = this;
			}
			children.AddRange(old.children);
			foreach (Transform child in children)
			{
				child.parentTransform = this;
			}
		}

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.localToWorldMatrix.MultiplyPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.localToWorldMatrix.inverse.MultiplyPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null)
				{
					return localScl;
				}
				Vector3 p = parentTransform.lossyScale;
				return new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPos, localRot, localScl);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		internal Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 p = newParent == null ? Vector3.one : newParent.lossyScale;
				localScl = new Vector3(Divide(worldScale.x, p.x), Divide(worldScale.y, p.y), Divide(worldScale.z, p.z));
			}
			if (wasActive != gameObject.activeInHierarchy)
			{
				Scenes.OnActiveChanged(gameObject, !wasActive);
			}
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return localToWorldMatrix.MultiplyPoint(point);
		}

		public Transform FindChild(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part && !c.destroyed);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		/// <summary>
		/// This stub has no anchors or pivot: anchoredPosition is just the x and y of
		/// localPosition, and the setter keeps z. In Unity it is the pivot's offset from the anchor
		/// reference point, which equals this only when anchors and pivot are centred.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		// From this rect's local space to screen pixels, through the parents up to the canvas.
		internal Matrix4x4 LocalToScreen(out Camera camera)
		{
			Matrix4x4 m = Matrix4x4.identity;
			camera = null;
			for (Transform t = this; t != null; t = t.parent)
			{
				Canvas canvas = t.GetComponent<Canvas>();
				if (canvas != null)
				{
					camera = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;
					return Matrix4x4.TRS(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), Quaternion.identity, Vector3.one) * m;
				}
				m = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale) * m;
			}
			return localToWorldMatrix;
		}

		internal Rect ScreenRect()
		{
			Camera camera;
			Matrix4x4 m = LocalToScreen(out camera);
			Vector3 a = m.MultiplyPoint(new Vector3(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, 0f));
			Vector3 b = m.MultiplyPoint(new Vector3(sizeDelta.x * 0.5f, sizeDelta.y * 0.5f, 0f));
			return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
		}

		// Corners in world space: bottom-left, top-left, top-right, bottom-right. A canvas seen by
		// a camera puts them where that camera shows the rect's screen pixels.
		public void GetWorldCorners(Vector3[] corners)
		{
			Camera camera;
			Matrix4x4 m = LocalToScreen(out camera);
			float w = sizeDelta.x * 0.5f, h = sizeDelta.y * 0.5f;
			Vector3[] local = { new Vector3(-w, -h, 0f), new Vector3(-w, h, 0f), new Vector3(w, h, 0f), new Vector3(w, -h, 0f) };
			for (int i = 0; i < 4; i++)
			{
				Vector3 screen = m.MultiplyPoint(local[i]);
				corners[i] = camera != null ? camera.ScreenToWorldPoint(screen) : screen;
			}
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// The cam argument is ignored and no ray is cast: the point goes through the inverse of
		/// the rect's mapping to canvas screen pixels, so the answer is always true. Unity casts a
		/// ray through cam onto the rect's plane and returns false when it misses.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Camera canvasCamera;
			Vector3 p = rect.LocalToScreen(out canvasCamera).inverse.MultiplyPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}
	}
}
