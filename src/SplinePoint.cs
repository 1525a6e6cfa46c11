/*
 * Marks a spline control point with its tangent settings. It hides its own renderer when placed
 * under a LevelCurve, and it draws that curve's gizmos when selected.
 */
using UnityEngine;

public class SplinePoint : MonoBehaviour {
	public float tangent;
	
	public bool useRightTangent = false;
	public float rightTangent;
	
	public bool allowTopMesh = true;
	
	// Use this for initialization
	void Start () {
		LevelCurve lc = GetComponentInParent(typeof(LevelCurve)) as LevelCurve;
		if (lc != null) {
			renderer.enabled = false;
		}
	}
	
	void OnDrawGizmosSelected() {
		LevelCurve lc = GetComponentInParent(typeof(LevelCurve)) as LevelCurve;
		if (lc != null) {
			lc.OnDrawGizmosSelected();
		}
	}
}
