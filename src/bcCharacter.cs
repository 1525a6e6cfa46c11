/*
 * Drives the on-screen character for a player or a ghost. It keeps a PlayerState that the game's
 * physics system advances, and maps that state onto the sprite transform, animator flags, lean,
 * squash and stretch, hat, ears, name label and drop shadow. SetCharType must run first: it calls
 * DoInitialization to cache components and takes the matching CharacterProps, which most later
 * methods read. MoveCharacter ticks physics, then updates animation flags and lean. Unity's Update
 * calls UpdateTransform to place the visuals, and LateUpdate then moves the label. Input and
 * trigger methods change playerState through the physics system.
 */
using UnityEngine;

public class bcCharacter : MonoBehaviour {
	//////////////////
	// Constants
	//////////////////
	const float kFullSquashSpeed = 6f;	//character hit the ground at this speed: is "full" squash
	/// <summary>
	/// At full squash the parent is widened by this fraction and flattened by the same amount;
	/// impactMag 0.5 gives a scale of (1.125, 0.875).
	/// </summary>
	const float kSquashMax = 0.25f;
	/// <summary>
	/// Without a new impact, squashPercent drops by this much per second, so 0.99 decays to zero in
	/// about 0.2 s.
	/// </summary>
	const float kSquashRecoverRate = 5f;
	
	const float kLeanMult = 0.33f;		//1/kLeanMult is character's visible distance from center of circle
	const float kLeanMin = -9f;		//Minimum lean angle when sprinting
	const float kLeanMax = 12f;		//Maximum lean angle 
	/// <summary>
	/// Degrees per second passed to MoveTowards in UpdateLean: on the ground, on a rising jump, and
	/// when descending or otherwise airborne.
	/// </summary>
	const float kLeanDegPerSecGround = 60f;
	const float kLeanDegPerSecAir = 6f;
	const float kLeanDegPerSecAirDescend = 45f;
	/// <summary>
	/// While descending, the target lean goes linearly from 0 at zero x speed to this angle at
	/// kVelXForMaxAirLean or faster; vel.x 4.5 gives -10.
	/// </summary>
	const float kMaxAirDescendLean = -20f;
	const float kVelXForMaxAirLean = 9f;
	const float kDeathAnimTime = 1.4f;	//Time in seconds before the game ends
	/// <summary>
	/// UpdateLean also uses this threshold to split a rising jump from a descent.
	/// </summary>
	const float kDescendAnimSpeed = -0.5f;	//descend animations play when yVel < this.
	const float kDecelLeanAmount = 12f;		//Lean character when decelerating.
	/// <summary>
	/// Also the upper clamp for animator playback speed in UpdateTransform.
	/// </summary>
	const float kDecelSpeedRange = 1.5f;		//above this speed we max out deceleration lean
	const float kAccelLeanAmount = 0f;		//Lean character when accelerating. Currently disabled
	const float kAccelSpeedRange = 3;		//below this speed we max out acceleration lean

	///////////////////
	// Public Members
	///////////////////
	public static string[] characterNames = {"Binturong", "Red Panda"};
	public static string characterBaseTemplate = "Char/CharacterBase";
	
	///////////////////
	// Protected Members
	///////////////////
	
	protected CharacterType charType;
	/// <summary>
	/// Cleared by OnDeactivateTrigger and set again by OnLevelReset; CheckTriggers reports false
	/// while it is cleared.
	/// </summary>
	protected bool isActive = true;
	protected bool shouldPlaySounds = true;

	/// <summary>
	/// Comes from the current hat's data; ears appear only for the BINTURONG type while this is
	/// true.
	/// </summary>
	protected bool showEars = true;
	
	protected CharacterCustomizationData charCustom;
	protected bcGame game;
	protected CharacterProps props;

	protected GameObject labelGameObj;
	protected GameObject hatGameObj;
	protected GameObject earsGameObj;
	
	protected SpriteRenderer sprite;
	protected SpriteRenderer earSprite;
	protected SpriteRenderer hatSprite;
	
