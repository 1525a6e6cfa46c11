// Global namespace on purpose: it must take precedence over UnityEngine.CollisionFlags.
[System.Flags]
public enum CollisionFlags {
	NONE = 0,
	PLAYER = 1,
	GHOST0 = 2,
	GHOST1 = 4,
	GHOST2 = 8,
	GHOST3 = 16,
	GHOSTS = GHOST0 | GHOST1 | GHOST2 | GHOST3,
	CHARACTER = PLAYER | GHOSTS,
	ALL = ~0,
}
