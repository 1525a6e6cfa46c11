using UnityEngine;

[ExecuteInEditMode]
public class ParallaxLayer : bcGameObject 
{	
	public Vector2					scrollScale = Vector2.one;
	
	// Update the parallax state on level reset
	public override void OnLevelReset () {
		UpdateTransform();
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		UpdateTransform();

	}

	void UpdateTransform() {
		if (Camera.main != null) {
			// scrollScale 1 moves with the world; 0 keeps the layer fixed to the camera. For
			// example, 0.5 at camera x 10 puts the layer at x 5.
			float x = Camera.main.transform.position.x * (1 - scrollScale.x);
			float y = Camera.main.transform.position.y * (1 - scrollScale.y);
			
			Vector3 pos = new Vector3(x, y, transform.localPosition.z);
			
			// The transform is written only when it changes, which avoids dirtying it in edit
			// mode.
			if (transform.localPosition != pos) {
				transform.localPosition = pos;
			}
		}
	}
}
