/*
 * Reads touch input on iPhone and Android, and keyboard plus mouse input elsewhere, in Update. The
 * result is a pending lastInput and a clicked UI button, which is handed to game.HandleClick. Tick
 * applies the pending input through HandleInput and moves the character. Each accepted jump, roll
 * or release is recorded with the current game tick as a Ghost.GhostInput and then cleared.
 * Rejected inputs stay pending for a few ticks before being dropped. OnLevelReset clears the
 * recording and the retry counter, so each attempt records from scratch.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerControl : bcCharacter
{
	/// <summary>
	/// Per-touch swipe state, indexed by the touch's position in Input's touch list; a next time of
	/// zero means no cooldown is pending.
	/// </summary>
	private struct SwipeTouch
	{
		public float startTime;
		public float nextJumpTime;
		public float nextRollTime;
		public Vector2 startPos;
	}

	public PlayerControl() : base()
	{
	}

	/// <summary>
	/// Example: a jump rejected on every tick raises invalidInputFrames to 6 on the sixth failure,
	/// which exceeds 5, so the input is dropped.
	/// </summary>
	private const int kInputFudgeFrames = 5;
	/// <summary>
	/// During the countdown a pending input survives up to 8 CountdownTick calls, so a press made
	/// just before the start can still be applied by Tick.
	/// </summary>
	private const int kCountdownInputFudgeFrames = 8;

	private const int MAX_TOUCHES = 10;

	[HideInInspector]
	public InputType lastInput;
	
	public List<Ghost.GhostInput> recordedGhostInput = new List<Ghost.GhostInput>();
	
	private int invalidInputFrames;
	 
	private SwipeTouch[] swipeTouch = new SwipeTouch[MAX_TOUCHES];

	private bool clickHandled = false;

	private bool isInitialized = false;

	private InputType allowedInput;

	
	// BEGIN INIT
	void Start()
	{
		DoInitialization();
	}

	public override void DoInitialization()
	{
		// The flag makes repeated calls harmless, so base setup and the player collision channel
		// are applied only once.
		if(!isInitialized)
		{
			isInitialized = true;
			base.DoInitialization();
			collisionFlags = CollisionFlags.PLAYER;
		}
	}
	//------------------------------------------------------------------
	// PRIVATE FUNCTIONS
	//------------------------------------------------------------------
	void CheckKeyboardInput(ref UIButtons clickedButton)
	{
		// Later checks overwrite earlier ones, so a Roll press in the same frame as a Jump press
		// leaves ROLL pending.
		if(Input.GetButtonDown("Jump"))
		{
			lastInput = InputType.JUMP;
		}
		
		if(Input.GetButtonUp("Jump"))
		{
			lastInput = InputType.JUMP_RELEASE;
		}
		
		if(Input.GetButtonDown("Roll"))
		{
			lastInput = InputType.ROLL;
		}

		if(Input.GetButtonDown("Quit"))
		{
			clickedButton = UIButtons.PAUSE;
		}
		
		if(Input.GetButtonDown("RetryTrack"))
		{
			clickedButton = UIButtons.RETRY;
		}

		if(Input.GetButtonDown("NextTrack") && game.IsRaceStage(RaceStage.FINISHED))
		{
			clickedButton = UIButtons.NEXT;
		}

		if(Input.GetKeyDown(KeyCode.D))
		{
			game.options.SetShowDebugInfo(!game.options.showDebugInfo);
		}

		if(Input.GetKeyDown(KeyCode.P))
		{
			clickedButton = UIButtons.REPLAY;
		}

		if(Input.GetKeyDown(KeyCode.C))
		{
			game.ClearTrackData();
		}

		if(Input.GetKeyDown(KeyCode.T))
		{
			bcUtil.PrintTextureStats();
		}

	}

	private bool delayedTakeScreen = false;

	void LateUpdate()
	{
		if(Input.GetKeyDown(KeyCode.Alpha2))
		{
			bcUtil.TakeScreenshot();
		}

		if(Input.GetKeyDown(KeyCode.Alpha3))
		{
			delayedTakeScreen = true;
			// Shift binds tighter than XOR, so each line toggles one layer bit; the else branch
			// below repeats the same XORs on the next frame to restore both layers.
			Camera.main.cullingMask = Camera.main.cullingMask ^ 1 << LayerMask.NameToLayer ("Player");
			Camera.main.cullingMask = Camera.main.cullingMask ^ 1 << LayerMask.NameToLayer ("UI");
			bcUtil.TakeScreenshot();
		}
		else if(delayedTakeScreen)
		{
			delayedTakeScreen = false;
			Camera.main.cullingMask = Camera.main.cullingMask ^ 1 << LayerMask.NameToLayer ("Player");
			Camera.main.cullingMask = Camera.main.cullingMask ^ 1 << LayerMask.NameToLayer ("UI");
		}

		if(Input.GetKeyDown(KeyCode.Alpha4))
		{
			bcUtil.TakeIphoneScreenshots();
		}
	}

	void CheckMouseInput(ref UIButtons clickedButton)
	{
		if(Input.GetMouseButtonDown(0))
		{
			game.OnClickDown(ref clickedButton, Input.mousePosition);
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			if(!clickHandled)
			{
				game.OnClickUp(ref clickedButton, Input.mousePosition);
			}

			clickHandled = false;
		}	
	}
	
	void CheckTouchInput(ref UIButtons clickedButton)
	{
		// Touches past MAX_TOUCHES are ignored so swipeTouch is never indexed out of range.
		for(int i=0; i<Input.touchCount && i<MAX_TOUCHES; i++)
		{
			Vector2 pos = Input.GetTouch(i).position;		

			if(Input.GetTouch(i).phase == TouchPhase.Began)
			{
				game.OnClickDown(ref clickedButton, pos);
			}

			if(game.options.controls == GameOptions.ControlScheme.SWIPE_UP_DOWN)
			{
				if(Input.GetTouch(i).phase == TouchPhase.Began)
				{
					swipeTouch[i].nextJumpTime = Time.time;
					swipeTouch[i].nextRollTime = Time.time;
					swipeTouch[i].startPos  = pos;
					swipeTouch[i].startTime = Time.time;	
				}

				// When a cooldown expires, the start point is moved only if the finger kept going
				// the same way, so a continuing swipe needs another 30 pixels.
				if(swipeTouch[i].nextJumpTime != 0 && Time.time >= swipeTouch[i].nextJumpTime)
				{
					swipeTouch[i].nextJumpTime = 0f;
					if(pos.y > swipeTouch[i].startPos.y)
					{	
						swipeTouch[i].startPos = pos;
					}
				}

				if(swipeTouch[i].nextRollTime != 0 && Time.time >= swipeTouch[i].nextRollTime)
				{
					swipeTouch[i].nextRollTime = 0f;
					if(pos.y < swipeTouch[i].startPos.y)
					{	
						swipeTouch[i].startPos = pos;
					}
				}

				if(Input.GetTouch(i).phase  == TouchPhase.Moved)
				{
					float deltaY = pos.y - swipeTouch[i].startPos.y;
					// A 30 pixel move triggers an action; a swipe longer than a third of the
					// screen (over 300 pixels on a 900 pixel screen) jumps even inside the 0.2
					// second cooldown.
					if(deltaY > 30)
					{
						if(Time.time > swipeTouch[i].nextJumpTime || deltaY > Screen.height/3f)
						{
							lastInput = InputType.JUMP;
							swipeTouch[i].nextJumpTime = Time.time + 0.200f;
							swipeTouch[i].nextRollTime = Time.time + 0.066f;
							swipeTouch[i].startTime = Time.time;
							swipeTouch[i].startPos = pos;
						}
					}
					else
					if(deltaY < -30)
					{
						if(Time.time > swipeTouch[i].nextRollTime)
						{
							lastInput = InputType.ROLL;
							swipeTouch[i].nextJumpTime = Time.time + 0.066f;
							swipeTouch[i].nextRollTime = Time.time + 0.066f;
							swipeTouch[i].startPos = pos;
						}
					}
				}
			}

			if(Input.GetTouch(i).phase == TouchPhase.Ended)
			{
				game.OnClickUp(ref clickedButton, pos);
			}
		}
	}

	void Update()
	{
		UIButtons clickedButton = UIButtons.NONE;
		InputType inputBeforePoll = this.lastInput;

		if(Application.platform == RuntimePlatform.IPhonePlayer ||
		   Application.platform == RuntimePlatform.Android )
		{
			CheckTouchInput(ref clickedButton);
		}
		else
		{
			CheckKeyboardInput(ref clickedButton);
			CheckMouseInput(ref clickedButton);
		}

		bool isShowingTutorial = game.levelMgr.IsTutorialActive();
		// During an unpaused tutorial, input polled this frame is discarded by restoring the value
		// held before polling.
		if(isShowingTutorial && !game.isTutorialPaused)
		{
			this.lastInput = inputBeforePoll;
		}

		if(isShowingTutorial && game.isTutorialPaused)
		{
			// lastInput is passed by ref, so the tutorial can change or consume the input that
			// resumes it.
			if(clickedButton == UIButtons.TUTORIAL_CONTINUE || 
			   this.lastInput == InputType.JUMP || 
		       this.lastInput == InputType.ROLL)
				game.levelMgr.tutorial.OnTutorialClick(ref this.lastInput);
		}

		game.HandleClick(clickedButton);

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			game.OnBackClick();
		}

		UpdateTransform();
	}

	public override void OnLevelReset(Vector2 startPos)
	{
		invalidInputFrames = 0;
		recordedGhostInput.Clear();
		ShowCharacter(true);
		base.OnLevelReset(startPos);
	}

	public void CountdownTick()
	{
		if(lastInput != InputType.NONE)
		{
			invalidInputFrames++;
			if(invalidInputFrames > kCountdownInputFudgeFrames)
			{
				invalidInputFrames = 0;
				lastInput = InputType.NONE;
			}
		}
	}
	
	public void Tick(float deltaTime)
	{
		if(isActive)
		{
			// HandleInput runs even with NONE, so the character state advances every active tick.
			bool validInput = HandleInput(lastInput);

			if(lastInput != InputType.NONE)
			{
				if(validInput)
				{
					// The tick is cut to 16 bits, then packed as tick*4 plus an input code; for
					// example, tick 100 with ROLL gives 401.
					Ghost.GhostInput ghostInput = new Ghost.GhostInput((ushort)game.GetTicks(), lastInput);
					recordedGhostInput.Add(ghostInput);
					lastInput = InputType.NONE;
					invalidInputFrames = 0;
				}
				else
				{
					invalidInputFrames++;
					if(invalidInputFrames > kInputFudgeFrames)
					{
						invalidInputFrames = 0;
						lastInput = InputType.NONE;
					}
				}
			}
			MoveCharacter(deltaTime);
		}
	}
}
