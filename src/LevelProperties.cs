using UnityEngine;

public class LevelProperties : MonoBehaviour 
{
	// controls the music that is currently being played. If false, no music will be played if the game is launched from this level.
	public bool						playMusic = true;
	
	// if true, the audio will fade out if this is the first track to be loaded
	public bool						fadeMusicOnStart = true;

	public AudioClip				Music;
	public bool						menuLevel;

	// Each scene/level exported out of Beat Sprint should have one of these assigned to it.	
	public int						version = 1;
	public bool						showDropShadow = false;

	public float					starTime;
	public float					goldTime;
	public float					silverTime;
	public float					bronzeTime;

	public Color					dropShadowColor = new Color(0, 0, 0, 0.35f);

	public float					musicVolume = 0.5f;

	public int						worldIndex;
	public int						trackIndex;

	public float KillY = -200f;

	public Tutorial	tutorial {
		get;
		private set;
	}

	GameOptions options;

	// called when object is created, before start
	void Awake() {
		// Menu levels skip name parsing, since their names need not follow the track pattern.
		if (!menuLevel) {
			GetIndexFromName(out worldIndex, out trackIndex, Application.loadedLevelName);
			tutorial = FindObjectOfType(typeof(Tutorial)) as Tutorial;

			TrackSelectMenu.UpdateSelectedTrack(trackIndex);
		}
	}

	/// <summary>
	/// Reads single digits at characters 1 and 3. For example, "W2T5" gives world 2, track 5. A
	/// digit past 9 cannot be expressed.
	/// </summary>
	public static void GetIndexFromName(out int worldIdx, out int trackIdx, string trackName) {
		try {
			worldIdx = System.Convert.ToInt32(trackName.Substring(1, 1));
			trackIdx = System.Convert.ToInt32(trackName.Substring(3, 1));
		} catch (System.Exception e) when (e is System.FormatException || e is System.ArgumentOutOfRangeException) {
			worldIdx = 0;
			trackIdx = 0;
			// The message uses the loaded level name, not trackName.
			Debug.LogError("Level Load : Invalid level name " + Application.loadedLevelName);
		}
	}

	// called at start
	void Start() {
		// Music is routed through GameOptions; without one in the scene, nothing plays.
		options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
		if (options != null) {
			options.UpdateMusicState(playMusic, Music, musicVolume, fadeMusicOnStart);
		}
	}

	public string GetLevelName(bool showNumber) {
		return TrackInfo.GetTrackName(worldIndex, trackIndex, showNumber, true);
	}

	public int GetNumTracksInWorld() {
		return TrackInfo.GetNumTracksInWorld(worldIndex);
	}

	public bool IsTutorialActive() {
		return tutorial != null && tutorial.IsActive();
	}

	public void OnLevelReset() {
		if (tutorial != null) {
			tutorial.OnLevelReset();
		}
	}

	/// <summary>
	/// Divides all medal times by 1.1 each time it is run, so repeating it compounds the change.
	/// </summary>
	[ContextMenu("Convert Times")]
	public void ConvertTimes() {
		float scale = 1.1f;
		starTime /= scale;
		goldTime /= scale;
		silverTime /= scale;
		bronzeTime /= scale;
	}
}