	protected Vector2 hatSize;	//scale hat by this
	/// <summary>
	/// hatSize scaled per component by the hat's rollScale.
	/// </summary>
	protected Vector2 hatRollSize;	//Separate scale for rolling
	
	protected DropShadow dropShadow;

	/// <summary>
	/// Returned by GetNameColor, which subclasses may override; replayNameColor is used instead for
	/// replay ghosts in CreateNameLabel.
	/// </summary>
	private Color ghostNameColor = new Color(0.1f, 0.2f, 0.5f);
	private Color replayNameColor = new Color(0/255f,0/255f,0/255f);
	/// <summary>
	/// Passed by ref into the physics system, which updates it in place on each tick.
	/// </summary>
	protected PlayerState playerState;
	/// <summary>
	/// -1 means not a ghost; SetCharType copies it into playerState and sets isGhost when it is 0
	/// or more.
	/// </summary>
	protected int ghostIdx = -1;
	
	/// <summary>
	/// Copied into playerState before each physics tick in MoveCharacter.
	/// </summary>
	protected CollisionFlags collisionFlags;

	///////////////////
	// Character Animation State
	///////////////////
	
	private Animator anim;
	/// <summary>
	/// Hashed once so each animator call skips the string lookup.
	/// </summary>
	private int jumpParam = Animator.StringToHash("Jump");
	private int airParam = Animator.StringToHash("Air");
	private int landParam = Animator.StringToHash("Land");
	private int rollParam = Animator.StringToHash("Roll");
	private int startParam = Animator.StringToHash("Start");
	private int deathParam = Animator.StringToHash("Death");

	/////////////////
	// Squash/Stretch State
	/////////////////
	Quaternion impactRotation; // local rotation when we hit the ground
	/// <summary>
	/// OnImpact ignores any impact within 0.5 s of the last one it accepted.
	/// </summary>
	float lastImpactTime; //Last time we impacted the ground, to prevent damping
	float squashPercent; //Percentage of squash and stretch applied to character: Set by impact with ground
	/// <summary>
	/// Set to 1 by OnImpact; UpdateTransform applies half the squash for one frame, then clears it.
	/// </summary>
	float squashEaseIn; //What percent of squash is currently "ease in"
	
	/////////////////
	// other stuff
	/////////////////
	[HideInInspector] 
	public	bool isInAirCurrent;
	


	/////////////////////////////////////////////////////////////////
	//
	// Setup
	//
	/////////////////////////////////////////////////////////////////
	public virtual void DoInitialization()
	{
		//Called by SetCharType and custom init functions
		if(game == null)
		{
			// A null game marks the component as not yet initialized, so later calls skip this
			// block.
			game = FindObjectOfType(typeof(bcGame)) as bcGame;
			anim = GetComponent<Animator>();
			sprite = GetComponent<SpriteRenderer>();
			
			// The hat child is switched on here; its visibility is later controlled through
			// renderer.enabled.
			hatGameObj = transform.FindChild("hatTest").gameObject;
			if(hatGameObj != null)
			{
				hatGameObj.SetActive(true);
				hatSprite = hatGameObj.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			}
			
			earsGameObj = transform.FindChild("ears").gameObject;
			if(earsGameObj != null)
			{
				earSprite = earsGameObj.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			}
		}
	}
	
	public virtual void OnLevelReset(Vector2 startPos)
	{
		playerState.ResetState();
		// The start position is lowered by 0.4 units before the state is used.
		playerState.pos = startPos - new Vector2(0, 0.4f);
		
		// A zero-length physics tick is run on the reset state before the visuals are placed.
		game.physicsSystem.TickPlayerPhysics(0, props.physics, ref playerState); // Discard return value
		isActive = true; //needed for a second time start up
		isInAirCurrent = false;
		
		anim.enabled = true;
		anim.SetBool(startParam, false);
		anim.SetBool(deathParam, false);
		anim.SetBool(rollParam, false);
		anim.SetBool(jumpParam, false);
		anim.SetBool(airParam, false);
		anim.SetBool(landParam, false);
		
		Vector2 offset = props && !playerState.isRolling ? props.visual.offset : Vector2.zero;
		transform.position = GetCenterPos() + offset;
		transform.rotation = Quaternion.identity;
		// A delta of 1000 makes MoveTowards reach the target lean at once, so the lean snaps
		// instead of easing.
		UpdateLean(1000);
		
		// Order is -(2*ghostIdx+1): the player (-1) gets 1, ghost 0 gets -1, ghost 1 gets -3.
		// Later ghosts are drawn further back, and each hat at order+1 stays below the next
		// character up.
		SetCharacterSorting("Character", -(playerState.ghostIdx *2 + 1));
	}
	
