using UnityEngine;

static class MainMenuScene
{
	public static void Build()
	{
	}
}
