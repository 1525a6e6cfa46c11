/// <summary>
/// Which score list to show: local, friends or global, plus a default.
/// </summary>
public enum ScoreType {
	LOCAL = 0,
	FRIEND = 1,
	GLOBAL = 2,
	DEFAULT = 3,
}
