/*
 * Sets a quad renderer's sorting layer and, once triggered, slides its scrolling texture. The
 * offset grows linearly to scrollAmount over scrollTime seconds and then holds until level reset.
 */
using UnityEngine;

public class QuadExtras : bcGameObject {
	public string layerName = string.Empty;
	public int orderInLayer = 0;
	public float scrollTime = 0f;
	public float scrollAmount = 1f;
	
	bool replacedMaterial = false;
	float currentScrollTime = 0f;
	bool scrollActive = false;
	
	// Use this for initialization
	void Start () {
		OnInit();
		SetRenderOrder();
		UpdateMaterial();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void SetRenderOrder()
	{
		// An empty layerName leaves the renderer's existing sorting untouched.
		if (this.renderer != null && layerName != string.Empty) {
			this.renderer.sortingLayerName = layerName;
			this.renderer.sortingOrder = orderInLayer;
		}
	}
	
	void OnDrawGizmos() {
		// Reapplies sorting in the editor so that edits show up without entering play mode.
		SetRenderOrder();
	}
	
	void UpdateMaterial() {
		// A quad with the scrolling shader reads renderer.material here, which gives it its own
		// material instance for OnDestroy to free.
		if (this.renderer != null && scrollTime != 0f && renderer.sharedMaterial.shader == Shader.Find("Sprites/TexQuadScroll")) {
			replacedMaterial = renderer.material != null;
		}
	}
	
	void OnDestroy() {
		if (replacedMaterial) {
			DestroyImmediate(this.renderer.material);
		}
	}
	
	public void FixedUpdate() {
		if (scrollActive) {
			currentScrollTime += Time.fixedDeltaTime;
			// The fraction is clamped, so with scrollTime 2 and scrollAmount 1 the offset is 0.5
			// after one second and stays at 1 from two seconds on.
			float scrollX = scrollAmount * Mathf.Clamp(currentScrollTime / scrollTime, -1f, 1f);
			renderer.material.SetVector("_TexScrollStart", new Vector4(-scrollX, 0f));
		}
	}
	
	public void OnTriggered(int ghostIdx) {
		// Only the live player or the replayed ghost starts the scroll.
		if (ghostIdx == -1 || game.IsReplayGhost(ghostIdx))	{
			scrollActive = true;
		}
	}
	
	public override void OnLevelReset() {
		// Only a quad that actually scrolled is rewound, with its shader offset cleared to zero.
		if (scrollActive) {
			scrollActive = false;
			currentScrollTime = 0f;
			renderer.material.SetVector("_TexScrollStart", Vector4.zero);
		}
	}
}