	public void SetCharacterSorting(string sortingLayerName, int sortingOrder)
	{
		sprite.sortingLayerName = sortingLayerName;
		sprite.sortingOrder = sortingOrder;
		
		if(hatSprite != null)
		{
			// The hat draws one step above the body; the ears share the body's order.
			hatSprite.sortingOrder = sortingOrder +1;
			hatSprite.sortingLayerName = sortingLayerName;
		}
			
		if(earSprite != null)
		{
			earSprite.sortingOrder = sortingOrder;
			earSprite.sortingLayerName = sortingLayerName;
		}
	}
	
	public void SetAnimEnabled(bool val)
	{
		anim.enabled = val;
	}
	
	public void SetSoundEnabled(bool val)
	{
		shouldPlaySounds = val;
	}
	
	
	/////////////////////////////////////////////////////////////////
	//
	// Character Animations
	//
	/////////////////////////////////////////////////////////////////
	
	public void StartAnim()
	{
		anim.SetBool(startParam, true);
		UpdateLean(1000);
	}
	
	public void DeathAnim()
	{
		anim.SetBool(deathParam, true);
	}
	
	public void ShowCharacter(bool show)
	{
		renderer.enabled = show;
		
		if(hatGameObj != null)
		{
			// hatIdx 0 means no hat, so its renderer stays off.
			hatGameObj.renderer.enabled = show && charCustom.hatIdx != 0;
		}
		
		if(earsGameObj != null)
		{
			bool earsActive = show && showEars && charType == CharacterType.BINTURONG;
			// SetActive is called only when the state actually changes.
			if(earsActive != earsGameObj.activeSelf)
			{
				earsGameObj.SetActive(earsActive);
			}
		}
		
		if(labelGameObj != null)
		{
			labelGameObj.renderer.enabled = show;
		}
	}

	/////////////////////
	// GETTERS
	/////////////////////
	
	public virtual Color GetNameColor()
	{
		return ghostNameColor;
	}
	public Vector2 GetCenterPos()
	{
		return playerState.pos;
	}
	public Quaternion GetRotation()
	{
		// The angle is negated, so a positive rotDegs turns the sprite clockwise.
		return Quaternion.Euler(0,0,-playerState.rotDegs);
	}
	public Vector2 GetVel()
	{
		return playerState.vel;
	}
	public float GetRadius()
	{
		return playerState.GetRadius();
	}
	public bool GetIsRolling()
	{
		return playerState.isRolling;
	}
	public bool GetIsJumping()
	{
		return playerState.isJumping;
	}
	public PlayerState GetState()
	{
		return playerState;
	}
	public int GetCharType()
	{
		return (int)charType;
	}
	
