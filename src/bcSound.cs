/*
 * Drives an AudioSource in a level in one of several ways: it plays on reset, at a set course
 * time, or when triggered, or it loops random clips with random gaps when mixerLoop is set. Volume
 * is the game's sound option times this object's volume. Update also advances the base class's
 * activation and reset timers.
 */
using UnityEngine;

public class bcSound : bcTriggerable 
{
	public bool startPlaying = false;
	private bool playedSound = false;

	private AudioSource source;
	public float volume = 1.0f;
	public bool mixerLoop = false;
	public float startSoundTime = -1.0f;

	public AudioClip[] snds;
	public float delayMin;
	public float delayMax;
	private float nextSndTime;

	void Awake() 
	{
		OnInit();	
	}

	// Use this for initialization
	void Start () 
	{
		source = gameObject.GetComponent<AudioSource>();
		// Relies on OnInit in Awake having set game.
		source.volume = game.options.soundVolume * volume;
	}

	public override void OnLevelReset()
	{
		source = gameObject.GetComponent<AudioSource>();
		source.volume = game.options.soundVolume * volume;

		if (source.enabled)
		{
			if (!startPlaying)
			{
				source.Stop();
				playedSound = false;
			}
			else
			{
				source.Play();
				playedSound = true;
			}
		}

		ResetVariables();

		if (mixerLoop)
		{
			// In mixer mode, startSoundTime is an offset from now on the Time.time clock, not
			// course time.
			nextSndTime = Time.time + startSoundTime;
		}
	}

	void Update()
	{
		if (!playedSound && !mixerLoop && startSoundTime >= 0.0f)
		{
			if (game.GetCourseTime() >= startSoundTime)
			{
				playedSound = true;
				source.Play();
			}
		}

		if (mixerLoop && Time.time > nextSndTime)
		{
			source.clip = snds[Random.Range(0, snds.Length)];
			source.Play();
			// The next clip starts after this one ends plus a random gap: a 3 s clip with delays
			// of 1–2 gives 4–5 s.
			nextSndTime = Time.time + source.clip.length + Random.Range(delayMin, delayMax);
		}

		PrePlayerFixedUpdate(Time.deltaTime);
	}

	public void OnUpdateVolume(float gameVolume)
	{
		source.volume = gameVolume * volume;
	}

	protected override void OnActivate(int ghostIdx)
	{
		isActive = true;
		// The sound plays only for the player or a replay ghost.
		if (game.IsReplayGhost(ghostIdx) || ghostIdx == -1)
		{
			source.Play();
		}
	}
}
