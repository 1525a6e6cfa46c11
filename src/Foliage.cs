/*
 * Animates a decoration around its starting pose with cosine sway, a pulsing scale and elliptical
 * position jitter, all driven by runTime plus a per-object phase seed. OnLevelReset sets runTime
 * to minus the countdown, so the animation clock passes zero once that many seconds have elapsed.
 */
using UnityEngine;

public class Foliage : bcGameObject
{
	public float rotateDegs = 50;
	public float rotateSpeed = 2f;
	public Vector2 scale = Vector2.zero;
	public float scaleSpeed = 2f;
	public Vector2 posJitter = Vector2.zero;
	public float posJitterSpeed;

	public float seed;
	float initialSeed;

	public float finalScale = 1f;
	public float finalScaleStartTime;
	public float finalScaleTime = 5f;

	public float secondaryScale;
	public float secondarySpeed = 2.4f;

	// UNITY
	void Awake () {
		OnInit();
	}

	// UNITY
	// Called after Awake when the object is active 
	void Start () {
		initialPos = transform.localPosition;
		initialRot = transform.localEulerAngles.z;
		initialScale = transform.localScale;

		initialSeed = seed;
		// A zero seed is replaced by a phase taken from world position, e.g. (2, 1) gives 45.
		if (initialSeed == 0) {
			initialSeed = transform.position.x * 10 + transform.position.y * 25;
		}
	}

	// INTERFACE
	public override void OnLevelReset () {

		runTime = game != null ? -game.GetCountdownTime() : 0f;
	}

	float runTime;

	float initialRot;
	Vector3 initialScale;
	Vector3 initialPos;

	// UNITY
	// Update is called once per frame
	void Update () {

		runTime += Time.deltaTime;

		// rotation
		float finalRot = initialRot + Mathf.Cos(runTime * rotateSpeed + initialSeed) * rotateDegs / Mathf.PI;

		// A second sway runs secondarySpeed times faster, scaled by secondaryScale.
		if (secondaryScale > 0) {
			finalRot += Mathf.Cos(runTime * rotateSpeed * secondarySpeed + initialSeed) * rotateDegs * secondaryScale / Mathf.PI;
		}
		transform.localEulerAngles = new Vector3(0, 0, finalRot);

		// scale
		float finalScaleX = Mathf.Cos(runTime * scaleSpeed + initialSeed);
		// The multiplier eases from 1 to finalScale over finalScaleTime seconds after
		// finalScaleStartTime. With a start of 0 and a time of 5, it is halfway at runTime 2.5.
		float finalScaleMult = Mathf.Lerp(1f, finalScale, Mathf.Clamp01((runTime - finalScaleStartTime) / finalScaleTime));
		transform.localScale = new Vector3(initialScale.x * (1 + finalScaleX * scale.x), initialScale.y * (1 + finalScaleX * scale.y)) * finalScaleMult;

		// position
		float finalPosX = Mathf.Sin(runTime * posJitterSpeed + initialSeed) * posJitter.x;
		float finalPosY = Mathf.Cos(runTime * posJitterSpeed + initialSeed) * posJitter.y;

		transform.localPosition = initialPos + new Vector3(finalPosX, finalPosY);
	}

}
