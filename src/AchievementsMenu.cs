/*
 * Fills a scrolling list of achievement rows each time the menu is shown. Row objects are built
 * from a Resources prefab once, stacked downward, and reused on later calls. Unlocked trophies are
 * written into the rows first and locked ones after, each with its own styling. The Achievements
 * and GameCenter objects are looked up once in Awake and then used by OnShow and the button
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementsMenu : MonoBehaviour {
	public GameObject scrollContent;
	private Achievements achievements;
	/// <summary>
	/// One row object per trophy slot, sized by the enum's count; entries stay null until OnShow
	/// builds them.
	/// </summary>
	private GameObject[] trophyObj = new GameObject[(int)TrophyTypes.NUM_TROPHIES];
	private float stepY = 90.0f;
	private GameCenter gameCenter;

	// Use this for initialization
	void Awake () 
	{
		achievements = FindObjectOfType(typeof(Achievements)) as Achievements;
		gameCenter = FindObjectOfType(typeof(GameCenter)) as GameCenter;
	}

	public void OnShow()
	{
		if (achievements != null)
		{
			int numTrop = achievements.GetNumTrophies();
			for (int i = 0; i < numTrop; i++)
			{
				// Only missing rows are built, so reopening the menu refills the existing rows
				// instead of adding more.
				if (trophyObj[i] == null)
				{
					trophyObj[i] = Instantiate(Resources.Load("UI/MainMenu/Achievement")) as GameObject;
					trophyObj[i].transform.SetParent(scrollContent.transform,true);
					trophyObj[i].name = "Trophy" + i;

					RectTransform rt = trophyObj[i].GetComponent<RectTransform>();
					// Row i sits at y = 950 - i*90, so row 0 is at 950 and row 3 at 680.
					rt.anchoredPosition = new Vector3(0,950 - (i*stepY),0);
					rt.localScale = Vector3.one;
				}
			}

			// offset is the next row to fill and is shared by both passes, so locked trophies
			// follow the unlocked ones; a trophy with a null name gets no row. Example: if only
			// trophies 2 and 5 are unlocked, they fill rows 0 and 1 and the locked ones start at
			// row 2.
			int offset = 0;
			for (int i = 0; i < (int)TrophyTypes.NUM_TROPHIES; i++)
			{
				Trophy t = achievements.GetAchievement((TrophyTypes)i);
				if (t.unlocked && t.name != null)
				{
					Text title = trophyObj[offset].transform.FindChild("TrophyTitle").gameObject.GetComponent<Text>();
					title.text = t.name;
					Text txt = trophyObj[offset].transform.FindChild("TrophyTxt").gameObject.GetComponent<Text>();
					txt.text = t.description;
					Image icon = trophyObj[offset].transform.FindChild("TrophyIcon").gameObject.GetComponent<Image>();
					// Unlocked look: full-colour icon, 30% shadow, lighter background.
					icon.color = Color.white;
					Image iconShadow = trophyObj[offset].transform.FindChild("TrophyIconShadow").gameObject.GetComponent<Image>();
					iconShadow.color = new Color(0.0f,0.0f,0.0f,0.3f);
					Image bg = trophyObj[offset].transform.FindChild("BG").gameObject.GetComponent<Image>();
					bg.color = new Color(0.8f,0.8f,0.8f);

					offset++;
				}
			}

			for (int i = 0; i < (int)TrophyTypes.NUM_TROPHIES; i++)
			{
				Trophy t = achievements.GetAchievement((TrophyTypes)i);
				if (t.unlocked == false && t.name != null)
				{
					Text title = trophyObj[offset].transform.FindChild("TrophyTitle").gameObject.GetComponent<Text>();
					title.text = t.name;
					Text txt = trophyObj[offset].transform.FindChild("TrophyTxt").gameObject.GetComponent<Text>();
					txt.text = t.description;
					Image icon = trophyObj[offset].transform.FindChild("TrophyIcon").gameObject.GetComponent<Image>();
					// Locked look: dark translucent icon, invisible shadow, slightly darker
					// background.
					icon.color = new Color(0.1f,0.1f,0.1f,0.5f);
					Image iconShadow = trophyObj[offset].transform.FindChild("TrophyIconShadow").gameObject.GetComponent<Image>();
					iconShadow.color = new Color(0.0f,0.0f,0.0f,0.0f);
					Image bg = trophyObj[offset].transform.FindChild("BG").gameObject.GetComponent<Image>();
					bg.color = new Color(0.75f,0.75f,0.75f);
					offset++;

				}
			}
		}
	}

	public void OnGameCenterClick()
	{
		gameCenter.ShowAchievements();
	}

}
