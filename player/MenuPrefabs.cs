// The main menu's list items that the menus load with Resources.Load ("UI/MainMenu/..."), built in
// code with the children the menus look up by name, and blank art.
using UnityEngine;
using UnityEngine.UI;

static partial class Prefabs
{
	static void RegisterMenuItems()
	{
		EngineHost.RegisterPrefab("UI/MainMenu/Achievement", Achievement);
		EngineHost.RegisterPrefab("UI/MainMenu/Hat", Hat);
		EngineHost.RegisterPrefab("UI/MainMenu/Friend", Friend);
		EngineHost.RegisterPrefab("UI/MainMenu/StoreItem", StoreItem);
		EngineHost.RegisterPrefab("UI/MainMenu/TrackFrame", TrackFrame);
		EngineHost.RegisterPrefab("UI/MainMenu/NextWorldFrame", NextWorldFrame);
	}

	// One row of the achievements list (AchievementsMenu).
	static GameObject Achievement()
	{
		GameObject row = Kit.Ui("Achievement", null, 0, 0, 700, 80);
		Kit.Img(row.transform, "BG", 0, 0, 700, 80);
		Kit.Img(row.transform, "TrophyIconShadow", -302, -3, 64, 64);
		Kit.Img(row.transform, "TrophyIcon", -305, 0, 64, 64);
		Kit.Label(row.transform, "TrophyTitle", string.Empty, -20, 18);
		Kit.Label(row.transform, "TrophyTxt", string.Empty, -20, -14);
		return row;
	}

	// One slot of the hat scroller (CharacterMenu): its own frame image, then the hat image, then the name.
	static GameObject Hat()
	{
		Button hat = Kit.Btn(null, "Hat", null, 0, 0, 140, 140);
		Kit.Img(hat.transform, "HatImage", 0, 10, 90, 90);
		Kit.Label(hat.transform, "HatName", string.Empty, 0, -55).color = Color.black;
		return hat.gameObject;
	}

	// One Facebook friend row of the profile (ProfileMenu).
	static GameObject Friend()
	{
		Button friend = Kit.Btn(null, "Friend", null, 0, 0, 350, 40);
		Kit.Label(friend.transform, "Name", string.Empty, -40, 0);
		Kit.Label(friend.transform, "Score", string.Empty, 100, 0);
		Kit.Img(friend.transform, "AddRivalPlus", 150, 0, 30, 30);
		Kit.Img(friend.transform, "FriendCheck", 150, 0, 30, 30);
		return friend.gameObject;
	}

	// One item row of the store (StoreMenu).
	static GameObject StoreItem()
	{
		Button item = Kit.Btn(null, "StoreItem", null, 0, 0, 700, 100);
		Kit.Img(item.transform, "ItemIcon", -300, 0, 80, 80);
		Kit.Label(item.transform, "TitleTxt", string.Empty, -100, 25);
		Kit.Label(item.transform, "DescriptionTxt", string.Empty, -100, -15);
		Kit.Label(item.transform, "PriceTxt", string.Empty, 260, 0);
		return item.gameObject;
	}

	// One track card of the track scroller (TrackSelectMenu): the name text first, its shadow second.
	static GameObject TrackFrame()
	{
		Button card = Kit.Btn(null, "TrackFrame", null, 0, 0, 210, 180);
		Kit.Img(card.transform, "Thumbnail", 0, 10, 190, 130);
		Kit.Img(card.transform, "LevelFrame", 0, 10, 200, 140);
		Kit.Img(card.transform, "MedalShadow", 72, 58, 50, 50);
		Kit.Img(card.transform, "Medal", 70, 60, 50, 50);
		Text name = Kit.Label(card.transform, "Text-TrackName", string.Empty, 0, -70);
		Kit.Label(name.transform, "TrackNameShadow", string.Empty, 2, -2).color = Color.black;
		return card.gameObject;
	}

	// The card after a world's last track that leads to the next world (TrackSelectMenu).
	static GameObject NextWorldFrame()
	{
		Button card = Kit.Btn(null, "NextWorldFrame", null, 0, 0, 210, 180);
		Kit.Img(card.transform, "Thumbnail", 0, 10, 190, 130);
		Kit.Label(card.transform, "NextWorldName", string.Empty, 0, -70);
		Kit.Img(card.transform, "Lock", 0, 10, 60, 60);
		return card.gameObject;
	}
}
