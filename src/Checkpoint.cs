/*
 * Reports a racer's finish to the game, with the time corrected to a fraction of the last physics
 * step.
 */
using UnityEngine;

public class Checkpoint : Trigger {
	protected override void OnTrigger(TriggerChar c) {
		// find x when trigger has been reached
		float x = c.obj.GetCenterPos().x;
		float triggerX = x - initialPos.x;
		float velX = c.obj.GetVel().x * Time.fixedDeltaTime;
		// Example: 0.2 past the trigger with 0.5 travelled per step gives 0.4, so time is 0.6 of a
		// step.
		float percentRun = UnityEngine.Mathf.Clamp(triggerX / velX, 0, 1);

		float time = Time.fixedDeltaTime * (1f - percentRun);
		
		if (c.ghostIdx == -1) {
			game.OnRaceFinished(time);
		}
		else {
			game.OnGhostRaceFinished(c.ghostIdx, time);
		}
	}
}
