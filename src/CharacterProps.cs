using UnityEngine;

#if NETFX_CORE
using System.Runtime.InteropServices.WindowsRuntime;
#endif

public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    public MonoPInvokeCallbackAttribute( System.Type type )
    {
    }
}

public struct CharacterCustomizationData
{
    public byte hatIdx;
    public byte colorIdx;
    public byte value;

    //  get the color using the colorIdx and the value (value is 0-10)
    public Color GetColor( CharacterCustomization custom )
    {
        Color c = Color.white;          // default is white

        if (colorIdx >= 0 && colorIdx < CharacterCustomization.MAX_CHAR_COLORS)                               
        {
            c = custom.charColors[ colorIdx ];

        }

        const float valueMix = 0.25f;       // how much value affects the lightness
        float colorMulti = 1.0f - valueMix + (value / 10.0f) * valueMix;

        return new Color( c.r * colorMulti, c.g * colorMulti, c.b * colorMulti, 1.0f );
    }


};

public class CharacterCustomization : MonoBehaviour
{
    public const int MAX_HATS = 19;
    public const int MAX_CHAR_COLORS = 15;

    private const string kCatString = "TabbyCatWednesDay";  // used to "encrypt" the hats list

    public static CharacterCustomizationData defaultCustomization;

    public struct hatData
    {
        public string name;
        public string description;
        public bool enabled;
        public bool owned;
        public bool startOwned;
        public float size;
        public Vector2 rollScale;
        public bool showEars;
        public TrophyTypes trophy;
        public UnlockType specialUnlock;
        public Store.ePurchase purchase;
        public Color color;// for use with headbands, for non-headbands just leave at default to use the normal color.

        public void Reset()
        {
            enabled = true;
            owned = false;
            startOwned = false;
            showEars = false;
            size = 1.0f;
            rollScale = new Vector2( 0.8f, 0.5f );
            color = new Color( 1, 1, 1 );
            description = string.Empty;
            specialUnlock = UnlockType.NONE;

            trophy = TrophyTypes.ACHIEVEMENTS_MAX;
            purchase = Store.ePurchase.PURCHASE_MAX;            
        }
    };

    public Material charEarMaterial;
    public Material charNoEarMaterial;


    [System.NonSerialized]
    public hatData[] hatArray = new hatData[MAX_HATS];

    public Sprite[] hatSprites = new Sprite[MAX_HATS];
 
    public Color[] charColors = new Color[MAX_CHAR_COLORS];

    private Achievements achievements;
    private Store store;
    private string kHatsKey = "hats";    

    void Awake()
    {
        defaultCustomization.hatIdx = 0;
        defaultCustomization.colorIdx = 0;
        defaultCustomization.value = 8;     // 0 == all black, 10 = all hue. 

        SetHatArrayData();
        LoadOwnedHats();        
    }

    void Start()
    {
        achievements = GameObject.FindObjectOfType(typeof(Achievements)) as Achievements;
        store = GameObject.FindObjectOfType(typeof(Store)) as Store;

        AwardHatsFromAchievements();
        AwardHatsFromPurchases();
    }

    void AddHat(ref hatData hat, ref int numHats)
    {
        hatArray[numHats] = hat;
        numHats += 1;
    }

