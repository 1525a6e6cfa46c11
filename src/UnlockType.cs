/// <summary>
/// Unlock conditions: none, or a Facebook connection.
/// </summary>
public enum UnlockType {
	NONE = 0,
	FACEBOOK_CONNECT,
}
