/*
 * Holds the bundle version as one read-only string.
 */
using UnityEngine;

public static class CurrentBundleVersion {
	public static readonly string version = "1.1.2";
}
