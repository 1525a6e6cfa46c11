// The prefabs a race loads: the character types, the character body with its hat and ears, the drop
// shadow, the effect sprite and the four medal coins of the end screen.
using UnityEngine;

static partial class Prefabs
{
	static void RegisterCharacters()
	{
		EngineHost.RegisterPrefab("Char/Character Types", CharacterTypes);
		EngineHost.RegisterPrefab("Char/CharacterBase", CharacterBase);
		EngineHost.RegisterPrefab("Char/DropShadow", () => Sprite("DropShadow"));
	}

	static void RegisterRaceItems()
	{
		EngineHost.RegisterPrefab("FXSprite", () => { GameObject fx = Sprite("FXSprite"); fx.Add<FXSprite>(); return fx; });
		EngineHost.RegisterPrefab("UI/Bronze_Coin", () => Coin("Bronze_Coin", "BRONZE MEDAL"));
		EngineHost.RegisterPrefab("UI/Silver_Coin", () => Coin("Silver_Coin", "SILVER MEDAL"));
		EngineHost.RegisterPrefab("UI/Gold_Coin", () => Coin("Gold_Coin", "GOLD MEDAL"));
		EngineHost.RegisterPrefab("UI/Star_Coin", () => Coin("Star_Coin", "PLATINUM STAR"));
	}

	// One CharacterProps per CharacterType under a root tagged "Character Types". The Binturong
	// glides while jump is held.
	public static GameObject CharacterTypes()
	{
		GameObject root = Kit.Obj("Character Types");
		root.tag = "Character Types";
		CharacterProps(root.transform, CharacterType.BINTURONG, true);
		CharacterProps(root.transform, CharacterType.RED_PANDA, false);
		return root;
	}

	static void CharacterProps(Transform parent, CharacterType type, bool canGlide)
	{
		string name = bcCharacter.characterNames[(int)type];
		Kit.Obj(name, parent).Add<CharacterProps>(props =>
		{
			props.type = type;
			props.physics = new PlayerProperties { canGlide = canGlide };
			props.visual = new PlayerVisuals { sprite = Kit.Blank(name), animControl = new RuntimeAnimatorController { name = name } };
			props.sounds = new CharacterSounds
			{
				jumpSnd = Kit.Clip(name + "Jump"),
				deathSnd = Kit.Clip(name + "Death"),
				landSnd = Kit.Clip(name + "Land"),
				rollSnd = Kit.Clip(name + "Roll"),
				footstepSnd = new[] { Kit.Clip(name + "Step0"), Kit.Clip(name + "Step1") },
			};
		});
	}

	// The body every runner, ghost and menu preview is made from: animator and sprite, with the hat
	// and the ears as children.
	public static GameObject CharacterBase()
	{
		GameObject body = Sprite("CharacterBase");
		body.Add<Animator>();
		Kit.Obj("hatTest", body.transform, new Vector3(0f, 0.6f, 0f)).Add<SpriteRenderer>();
		Kit.Obj("ears", body.transform, new Vector3(0f, 0.5f, 0f)).Add<SpriteRenderer>(s => s.sprite = Kit.Blank("Ears"));
		return body;
	}

	static GameObject Sprite(string name)
	{
		GameObject go = Kit.Obj(name);
		go.Add<SpriteRenderer>(s => s.sprite = Kit.Blank(name));
		return go;
	}

	// A medal coin shown over the end screen; its label stands in for the coin's art.
	static GameObject Coin(string name, string label)
	{
		GameObject coin = Sprite(name);
		coin.Add<Animator>();
		Kit.Obj("Label", coin.transform).Add<TextMesh>(t => t.text = label);
		return coin;
	}
}
