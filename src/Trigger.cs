/*
 * Detects when the player or a ghost character overlaps an area (a circle, a rotated box, or a
 * vertical line crossed to the right) and fires effects: sound, particles, killing or deactivating
 * the character, and activating target objects. Per-character state lives in TriggerChar records
 * built by SetCharacterRefs: one for the player with ghostIdx -1, plus one per ghost slot. Each
 * step, PostPlayerFixedUpdate advances the optional on/off cycle and, while the trigger is active,
 * runs CheckCharacterOverlap. Start caches the position and the scaled box size used by the
 * overlap tests, so moving the object afterwards does not move the detection area.
 */
using UnityEngine;

public class Trigger : bcGameObject
{
	public enum CollisionType
	{
		CIRCLE,
		BOX,
		LINE,
	};

	public enum PositionType
	{
		CHARACTER_FEET,
		TRIGGER_CENTER,
	};

	/// <summary>
	/// lastTriggerTime of -1 means the trigger has never fired for this character and skips the
	/// cooldown. lastOverlap holds the previous step's result for edge detection, and timeInTrigger
	/// accumulates dwell time.
	/// </summary>
	protected class TriggerChar
	{
		public float lastTriggerTime = -1.0f;
		public float timeInTrigger = 0.0f;
		public bool lastOverlap = false;
		public bcCharacter obj = null;
		public int ghostIdx;

		public void Reset()
		{
			lastTriggerTime = -1.0f;
			lastOverlap = false;
			timeInTrigger = 0.0f;
		}
	};

	public CollisionType type = CollisionType.CIRCLE;
	public float circleRadius = 1.0f;
	public Vector2 boxExtent = new Vector2(1.0f, 1.0f);
	public bool isActive = true;
	/// <summary>
	/// Inspector value of isActive, captured in Awake so that OnLevelReset can restore it.
	/// </summary>
	private bool defaultActive;
	public float triggerCooldown = 1.0f;

	/// <summary>
	/// When cycleLoopTime is nonzero, the trigger is active for the first cycleActiveTime seconds
	/// of each cycleLoopTime-second loop. After a reset the loop starts at cycleStartTime.
	/// </summary>
	public float cycleStartTime = 0;
	public float cycleLoopTime = 0;
	public float cycleActiveTime = 0;

	public AudioClip activateSnd;
	private float currentCycleTime = 0;

	public bool isContinuous = false;
	public float timeToTrigger = 0;
	public GameObject[] targets;
	public AudioClip triggerSnd;
	public GameObject particlePrefab;
	public PositionType particlePostionType = PositionType.CHARACTER_FEET;

	public bool killPlayer = false;
	public bool playDeathAnim = true;
	public string[] killTriggerMsg = new string[] { "Looks like you took a wrong turn!" };

	public bool deactivatePlayer = false;

	protected Vector2 initialPos;
	protected Vector2 scaledBoxExtent;
	/// <summary>
	/// Half-diagonal of the scaled box, used by CheckBoxOverlap for a quick rejection.
	/// </summary>
	protected float boxBoundRadius;
	protected System.Collections.Generic.List<TriggerChar> characters = new System.Collections.Generic.List<TriggerChar>();

	void Awake()
	{
		this.defaultActive = isActive;
	}

	// Use this for initialization
	void Start()
	{
		// OnInit sets game, which SetCharacterRefs needs.
		OnInit();

		SetCharacterRefs();

		initialPos = new Vector2(transform.position.x, transform.position.y);
		scaledBoxExtent = new Vector2(boxExtent.x * transform.localScale.x, boxExtent.y * transform.localScale.y);
		boxBoundRadius = scaledBoxExtent.magnitude;
	}

	/// <summary>
	/// Calling this rebuilds every Trigger's character list and clears all per-character state.
	/// </summary>
	static public void UpdateAllCharacterRefs()
	{
		Trigger[] trgs = FindObjectsOfType(typeof(Trigger)) as Trigger[];
		for (int i = 0; i < trgs.Length; ++i)
		{
			trgs[i].SetCharacterRefs();
		}
	}

	public void SetCharacterRefs()
	{
		characters.Clear();

		// Get the player.
		TriggerChar c = new TriggerChar();
		c.Reset();
		c.obj = game.GetPlayer();
		c.ghostIdx = -1;
		characters.Add(c);

		// Get the ghosts.
		for (int i = 0; i < bcGame.MAX_GHOSTS; ++i)
		{
			// Every ghost slot gets a record even when GetGhost returns null;
			// CheckCharacterOverlap skips such records.
			c = new TriggerChar();
			c.Reset();
			c.obj = game.GetGhost(i);
			c.ghostIdx = i;
			characters.Add(c);

		}
	}