	public void UpdateTransform()
	{
		// Nothing is placed or scaled while the character is hidden.
		if(!renderer.enabled)
			return;
			
		//move character to player pos + offset
		Vector2 offset = props && !playerState.isRolling ? props.visual.offset : Vector2.zero; 
		
        // On the first frame after an impact only half the squash is used; squashPercent 0.8 gives
        // 0.4 for that frame.
        float impactMag = squashEaseIn > 0 ? squashPercent/2f : squashPercent;
        squashEaseIn = 0;
		
		if(transform.parent != null)
		{
			// While rolling, the sprite is nudged up to 0.1 units along the impact's downward
			// direction, in proportion to impactMag.
			Vector2 childOffset = playerState.isRolling ? Vector2.Lerp(Vector2.zero, impactRotation * new Vector2(0, -0.1f), impactMag) : Vector2.zero;
			// The parent turns to face the impact direction, so the squash axes set below line up
			// with it.
			transform.parent.rotation = impactMag  > 0 ? impactRotation : Quaternion.identity;
			transform.parent.position = GetCenterPos() + offset + childOffset;
			transform.localPosition = Vector2.zero;
		}
		else
		{
			transform.position = GetCenterPos() + offset;
		}

		// rotate character to lean angle
		transform.rotation = GetRotation();
		
		
		if(anim != null)
		{
			if(playerState.onGround)
			{
				
				// On the ground, speed relative to the ground is divided by 4.2 and clamped to
				// 0.66–1.5; 4.2 plays at 1.0, and 8.4 is capped at 1.5. In the air only x speed
				// counts, with a floor of 1.
				anim.speed = Mathf.Clamp((playerState.vel - playerState.groundVel).magnitude /  4.2f, 0.66f, kDecelSpeedRange);
			}
			else
			{
				anim.speed = Mathf.Clamp(Mathf.Abs(playerState.vel.x) /  4.2f, 1f, kDecelSpeedRange);
			}
		}
		
		// move sprite relative to parents 
		if(transform.parent != null )
		{
			if(playerState.isDead)
			{
				//Exploding?
				float speed = 0.35f;
				// After death the parent grows by 0.35 per second, up to 1.3.
				float squash = Mathf.Min(1.3f, transform.parent.localScale.x + speed * Time.deltaTime);
				transform.parent.localScale = new Vector3(squash, squash, squash);
			}
			else if(playerState.isRolling)
			{
				//apply squash and stretch to children
				transform.parent.localScale = new Vector3(1f+(impactMag)*kSquashMax, 1f-impactMag*kSquashMax, 1);
			}
			else
			{
				transform.parent.localScale = Vector3.one;	
			}
		}
		
		// Update drop shadow
		if(dropShadow != null)
		{
			dropShadow.UpdateDropShadow(playerState);
		}
		
		if(hatSprite != null)
		{
			Vector2 hatScale = hatSize;
			if(playerState.isRolling)
			{
				// A rolling character uses the separate roll scale for the hat.
				hatScale = hatRollSize;
			}
			hatSprite.gameObject.transform.localScale = hatScale;			
		}
	}
	
	void Update()
	{
		UpdateTransform();
	}
	void LateUpdate()
	{
		// LateUpdate handles cases where our rotation has changed, and the label needs correcting.
		if(labelGameObj != null)
		{
			// The label is placed in world space after this frame's rotation, so it stays upright
			// above the character.
			labelGameObj.transform.position = transform.position + new Vector3(-0.4f, 1.2f, 0);
		}
	}


	////////////////////////
	// Initialization
	////////////////////////
	
	public void CreateDropShadow(Color shadowColor)
	{
		// An existing DropShadow is reused before a new one is added.
		dropShadow = GetComponent<DropShadow>();
		if(dropShadow == null)
		{
			dropShadow = gameObject.AddComponent<DropShadow>();
		}
		dropShadow.CreateDropShadow(shadowColor);
	}
		
	//Create a 3d text above this character
	public void CreateNameLabel(string nameText, Material nameLabelMat, Font nameLabelFont, bool isReplayGhost)
	{
		// The label object is created once and reused on later calls.
		if(labelGameObj == null)
		{
			labelGameObj = new GameObject("Character Label"); 
			labelGameObj.AddComponent(typeof(TextMesh));
		}
		
		// The label copies the character renderer's sorting and visibility.
		labelGameObj.renderer.sortingLayerName = renderer.sortingLayerName;
		labelGameObj.renderer.sortingOrder = renderer.sortingOrder;
		labelGameObj.renderer.enabled = renderer.enabled;
		
		MeshRenderer mesh = labelGameObj.GetComponent(typeof(MeshRenderer)) as MeshRenderer; 	
		mesh.material = nameLabelMat;

		TextMesh textMesh = labelGameObj.GetComponent(typeof(TextMesh)) as TextMesh;
		textMesh.text = nameText;
		textMesh.characterSize = 3;
		textMesh.transform.localScale = new Vector3(0.066f, 0.066f, 0.066f);
		textMesh.transform.localPosition = new Vector3(-0.4f,1.4f,0);
		textMesh.color = isReplayGhost ? replayNameColor : GetNameColor();
		textMesh.font = nameLabelFont;
	}

