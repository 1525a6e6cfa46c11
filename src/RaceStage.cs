/// <summary>
/// Stages of one race: the countdown, the race running, then finished or failed.
/// </summary>
public enum RaceStage {
	COUNTDOWN,
	IN_PROGRESS,
	FINISHED,
	FAILED,
}
