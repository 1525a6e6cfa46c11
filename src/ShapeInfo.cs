/*
 * A serializable record of one level shape: its kind, size and bounce settings, loop directions,
 * sound material and owning LevelShape, plus its position, rotation, velocity, spin and pivot.
 */
using UnityEngine;

[System.Serializable]
public struct ShapeInfo {
	public ShapeType shape;
	public float bounciness;
	public Vector2 bounceVelocity;
	public Vector2 extent;
	public float radius;
	public Vector2 loopUpDir;
	public Vector2 loopForwardDir;
	public LevelShape levelObj;
	public eSoundMaterial soundMaterial;
	public Vector2 pos;
	public Quaternion rot;
	public Vector2 vel;
	public float rotSpeed;
	public Vector2 pivotPos;
}