	public void SetCustomization(CharacterCustomizationData newCustom, bool initial, CharacterCustomization custom)
	{
		if(hatGameObj != null)
		{
			// Hat work runs only when the index changes, or on the initial call.
			if(newCustom.hatIdx != charCustom.hatIdx || initial)
			{
				charCustom.hatIdx = newCustom.hatIdx;
				hatGameObj.renderer.enabled = charCustom.hatIdx != 0 && renderer.enabled;
				
				// hatIdx is one-based because 0 means no hat; hatIdx 3 uses hat sprite 2. An index
				// out of range leaves the sprite unchanged and turns the ears back on.
				int newIdx = charCustom.hatIdx -1;
				
				if(hatSprite != null
					&& newIdx >= 0 
				   	&& newIdx < custom.hatSprites.Length)
				{
					hatSprite.sprite = custom.hatSprites[newIdx];
					
					hatSize = new Vector2(custom.hatArray[newIdx].size, custom.hatArray[newIdx].size);
					hatRollSize = hatSize;
					hatRollSize.Scale(custom.hatArray[newIdx].rollScale);
					hatSprite.gameObject.transform.localScale = hatSize;
					
					hatSprite.color = custom.hatArray[newIdx].color;
					showEars = custom.hatArray[newIdx].showEars;
				}
				else
				{
					showEars = true;
				}
				
				earsGameObj.SetActive(showEars && charType == CharacterType.BINTURONG && renderer.enabled);
				// The body material is picked to match whether the ears are shown.
				sprite.sharedMaterial = showEars? custom.charEarMaterial : custom.charNoEarMaterial;
			}
				
		}
		
		// The body and ear color is applied again when value or colorIdx changes, or on the
		// initial call.
		if(newCustom.value != charCustom.value ||
		   newCustom.colorIdx != charCustom.colorIdx ||
		   initial)
		{
			charCustom.value = newCustom.value;
			charCustom.colorIdx = newCustom.colorIdx;
			sprite.color = charCustom.GetColor(custom);
			earSprite.color = charCustom.GetColor(custom);
		}
	}
	
