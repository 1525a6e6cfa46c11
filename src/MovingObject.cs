using UnityEngine;

public class MovingObject : bcTriggerable 
{
	public enum MoverType
	{
		TARGET,			// travels to a set of points with ease ins and outs
		KINEMATIC,		// affected by acceleration
		PENDULUM,		// swings freely back and forth
		ROTATION_ONLY,	// just rotates on a set speed
	}

	public MoverType				type;
	public Vector2[]				offset = new Vector2[2];			// offset of points, alternating between
	public float					moveSpeed = 2;					// units per second
	public bool						loop = true;					// loop or just go back and forth
	public bool						preRaceActive = false;
	public bool						visualOnly = false;

	[Header("Ease")]
	public float					easeDistance = 0f;				// begin to slowdown when points are within this distance
	public float					easeMin = 0.1f;					// fraction of speed to limit movement to at the slowest

	[Header("Rotate")]
	public float					rotationSpeed = 0f;
	public float					easeRotationDist = 0f;			// begin ease if within X rot degrees
	public float					easeRotationMin = 1f;			// minimum ease rotation physical speed
	public float[]					rotationOffset;

	[Header("Free")]
	public Vector2					acceleration = new Vector2(0, -3.9f);

	[Header("Pendulum")]
	public double					pendulumPeriod = 2;
	public double					pendulumDegrees = 30;
	public double					pendulumStartTime;
	double							pendulumTime;

	// private
	Vector2							defaultPosLocal;				// local pos
	Vector2							defaultPosWorld;				// world pos
	Vector3							defaultRotationAngles;
	float							defaultRotationSpeed;

	Vector2							currentOffset;
	[HideInInspector]
	public Vector2					velocity;
	double							currentRotation;
	int								previousPoint = -1;
	int								nextPoint;
	bool							movedThisUpdate;

	void Awake() {
		defaultPosLocal = transform.localPosition;
		defaultPosWorld = transform.position;
		defaultRotationAngles = transform.localEulerAngles;
		defaultRotationSpeed = rotationSpeed;

		OnInit();
	}

	public override void ResetVariables() {
		base.ResetVariables();

		rotationSpeed = defaultRotationSpeed;
		previousPoint = -1;
		nextPoint = 0;
		currentOffset = Vector2.zero;
		currentRotation = 0;
		velocity = Vector2.zero;

		pendulumTime = pendulumStartTime;
	}

	public bool HasReplayGhostObject() {
		// True only during a replay whose ghost index has a ghost copy.
		if (!game.isReplay || game.replayGhostIndex < 0 || game.replayGhostIndex >= ghostObjComps.Length) {
			return false;
		}

		return ghostObjComps[game.replayGhostIndex] != null;
	}

	public override void OnLevelReset () {

		// reset variables
		ResetVariables();

		// Objects active before the race are rewound by the countdown time, so they reach the
		// right pose when the race starts.
		float preMoveTime = game.GetScaledCountdownTime();

		if (preRaceActive && preMoveTime > 0) {
			pendulumTime -= preMoveTime;

			// Only free spin is rewound; target rotations start from zero.
			if (rotationOffset.Length == 0) {
				currentRotation -= rotationSpeed * preMoveTime;
			}
		}

		// reset transforms
		transform.localPosition = defaultPosLocal;
		transform.localEulerAngles = defaultRotationAngles;

		// simulate current time
		PrePlayerFixedUpdate(0);

		// turn on or off the ghost items
		if (ghostIdx == -1) {

			// hide if replay is active and we have a special replay ghost
			SetVisibilityMode(game.isReplay && HasReplayGhostObject() ? VisibilityMode.HIDDEN : VisibilityMode.NORMAL);
		} else {
			// Ghost copies show only when their index is the replayed ghost.
			SetVisibilityMode(game.IsReplayGhost(ghostIdx) ? VisibilityMode.NORMAL : VisibilityMode.HIDDEN);
		}
	}
	
	public override void SetupGhostObjects() {
		// Runs only on the original inactive object, so ghost copies never spawn ghosts of their
		// own.
		if (!isActive && ghostIdx == -1) {
			LevelShape[] lineShapes = GetComponentsInChildren<LevelShape>();
			
			// turn off line graphics for normal representation of moving object
			foreach (LevelShape lineShape in lineShapes) {
				lineShape.SetGhostIndex(-1);
			}
			
			// There are four ghost slots; visualOnly objects get a copy only for the replayed
			// ghost.
			for (int i = 0; i < bcGame.MAX_GHOSTS; i++) {

				if (!visualOnly || game.replayGhostIndex == i) {

					// The clone is taken after the child shapes are set to -1, so it starts with
					// those settings before they are set again here.
					GameObject newObj = Instantiate(gameObject) as GameObject;
					newObj.name = name + "_G" + i;
					
					// set ghost as current index
					ghostObjComps[i] = newObj.GetComponent(typeof(bcTriggerable)) as bcTriggerable;
					ghostObjComps[i].SetGhostIndex(i);
					
					Trigger trigger = newObj.GetComponent(typeof(Trigger)) as Trigger;
					if (trigger != null) {
						// Ghost copies must not fire triggers for the race.
						trigger.isActive = false;
					}
	
					// init graphics for child shapes of ghost
					lineShapes = newObj.GetComponentsInChildren<LevelShape>();
					foreach (LevelShape lineShape in lineShapes) {
						lineShape.SetGhostIndex(i);

						lineShape.InitLineRenderer();
					}
	
					// add physics
					PhysicsSystem system = FindObjectOfType(typeof(PhysicsSystem)) as PhysicsSystem;
					if (system != null) {
						// The physics system is given the source/ghost pair.
						system.AddGhostObject(gameObject, newObj);
					}
				}
			}
		}
	}


