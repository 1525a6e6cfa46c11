/*
 * Keeps a level collision shape (rectangle, circle or loop) in sync with a ShapeInfo record that
 * physics reads, drawing its outline with a LineRenderer in game and with gizmos in the editor.
 * Awake fills physShape from the transform, and Start then looks for a MovingObject on this object
 * or a parent. Later calls to UpdatePhysicsShape(false) move the shape with that mover's pivot,
 * while UpdatePhysicsShapeForAttachment sets pose directly and derives spin from the previous
 * call. Loop triggers set per-player and per-ghost flags, which OnLevelReset clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelShape : bcGameObject {
	
	/// <summary>
	/// Degrees-to-radians factor (pi/180), because Mathf trig takes radians.
	/// </summary>
	private const float kDegToRad = 0.017453292f;
	
	public ShapeType shape;
	public float bounciness;
	public float circleRadius = 1;
	public Vector2 extent = new Vector2(1,1);
	public Vector2 bounceVelocity = new Vector2(0,0);

	public CollisionFlags collisionFlags = CollisionFlags.ALL;
	public bool drawInGame = true;

	private LineRenderer				line;
	private List<Vector3>				pointsList;
	public Material						lineMaterial;
	public ShapeInfo					physShape;

	private MovingObject				mover;
	
	[HideInInspector]
	public bool							playerLooped;
	[HideInInspector]
	public bool[]						ghostLoopedArray = new bool[bcGame.MAX_GHOSTS];
	
	private float						lastRotDegs;
	
	public bcContactAction				contactActivator;
	
	public eSoundMaterial				soundMaterial;
	
	
	/// <summary>
	/// Set in Start only when the shape is a direct child of a mover; otherwise it stays zero.
	/// </summary>
	private Vector2						localOffset;
	private float						localRotation;

	private Vector2						loopForwardDir = new Vector2(1,0);
	private Vector2						loopUpDir = new Vector2(0,1);

	private void Awake() {
		UpdateLoopForwardDir();
		// Runs before Start assigns mover, so only the static copy from the transform happens
		// here.
		UpdatePhysicsShape(true);
		InitLineRenderer();
		OnInit();
	}
	
	private void Start() {
		InitLineRenderer();

		mover = GetComponent<MovingObject>();
		if (mover == null) {
			mover = GetComponentInParent(typeof(MovingObject)) as MovingObject;
			if (mover) {
				// If the mover is a higher ancestor, this returns with mover still set but with
				// zero offset and rotation.
				if (transform.parent != mover.gameObject.transform) {
					Debug.LogError("Mover not directly parented.");
					return;
				}
				
				// Example: a local position of (2,1) under a mover scaled (3,1) gives an offset of
				// (6,1), which is later rotated by the pivot angle.
				localOffset = new Vector2(transform.localPosition.x * mover.gameObject.transform.localScale.x, transform.localPosition.y * mover.gameObject.transform.localScale.y);
				localRotation = transform.localEulerAngles.z;
			}
		}
	}
	
	public void InitLineRenderer() {
		if (drawInGame) {
			line = GetComponent(typeof(LineRenderer)) as LineRenderer;
			if (line == null) {
				line = this.gameObject.AddComponent<LineRenderer>();
			}
	
			line.material = lineMaterial;
			line.SetColors(Color.green, Color.green);
			line.SetWidth(0.1f, 0.1f);
			line.useWorldSpace = false;
			
			// Points are in local space because useWorldSpace is false.
			CreatePointsList();
			
			line.SetVertexCount(pointsList.Count);
			
			for (int i=0;i<pointsList.Count;i++) {
				line.SetPosition(i, new Vector3(pointsList[i].x, pointsList[i].y, 0));
			}
		}
	}
	
	public void UpdatePhysicsShape(bool isInitial) {
		if (isInitial) {
			physShape.shape = shape;
			physShape.bounciness = bounciness;
			physShape.bounceVelocity = bounceVelocity;
			physShape.extent = new Vector2(transform.lossyScale.x * extent.x, transform.lossyScale.y * extent.y);	
			
			// A rectangle uses its half-diagonal as a bounding radius, so extent (3,4) gives 5; a
			// circle scales only by lossyScale.x.
			physShape.radius = (shape == ShapeType.RECTANGLE ? physShape.extent.magnitude : circleRadius * transform.lossyScale.x);
			physShape.loopUpDir = loopUpDir;
			physShape.loopForwardDir = loopForwardDir;
			physShape.levelObj = this;
			physShape.soundMaterial = soundMaterial;
			
			physShape.pos = transform.position;
			physShape.rot = transform.rotation;
			physShape.vel = Vector2.zero;
			physShape.rotSpeed = 0;
		}
		
		if (mover != null) {
			float rotDegs = mover.GetPivotRotation();
			// Rotates the stored offset around the pivot so the shape orbits it.
			Vector2 offset = Quaternion.Euler(0,0,rotDegs) * localOffset;
			physShape.rot = Quaternion.Euler(0,0,rotDegs+localRotation);
			
			physShape.vel = mover.velocity;
			physShape.rotSpeed = mover.rotationSpeed;

			physShape.pivotPos = mover.GetPivotPosition();
			physShape.pos = physShape.pivotPos + offset;
		}
	}
	
	public void UpdatePhysicsShapeForAttachment(Vector2 pos, Vector2 velocity, float rotDegs, float deltaTime) {
		physShape.pos = pos;
		physShape.vel = velocity;
		physShape.rot = Quaternion.AngleAxis(rotDegs, new Vector3(0,0,1));
		
		// Handles wrap-around: last 350 and now 10 gives -340, so last becomes -10 and the delta
		// is 20; last 10 and now 350 gives 350 → -10 and a delta of -20.
		float deltaRot = rotDegs - lastRotDegs;
		if (Mathf.Abs(deltaRot)>180) {
			if (rotDegs>180) {
				rotDegs -= 360;
			}
			if (lastRotDegs>180) {
				lastRotDegs -= 360;
			}
			
			deltaRot = rotDegs - lastRotDegs;
		}
		physShape.rotSpeed = deltaRot / deltaTime;
		
		physShape.pivotPos = physShape.pos;

		// Stores the possibly shifted angle, which the next call's delta is measured from.
		lastRotDegs = rotDegs;
	}
	
	public override void OnLevelReset() {
		playerLooped = false;
		for (int i=0;i<bcGame.MAX_GHOSTS;i++) {
			ghostLoopedArray[i] = false;
		}
	}

	public void SetGhostIndex(int ghostIdx) {
		// Shapes with NONE stay non-colliding; any other value is replaced by the ghost's channel.
		if (collisionFlags != CollisionFlags.NONE) {
			collisionFlags = PhysicsSystem.GetChannelForGhost(ghostIdx);
		}
	}

	public bool CheckCollisionFlags(CollisionFlags checkFlags) {
		// True if any bit is shared.
		return (collisionFlags & checkFlags) != 0;
	}

	private void CreatePointsList() {
		if (pointsList == null) {
			pointsList = new List<Vector3>();
		}
		
		pointsList.Clear();
		
		if (shape == ShapeType.RECTANGLE) {
			pointsList.Add(new Vector2(extent.x, extent.y));
			pointsList.Add(new Vector2(-extent.x, extent.y));
			pointsList.Add(new Vector2(-extent.x, -extent.y));
			pointsList.Add(new Vector2(extent.x, -extent.y));
			// Repeating the first point closes the outline, so a rectangle has 5 points.
			pointsList.Add(pointsList[0]);
		}
		
		if ((shape == ShapeType.CIRCLE) || (shape == ShapeType.LOOP)) {
			// Gives 24 points from i = 0 to 345; sine on x and cosine on y start at (0, r) and run
			// clockwise, and the closing point makes 25.
			for (int i = 0; i < 360; i += 15) {
				pointsList.Add(new Vector2(circleRadius * Mathf.Sin(i * kDegToRad), circleRadius * Mathf.Cos(i * kDegToRad)));
			}
			pointsList.Add(pointsList[0]);
		}
	}

	private void UpdateLoopForwardDir() {
		loopForwardDir.x = Mathf.Cos(transform.rotation.eulerAngles.z * kDegToRad);
		loopForwardDir.y = Mathf.Sin(transform.rotation.eulerAngles.z * kDegToRad);
		// Up is forward turned 90° counterclockwise.
		loopUpDir.x = -loopForwardDir.y;
		loopUpDir.y = loopForwardDir.x;
	}

	private void OnDrawGizmos() {
		CreatePointsList();
		
		if (shape == ShapeType.RECTANGLE) {
			Gizmos.color = Color.red;
			// Draws 4 edges from the 5 points.
			for (int i = 0; i < 4; i++) {
				Gizmos.DrawLine(transform.TransformPoint(pointsList[i]), transform.TransformPoint(pointsList[i+1]));
			}
		}
		
		if ((shape == ShapeType.CIRCLE) || (shape == ShapeType.LOOP)) {
			Gizmos.color = Color.red;
			
			Vector2 pos = new Vector2(transform.position.x, transform.position.y);

			Gizmos.DrawWireSphere(pos, circleRadius * transform.lossyScale.x);
			
			if (shape == ShapeType.LOOP) {
				UpdateLoopForwardDir();
				Gizmos.color = Color.magenta;
				Gizmos.DrawLine(pos, pos + loopForwardDir * circleRadius * transform.localScale.x * 1.5f);
			}
		}

		// Whenever gizmos draw, a PLAYER|GHOSTS value is rewritten as ALL.
		if (collisionFlags == (CollisionFlags.PLAYER | CollisionFlags.GHOSTS)) {
			collisionFlags = CollisionFlags.ALL;
		}
	}
	
	public void OnTriggered(int ghostIdx) {
		if (shape == ShapeType.LOOP) {
			// A negative index stands for the player.
			if (ghostIdx < 0) {
				playerLooped = true;
			}
			else {
				ghostLoopedArray[ghostIdx] = true;
			}
		}
		
	}
	
	public void OnPlayerContact(Vector2 playerVel, Vector2 hitNormal, int ghostIdx) {
		// Only the velocity component along the normal counts, taken as a magnitude.
		float hitSpeed = Mathf.Abs(Vector2.Dot(playerVel, hitNormal));

		if (contactActivator != null) {
			// The player always triggers this; a ghost does so only when it is the replay ghost
			// during a replay.
			if ((ghostIdx < 0) || ((ghostIdx == game.replayGhostIndex) && game.isReplay)) {
				contactActivator.OnPlayerContact(hitSpeed);
			}
		}
	}
}
