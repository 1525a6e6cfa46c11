/// <summary>
/// Medal tiers a finished race can earn, from NONE up to STAR.
/// </summary>
public enum AwardedMedals {
	NONE = 0,
	BRONZE = 1,
	SILVER = 2,
	GOLD = 3,
	STAR = 4,
}