    //-------------------------------------------------------------
    // Name, Description, size, rollScale,  trophy
    public void SetHatArrayData()
    {
        int numHats = 0;
        hatData temp = new hatData();
       
        temp.Reset();
        temp.name = "Bowler";
        temp.description = "To earn the Bowler hat -- Get all golds on Race Valley.";
        temp.size = 1.2f;
        temp.rollScale = new Vector2( 0.8f, 0.5f );
        temp.trophy = TrophyTypes.W1_GOLD_ALL_TRACKS;
        AddHat( ref temp, ref numHats );

        temp.Reset();
        temp.name = "Fedora";
        temp.description = "To earn the Adventurer Fedora -- Get all golds on Jungle Ruins.";
        temp.size = 1.3f;
        temp.rollScale = new Vector2( 0.9f, 0.4f );
        temp.trophy = TrophyTypes.W2_GOLD_ALL_TRACKS;
        AddHat( ref temp, ref numHats ); 
 
        temp.Reset();
        temp.name = "Pirate";
        temp.description = "To earn the Pirate hat -- Get all golds on Volcano Island.";
        temp.size = 1.45f;
        temp.rollScale = new Vector2( 0.62f, 0.43f );
        temp.trophy = TrophyTypes.W3_GOLD_ALL_TRACKS;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Top Hat";
        temp.description = "To earn the Top hat -- Get all the ancient coins on Race Valley";
        temp.size = 1.35f;
        temp.rollScale = new Vector2( 0.9f, 0.4f );
        temp.trophy = TrophyTypes.W1_ALL_PICKUPS; 
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Fez";
        temp.size = 1.2f;
        temp.description = "To earn the Fez -- Get all the ancient coins on Jungle Ruins.";
        temp.rollScale = new Vector2( 0.8f, 0.35f );
        temp.trophy = TrophyTypes.W2_ALL_PICKUPS;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Construction";
        temp.description = "To earn the Construction hat -- Get all the ancient coins on Volcano Island.";
        temp.size = 1.2f;
        temp.trophy = TrophyTypes.W3_ALL_PICKUPS;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Cap";
        temp.description = "To earn the Cap -- Get a platinum star on any track.";
        temp.size = 1.15f;
        temp.trophy = TrophyTypes.FIRST_PLATINUM;
        AddHat( ref temp, ref numHats ); 

        temp.Reset();
        temp.name = "Propeller";
		temp.description = string.Empty;
        temp.size = 1.15f;
        temp.trophy = TrophyTypes.ACHIEVEMENTS_MAX;
        temp.description = "Propeller cap -- Connect to Facebook to unlock";
        temp.specialUnlock = UnlockType.FACEBOOK_CONNECT;
        temp.enabled = true;
        AddHat( ref temp, ref numHats );

        temp.Reset();
        temp.name = "Jester";
        temp.size = 1.1f;
        temp.rollScale = new Vector2( 0.8f, 0.35f );
        temp.description = "Jester cap available in store -- Hat Pack #1";
        temp.purchase = Store.ePurchase.HAT_PACK_1;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Santa";
        temp.size = 1.3f;
        temp.enabled = false; // REMOVED
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Winter";
        temp.size = 1.1f;
        temp.description = "Winter cap available in store -- Hat Pack #1";
        temp.purchase = Store.ePurchase.HAT_PACK_1;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Purple";
        temp.size = 1.0f;
        temp.rollScale = new Vector2( 0.65f, 0.5f );
        temp.description = "Purple hat available in store -- Hat Pack #1";
        temp.purchase = Store.ePurchase.HAT_PACK_1;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.enabled = false;
        temp.name = "Helmet";
        temp.size = 1.0f;
        temp.rollScale = new Vector2( 0.9f, 0.75f );
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Wizard";
        temp.size = 1.05f;
        temp.description = "Wizard cap available in store -- Hat Pack #1";
        temp.rollScale = new Vector2( 0.8f, 0.25f );
        temp.purchase = Store.ePurchase.HAT_PACK_1;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Master";
        temp.size = 1.0f;
        temp.description = "To earn the master hat -- Get 20 ancient coins.";
        temp.rollScale = new Vector2( 0.8f, 0.25f );
        temp.trophy = TrophyTypes.PICKUPS_20;
        AddHat( ref temp, ref numHats );


        temp.Reset();
        temp.name = "Headband";
        temp.description = "This Orange Headband is standard issue running-wear.";
        temp.size = 0.9f;
        temp.rollScale = new Vector2( 0.9f, 0.6f );
        temp.startOwned = true;
        temp.showEars = true;
        AddHat( ref temp, ref numHats );

        temp.Reset();
        temp.name = "Headband(red)";
        temp.description = "This Red Headband is standard issue running-wear.";
        temp.size = 0.9f;
        temp.rollScale = new Vector2( 0.9f, 0.6f );
        temp.startOwned = true;
        temp.showEars = true;
        temp.color = new Color( 1, 0, 0 );
        AddHat( ref temp, ref numHats );

        temp.Reset();
        temp.name = "Headband(blue)";
        temp.description = "This Blue Headband is standard issue running-wear.";
        temp.size = 0.9f;
        temp.rollScale = new Vector2( 0.9f, 0.6f );
        temp.startOwned = true;
        temp.showEars = true;
        temp.color = new Color( 0, 0.5f, 1 );
        AddHat( ref temp, ref numHats );

        temp.Reset();
        temp.name = "Headband(pink)";
        temp.description = "This Pink Headband is standard issue running-wear.";
        temp.size = 0.9f;
        temp.rollScale = new Vector2( 0.9f, 0.6f );
        temp.startOwned = true;
        temp.showEars = true;
        temp.color = new Color( 1, 0.5f, 0.7f );
        AddHat( ref temp, ref numHats );    
    }

