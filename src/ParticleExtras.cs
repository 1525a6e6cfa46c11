using UnityEngine;

public class ParticleExtras : bcGameObject 
{
	public string			layerName;
	public int				layerOrder;
	public float			destroyTime;
	public bool				resetOnLevelReset;
	public bool				destroyOnLevelReset;

	// Use this for initialization
	void Start () {
		renderer.sortingLayerName = layerName;
		renderer.sortingOrder = layerOrder;

		if (destroyTime > 0) {
			// Zero or a negative value means the object lives until a level reset removes it.
			Destroy(gameObject, destroyTime);
		}
	}
	
	// Restart or remove the particles when the level is reset
	public override void OnLevelReset () {
		if (resetOnLevelReset) {
			// Stop then Play restarts the particles from the beginning.
			particleSystem.Stop();
			particleSystem.Play();
		}

		if (destroyOnLevelReset) {
			// This short delay defers destruction rather than destroying mid-reset.
			Destroy(gameObject, 0.01f);
		}
	}
}
