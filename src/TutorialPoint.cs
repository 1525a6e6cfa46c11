/*
 * A hidden scene marker that holds tutorial messages and a triggered flag, which is cleared on
 * each level reset.
 */
using UnityEngine;

public class TutorialPoint : bcGameObject {
	
	public string[] messages;
	private bool triggered;
	
	// Use this for initialization
	void Start () {
		renderer.enabled = false;
	}

	public void OnTriggered()
	{
		triggered = true;
	}
	
	public bool WasTriggered()
	{
		return triggered;
	}
	
	public override void OnLevelReset()
	{
		triggered = false;
	}
}
