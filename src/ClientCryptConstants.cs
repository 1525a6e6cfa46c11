/// <summary>
/// Salts for the hashes sent to the score server and kept with local saves.
/// </summary>
public static class ClientCryptConstants {
	public const string kStr1 = "q7Rn2vXc";
	public const string kStr3 = "Lm4tWz9e";
}
