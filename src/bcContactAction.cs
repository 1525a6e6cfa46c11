/*
 * Squashes the object along one axis when a character hits it, in proportion to impact speed, and
 * springs it back over time. OnPlayerContact sets the amount, FixedUpdate decays it, and Update
 * writes it into the scale.
 */
using UnityEngine;

public class bcContactAction : bcGameObject 
{
	public enum SquashAxis
	{
		AXIS_Y,
		AXIS_X,
	};

	private float squashPercent;
	private float squashEaseIn;

	public SquashAxis squashAxis = SquashAxis.AXIS_Y;
	public float squashMax = 0.25f;
	public float squashContactSpeedMax = 6.0f;
	public float squashRecoverRate = 6.0f;

	public AudioClip contactSnd;

	void Awake() 
	{
		OnInit();	
	}

	void Update()
	{
		// The first frame after a contact shows only half the squash, easing it in.
		float squashScaled = squashEaseIn > 0.0f ? squashPercent * 0.5f : squashPercent;
		squashEaseIn = 0.0f;

		if (squashAxis == SquashAxis.AXIS_Y)
		{
			transform.localScale = new Vector3(1.0f - squashScaled * squashMax,
				                                  1.0f + squashScaled * squashMax, 1.0f);
		}
		else
		{
			transform.localScale = new Vector3(1.0f + squashScaled * squashMax,
				1.0f - squashScaled * squashMax, 1.0f);
		}
	}

	void FixedUpdate()
	{
		squashPercent = Mathf.Max(squashPercent - Time.fixedDeltaTime * squashRecoverRate, 0.0f);
    }

	public void OnPlayerContact(float contactSpeed)
	{
		// Example: speed 3 against a maximum of 6 gives 0.5; with squashMax 0.25 on AXIS_Y, the
		// scale becomes (0.875, 1.125).
		squashPercent = Mathf.Clamp01(contactSpeed / squashContactSpeedMax);
		squashEaseIn = 1.0f;

		if (contactSnd != null)
		{
			game.PlaySound(contactSnd);
		}
	}
}
