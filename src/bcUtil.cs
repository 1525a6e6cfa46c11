using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public static class bcUtil {
	// Rival codes are base 32 without the letters that read like digits, plus one check letter.
	private const string kCodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

	public static string CalculateMD5Hash(string input) {
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
		StringBuilder sb = new StringBuilder(32);
		for (int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	// Cubic Hermite blend from p0 to p1, with start and end slopes v0 and v1 given per unit of t.
	public static float CubicBlend(float p0, float p1, float v0, float v1, float t) {
		float t2 = t * t;
		float t3 = t2 * t;
		return (2 * t3 - 3 * t2 + 1) * p0 + (t3 - 2 * t2 + t) * v0 + (-2 * t3 + 3 * t2) * p1 + (t3 - t2) * v1;
	}

	public static string GetVersionString() {
		return CurrentBundleVersion.version;
	}

	public static string RivalCodeFromId(int id) {
		string code = string.Empty;
		int value = id;
		do {
			code = kCodeChars[value % kCodeChars.Length] + code;
			value /= kCodeChars.Length;
		} while (value > 0);
		return code + kCodeChars[CodeCheck(code)];
	}

	// -1 when the code is not one that RivalCodeFromId gives.
	public static int IdFromRivalCode(string code) {
		if (code == null) {
			return -1;
		}
		code = code.Trim().ToUpperInvariant();
		if (code.Length < 2 || code.Length > 7) {
			return -1;
		}
		string digits = code.Substring(0, code.Length - 1);
		int id = 0;
		foreach (char c in digits) {
			int digit = kCodeChars.IndexOf(c);
			if (digit < 0) {
				return -1;
			}
			id = id * kCodeChars.Length + digit;
		}
		if (kCodeChars.IndexOf(code[code.Length - 1]) != CodeCheck(digits) || RivalCodeFromId(id) != code) {
			return -1;
		}
		return id;
	}

	private static int CodeCheck(string digits) {
		int sum = 7;
		for (int i = 0; i < digits.Length; i++) {
			sum = sum * 31 + kCodeChars.IndexOf(digits[i]) * (i + 3);
		}
		return (sum & 0x7fffffff) % kCodeChars.Length;
	}

	public static void PrintTextureStats() {
		UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
		long bytes = 0;
		foreach (Texture tex in textures) {
			bytes += (long)tex.width * tex.height * 4;
		}
		Debug.Log("Textures loaded: " + textures.Length + ", about " + (bytes / 1024) + " KB");
	}

	public static void TakeScreenshot() {
		string file = ScreenshotName("");
		Application.CaptureScreenshot(file);
		Debug.Log("Screenshot saved to " + file);
	}

	// The store sizes of the iPhone screens, as multiples of the game's own screen.
	public static void TakeIphoneScreenshots() {
		for (int size = 1; size <= 2; size++) {
			string file = ScreenshotName("_x" + size);
			Application.CaptureScreenshot(file, size);
			Debug.Log("Screenshot saved to " + file);
		}
	}

	private static string ScreenshotName(string postFix) {
		return Path.Combine(Application.persistentDataPath, "Screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + postFix + ".png");
	}
}
