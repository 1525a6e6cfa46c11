/// <summary>
/// Kinds of player input: none, a jump, the release of a jump, or a roll.
/// </summary>
public enum InputType {
	NONE = 0,
	JUMP,
	JUMP_RELEASE,
	ROLL,
}
