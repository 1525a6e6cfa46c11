using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class Ghost : bcCharacter
{
	public Ghost() : base()
	{
	}

	private const int kGhostVersion = 6;
	private const int kMaxGhostSize = 2000;
	private const int kMaxGhostTicks = 32400;

	public struct GhostInput
	{
		public int value;

		public GhostInput(int ticks, InputType input)
		{
			value = 0;
			if(input == InputType.JUMP_RELEASE)
				value = 2;
			else
				if(input == InputType.ROLL)
					value = 1;
				else
					if(input == InputType.JUMP)
						value = 0;

			value += ticks << 2;
		}

		public InputType GetInput()
		{
			if((value & 3) == 1)
				return InputType.ROLL;
			else
				if((value & 3) == 2)
					return InputType.JUMP_RELEASE;
			return InputType.JUMP;
		}

		public int GetTicks()
		{
			return value >> 2;
		}
	}


	private struct GhostHeader
	{
		public int time;
		public int ghostVersion;
		public int levelVersion;
		public string name;
		public int charIdx;

		public void Init()
		{
			time = 0;
			ghostVersion = 0;
			levelVersion = 0;
			name = string.Empty;
			charIdx = 0;
		}
	};


	private List<GhostInput> ghostInput = new List<GhostInput>();

	private GhostHeader header;

	private int replayTicks;

	public bool debugGhost;

	private int ghostPlayerId = -1;

	private List<Vector2> recordingVerifyPos = new List<Vector2>();

	private List<Vector2> playingVerifyPos = new List<Vector2>();

	private List<Color> ghostColor = new List<Color>();

	// AWAKE
	void Awake()
	{
		float a = 0.4f;

		ghostColor.Add(new Color(0.7f, 0.7f, 1.0f, a));
		ghostColor.Add(new Color(0.7f, 1.0f, 0.7f, a));
		ghostColor.Add(new Color(0.7f, 1.0f, 1.0f, a));
		ghostColor.Add(new Color(1.0f, 0.7f, 1.0f, a));
	}
	
	// START
	void Start()
	{
		DoInitialization();
	}
	
	//------------------------------------------------------------------
	public bool IsActive()
	{
		return isActive;
	}
	
	//------------------------------------------------------------------
	public void SetGhostIndex(int inGhostIdx)
	{
		ghostIdx = inGhostIdx;
		collisionFlags = PhysicsSystem.GetChannelForGhost(ghostIdx);
		playerState.ghostIdx = ghostIdx;
		playerState.isGhost = true;
		isActive = false;
	}

	public void SetSpriteAlpha(SpriteRenderer sprite, float alpha)
	{
		if(sprite != null)
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
	}

	public void SetGhostTransparent(bool isReplayGhost, bool transparentGhosts)
	{
		float alpha = (transparentGhosts && !isReplayGhost) ? 0.4f : 1.0f;
		SetSpriteAlpha(sprite, alpha);
		SetSpriteAlpha(hatSprite, alpha);
		SetSpriteAlpha(earSprite, alpha);

		if(isReplayGhost)
		{
			SetCharacterSorting("Character", 1);
		}
	}

	public override void OnLevelReset(Vector2 startPos)
	{
		recordingVerifyPos.Clear();

		replayTicks = 0;
		base.OnLevelReset(startPos);

		shouldPlaySounds = game.IsReplayGhost(playerState.ghostIdx);

		isActive = (header.ghostVersion == kGhostVersion);
		ShowCharacter(ShouldShowGhost());
	}
	
	public static string GetPostfixForId(int playerId)
	{
		string postFix = string.Empty;
		if(playerId != -2)
		{
			postFix = "_" + (playerId*2+1).ToString();
		}
		return postFix;
	}
	
	public static string GetGhostDir()
	{
		return Application.persistentDataPath;
	}
	
	public static string GetTrackName(int world, int track)
	{
		return "W"+world+"T"+track;
	}
	
	public static string GetWorldName(int world)
	{
		return "W"+world;
	}
	
	public static string GetGhostFileName(string trackName, string postFix = "")
	{
		return GetGhostDir() + "/Ghost_" + trackName + postFix +  ".gst";
	}

	public static void Save(int time, string playerName, int charIdx, List<GhostInput> inputArray,
		                    string trackName, string postFix = "")
	{
		GhostHeader header;
		header.ghostVersion = kGhostVersion;
		header.levelVersion = 0;
		header.time = time;
		header.name = playerName;
		header.charIdx = charIdx;

		if(Application.platform == RuntimePlatform.OSXWebPlayer ||
		   Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			string str = ConvertToAsciiString(inputArray, (CharacterType)charIdx);
			PlayerPrefs.SetString("G_"+trackName, str);
		}
		else
		{
			SaveToDisk(header, inputArray, trackName, postFix);
		}
	}

	public static void SaveFromData(int time, string name, string ghostStr, 
		                            string trackName, int ghostId)
	{
		List<GhostInput> ghostInputList = new List<GhostInput>();

		CharacterType charType = CharacterType.NONE;
		ConvertFromAsciiString(ghostStr, ref ghostInputList, ref charType);

		Save(time, name, (int)charType, ghostInputList, trackName, GetPostfixForId(ghostId));
	}

	private static void SaveToDisk(GhostHeader header, List<GhostInput> inputArray, 
		                           string trackName, string postFix)
	{
		 int inputCount = inputArray.Count;
		 if(GetGhostSize(inputCount) > kMaxGhostSize)
		 {
			Debug.Log("Ghost size too big, not saving");
			return;
		 }
		 if(inputCount > 0)
			 if(inputArray[inputCount-1].GetTicks() > kMaxGhostTicks)
			 {
				Debug.Log("Ghost time too long, not saving ticks "+inputArray[inputArray.Count-1].GetTicks());
				return;
			 }

		 string str = ConvertToAsciiString(inputArray, (CharacterType)header.charIdx);

		 string fileName = GetGhostFileName(trackName, postFix);

#if !UNITY_FLASH && !UNITY_WP8 && !UNITY_BLACKBERRY
		 Directory.CreateDirectory(GetGhostDir());
		 try
		 {
			using (StreamWriter outFile = new StreamWriter(fileName))
			{
				outFile.WriteLine(header.ghostVersion);
				outFile.WriteLine(header.levelVersion);
				outFile.WriteLine(header.time);
				outFile.WriteLine(header.name);
				outFile.WriteLine(str);
				outFile.Close();
			}
		 }
		 catch(FileNotFoundException exc)
		 {
			Debug.Log("On Writing Ghost file " + fileName + " got exception : " + exc.Message);
		 }
#endif
	}

	public bool Load(int playerId)
	{
		if(Application.platform == RuntimePlatform.OSXWebPlayer ||
		   Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			string str = PlayerPrefs.GetString("G_"+GetTrackName(game.levelMgr.worldIndex, game.levelMgr.trackIndex));
			if(str != string.Empty)
			{
				SetFromData(string.Empty, str, 0);
				return true;
			}
			else
			{
				return false;
			}
		}

		string postFix = GetPostfixForId(playerId);
		ghostPlayerId = playerId;
		return LoadFromDisk(postFix);
	}

	public void SetFromData(string name, string ghostStr, int time)
	{
		header.Init();
		header.ghostVersion = kGhostVersion;
		header.time = time;
		header.name = name;
		
		CharacterType charType = CharacterType.NONE;
		ConvertFromAsciiString(ghostStr, ref ghostInput, ref charType);
		header.charIdx = (int)charType;

		isActive = true;

		SetCharType((CharacterType)header.charIdx);
	}

	public bool LoadFromDisk(string postFix)
	{
		bool result = false;
		string str = string.Empty;

		int tmp = 0;
		string fileName = GetGhostFileName(GetTrackName(game.levelMgr.worldIndex, 
		                                                game.levelMgr.trackIndex), postFix);
#if !UNITY_FLASH && !UNITY_WP8 && !UNITY_BLACKBERRY
		try
		{
			using(StreamReader inFile = new StreamReader(fileName))
			{
				header.Init();
				header.ghostVersion    = int.TryParse(inFile.ReadLine(), out tmp) ? tmp : 0;
				ghostInput.Clear();
				if(header.ghostVersion != kGhostVersion)
				{
					Debug.LogError("Ghost ("+ghostIdx+") : Wrong Version got "+ header.ghostVersion+ 
					               " expected "+kGhostVersion);
				}
				else
				{
					header.levelVersion    = int.TryParse(inFile.ReadLine(), out tmp) ? tmp : 0;
					header.time            = int.TryParse(inFile.ReadLine(), out tmp) ? tmp : 0;
					header.name            = inFile.ReadLine();
					str                    = inFile.ReadLine();
					result = true;
				}
				inFile.Close();
			}
		}
		catch(FileNotFoundException exc)
		{		
			Debug.Log("On Reading Ghost file " + fileName + " got exception : " + exc.Message);
		}
		catch(System.IO.IsolatedStorage.IsolatedStorageException exc2)
		{		
			Debug.Log("On Reading Ghost file " + fileName + " got exception : " + exc2.Message);
		}
#endif

		if(debugGhost) 
			Debug.Log("Ghost LoadFromDisk complete : "+fileName+" " + header.time);

		if(result)
		{
			isActive = (header.ghostVersion == kGhostVersion);
			SetFromData(header.name, str, header.time);
			if(debugGhost) 
				Debug.Log("Ghost char type is "+(CharacterType)header.charIdx);
		}

		return result;
	}

	public override Color GetNameColor()
	{
		Color ghostResult = ghostColor[playerState.ghostIdx];
		ghostResult.r *= 0.7f;
		ghostResult.g *= 0.7f;
		ghostResult.b *= 0.7f;
		ghostResult.a = 1.0f;
		return ghostResult;
	}
	
	//-------------------------------------------------------------------------
	static char[] toChar = new char[64];

	//-------------------------------------------------------------------------
	static int[] fromChar = new int[256];
	
	//-------------------------------------------------------------------------
	static void CreateAsciiConversionTable()
	{
		for (int i = 0; i < 10; i++)
		{
			toChar[i] = (char)('0'+i);
		}
		for (int i = 10; i < 36; i++)
		{
			toChar[i] = (char)('A'+(i-10));
		}
		for (int i = 36; i < 62; i++)
		{
			toChar[i] = (char)('a'+(i-36));
		}
		toChar[62] = '-';
		toChar[63] = '.';
		for(int i = 0; i < 64; i++)
		{
			fromChar[toChar[i]] = i;
		}
	}
	
	//-------------------------------------------------------------------------
	public static string ConvertToAsciiString(List<GhostInput> inputArray, CharacterType charType)
	{
		CreateAsciiConversionTable();
		string finalString = string.Empty;
		int j;
		
		for (int i = 0; i < inputArray.Count; i++)
		{ 
			
			int num = inputArray[i].value;

			for (j = 0; j < 3; j++)
			{				
				finalString += toChar[num & 63];
				num >>= 6;
			}
		}
		
		if((int)charType < 64)
		{
			finalString += toChar[(int)charType];
		}
		else
		{
			Debug.LogError("charType too big to fit in character");
		}
		
		return finalString;
	}
	
	//-------------------------------------------------------------------------
	public static void ConvertFromAsciiString(string inputStr, 
	                                          ref List<GhostInput> inputArray, 
	                                          ref CharacterType characterType)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(inputStr);
		int remainder = inputStr.Length % 3;

		if(remainder != 0 && remainder != 1)
		{
			Debug.LogError("Invalid ghost string");
			return;
		}

		int count = bytes.Length - remainder;

		CreateAsciiConversionTable();
		inputArray.Clear();

		GhostInput val;
		
		int i = 0;
		for(i = 0; i <  count; i+=3)
		{			
			int num = fromChar[bytes[i  ]];
			num    += fromChar[bytes[i+1]] << 6;
			num    += fromChar[bytes[i+2]] << 12;
			val.value = num;
			inputArray.Add(val);
		}

		if(remainder == 0)
			characterType = CharacterType.BINTURONG;
		else
			characterType = (CharacterType)fromChar[bytes[i]];
	}

	public static int GetGhostSize(int count)
	{
		return count * 2;
	}

	public string GetName()
	{
		return header.name;
	}

	public bool ShouldShowGhost()
	{
		bool show = isActive;

		if(show)
		{
			if(game.IsReplayGhost(playerState.ghostIdx))
				return true;

			if(game.options.ghostMode == GameOptions.GhostVisibility.HIDDEN)
				return false;

			show = game.IsGhostShown(ghostPlayerId);
		}

		return show;
	}

	void UpdateGhostClipInput(int currentTicks, float deltaTime)
	{
		if(!isActive)
		{
			ShowCharacter(false);
			return;
		}
		
		ShowCharacter(ShouldShowGhost());

		InputType inputFromFile = InputType.NONE;
		if(replayTicks < ghostInput.Count)
		{
			if(currentTicks == ghostInput[replayTicks].GetTicks())
			{
				inputFromFile = ghostInput[replayTicks].GetInput();
				replayTicks++;
				if(debugGhost) Debug.Log(""+replayTicks+"/"+ghostInput.Count+". Ticks : "+currentTicks+" input : "+inputFromFile);
			}
		}

		bool result = HandleInput(inputFromFile);
		if(!result)
			Debug.Log("Error in ghost ("+ghostIdx+"), input not valid. input : "+inputFromFile);
		MoveCharacter(deltaTime);

		if(debugGhost && currentTicks < playingVerifyPos.Count)
		{
			if(playingVerifyPos[currentTicks-1].x != playerState.pos.x || 
		       playingVerifyPos[currentTicks-1].y != playerState.pos.y)
				Debug.Log("Ticks : "+currentTicks+" pos : "+playerState.pos.x+","
				          +playerState.pos.y+" ver="+playingVerifyPos[currentTicks-1].x+","
		                   +playingVerifyPos[currentTicks-1].y);
		}
	}

	public void Tick(int currentTicks, float deltaTime)
	{
		UpdateGhostClipInput(currentTicks, deltaTime);
	}
}