	public override void OnLevelReset()
	{
		foreach (TriggerChar tchar in characters)
		{
			tchar.Reset();

		}
		currentCycleTime = cycleStartTime;

		isActive = defaultActive;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;

		if (type == CollisionType.CIRCLE)
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireSphere(Vector3.zero, circleRadius);
		}
		else if (type == CollisionType.BOX)
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(boxExtent.x * 2.0f, boxExtent.y * 2.0f, 2.0f));
		}
		else if (type == CollisionType.LINE)
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawLine(new Vector3(0.0f, -5), new Vector3(0, 5));
		}
	}

	public bool CheckCircleOverlap(Vector2 playerPos, float playerRadius, float r)
	{
		// Overlap when the centre distance minus the character radius is below the radius scaled
		// by x scale. Example: distance 3, character radius 0.5, circleRadius 1, scale 2 gives 2.5
		// < 2, so there is no overlap.
		return (playerPos - initialPos).magnitude - playerRadius < r * transform.localScale.x;
	}

	public bool CheckBoxOverlap(Vector2 playerPos, float playerRadius, Vector2 extent)
	{
		Vector2 diff = playerPos - initialPos;

		// Perform a circle distance check first
		float combinedRadius = playerRadius + boxBoundRadius;
		if (diff.sqrMagnitude > combinedRadius * combinedRadius)
		{
			return false;
		}

		// Perform circle-AABB check
		Vector2 axis1 = transform.localRotation * Vector2.right;
		Vector2 axis2 = transform.localRotation * Vector2.up;

		Vector2 v = (playerPos - initialPos);

		// Project v onto all axis.
		v = new Vector2(Vector2.Dot(v, axis1), Vector2.Dot(v, axis2));

		// dx and dy are how far the centre lies outside each half-extent; inside components add
		// nothing, so distance is the squared gap to the box. Example: extent (2,1), v (2.3,0.5):
		// dx 0.3, dy -0.5, distance 0.09 < 0.25 for radius 0.5, so they overlap.
		float dx = Mathf.Abs(v.x) - extent.x;
		float dy = Mathf.Abs(v.y) - extent.y;

		float distance = 0.0f;
		if (dx > 0.0f) distance += dx * dx;
		if (dy > 0.0f) distance += dy * dy;

		return distance < playerRadius * playerRadius;
	}

	public bool CheckCrossLine(Vector2 playerPos)
	{
		// The line is crossed once the center is at or right of the trigger's x.
		float userX = playerPos.x;
		float dist = userX - initialPos.x;

		// Don't need to take into account rotation since always
		// will be pointing in the same direction.
		return dist >= 0.0f;
	}

	protected virtual void OnTrigger(TriggerChar c)
	{
		// Player triggered, play Sound effect, play particle effect.
		if (c.ghostIdx == -1 || game.IsReplayGhost(c.ghostIdx))
		{
			if (triggerSnd != null)
			{
				c.obj.PlaySound(triggerSnd);
			}

			if (particlePrefab != null)
			{
				Vector3 pos = transform.position;

				if (particlePostionType == PositionType.CHARACTER_FEET)
				{
					// Places particles at the bottom of the character's circle.
					pos = c.obj.transform.position + new Vector3(0.0f, -c.obj.GetRadius(), 0.0f);
				}

				GameObject obj = Instantiate(particlePrefab, pos,
					Quaternion.Euler(new Vector3(-90, 0, 0))) as GameObject;
				obj.name = "Triggered Explosion";
			}		
		}

		if (killPlayer)
		{
			// The int overload of Random.Range excludes its maximum, so any message index can be
			// picked.
			c.obj.OnDeathTrigger(killTriggerMsg[Random.Range(0, killTriggerMsg.Length)], playDeathAnim);
		}

		if (deactivatePlayer)
		{
			c.obj.OnDeactivateTrigger();
		}

		// Each target is notified through every matching component it carries, with the
		// character's ghost index passed on.
		for (int i = 0; i < targets.Length; ++i)
		{
		    bcTriggerable[] triggerableComps = targets[i].GetComponents<bcTriggerable>();
            for (int j = 0; j < triggerableComps.Length; ++j)
            {
                if (triggerableComps[j] != null)
                {
                    triggerableComps[j].OnTriggered(c.ghostIdx);
                }
            }

			LevelCurve curve = targets[i].GetComponent<LevelCurve>();
			if (curve != null)
			{
				// Flip the collision index.
				curve.collisionFlags ^= PhysicsSystem.GetChannelForGhost(c.ghostIdx);
			}

			LevelShape shape = targets[i].GetComponent<LevelShape>();
			if (shape != null)
			{
                shape.OnTriggered(c.ghostIdx);
			}

			QuadExtras quad = targets[i].GetComponent<QuadExtras>();
			if (quad != null)
			{
                quad.OnTriggered(c.ghostIdx);
			}

			SpriteExtras sprite = targets[i].GetComponent<SpriteExtras>();
			if (sprite != null)
			{
                sprite.OnTriggered(c.ghostIdx);
            }

            Trigger trg = targets[i].GetComponent<Trigger>();
            if (trg != null)
            {
                trg.OnTriggered(c.ghostIdx);
            }
        }
	}

	protected virtual void OnTriggerOff(TriggerChar c)
	{
	}

	public void OnTriggered(int ghostIdx)
	{
		// Only the player or a replay ghost activates the trigger; it is switched off only by the
		// cycle or a level reset.
		if (ghostIdx == -1 || game.IsReplayGhost(ghostIdx))
		{
			isActive = true;
		}
	}

	void CheckCharacterOverlap(float deltaTime)
	{
		int l = characters.Count;
		for (int i = 0; i < l; ++i)
		{
			TriggerChar tchar = characters[i];
			// Skipped characters keep their lastOverlap unchanged.
			if (tchar.obj == null || !tchar.obj.CheckTriggers())
			{
				continue;
			}

			bool isOverlapping = false;
			switch (type)
			{
				case CollisionType.CIRCLE:
					isOverlapping = CheckCircleOverlap(tchar.obj.GetCenterPos(), tchar.obj.GetRadius(), circleRadius);
					break;

				case CollisionType.BOX:
					isOverlapping = CheckBoxOverlap(tchar.obj.GetCenterPos(), tchar.obj.GetRadius(), scaledBoxExtent);
					break;

				case CollisionType.LINE:
					isOverlapping = CheckCrossLine(tchar.obj.GetCenterPos());
					break;
			}

			if (isOverlapping)
			{
				// Example: timeToTrigger 0.5 with steps of 0.2 gives dwell times of 0.2, 0.4 and
				// 0.6, so the trigger fires on the third step.
				if (timeToTrigger > 0.0f)
				{
					tchar.timeInTrigger += deltaTime;
					// Fires on the step the dwell time is reached (on every step after it if
					// continuous), gated by the cooldown; timeInTrigger is cleared on leaving.
					if (tchar.timeInTrigger >= timeToTrigger && (isContinuous || tchar.timeInTrigger - deltaTime < timeToTrigger))
					{
						if (tchar.lastTriggerTime < 0.0f || game.GetCourseTime() > tchar.lastTriggerTime + triggerCooldown)
						{
							tchar.lastTriggerTime = game.GetCourseTime();
							OnTrigger(tchar);
						}
					}
				}
				else
				{
					// With no dwell time, the trigger fires on entry, or on every step inside if
					// it is continuous, subject to the cooldown.
					if (!tchar.lastOverlap || isContinuous)
					{
						if (tchar.lastTriggerTime < 0.0f || game.GetCourseTime() > tchar.lastTriggerTime + triggerCooldown)
						{
							tchar.lastTriggerTime = game.GetCourseTime();
							OnTrigger(tchar);
						}
					}
				}
			}
			else
			{
				tchar.timeInTrigger = 0.0f;
			}

			// Leaving a continuous trigger calls OnTriggerOff once.
			if (isContinuous && tchar.lastOverlap && !isOverlapping)
			{
				OnTriggerOff(tchar);
			}

			tchar.lastOverlap = isOverlapping;
		}
	}

	public void PostPlayerFixedUpdate(float deltaTime)
	{
		if (cycleLoopTime != 0.0f)
		{
			currentCycleTime += deltaTime;

			if (currentCycleTime > cycleLoopTime)
			{
				// Only one loop length is subtracted, keeping the remainder: with a 4 s loop, 4.1
				// becomes 0.1.
				currentCycleTime -= cycleLoopTime;
			}

			// Handle triggering action here.
			bool active = currentCycleTime <= cycleActiveTime;
			if (isActive != active)
			{
				isActive = active;

				// Play Activation Sound
				if (isActive && activateSnd)
				{
					game.PlaySoundAtPos(activateSnd, transform.position, 1.0f);
				}

				// On each state change, particle targets start or stop, and sprite animations
				// restart on activation.
				for (int i = 0; i < targets.Length; ++i)
				{
					ParticleSystem particle = targets[i].GetComponent<ParticleSystem>();
					if (particle != null)
					{
						if (isActive)
						{
							particle.Play();
						}
						else if (!isActive)
						{
							particle.Stop();
						}
					}

					SpriteExtras sprite = targets[i].GetComponent<SpriteExtras>();
					if (sprite != null && isActive)
					{
						sprite.ResetAnimation();
					}
				}
			}
		}

		// While inactive, overlap flags are cleared so characters still inside count as new
		// entrants on reactivation; continuous triggers also get OnTriggerOff.
		if (!isActive)
		{
			int l = characters.Count;
			for (int i = 0; i < l; ++i)
			{
				TriggerChar tchar = characters[i];
				if (tchar.lastOverlap)
				{
					tchar.lastOverlap = false;

					if (isContinuous)
					{
						OnTriggerOff(tchar);
					}
				}
			}
			return;
		}

		CheckCharacterOverlap(deltaTime);
	}
}
