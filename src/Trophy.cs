/// <summary>
/// An achievement with its kind, texts, online id and two unlock flags.
/// </summary>
public struct Trophy {
	public TrophyTypes type;
	public string name;
	public string description;
	public string onlineId;
	public bool unlocked;
	public bool gameCenterUnlocked;
}
