/*
 * Animates a sprite by scrolling its local position, fading its alpha, swapping to a triggered
 * sprite and applying fog settings to its material. Scrolling and fading pause while the game is
 * paused, and level reset restores the original sprite and position.
 */
using UnityEngine;

public class SpriteExtras : bcGameObject {
	public Vector2 scrollSpeed = Vector2.zero;
	public bool resetAfterOneScroll = false;
	public bool showInPrerace = true;
	public float uvScrollSpeed = 0;
	public float fogAmount = 0;
	public Color fogColor = new Color(0.41f, 0.51f, 0.83f);
	
	
	private Vector3 initialPos;
	private Vector2 totalScroll;
	private float scrollLoopAmount;
	private bool replacedMaterial = false;
	
	public bool animateAlpha = false;
	public float alphaPerSec = 1;
	private float alpha = 0;
	private float alphaRate = 1;
	SpriteRenderer sprite;
	Sprite oldSprite;
	public Sprite triggeredSprite;
	
	void Awake() {
		initialPos = transform.localPosition;
		sprite = gameObject.GetComponent<SpriteRenderer>();
		if (sprite) {
			// The loop length is the sprite's full world width.
			scrollLoopAmount = sprite.bounds.extents.x * 2f;
			oldSprite = sprite.sprite;
		}
		UpdateMaterial();
		OnInit();
	}
	
	void UpdateMaterial() {
		// Reading renderer.material gives this renderer its own material instance, which OnDestroy
		// frees when fog was applied.
		if (this.renderer != null && fogAmount != 0 && renderer.material.shader == Shader.Find("Sprites/Default-Fog")) {
			replacedMaterial = true;
			renderer.material.SetFloat("_FogAmount", fogAmount);
			renderer.material.SetColor("_FogColor", fogColor);
		}
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	void OnDestroy() {
		if (replacedMaterial) {
			DestroyImmediate(this.renderer.material);
		}
	}
	
	public override void OnLevelReset() {
		if (sprite != null && oldSprite != null) {
			sprite.sprite = oldSprite;
		}
		ResetScroll();
		
		Update();
	}

	public void OnTriggered(int ghostIdx) {
		if (ghostIdx == -1 || game.IsReplayGhost(ghostIdx))	{
			if (triggeredSprite != null) {
				sprite.sprite = triggeredSprite;
			}
		}
	}

	
	public void ResetScroll() {
		totalScroll = Vector2.zero;
	}
	
	public void ResetAnimation() {
		ResetScroll();
		if (animateAlpha) {
			// Fades out at twice the normal speed, so from alpha 1 with alphaPerSec 1 it reaches
			// zero in half a second and then fades back in.
			alphaRate = -2f;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Sprites that are hidden in prerace are turned off only during the countdown stage.
		if (!showInPrerace) renderer.enabled = game == null || !game.IsRaceStage(RaceStage.COUNTDOWN);
		
		if (game == null || game.isPaused == false) {
			if (animateAlpha) {
				alpha += alphaPerSec * alphaRate * Time.deltaTime;
				alpha = Mathf.Clamp01(alpha);
				if (alpha == 0) {
					alphaRate = 1;
				}
				if (sprite)
					sprite.color = new Color(1,1,1,alpha);
			}
			
			totalScroll += Time.deltaTime * scrollSpeed;
			
			if (resetAfterOneScroll && Mathf.Abs(totalScroll.x) > scrollLoopAmount) {
				// Wraps x back by one width, so with a width of 10 a scroll of 10.2 becomes 0.2
				// and tiled art seems to loop.
				totalScroll.x += totalScroll.x > 0 ? -scrollLoopAmount : scrollLoopAmount;
			}
			
			transform.localPosition = new Vector3(initialPos.x + totalScroll.x, initialPos.y + totalScroll.y, transform.localPosition.z);
		}
	}
}
