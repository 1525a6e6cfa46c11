/*
 * A collectible coin that only the live player can take. On level reset it shows as inactive if
 * the game already records this pickup, and otherwise it shows normally.
 */
using UnityEngine;

public class Pickup : Trigger {
	public enum PickupType {
		COIN,
	}
	
	public PickupType pickupType;

	// Use this for initialization
	protected override void OnInit() {
		base.OnInit();
	}
	
	public override void OnLevelReset() {
		isActive = true;
		
		// OnLevelReset can run before initialization, so game is set up on demand.
		if (game == null)
			OnInit();
		
		if (game.HavePickup()) {
			SetVisibilityMode(bcGameObject.VisibilityMode.INACTIVE);
		} else {
			SetVisibilityMode(bcGameObject.VisibilityMode.NORMAL);
		}
		
		base.OnLevelReset();
	}
	
	protected override void OnTrigger(TriggerChar c) {
		base.OnTrigger(c);
	
		// Ghost characters pass through without collecting it.
		if (c.ghostIdx < 0) {
			SetVisibilityMode(bcGameObject.VisibilityMode.HIDDEN);
			isActive = false;
			game.UnlockPickup(transform.position);
		}
	}
}
