/*
 * Moves an object inside a box centred on its starting local position and reverses each axis at
 * the box edges, while a randomly sped clock drives a small wobble and a horizontal squash.
 */
using UnityEngine;

public class Creature : MonoBehaviour
{
	public Vector2 boxExtent;
	public Vector2 initialVel;
	public Vector2 velRange;
	public Vector2 flickerAmount;
	public Vector2 flickerRate;

	public float randomization;

	Vector2 pos;
	Vector2 vel;
	Vector2 scale;
	float flicker;

	Vector2 initialPos;
	Vector2 initialScale;
	float flickerTime;

	void Awake() {
		initialPos = transform.localPosition;
		initialScale = transform.localScale;

		pos = Vector2.zero;
		scale = initialScale;

		vel = initialVel;
		vel.x += Random.Range(-velRange.x, velRange.x);
		vel.y += Random.Range(-velRange.y, velRange.y);

		// The random start gives each instance a different wobble phase.
		flickerTime = Time.time + Random.Range(0f, 10f);
	}

	void Update() {
		flickerTime += Time.deltaTime * Random.Range(0.5f, 1.5f);
		// Cosine times 2 is clamped to 0.75–1, so the width only dips while the cosine is below
		// 0.5.
		scale.x = initialScale.x * Mathf.Clamp(Mathf.Cos(flickerTime * 40f) * 2, 0.75f, 1f);

		pos += vel * Time.deltaTime;

		// The velocity flips only when moving outward, so an object already past the edge is not
		// flipped again on every frame.
		if (pos.x >= boxExtent.x && vel.x > 0) {
			vel.x = -vel.x;
		}

		if (pos.x <= -boxExtent.x && vel.x < 0) {
			vel.x = -vel.x;
		}

		if (pos.y >= boxExtent.y && vel.y > 0) {
			vel.y = -vel.y;
		}

		if (pos.y <= -boxExtent.y && vel.y < 0) {
			vel.y = -vel.y;
		}

		Vector2 flickerPos = new Vector2(flickerAmount.x * Mathf.Cos(flickerTime * flickerRate.x), flickerAmount.y * Mathf.Sin(flickerTime * flickerRate.y));
		transform.localPosition = initialPos + pos + flickerPos;
		transform.localScale = scale;
	}

}
