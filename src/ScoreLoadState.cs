/// <summary>
/// Progress of loading a score list: not started, loading, ready, or failed.
/// </summary>
public enum ScoreLoadState {
	UNLOADED = 0,
	IN_PROGRESS,
	READY,
	FAILED,
}
