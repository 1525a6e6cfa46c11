/*
 * A trigger that pushes characters along its own facing. It passes the boost, acceleration and
 * slow settings to the character's OnSpeedBoost, and for continuous zones it flags the character
 * as being inside an air current.
 */
using UnityEngine;

public class SpeedBoost : Trigger {
	public float boostSpeed = 6f;
	public float boostMax = 10f;
	public bool addVelocity = true;
	
	Vector2 boostVelocity = Vector2.zero;
	Vector2 boostAccel = Vector2.zero;
	public float boostMin = 0f;
	public float boostAccelSpeed = 0f;
	public float slowSpeed = 0f;
	public float slowPerSec = 0f;
	public float slowMinSpeed = 0f;
	const float kDegToRad = Mathf.PI / 180;
	
	Animator anim;

	protected override void OnInit() {
		base.OnInit();
		// The z angle is read once at init and turned into a direction vector, so a rotation of 90
		// with boostSpeed 6 gives (0,6).
		boostVelocity.x = boostSpeed * Mathf.Cos(transform.rotation.eulerAngles.z * kDegToRad);
		boostVelocity.y = boostSpeed * Mathf.Sin(transform.rotation.eulerAngles.z * kDegToRad);
		
		boostAccel.x = boostAccelSpeed * Mathf.Cos(transform.rotation.eulerAngles.z * kDegToRad);
		boostAccel.y = boostAccelSpeed * Mathf.Sin(transform.rotation.eulerAngles.z * kDegToRad);
		
		anim = GetComponent<Animator>();
	}
	
	protected override void OnTrigger(TriggerChar c) {
		base.OnTrigger(c);
		
		c.obj.OnSpeedBoost(boostVelocity, addVelocity, boostAccel, boostMin, boostMax, slowSpeed, slowPerSec, slowMinSpeed, game.GetFixedDelta());
		// Only continuous zones that accelerate count as air currents, and OnTriggerOff clears the
		// flag with the same test.
		if (isContinuous && boostAccelSpeed != 0) {
			c.obj.isInAirCurrent = true;
		}
		
		if (!isContinuous && anim != null) {
			// Restarts the shimmer from frame zero, for the live player or the replayed ghost
			// only.
			if (c.ghostIdx == -1 || game.IsReplayGhost(c.ghostIdx)) {
				anim.Play("BoostShimmer", 0, 0f);
			}
		}
	}	
	
	protected override void OnTriggerOff(TriggerChar c) {
		if (isContinuous && boostAccelSpeed != 0) {
			c.obj.isInAirCurrent = false;
		}
	}
}
