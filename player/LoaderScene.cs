// The Loader scene: the loading text, the Loader that opens the main menu, and the instance of
// "Persistent Game" that stays across loads.
using UnityEngine;
using UnityEngine.UI;

static class LoaderScene
{
	public static void Build()
	{
		GameObject canvas = Kit.Canvas("Canvas");
		Text text = Kit.Label(canvas.transform, "LoadingText", "Loading");
		Kit.Obj("Loader").Add<Loader>(l => l.LoadingText = text);
		Prefabs.PersistentGame();
	}
}
