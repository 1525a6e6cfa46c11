/// <summary>
/// Playable characters, whose values index bcCharacter.characterNames; NONE comes after the two
/// real ones.
/// </summary>
public enum CharacterType {
	BINTURONG = 0,
	RED_PANDA = 1,
	NONE = 2,
}
