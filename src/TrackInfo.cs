/*
 * Holds the display names of worlds and tracks, and the track count per world, through one
 * instance kept alive across scene loads. The static name getters read that instance, so they
 * return fallback text until Awake has run, while GetNumTracksInWorld reads a static table and
 * works without it.
 */
using UnityEngine;

public class TrackInfo : MonoBehaviour
{
    public static TrackInfo instance = null;

    /// <summary>
    /// Indexed directly by 1-based world number, so entry 0 is padding; any world outside 0-3
    /// throws.
    /// </summary>
    static int[] numTracks = new int[] { 0 , 7, 7, 7 };

    [HideInInspector]
    public string[] trackNamesW1 = new string[] { "Track 1", "Track 2", "Track 3", "Track 4", "Track 5", "Track 6", "Track 7" };
    [HideInInspector]
    public string[] trackNamesW2 = new string[] { "Track 1", "Track 2", "Track 3", "Track 4", "Track 5", "Track 6", "Track 7" };
    [HideInInspector]
    public string[] trackNamesW3 = new string[] { "Track 1", "Track 2", "Track 3", "Track 4", "Track 5", "Track 6", "Track 7" };

    [HideInInspector]
    public string[] worldNames = new string[] { "World 1", "World 2", "World 3" };

    void Awake()
    {
        // Later copies, such as one in a reloaded scene, are destroyed at once so the first
        // instance stays the only one.
        if (instance)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;
        }
    }

    public static string GetWorldName(int world)
    {
        if (instance)
        {
            // World numbers are 1-based: world 1 maps to worldNames[0], and anything outside 1-3
            // falls through to the fallback text.
            int worldOffset = world - 1;
            if (worldOffset >= 0 && worldOffset < instance.worldNames.Length)
            {
                return instance.worldNames[worldOffset];
            }
        }

        return "missing world";
    }

    /// <summary>
    /// Track is 1-based and unchecked, so values outside 1-7 throw. Unknown worlds add no name, and
    /// an empty string comes back when there is no instance. For example, (2, 3, true) gives "2-3
    /// Track 3".
    /// </summary>
    public static string GetTrackName(int world, int track, bool showNumber = false, bool showName = true)
    {
        string trackName = string.Empty;
        if (instance)
        {
            if (showNumber)
            {
                // With both flags set, the number and the name are joined by two spaces.
                trackName = world + "-" + track;
                if(showName)
                {
                    trackName += "  ";
                }
            }

            if (showName)
            {
                if (world == 1)
                    trackName += instance.trackNamesW1[track - 1];
                if (world == 2)
                    trackName += instance.trackNamesW2[track - 1];
                if (world == 3)
                    trackName += instance.trackNamesW3[track - 1];
            }
        }

        return trackName;
    }

    public static int GetNumTracksInWorld(int world)
    {
        return numTracks[world];
    }
}
