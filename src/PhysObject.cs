/*
 * Simulates a rolling or falling circular prop as a point with constant acceleration, with
 * positions measured in world units and rotation in clockwise degrees. Awake captures the start
 * pose from the editor transform. OnLevelReset rebuilds the state and may rewind it along its own
 * trajectory to cover the countdown. PrePlayerFixedUpdate advances the state each physics step,
 * asks the physics system to resolve curve and shape collisions, and then applies stop,
 * rolling-friction and sound rules. Update copies the state back to the transform. Ghost copies
 * get their own collision channels, and only the main object or the replayed ghost plays sounds.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PhysObject : bcTriggerable {
	
	/// <summary>
	/// Constant acceleration added every physics step and also used to rewind the prerace position.
	/// </summary>
	public Vector2 accel = new Vector2(0, -4); 
	public float rollingFriction = 0.2f;
	public float radius = 1f;
	public float killSpeed = 1000f;
	public float impactSndCooldown = 1f;
	public Vector2 impactSndSpeedRange = new Vector2(1.8f, 6f);
	
	public CollisionFlags collisionFlags = CollisionFlags.ALL;
	/// <summary>
	/// Stores the flags that ResetVariables restores, since reaching KillY or a prerace rewind sets
	/// collisionFlags to NONE.
	/// </summary>
	private CollisionFlags defaultCollisionFlags = CollisionFlags.ALL;

	public bool preRaceActive = false;
	public Vector2 initialVel = Vector2.zero;
	public float initialRotSpeed = 0f;
	
	public float playerCollisionRadius = 0;	
	public float stopFudge = 0;
	public AudioClip stopSnd;
	public GameObject stopParticles;
	public Vector2 stopParticleOffset = Vector2.zero;
	
	public AudioClip impactSnd;
	private float soundCooldownTime;
	
	public AudioClip triggerSnd;
	public float triggerSoundX = 0;
	[FormerlySerializedAs("triggedParticles")]
	public GameObject triggeredParticles;
	private bool playedTriggerSound = false;			
	
	public ShapeInfo physShape;
	public enum PhysType {
		FULL_PHYSICS,
		STOP_ON_CONTACT
	}
	
	public PhysType type = PhysType.FULL_PHYSICS;
		
	public bool deactivateIfStopped = false;
		
	private PlayerState state;
	private Vector2 startPos;
	private float startRot;
	
	/// <summary>
	/// Rolling distance per turn, used to turn ground speed into spin in degrees per second.
	/// </summary>
	private float circumference = 1f;
	protected DropShadow dropShadow;
	
	void Awake() {
		OnInit();
		defaultCollisionFlags = collisionFlags;
		// A zero playerCollisionRadius falls back to the physics radius, so the player-facing
		// shape is never left at zero size by default.
		playerCollisionRadius = playerCollisionRadius == 0 ? radius : playerCollisionRadius;
		
		// With radius 1 and scale 1 this is 2π, about 6.28 units.
		circumference = radius * Mathf.PI * 2f * transform.localScale.x;
		
		state.pos = transform.position;				// get initial position from the editor
		// Unity's z angle is counter-clockwise, so it is negated to store a clockwise heading;
		// Update negates it back.
		state.rotDegs = -transform.localRotation.eulerAngles.z; 		// initial heading
		startRot = state.rotDegs;
		startPos = state.pos;
	}
	
	void Start() {
		if (ghostIdx == -1) {
			dropShadow = GetComponent<DropShadow>();
			if (dropShadow != null) {
				dropShadow.CreateDropShadow(game.levelMgr.dropShadowColor);
			}
		}
		OnLevelReset();
	}	
	
	public override void SetupGhostObjects() {
		// Only an inactive main object clones itself, and it first takes the main collision
		// channel through SetGhostIndex(-1).
		if (isActive == false && ghostIdx == -1) {
			SetGhostIndex(-1);
			for ( int i = 0; i < bcGame.MAX_GHOSTS; i++ ) {
				GameObject o = Instantiate(this.gameObject) as GameObject;
				o.name = this.name + "_G" + i;	
				ghostObjComps[i] = o.GetComponent(typeof(bcTriggerable)) as bcTriggerable;
				ghostObjComps[i].SetGhostIndex(i);
				
				// Registers each clone with the physics system against this source object.
				game.physicsSystem.AddGhostObject(gameObject, o);
			}
		}
	}
	
	public override void SetGhostIndex( int newGhostIdx ) {
		ghostIdx = newGhostIdx;
		// Objects created with no collisions keep NONE, and all others move onto the channel for
		// their ghost index.
		if ( collisionFlags != CollisionFlags.NONE ) {
			collisionFlags = PhysicsSystem.GetChannelForGhost(ghostIdx);
			defaultCollisionFlags = collisionFlags;
		}
	}
	
	void Update() {
		transform.position = state.pos;
		transform.rotation = Quaternion.Euler(0, 0, -state.rotDegs);
		
		if (dropShadow != null) {
			dropShadow.UpdateDropShadow(state);
		}
	}
	
	public void UpdatePhysicsShape(bool isInitial ) 
	{
		if ( isInitial ) {
			physShape.shape = ShapeType.CIRCLE;
			physShape.bounciness = 0;
			physShape.bounceVelocity = Vector2.zero;
			physShape.radius = playerCollisionRadius * transform.localScale.x;
			
			state.vel = initialVel;
			state.rotSpeed = initialRotSpeed;
		}
		
		physShape.pos = state.pos;
		physShape.rot = Quaternion.identity;
		physShape.vel = state.vel;
	}		
	
	public override void ResetVariables () {
		base.ResetVariables();
		
		collisionFlags = defaultCollisionFlags;
		state.Init(0, 0, 0);
		state.pos = startPos;
		state.rotDegs = startRot;	// initial heading
		state.isPhysicsObject = true;
		// Resets the state and rebuilds the circle shape before OnLevelReset applies any rewind.
		UpdatePhysicsShape(true);
		
		soundCooldownTime = 0;
		playedTriggerSound = false;
	}

	public override void OnLevelReset() {
		ResetVariables();
		
		float countdownTime = game.GetScaledCountdownTime();
		
		// postion and velocity may have been updated in prerace
		if (preRaceActive && countdownTime > 0) {
			// Rewinds by the countdown time using constant-acceleration motion, so the object
			// reaches startPos with initialVel just as the race starts. With accel (0,-4),
			// initialVel zero and a countdown of 1, vel becomes (0,4) and pos becomes startPos
			// plus (0,-2).
			state.rotDegs = startRot - countdownTime * initialRotSpeed;
			state.vel = initialVel - countdownTime * accel;
			state.pos = startPos - countdownTime * state.vel - 0.5f * accel * (countdownTime * countdownTime);
			
			// Collisions stay off after the rewind until the next ResetVariables.
			collisionFlags = CollisionFlags.NONE;
			UpdatePhysicsShape(false);
		}
		
		if (ghostIdx == -1) {
			if (game.isReplay == true && ghostObjComps[0] != null) {
				// During a replay that has ghosts, the main object is hidden and the replayed
				// ghost is shown instead.
				SetVisibilityMode(bcGameObject.VisibilityMode.HIDDEN);
			} else {
				SetVisibilityMode(bcGameObject.VisibilityMode.NORMAL);
			}
		} else {
			bcGameObject.VisibilityMode visState = bcGameObject.VisibilityMode.HIDDEN;
			if ( game.isReplay ) {
				// Outside replays ghosts stay hidden, and during a replay only the ghost with the
				// replay index is shown.
				visState = (ghostIdx == game.replayGhostIndex) ? bcGameObject.VisibilityMode.NORMAL : bcGameObject.VisibilityMode.INACTIVE;
			}
			SetVisibilityMode(visState);
		}
		
		// Moves the transform at once instead of waiting for the next frame.
		Update();	
	}
	
	public bool CheckCollisionFlags(CollisionFlags checkFlags) {
		// True when any requested bit is set, not only when all of them are.
		return ((collisionFlags & checkFlags) != 0);
	}
	
	void OnDrawGizmos() {
		if (collisionFlags != 0) {
			Gizmos.color = Color.blue;
			Vector2 pos = new Vector2(transform.position.x, transform.position.y);
			Gizmos.DrawWireSphere(pos, radius * transform.localScale.x);
		}
		
		if (playerCollisionRadius > 0) {
			Gizmos.color = Color.magenta;
			Vector2 pos = new Vector2(transform.position.x, transform.position.y);
			Gizmos.DrawWireSphere(pos, playerCollisionRadius * transform.localScale.x);
		}
	}
	
	private void SpawnParticlesAtPosition(GameObject particlePrefab, Vector2 offset) {
		if (particlePrefab != null) {
			Vector3 pos = state.pos + offset;
			// The -90 degree X rotation is applied to every spawned particle prefab.
			GameObject o = Instantiate(particlePrefab, pos, Quaternion.Euler(new Vector3(-90, 0, 0))) as GameObject;
			o.name = "Triggered Particles";
		}
	}
	
	public override void PrePlayerFixedUpdate(float deltaTime) {
		base.PrePlayerFixedUpdate(deltaTime);
		
		if (isActive) {
			state.collisionFlags = collisionFlags;
			// The old position and velocity are saved before integration, and STOP_ON_CONTACT
			// reads oldVel for its fudge direction.
			state.oldPos = state.pos;
			state.oldVel = state.vel;
			state.impactVel = Vector2.zero;
			
			// Position uses the velocity from before this step plus half the acceleration term;
			// velocity is updated after.
			state.pos += state.vel * deltaTime + .5f * accel * (deltaTime * deltaTime);
			state.vel += accel * deltaTime;
			state.RoundValues();
			// Cleared each step, so only the collision checks that follow can mark the object as
			// grounded.
			state.onGround = false;
			
			if (collisionFlags != CollisionFlags.NONE) {
				game.physicsSystem.CheckCurveCollision(ref state, radius * transform.localScale.x, deltaTime, accel);
				game.physicsSystem.CheckShapeCollision(ref state, radius * transform.localScale.x, true);
			}
			
			if (type == PhysType.STOP_ON_CONTACT && state.onGround == true) {
				if (stopFudge > 0) {
					// Pushes the object a fixed distance along its incoming direction so that it
					// settles into the surface.
					state.pos += state.oldVel.normalized * stopFudge;
				}
				
				state.vel = Vector2.zero;
				isActive = false;
			
				if (visibilityMode == VisibilityMode.NORMAL) {
					if (stopSnd != null && ghostIdx == -1) {
						game.PlaySoundAtPos(stopSnd, transform.position);
					}						
					SpawnParticlesAtPosition(stopParticles, stopParticleOffset);
				}
			}
			
			if (type == PhysType.FULL_PHYSICS) {
				if (state.onGround == true) {
					// Friction is applied relative to the ground's own velocity, so an object
					// sitting on a moving surface keeps that surface's motion.
					Vector2 vel = state.vel - state.groundVel;			// velocity along ground
					float speed = vel.magnitude;
					if (speed > 0) {
						// Speed drops linearly and stops at zero. For example, a speed of 1 with
						// friction 0.2 and a deltaTime of 0.02 becomes 0.996.
						speed = Mathf.Max( 0, speed - rollingFriction * deltaTime );
					}
					
					vel.Normalize();
					vel *= Mathf.Abs(speed);
					
					state.vel = vel + state.groundVel;		// put velocity back in world space
					
					if (vel.x > 0) {
						// Rolling without slipping: a speed of 6.28 on a circumference of 6.28
						// gives 360 degrees per second, and the sign follows the x direction.
						state.rotSpeed = speed * 360f / circumference;
					} else {
						state.rotSpeed = -speed * 360f / circumference;
					}
					
					// Stops only when both the ground and the object are almost still.
					if (deactivateIfStopped && state.groundVel.sqrMagnitude <= 0.01f && speed < 0.01f) {
						isActive = false;
						
						AudioSource snd = GetComponent<AudioSource>();
						if (snd != null) snd.Stop();
						
						if (stopSnd != null && ghostIdx == -1) {
							game.PlaySoundAtPos(stopSnd, transform.position);
						}
					}						
				}					
					
				float impactSpeed = state.impactVel.magnitude;
				// The cooldown is measured in real Time.time, so a burst of contacts plays at most
				// one sound per impactSndCooldown seconds.
				if (impactSpeed > impactSndSpeedRange.x && impactSnd != null && Time.time > soundCooldownTime) {
					soundCooldownTime = Time.time + impactSndCooldown;
					if ( ghostIdx == -1 ||  game.IsReplayGhost(ghostIdx) ) {
						// Maps impact speed across the range to a volume, then clamps it to 0.2 to
						// 1. With a range of (1.8, 6), a speed of 3.9 gives 0.5 and a speed of 2
						// gives 0.2.
						float volume = Mathf.Clamp((impactSpeed - impactSndSpeedRange.x) / (impactSndSpeedRange.y - impactSndSpeedRange.x), .2f, 1f);
						game.PlaySoundAtPos(impactSnd, state.pos, volume);
					}
				}
			}		
			
			state.rotDegs += state.rotSpeed * deltaTime;
			UpdatePhysicsShape(false);
			
			// Falling below the level's kill height disables the object, turns off its collisions
			// and hides it.
			if (state.pos.y < game.levelMgr.KillY) {
				isActive = false;
				collisionFlags = CollisionFlags.NONE;
				SetVisibilityMode(VisibilityMode.HIDDEN);
			}
		
			// Plays once per reset, for the main object only, the first time it passes
			// triggerSoundX.
			if (ghostIdx == -1 && triggerSnd != null && playedTriggerSound == false) {
				if (state.pos.x > triggerSoundX) {
					game.PlaySoundAtPos(triggerSnd, state.pos);
					playedTriggerSound = true;
					SpawnParticlesAtPosition(triggeredParticles, Vector2.zero);
				}
			}
		}
	}
}
