using UnityEngine;

public class CameraFollow : bcGameObject 
{
	public Vector2					maxXAndY;				// The maximum x and y coordinates the camera can have.
	public Vector2					minXAndY;				// The minimum x and y coordinates the camera can have.
	public Vector2					cameraOffset = new Vector2(1, 0);			// The offset of the camera target and the player.
	public Vector2					xRange;		// minimum and maximum camera range on world coords (G range)
	public Vector2					yRange;		// minimum and maximum camera range on world coords (G range)

	float 							xSmooth = 8f;			// How smoothly the camera catches up with the player in x.
	float 							ySmooth = 6f;			// How smoothly the camera catches up with the player in y.
	
	Transform						targetObj;				// The game object the camera is following.
	Vector2							initialPos;				// initial camera pos
	int								cameraSteps = 0;		// Counts how many times the camera is update (for debugging)

	// These methods are called when the object is created
	void Awake() {
		initialPos = transform.position;
	}

	// These methods are called after Awake, in order
	void Start () {
	}

	// called when the player becomes available (e.g. when creating a new player object)
	public void SetFollowTarget(GameObject target) {
		// A null target stops tracking without moving the camera; a real target also becomes the
		// reset position.
		targetObj = target != null ? target.transform : null;
		if (targetObj != null) {
			initialPos = targetObj.position;
			OnLevelReset();
		}
	}

	/// <summary>
	/// Resetting snaps straight to initialPos clamped to the min/max bounds and keeps z, with no
	/// smoothing.
	/// </summary>
	public override void OnLevelReset() {
		// Move the camera to the initial position
		transform.position = new Vector3(Mathf.Clamp(initialPos.x, minXAndY.x, maxXAndY.x), Mathf.Clamp(initialPos.y, minXAndY.y, maxXAndY.y), transform.position.z);
	}

	// Draw the gizmos representing the camera bounds
	void OnDrawGizmosSelected() {
		// Gizmo boxes show the camera centre bounds widened by one screen, so the drawn box is the
		// visible area the camera can ever reach.
		Vector3 pos = (minXAndY + maxXAndY) / 2;
		Vector3 size = maxXAndY - minXAndY;

		Gizmos.color = Color.blue;
		float cameraHeight = Camera.main.orthographicSize * 2;
		// Fixed 16:9 aspect ratio used only for the gizmo width; other screen shapes are not
		// reflected.
		float aspectRatio = 1.77777777777f;
		Vector2 boxGapSize = new Vector2(aspectRatio * cameraHeight, cameraHeight);
		Gizmos.DrawWireCube(pos, new Vector3(size.x + boxGapSize.x, size.y + boxGapSize.y, 2));

		// draw G range box
		if (xRange != Vector2.zero) {
			// The G range box uses yRange for its height and is drawn only when xRange is
			// non-zero.
			pos = new Vector3((xRange.x + xRange.y) / 2, (yRange.x + yRange.y) / 2);
			size = new Vector3(xRange.y - xRange.x, yRange.y - yRange.x);
			Gizmos.DrawWireCube(pos, new Vector3(size.x + boxGapSize.x, size.y + boxGapSize.y, 2));
		}
	}

	Vector2 GetTargetPos() {
		Vector2 v = targetObj.position;

		// account for camera offset
		v.x += cameraOffset.x;
		v.y += cameraOffset.y;

		return v;
	}

	/// <summary>
	/// Lerps toward the offset target at a rate scaled by deltaTime, so the camera covers a
	/// fraction of the gap each frame. For example, xSmooth 8 at 60 fps covers about 13% of the
	/// gap.
	/// </summary>
	public void TrackPlayer() {

		if (targetObj != null) {
			// update target X
			float x = transform.position.x;
			float y = transform.position.y;

				Vector2 targetPos = GetTargetPos();

				if (x != targetPos.x) {
					x = Mathf.Lerp(x, targetPos.x, xSmooth * Time.deltaTime);
					// Clamping only happens when that axis moved, so a camera placed outside the
					// bounds stays there until the target differs on that axis.
					x = Mathf.Clamp(x, minXAndY.x, maxXAndY.x);
				}

				if (y != targetPos.y) {
					y = Mathf.Lerp(y, targetPos.y, ySmooth * Time.deltaTime);
					y = Mathf.Clamp(y, minXAndY.y, maxXAndY.y);

					// clamp camera on G range
					if (xRange != Vector2.zero && x >= xRange.x && x <= xRange.y) {
						y = Mathf.Clamp(y, yRange.x, yRange.y);
					}
				}

			// Apply the new camera position
			transform.position = new Vector3(x, y, transform.position.z);	
		}

		cameraSteps++;
	}
}
