using UnityEngine;

//
// our main struct class describing dynamic state info of the player
// including position, velocity, grounded state, and rolling state 
//
public struct PlayerState {
	public Vector2 pos;
	public Vector2 vel;
	public float rotDegs;
	public float rotSpeed;
	public Vector2 oldPos;
	public Vector2 oldVel;
 	
	public bool onGround;
	public bool groundIsCurve;
	public eSoundMaterial groundMaterial;
	public Vector2 groundVel;
	public Vector2 groundNormal;
 	
	public Vector2 impactVel;
 	
	public float offGroundTime;		// 10.0f means you are IN AIR
	public float rollTransformTime;	// 10.0f means you are not transforming; 0 means you are FULLY TRANSFORMED into a rollball
    public bool isRolling;			// used to tell if user is in the Rollball formed state or not (FULLY formed. Different than rollTransformTime == 0)
 	public bool isJumping;
	public bool isDead;
    public bool isGliding;
	
	public float standingRadius;
	public float rollRadius;
	public float jumpRadius;
	
	public bool isGhost;
	public int ghostIdx;
	
	public bool isPhysicsObject;
	public CollisionFlags collisionFlags;

	/// <summary>
	/// ghostIdx of -1 marks the player rather than a ghost, and collision starts on ALL channels.
	/// </summary>
	public void Init(float inStandingRadius, float inRollRadius, float inJumpRadius) {
		standingRadius = inStandingRadius;
		rollRadius = inRollRadius;
		jumpRadius = inJumpRadius;
		isGhost = false;
		isPhysicsObject = false;
		collisionFlags = CollisionFlags.ALL;
		ghostIdx = -1;
		
		ResetState();
	}
	
	public void ResetState() {
		pos.Set(0,0);
		vel.Set(0,0);
		// Old values are copied after zeroing so the previous frame matches the current one and no
		// false movement appears after a reset.
		oldPos = pos;
		oldVel = vel;
		groundVel.Set(0,0);
		rotDegs = 0;
		rotSpeed = 0;
		onGround = false;
		// 10.0f is the sentinel for fully airborne and for not transforming, matching the field
		// comments.
		offGroundTime = 10.0f;
		rollTransformTime = 10.0f;
		isRolling = false;
		isJumping = false;
		isDead = false;
		isGliding = false;
		impactVel = Vector2.zero;
	}
	
	/// <summary>
	/// Rolling takes precedence over jumping when both flags are set.
	/// </summary>
	public float GetRadius() {
		if (isRolling) {
			return rollRadius;
		}
		
		if (isJumping) {
			return jumpRadius;
		}
		
		return standingRadius;
	}

	/// <summary>
	/// Rounds position and velocity to three decimals, e.g. 1.23456 becomes 1.235. This keeps the
	/// values repeatable from run to run, which recorded ghost runs rely on.
	/// </summary>
	public void RoundValues() {
		pos.x = Mathf.Round(pos.x * 1000);
		pos.x /= 1000;
		pos.y = Mathf.Round(pos.y * 1000);
		pos.y /= 1000;
		
		vel.x = Mathf.Round(vel.x * 1000);
		vel.x /= 1000;
		vel.y = Mathf.Round(vel.y * 1000);
		vel.y /= 1000;
	}
}
