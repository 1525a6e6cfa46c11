// The prefabs that the scripts load with Resources.Load, built in code with only what the scripts
// look up, and blank art.
using UnityEngine;
using UnityEngine.UI;

static partial class Prefabs
{
	/// <summary>
	/// Each registration ties a resource path to a builder. Persistent Game goes first, then the
	/// character, menu-item and race-item groups.
	/// </summary>
	public static void Register()
	{
		EngineHost.RegisterPrefab("Persistent Game", PersistentGame);
		RegisterCharacters();
		RegisterMenuItems();
		RegisterRaceItems();
	}

	// TrackInfo on the root, the game-wide systems on it. Achievements comes before
	// CharacterCustomization, so its unlocks are loaded when the hats are awarded.
	public static GameObject PersistentGame()
	{
		// The root's name matches its registered key; LoaderScene also calls this builder directly
		// to make its instance.
		GameObject root = Kit.Obj("Persistent Game");
		root.Add<TrackInfo>(info =>
		{
			// Seven names per world, matching the seven tracks per world that Host registers, plus
			// three world names.
			info.trackNamesW1 = new[] { "First Steps", "Rolling Hills", "Log Jump", "Treetops", "Riverside", "Canopy Run", "Valley Finale" };
			info.trackNamesW2 = new[] { "Vine Trail", "Temple Steps", "Canopy Drop", "Old Stones", "Root Run", "Waterfall", "Lost Gate" };
			info.trackNamesW3 = new[] { "Black Sand", "Ash Bridge", "Lava Flow", "Smoke Hill", "Crater Run", "Fire Falls", "Summit" };
			info.worldNames = new[] { "Race Valley", "Jungle Ruins", "Volcano Island" };
		});
		root.Add<OnlineDB>();
		root.Add<GameCenter>();
		root.Add<bcAds>();
		// Three store items; only Early Unlock is marked free.
		root.Add<Store>(store => store.storeItems = new[]
		{
			new StoreItem { androidSku = "hat_pack_1", iosProductId = "hat_pack_1", name = "Hat Pack", price = "$0.99", description = "Four more hats to wear, and no more ads.", image = Kit.Blank("HatPack") },
			new StoreItem { androidSku = "red_panda", iosProductId = "red_panda", name = "Red Panda", price = "$0.99", description = "Race as the Red Panda, and no more ads.", image = Kit.Blank("RedPanda") },
			new StoreItem { androidSku = "early_unlock", iosProductId = "early_unlock", name = "Early Unlock", free = true, price = "Free", description = "Open worlds 2 and 3 now.", image = Kit.Blank("EarlyUnlock") },
		});
		root.Add<GameOptions>();
		root.Add<Achievements>(a => a.achievementSnd = Kit.Clip("achievement"));
		root.Add<CharacterCustomization>(custom =>
		{
			custom.charEarMaterial = Kit.Mat();
			custom.charNoEarMaterial = Kit.Mat();
			// MAX_HATS blank sprites, named from Hat0 upward.
			custom.hatSprites = Kit.Blanks("Hat", CharacterCustomization.MAX_HATS);
			for (int i = 0; i < CharacterCustomization.MAX_CHAR_COLORS; i++)
			{
				// Assumes charColors already holds MAX_CHAR_COLORS entries. Index 0 is white; the
				// others take each channel as (i * k % 15) / 14, which lies in 0 to 1, e.g. i = 1
				// gives 7/14 = 0.5, 11/14 ≈ 0.79 and 8/14 ≈ 0.57.
				custom.charColors[i] = i == 0 ? Color.white : new Color((i * 37 % 15) / 14f, (i * 11 % 15) / 14f, (i * 23 % 15) / 14f);
			}
		});
		// Five medal sprites, Medal0 to Medal4.
		root.Add<HighScores>(hs => hs.MedalSpritesSmall = Kit.Blanks("Medal", 5));
		root.Add<RivalSys>();
		return root;
	}
}