	public void SetAlpha(float alpha)
	{
		// Covers every child SpriteRenderer, including hat and ears, and changes only the alpha.
		SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer sprite in sprites)
		{
			Color col = sprite.color;
			col.a = alpha;
			sprite.color = col;
		}
	}
	
	public void SetCharType(CharacterType inCharType)
	{
		charType = inCharType;
		
		DoInitialization();
		
		//find character prop 
		CharacterProps [] propList = FindObjectsOfType(typeof(CharacterProps)) as CharacterProps [];
		// There is no break, so if several props match the type, the last one found wins.
		foreach(CharacterProps prop in propList)
		{
			if(prop.type == inCharType)
			{
				this.props = prop;
								
				transform.localScale = new Vector3(this.props.visual.visualScale.x, this.props.visual.visualScale.y, 1f);
				
				anim.runtimeAnimatorController = this.props.visual.animControl;
				sprite.sprite = this.props.visual.sprite;

			}
		}

		// If no props match, props keeps its old value, and radius setup is skipped.
		if(props != null)
		{
			playerState.Init(props.physics.radius, props.physics.rollRadius, props.physics.jumpRadius);
		}
		playerState.ghostIdx = ghostIdx;
		playerState.isGhost = ghostIdx >=0;
	}

	
	/////////////////////////////////////////////////////////////////
	//
	// Triggers
	// they are mostly for checks against the characters state, but nothing else
	/////////////////////////////////////////////////////////////////
	
	public bool CheckTriggers()
	{
		return isActive  && !playerState.isDead;
	}
	
	/////////////////////////////////////////////////////////////////
	//
	//  Actions - Input/Event to this character arrive from above, and
	//  set low-level state flags and cause immediate actions
	//
	/////////////////////////////////////////////////////////////////
	
	public void PlaySound(AudioClip snd)
	{
		if(shouldPlaySounds && snd != null)
		{
			game.PlaySoundAtPos(snd, transform.position, 1.0f);
		}
	}

	protected bool DoJump()
	{
		bool isSuccessful = false;
		// Jumping while rolling tries to leave the roll instead; no jump happens.
		if(playerState.isRolling)
		{
			// No Roll jump support for now
			isSuccessful = game.physicsSystem.SetIsRolling(false, ref playerState);
			if(isSuccessful)
			{
				anim.SetBool(rollParam, false);
				UpdateLean(1000);
			}
		}
		else
		{
			isSuccessful = game.physicsSystem.DoJump(ref playerState, props.physics);
			if(isSuccessful)
			{
				PlaySound(props.sounds.jumpSnd);
				anim.SetBool(jumpParam, true);
				
			}
			else
			{
				// If a jump isn't possible, a glide is tried instead.
				isSuccessful = game.physicsSystem.DoGlide(ref playerState, props.physics);
			}

		}
		return isSuccessful;
	}

	protected bool DoJumpRelease() 
	{
		return game.physicsSystem.StopGlide(ref playerState);
		
	}
	
	protected bool DoRoll()
	{
		bool isSuccessful = game.physicsSystem.SetIsRolling(true, ref playerState);
		if(isSuccessful)
		{
			PlaySound(props.sounds.rollSnd);
			// The roll flag is set from the resulting state, not forced to true.
			anim.SetBool(rollParam, playerState.isRolling);
		}
		return isSuccessful;
	}
	
	
	public void OnJumpDescend()
	{
		playerState.isJumping = false;
		anim.SetBool(jumpParam, false);
	}
	
	public void OnAirAscend()
	{
		playerState.isJumping = true;
		anim.SetBool(jumpParam, true);
	}

	//Called when player collides with ground
	public void OnImpact(Vector2 impactVel)
	{
        //Reset debounce if we have impacted the ground after more than a half second
        if (Time.time > lastImpactTime + 0.5f)
        {
            lastImpactTime = Time.time;

            float speed = impactVel.magnitude;
            // Impact speed 3 gives 0.5, 12 gives 0.99, and 0.3 is raised to 0.1.
            squashPercent = Mathf.Clamp(speed / kFullSquashSpeed, 0.1f, .99f);
            squashEaseIn = 1;

            Vector2 impactDir = impactVel.normalized;
            // The angle is measured from straight down and signed by x: (0,-1) gives 0°, and (1,0)
            // gives 90°.
            float impactAngle = impactDir.x < 0 ? -Mathf.Acos(-impactDir.y) : Mathf.Acos(-impactDir.y);
            impactRotation = Quaternion.Euler(0, 0, impactAngle / Mathf.PI * 180f);


            if (shouldPlaySounds && props.sounds.landSnd != null && game.options.soundVolume > 0)
            {
                // Volume is speed/10 clamped to 0–1, and impacts at or below speed 1 play no
                // sound.
                float volume = Mathf.Clamp01(Mathf.Abs(speed) / 10f);
                if (volume > .1f)
                {
                    game.PlaySoundAtPos(props.sounds.landSnd, playerState.pos, volume);
                }
            }
        }
	}
	
	public void OnFootstep()
	{
		if(playerState.onGround)
		{
			// The integer Random.Range excludes the upper bound, so any footstep clip may be
			// picked.
			int footstepIdx = Random.Range(0, props.sounds.footstepSnd.Length);
			PlaySound(props.sounds.footstepSnd[footstepIdx]);
		}
	}
	
	/////////////////////////////////////////////////////////////////
	//
	//  Speed boosts and deactivation 
	//
	/////////////////////////////////////////////////////////////////
	
	public void OnSpeedBoost(Vector2 boostVelocity, bool addVelocity, Vector2 boostAccel, float boostMinSpeed, float boostMaxSpeed, 
	                          float slowSpeed, float slowPerSec, float slowMinSpeed, float deltaTime)
	{
		game.physicsSystem.OnSpeedBoost(ref playerState, boostVelocity, addVelocity,
		                                boostAccel, boostMinSpeed, boostMaxSpeed, 
		                                slowSpeed, slowPerSec, slowMinSpeed, deltaTime);					
				
	}
	
	public void OnDeactivateTrigger()
	{
		isActive = false;
		SetAnimEnabled(false);
		SetSoundEnabled(false);
		ShowCharacter(false);
		if(dropShadow != null)
		{
			dropShadow.HideDropShadow();
		}
	}
	
	public virtual void OnDeathTrigger(string message, bool playDeathAnim)
	{
		// Only the first death has any effect; later calls do nothing.
		if(!playerState.isDead)
		{
			if(!playerState.isGhost)
			{
				// Ghost deaths are not reported to the game.
				game.OnPlayerDeath(playDeathAnim ? kDeathAnimTime : 0, message);
			}
			playerState.isDead = true;
			if(playDeathAnim)
			{
				PlaySound(props.sounds.deathSnd);
				
				DeathAnim();
				playerState.rotDegs = 0;
				// Half the x speed plus jitter, clamped to ±2, with a fixed upward 5. Spin follows
				// the sign, and exactly 0 leaves rotSpeed as it was.
				float velX = Mathf.Clamp(playerState.vel.x * 0.5f + Random.Range(-0.5f,0.5f), -2, 2);
				playerState.vel = new Vector2(velX, 5);
				if(velX  > 0) playerState.rotSpeed = 10;
				if(velX  < 0) playerState.rotSpeed = -10;
				// A dying character draws in the Foreground layer.
				SetCharacterSorting("Foreground", 10 - playerState.ghostIdx);
				
				//Show the hats falling off
				if(hatGameObj != null && hatGameObj.renderer.enabled)
				{
					Vector2 hatPos = hatGameObj.transform.position;
					Quaternion hatRot = hatGameObj.transform.rotation;
					Vector2 hatScale = hatGameObj.transform.lossyScale;
					
					hatGameObj.renderer.enabled = false;
					
					// A separate sprite copies the hat's world pose and falls with the character's
					// velocity, while the attached hat is hidden.
					game.SpawnFXSprite(hatPos, hatRot, hatScale, new Vector2(playerState.vel.x * kDeathAnimTime, playerState.vel.y), hatSprite.sprite, hatSprite.color);
	
					//Switch back to the material with the ear parts
					sprite.sharedMaterial = game.charCustomization.charEarMaterial;
				}
			}
			else
			{
				// Without the death animation, the character is hidden and silenced at once.
				OnDeactivateTrigger();
			}
		}
	}
	
	
	public bool HandleInput(InputType input)
	{
		// Returns true when dead, or when the input matches no handled action.
		bool res = true;
		if(!playerState.isDead)
		{
			if(input == InputType.ROLL)
			{
				res = DoRoll();		
			}
			
			if(input == InputType.JUMP)
			{
				res = DoJump();		
			}	
	
			if(input == InputType.JUMP_RELEASE)
			{
				res = DoJumpRelease();
			}
		}
		return res;
	}
	
	public void MoveCharacter(float deltaTime)
	{
		playerState.collisionFlags = collisionFlags;
		game.physicsSystem.TickPlayerPhysics(deltaTime, props.physics, ref playerState); 
		
		if(playerState.isJumping)
		{
			// A jump ends on landing, on starting a roll, or once falling faster than 0.5.
			if(playerState.onGround || playerState.isRolling || playerState.vel.y < -0.5f)
			{
				OnJumpDescend();
			}
		}
		
		if(isInAirCurrent && !playerState.onGround && !playerState.isRolling && playerState.vel.y > 1)
		{
			OnAirAscend();
		}

		// Falling below the level's KillY counts as a death, with the animation.
		if(playerState.pos.y < game.levelMgr.KillY)
		{
			OnDeathTrigger("Too low!", true);
		}
		
		
		
		// A nonzero impactVel starts a squash; otherwise the existing squash decays.
		if(playerState.impactVel != Vector2.zero)
		{
			OnImpact(playerState.impactVel);
		}
		else
		{
			squashPercent = Mathf.Max(squashPercent - deltaTime * kSquashRecoverRate, 0f);
		}
		
		// Manage landing 
		if(playerState.onGround && playerState.impactVel.magnitude > 4)
		{
			anim.SetBool(landParam, true);
		}
		else if(anim.GetBool(landParam))
		{
			anim.SetBool(landParam, false);
		}
		
		// The Air flag is set when jumping or off the ground for over 0.5 s, and cleared only once
		// back on the ground.
		if(playerState.isJumping || playerState.offGroundTime > .5f)
		{
			if(!anim.GetBool(airParam))
			{
				anim.SetBool(airParam, true);
			}
		}
		else if(playerState.onGround && anim.GetBool(airParam))
		{
			if(anim.GetBool(airParam))
			{
				anim.SetBool(airParam, false);
			}
		}
		UpdateLean(deltaTime);
	}
	public static float GetRotationDegreesFromNormal(Vector2 normal)
	{
		// A flat normal (0,1) gives 0. (1,0) gives 90, and (-1,0) gives 270, which wraps to -90.
		// Results fall in (-180, 180].
		float dirDot = Mathf.Clamp(normal.y,-1, 1);
		float angle = normal.x < 0 ? -Mathf.Acos(-dirDot) : Mathf.Acos(-dirDot);			
		float rotation = 180 - angle/Mathf.PI * 180.0f;
		if(rotation > 180) rotation -= 360;
		return rotation;
	}
	private void UpdateLean(float deltaTime)
	{
		if(!playerState.isRolling)
		{			
			float targetLean = 0;
			if(playerState.onGround)
			{
				targetLean = GetRotationDegreesFromNormal(playerState.groundNormal);
				// Only a third of the slope angle is applied; a 30° slope gives 9.9.
				targetLean *= kLeanMult;
				
				//Hack: Character will always lean into the movement direction
				if(!game.IsRaceStage(RaceStage.COUNTDOWN))
				{
					if(playerState.vel.x > props.physics.sprintSpeed)
					{
						// Above sprint speed the character leans back, reaching -12 at 1.5 over;
						// 0.75 over gives -6.
						targetLean += -kDecelLeanAmount * Mathf.Clamp(playerState.vel.x - props.physics.sprintSpeed, 0, kDecelSpeedRange) / kDecelSpeedRange;
					}
					if(playerState.vel.x < props.physics.sprintSpeed)
					{
						// kAccelLeanAmount is 0, so this term adds nothing.
						targetLean += -kAccelLeanAmount * Mathf.Clamp(playerState.vel.x - props.physics.sprintSpeed, -kAccelSpeedRange, 0) / kAccelSpeedRange;
					}
				}
				//HACK: Make sure we don't lean off into space
				targetLean = Mathf.Clamp(targetLean, kLeanMin, kLeanMax);
				
				playerState.rotDegs = Mathf.MoveTowards(playerState.rotDegs, targetLean, deltaTime * kLeanDegPerSecGround);
			}
			else if(playerState.isJumping && playerState.vel.y >= kDescendAnimSpeed)
			{
				// On a rising jump the lean eases back toward 0 at only 6° per second.
				playerState.rotDegs = Mathf.MoveTowards(playerState.rotDegs, targetLean, deltaTime * kLeanDegPerSecAir);
			}
			else
			{
				// Descending, or airborne without a jump, leans forward in proportion to x speed,
				// and at zero or negative x speed eases back to 0.
				targetLean = Mathf.Lerp(0, kMaxAirDescendLean, Mathf.Clamp01(playerState.vel.x / kVelXForMaxAirLean));
				playerState.rotDegs = Mathf.MoveTowards(playerState.rotDegs, targetLean, deltaTime * kLeanDegPerSecAirDescend);
			}
			
		}
	}

	void OnDrawGizmos()
	{
		// Draws the physics radius at the state position in the editor.
		Gizmos.DrawWireSphere(playerState.pos, playerState.GetRadius());
	}
}
