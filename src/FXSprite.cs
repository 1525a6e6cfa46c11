using UnityEngine;

public class FXSprite : bcGameObject {
	Vector2 pos;
	Quaternion rotation;
	Vector2 vel;
	float lifeTime = 5f;
	float rotVel;
	Vector2 accel = new Vector2(0, -5f);

	// Use this for initialization
	void Start () {
	
	}

	public void Init(Vector2 newPos, Quaternion newRotation, Vector2 newScale, Vector2 newVel, Sprite newSprite, Color color) {
		pos = newPos;
		rotation = newRotation;
		vel = newVel;
		transform.localScale = newScale;
		// Spin opposes horizontal velocity at 7 degrees per unit, capped at ±25 deg/s.
		rotVel = Mathf.Clamp(-vel.x * 7f, -25, 25);

		SpriteRenderer sprite = GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
		sprite.sprite = newSprite;
		sprite.sortingLayerName = "Foreground";
		sprite.sortingOrder = 50;
		sprite.color = color;

		// destroy after time
		Destroy(gameObject, lifeTime);
	}

	// Update is called once per frame
	void Update () {
		// update position
		pos += vel * Time.deltaTime;
		// Position is advanced before velocity, so each frame uses the previous frame's velocity.
		vel += accel * Time.deltaTime;

		// update rotation
		rotation *= Quaternion.AngleAxis(rotVel * Time.deltaTime, Vector3.forward);

		// apply position change
		transform.position = pos;
		transform.rotation = rotation;
	}
}