	/// <summary>
	/// Start runs the full reset so the initial pose matches a reset.
	/// </summary>
	void Start() {
		OnLevelReset();
	}

	public Vector2 GetPivotPosition() {
		return defaultPosWorld + currentOffset;
	}

	public float GetPivotRotation() {
		return defaultRotationAngles.z + (float)currentRotation;
	}

	public override void PrePlayerFixedUpdate(float deltaTime) {
		base.PrePlayerFixedUpdate(deltaTime);

		Vector2 lastOffset = currentOffset;
		double lastRotation = currentRotation;
		
		if (isActive) {
		
			// distance-based dynamic
			if (type == MoverType.TARGET) {

				float moveAmount = moveSpeed * deltaTime;
				// Needs at least one offset; ease on both ends slows near the last and next
				// points, down to easeMin.
				Vector2 targetPoint = offset[nextPoint];

				float distToTarget = Vector2.Distance(currentOffset, targetPoint);

				// ease in and out
				float mult = 1;

				if (previousPoint != -1) {
					Vector2 previousTargetPoint = offset[previousPoint];
					float distFromPointTarget = Vector2.Distance(currentOffset, previousTargetPoint);

					if (distFromPointTarget < easeDistance) {
						// For example, easeDistance 2 at 0.5 from the point uses lerp(1, easeMin,
						// 0.75).
						mult = Mathf.Min(mult, Mathf.Lerp(1, easeMin, (easeDistance - distFromPointTarget) / easeDistance));
					}
				}

				if (distToTarget < easeDistance) {
					mult = Mathf.Min(mult, Mathf.Lerp(1, easeMin, (easeDistance - distToTarget) / easeDistance));
				}

				moveAmount *= mult;
			
				// Snaps to the target when this step would overshoot, then advances the index.
				if (moveAmount >= distToTarget) {
					currentOffset = targetPoint;

					// Without loop, the object goes back and forth: it is on its way back while
					// the point it left is after the one it reached.
					bool goingBack = !loop && previousPoint > nextPoint;
					previousPoint = nextPoint;
					nextPoint += goingBack ? -1 : 1;
	
					if (nextPoint >= offset.Length || nextPoint < 0) {
						nextPoint = loop ? 0 : Mathf.Clamp(previousPoint + (goingBack ? 1 : -1), 0, offset.Length - 1);
					}
				} else {
					Vector2 toTargetPoint = targetPoint - currentOffset;
					toTargetPoint.Normalize();

					currentOffset += toTargetPoint * moveAmount;
				}

				// A zero delta keeps the last velocity instead of dividing by zero.
				if (deltaTime > 0) {
					velocity = (currentOffset - lastOffset) / deltaTime;
				}

				transform.localPosition = defaultPosLocal + currentOffset;

			}
		
			if (type == MoverType.KINEMATIC) {
				velocity += acceleration * deltaTime;

				currentOffset += velocity * deltaTime;

				transform.localPosition = defaultPosLocal + currentOffset;

			}
		
			if (type == MoverType.PENDULUM) {
				pendulumTime += deltaTime;


				// calculate pendulum angle
				currentRotation = System.Math.Sin((pendulumTime / pendulumPeriod) * System.Math.PI) * pendulumDegrees;
				transform.localEulerAngles = new Vector3(defaultRotationAngles.x, defaultRotationAngles.y, defaultRotationAngles.z + (float)currentRotation);

				if (deltaTime > 0) {
					// Derived rotation speed is exposed for the physics system; it is restored on
					// reset.
					rotationSpeed = (float)(currentRotation - lastRotation) / deltaTime;
				}
						
			// a little redundant with above, but add support for multiple rotation degree targets to reach
			} else if (rotationOffset.Length > 0) {

				float rotAmount = defaultRotationSpeed * deltaTime;
				
				// ease in and out
				float mult = 1;
				// Easing measures distance from zero rotation, not from the target, so it slows
				// only near the start angle.
				float distToTargetRot = (float)System.Math.Abs(currentRotation);

				if (distToTargetRot < easeRotationDist) {
					mult = Mathf.Min(mult, Mathf.Lerp(1, easeRotationMin, (easeRotationDist - distToTargetRot) / easeRotationDist));
				}
				
				rotAmount *= mult;

				
				// Only rotationOffset[0] is used; the clamp stops at the target without
				// overshooting.
				if (rotationOffset[0] > currentRotation) {
					currentRotation += rotAmount;

					if (currentRotation > rotationOffset[0]) {
						currentRotation = rotationOffset[0];
					}
				}
				if (rotationOffset[0] < currentRotation) {
					currentRotation -= rotAmount;

					if (currentRotation < rotationOffset[0]) {
						currentRotation = rotationOffset[0];
					}
				}

				transform.localEulerAngles = new Vector3(defaultRotationAngles.x, defaultRotationAngles.y, defaultRotationAngles.z + (float)currentRotation);
				if (deltaTime > 0) {
					rotationSpeed = (float)(currentRotation - lastRotation) / deltaTime;
				}

			// default rotation behavior
			} else {
			
				// do rotation
				float rotAmount = rotationSpeed * deltaTime;
				currentRotation += rotAmount;
				transform.localEulerAngles = new Vector3(defaultRotationAngles.x, defaultRotationAngles.y, defaultRotationAngles.z + (float)currentRotation);
			}
		}


		// True when this step changed the offset or the rotation.
		movedThisUpdate = currentRotation != lastRotation || currentOffset != lastOffset;
	}
}
