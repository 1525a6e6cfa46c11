/*
 * Shows in-race tutorial prompts. On each fixed step, while the tutorial is active and the race is
 * in progress, any untriggered TutorialPoint the player has reached becomes current and shows its
 * first message. OnTutorialClick advances messages and drops input that does not match
 * allowedInput. SetCurrentMessage turns the [DOWN]/[UP] markers into wording for the platform and
 * control scheme. OnLevelReset clears this state, and OnRaceFinished records the tutorial as seen.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour {
	
	private PlayerControl playerC;
	private GameOptions options;
	private bcGame game;
	private TutorialPoint[] tutorialPoints;
	/// <summary>
	/// -1 means no tutorial point has been reached since the last reset.
	/// </summary>
	private int currentTutorialPoint = -1;
	
	[HideInInspector]
	public InputType allowedInput;
	
	[HideInInspector]
	public string currentMessage = string.Empty;
	
	private int currentMessageIdx;
	
	public bool isActive = true;
	
	// Use this for initialization
	void Start () {
		
		InitRefs();
		// Collects the scene's TutorialPoints only once, in Start; points created later are not
		// included.
		tutorialPoints = (TutorialPoint[]) Object.FindObjectsOfType(typeof(TutorialPoint));
		currentMessage = string.Empty;
	}
	
	void InitRefs()
	{
		if (options == null)
		{
			options = Object.FindObjectOfType(typeof(GameOptions)) as GameOptions;
		}
		
		if (game == null)
		{
			game = Object.FindObjectOfType(typeof(bcGame)) as bcGame;
		}
		
		if (playerC == null) 
		{
			playerC = Object.FindObjectOfType(typeof(PlayerControl)) as PlayerControl;
		}
		
	}
	
	public void OnLevelReset()
	{
		currentMessage = string.Empty;
		currentTutorialPoint = -1;
		allowedInput = InputType.NONE;
		InitRefs ();
		game.SetTutorialState(false, false, string.Empty);
		// The state is first cleared, then re-enabled with empty text unless the controls are
		// swipe-based.
		if (IsActive() && options.controls != GameOptions.ControlScheme.SWIPE_UP_DOWN)
		{
			game.SetTutorialState(true, true, string.Empty);
		}
	}
	
	public void OnTutorialClick(ref InputType lastInput)
	{
		// While a message demands a specific input, any other input is swallowed by setting
		// lastInput to NONE.
		if (allowedInput != InputType.NONE && lastInput!=allowedInput)
		{
			lastInput = InputType.NONE;
			return;
		}
		if (currentTutorialPoint == -1)
		{
			lastInput = InputType.NONE;
			game.SetTutorialState(false, false, string.Empty);
			return;
		}
		
		// Example: with three messages, clicks at index 0 and 1 advance, and a click at index 2
		// closes the tutorial.
		if (currentMessageIdx+1 < tutorialPoints[currentTutorialPoint].messages.Length)
		{
			SetCurrentMessage(currentMessageIdx + 1);
			lastInput = InputType.NONE;
			game.SetTutorialState(true, false, currentMessage);
		}
		else
		{
			// On the last message, only the input that the message asked for is left in lastInput,
			// so it still reaches the caller.
			if (lastInput != allowedInput)
			{
				lastInput = InputType.NONE;
			}
			
			allowedInput = InputType.NONE;
			game.SetTutorialState(false, false, string.Empty);
		}
		
	}
	
	private void SetCurrentMessage(int messageIdx)
	{
		currentMessageIdx = messageIdx;
		currentMessage = tutorialPoints[currentTutorialPoint].messages[currentMessageIdx];
		allowedInput = InputType.NONE;
		// If both markers appear, JUMP wins because [UP] is checked last.
		if (currentMessage.Contains("[DOWN]"))
		{
			allowedInput = InputType.ROLL;
		}
		if (currentMessage.Contains("[UP]"))
		{
			allowedInput = InputType.JUMP;
		}
		// allowedInput is set before the markers are replaced, because those checks need the raw
		// text.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.Android) {
			if (options.controls == GameOptions.ControlScheme.TAP_ROLL_JUMP)
			{
				currentMessage = currentMessage.Replace("[DOWN]", "LEFT TAP");
				currentMessage = currentMessage.Replace("[UP]", "RIGHT TAP");
			}
			if (options.controls == GameOptions.ControlScheme.TAP_JUMP_ROLL)
			{
				currentMessage = currentMessage.Replace("[DOWN]", "RIGHT TAP");
				currentMessage = currentMessage.Replace("[UP]", "LEFT TAP");
			}
			if (options.controls == GameOptions.ControlScheme.SWIPE_UP_DOWN)
			{
				currentMessage = currentMessage.Replace("[DOWN]", "DRAG DOWN");
				currentMessage = currentMessage.Replace("[UP]", "DRAG UP");
			}
		}
		else
		{
			currentMessage = currentMessage.Replace("[DOWN]", "Press 's'");
			currentMessage = currentMessage.Replace("[UP]", "Press 'w'");
		}
		
		game.SetTutorialState(true, false, currentMessage);
	}
	
	public bool IsActive()
	{
		InitRefs();
		return (!options.seenTutorial || options.forceTutorial) && isActive;
	}
	
	public void OnRaceFinished()
	{
		options.SetSeenTutorial(true);
		options.forceTutorial = false;
	}
	
	void FixedUpdate () {
		if (IsActive() && game.IsRaceStage(RaceStage.IN_PROGRESS))
		{
			float playerX = playerC.GetCenterPos().x;
			for (int i = 0; i < tutorialPoints.Length;i++)
			{
				if (!tutorialPoints[i].WasTriggered())
				{
					float diff = playerX - tutorialPoints[i].transform.position.x;
					if (diff >= 0)
					{
						currentTutorialPoint = i;
						tutorialPoints[i].OnTriggered();
						SetCurrentMessage(0);
					}
				}
			}
		}
	}

}