    public void ClearOwnedHats()
    {
        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            hatArray[i].owned = hatArray[i].startOwned;
        }
    }

    public void SaveOwnedHats()
    {
        string hats = string.Empty;

        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            if (hatArray[i].owned)
            {
                hats += "|" + i;
            }
        }

        string hashStr = bcUtil.CalculateMD5Hash( hats + kCatString );

        hats = hashStr.Substring( 0, 10 ) + hats;

        PlayerPrefs.SetString( kHatsKey, hats );

        PlayerPrefs.Save();
    }

    public void LoadOwnedHats()
    {
        ClearOwnedHats();

        string hats = PlayerPrefs.GetString( kHatsKey );

        if (hats.Length > 10)
        {
            string hash = hats.Substring( 0, 10 );

            string compare = bcUtil.CalculateMD5Hash( hats.Substring( 10 ) + kCatString ).Substring( 0, 10 );

            // only accept the hats if the hash is correct
            if (hash == compare)
            {
                string[] list = hats.Split('|');

                for (int i=1; i < list.Length; i++)
                {
                    int idx = 0;
				
                    if (int.TryParse( list[i], out idx ))
                    {
                        if (idx >= 0 && idx < CharacterCustomization.MAX_HATS)
                        {
                            hatArray[idx].owned = true;
                        }
                    }
                }
            }
        }
    }

    public bool IsHatOwned(int newHatIdx)
    {
        if (PlayerPrefs.GetInt( "showDebugInfo" ) != 0)
        {
            return true;    //All unlocked in this case
        }

        if (newHatIdx == 0)   // default is always true
        {
            return true;
        }

        if (newHatIdx > 0 && newHatIdx <= CharacterCustomization.MAX_HATS)
        {
            return hatArray[newHatIdx - 1].owned;
        }
        else
        {
            return false;
        }
    }

    public int GetNumOwnedHats( bool countStartingHats=false )
    {
        int numOwned = 0;

        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            if (hatArray[i].owned)
            {
                if (countStartingHats || !hatArray[i].startOwned)
                {
                    numOwned++;
                }
            }
        }

        return numOwned;
    }

    public int GetTotalHats()
    {
        int total = 0;

        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            if (hatArray[i].enabled)
            {
                total++;
            }
        }

        return total;
    }

    public void AwardHatsFromPurchases()
    {
        bool saveHats = false;

        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            if (!hatArray[i].owned && hatArray[i].purchase != Store.ePurchase.PURCHASE_MAX)
            {
                if (store.CheckOwned(hatArray[i].purchase))
                {
                    hatArray[i].owned = true;
                    saveHats = true;
                }
            }
        }

        if(saveHats)
            SaveOwnedHats();
    }

    public void AwardHatsFromAchievements()
    {
        bool saveHats = false;

        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            if (!hatArray[i].owned && hatArray[i].trophy != TrophyTypes.ACHIEVEMENTS_MAX)
            {
                if (achievements.IsUnlocked( hatArray[i].trophy ))
                {
                    hatArray[i].owned = true;
                    saveHats = true;
                }
            }
        }

        if(saveHats)
            SaveOwnedHats();
    }

    public void AwardHatFromSpecialEvent(UnlockType unlockType)
    {
        bool saveHats = false;
        
        for (int i = 0; i < CharacterCustomization.MAX_HATS; i++)
        {
            if (!hatArray[i].owned && hatArray[i].specialUnlock == unlockType)
            {
                hatArray[i].owned = true;

                saveHats = true;
            }
        }

        if(saveHats)
            SaveOwnedHats();
    }

    public int GetHatForTrophy( TrophyTypes trophyType )
    {
        for (int i = 0; i < MAX_HATS; i++)
        {
            if (hatArray[ i ].trophy == trophyType)
            {
                return i;
            }
        }
    
        return -1;
    }
};



[System.Serializable]
public class PlayerProperties
{
    //Show only for cats
    public float airStandingSpeedLossRate;
    public bool canGlide;

    //Speeds for character
    //Walking
    public float walkSpeed = 2f;
    public float walkAccel = 5f;

    //Running
    public float runSpeed = 3f;
    public float runAccel = 3f;

    //Sprinting
    public float sprintSpeed = 4f;
    public float sprintAccel = 1f;

    //Aerial functionality
    public float airRunSpeed = .5f;
    public float airAccel = .5f;
    public float jumpSpeed = 2.2f;
    public float maxJumpVelY = 3.2f;

    //Stopping Speeds
    public float standingSpeedLossRate = 3f;
    public float rollSpeedLossRate = .3f;
    public float airRollSpeedLossRate = .5f;

    //Radiuses for each character
    public float radius = .53f;
    public float jumpRadius = .5f;
    public float rollRadius = .39f;
};


[System.Serializable]
public class PlayerVisuals
{
    //Visuals for character
    public Vector2 offset;
    public Vector2 visualScale = new Vector2(.5f, .5f);
    public Sprite sprite;
    public RuntimeAnimatorController animControl;
    public Color color = Color.white;
};


[System.Serializable]
public class CharacterSounds
{
    //Variables for audio to be played:
    public AudioClip jumpSnd;
    public AudioClip deathSnd;
    public AudioClip landSnd;
    public AudioClip rollSnd;
    public AudioClip[] footstepSnd = new AudioClip[1];
}


//Data for character physics, attributes and hat customizations.
public class CharacterProps : MonoBehaviour
{
    public CharacterType type;                  //Which model to load

    //Animations/visuals for the "Character"
    public PlayerProperties physics;
    public PlayerVisuals visual;
    public CharacterSounds sounds;
}
