/*
 * Keeps a shadow sprite under a character by casting downward from its position onto the physics
 * curves, fading the shadow with distance and on steep slopes. CreateDropShadow loads and
 * activates the shadow object, and the show, hide and update methods do nothing until it exists.
 * UpdateDropShadow also needs isActive and the object's own active flag, and hides the renderer
 * when no curve lies within maxDistance.
 */
using UnityEngine;

public class DropShadow : bcGameObject
{
	protected GameObject dropShadowObj;
	protected SpriteRenderer dropShadowSprite;
	public bool isActive = true;
	public Color dropShadowColor = Color.black;
	public float maxDistance = 1.5f;
	public float scale = 1f;

	// These methods are called when the object is created
	void Awake () {
		OnInit();
	}
	
	// Called after Awake when the object is active 
	void Start () {
	}

	public void CreateDropShadow(Color shadowColor) {
		dropShadowColor = shadowColor;
		// Create drop shadow
		if (dropShadowObj == null) {
			// The shadow is loaded once, but every call multiplies its x scale by scale again.
			dropShadowObj = Instantiate(Resources.Load("Char/DropShadow")) as GameObject;

			if (dropShadowObj != null) {
				dropShadowSprite = dropShadowObj.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			}
		}
		
		dropShadowObj.SetActive(true);
		
		Vector3 v = dropShadowObj.transform.localScale;
		v.x *= scale;
		dropShadowObj.transform.localScale = v;
	}
	
	
	public void HideDropShadow() {
		if (dropShadowObj != null) {
			dropShadowObj.SetActive(false);
		}
	}
	
	public void ShowDropShadow() {
		if (dropShadowObj != null) {
			dropShadowObj.SetActive(true);
		}
	}

	public void UpdateDropShadow(PlayerState state) {
		if (dropShadowObj != null && dropShadowObj.activeSelf && isActive) {
			float distance = 0f;
			Vector2 normal = Vector2.zero;

			// The ray starts 0.05 to the left unless the character is rolling.
			float xOff = state.isRolling ? 0f : -0.05f;
			Vector2 rayPos = state.pos + new Vector2(xOff, 0f);

			if (game.physicsSystem.FindCurveBelowPos(rayPos, maxDistance, state.collisionFlags, ref distance, ref normal)) {

				// Find rotation from normal
				float distanceFade = 1f - distance / maxDistance;
				
				float rotDegrees = bcCharacter.GetRotationDegreesFromNormal(normal);
				
				// If the shadow is near a wall, fade it out
				float slopeFade = Mathf.Clamp01((90 - Mathf.Abs(rotDegrees)) / 90 + 0.2f);

				dropShadowSprite.color = new Color(dropShadowColor.r, dropShadowColor.g, dropShadowColor.b, dropShadowColor.a * distanceFade * slopeFade);

				dropShadowObj.transform.position = rayPos + new Vector2(0f, -distance - 0.03f);
				dropShadowObj.transform.localRotation = Quaternion.Euler(0f, 0f, -rotDegrees);

				dropShadowObj.renderer.enabled = true;
				
			} else {
				dropShadowObj.renderer.enabled = false;
			}
		}
	}
}
