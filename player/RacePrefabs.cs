using UnityEngine;

static partial class Prefabs
{
	static void RegisterCharacters()
	{
	}

	static void RegisterRaceItems()
	{
	}
}
