/*
 * Base for objects that triggers activate. OnTriggered either forwards a ghost's trigger to that
 * ghost's copy or activates this object, at once or after activateDelay. PrePlayerFixedUpdate
 * counts down both the delay and resetTime, after which OnLevelReset runs. The timers advance only
 * while a subclass calls PrePlayerFixedUpdate.
 */
using UnityEngine;

public class bcTriggerable : bcGameObject 
{
    // Delay in seconds for toggling between the off and on position.
	public float activateDelay = 0.0f;
	private float timeTilActivate = 0.0f;

    // Delay in seconds before returning to the off position.
	private bool defaultActive = false;
	public bool isActive = true;
	public float resetTime = 0.0f;
	private float timeTilReset = 0.0f;

	/// <summary>
	/// Per-ghost copies of this object, indexed by ghost slot; null entries are skipped by
	/// OnTriggered.
	/// </summary>
	protected bcTriggerable[] ghostObjComps = new bcTriggerable[bcGame.MAX_GHOSTS];
	protected int ghostIdx = -1;

	protected override void OnInit()
	{
		base.OnInit();

		defaultActive = isActive;
	}

	public virtual void ResetVariables()
	{
		isActive = defaultActive;
		timeTilActivate = 0.0f;
		timeTilReset = 0.0f;
	}

	public virtual void SetGhostIndex(int idx)
	{
		ghostIdx = idx;
	}

	public virtual void SetupGhostObjects()
	{}

	protected virtual void OnActivate(int ghostIdx)
	{
		isActive = true;
	}

	public virtual void OnTriggered(int ghostIdx)
	{
		// Map user triggers to ghost triggers.
		if (ghostIdx >= 0)
		{
			if (ghostObjComps[ghostIdx])
			{
				// Passing -1 makes the copy take the activation path itself.
				ghostObjComps[ghostIdx].OnTriggered(-1);
			}
		}
		else if (!isActive)
		{
			// Triggers on an already active object are ignored. A resetTime of 0 never starts the
			// reset countdown, so the object stays active.
			timeTilReset = resetTime;

			if (activateDelay <= 0.0f)
			{
				OnActivate(this.ghostIdx);
			}
			else
			{
				timeTilActivate = activateDelay;
			}
		}
	}

	public virtual void PrePlayerFixedUpdate(float deltaTime)
    {
		if (timeTilActivate > 0.0f)
		{
			timeTilActivate -= deltaTime;
			if (timeTilActivate <= 0.0f)
			{
				OnActivate(ghostIdx);
			}
		}

		if (timeTilReset > 0.0f)
		{
			timeTilReset -= deltaTime;
			if (timeTilReset <= 0.0f)
			{
				OnLevelReset();
			}
		}
    }
	
}
