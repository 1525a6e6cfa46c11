/*
 * Keeps the options panel's toggles, buttons and volume sliders in step with the shared game
 * options, and writes user changes back. SetOptionsChecks pushes option values into the widgets
 * with postOptionsInit cleared, because setting a toggle or slider raises its change callback. The
 * handlers would otherwise write those values straight back. Widgets are found by their object
 * names among the panel's children.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
  private bool postOptionsInit;

  private GameObject optionsObj;
  private GameOptions options;
  private bcGame game;

  public AudioClip clickSnd;
  public GameObject ghostX;

  // Use this for initialization
  void Awake ()
  {
    optionsObj = this.gameObject;
    options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
    game = FindObjectOfType(typeof(bcGame)) as bcGame;
  }

  void Start()
  {
    options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
  }

  void PlayClickSnd()
  {
    AudioSource.PlayClipAtPoint(clickSnd, Vector3.zero, options.soundVolume);
  }

  public void OnClickControls()
  {
    options.NextControls();
    SetOptionsChecks();
  }

  public void OnClickGhosts()
  {
    options.NextGhostMode();
    SetOptionsChecks();

    // Ghost visibility in play is refreshed only when a game object was found in Awake.
    if (game != null)
    {
      game.UpdateGhostVisibility ();
    }
  }


  /// <summary>
  /// Sliders run from 0 to 5 while volumes run from 0 to 1, e.g. slider 3 sets 0.6.
  /// </summary>
  public void OnDragMusicVolume(float newVal)
  {
    if ( postOptionsInit == true )
    {
      options.SetMusicVolume (newVal / 5.0f);
      SetOptionsChecks();
    }
  }

  public void OnDragSoundVolume(float newVal)
  {
    if ( postOptionsInit == true )
    {
      options.SetSoundVolume (newVal / 5.0f);
      PlayClickSnd();
      SetOptionsChecks();
    }
  }

  public void UpdateOptionsSliders()
  {
    Slider[] volSliders = optionsObj.GetComponentsInChildren<Slider>();
    foreach ( Slider vol in volSliders )
    {
      if ( vol.name == "SoundSlider" )
      {
        vol.value = options.soundVolume * 5;
      }

      if ( vol.name == "MusicSlider" )
      {
        vol.value = options.musicVolume * 5;
      }
    }
  }

  /// <summary>
  /// Any toggle change re-applies all three toggles, then reloads the sliders from the new volumes.
  /// </summary>
  public void OnUpdateOptions()
  {
    if (postOptionsInit)
    {
      Toggle[] toggles = optionsObj.GetComponentsInChildren<Toggle>();
      foreach (Toggle toggle in toggles)
      {
        if (toggle.name == "SoundBtn")
        {
          options.UISetSound(toggle.isOn);
          UpdateOptionsSliders();
        }

        if (toggle.name == "MusicBtn")
        {
          options.UISetMusic(toggle.isOn);
          UpdateOptionsSliders();
        }

        if (toggle.name == "DeveloperBtn")
        {
          options.UISetDeveloperMode(toggle.isOn);
        }
      }
      PlayClickSnd();
    }
  }

  public void SetOptionsChecks()
  {
    postOptionsInit = false;

    Toggle[] toggles = optionsObj.GetComponentsInChildren<Toggle>();
    foreach ( Toggle toggle in toggles )
    {
      if ( toggle.name == "SoundBtn" )
      {
        // A toggle that is on means muted: it is set only when the volume is exactly zero.
        toggle.isOn = options.soundVolume == 0.0f ? true : false;
      }

      if ( toggle.name == "MusicBtn" )
      {
        toggle.isOn = options.musicVolume == 0.0f ? true : false;
      }

      if ( toggle.name == "DeveloperBtn" )
      {
        // Likewise, on means debug info is hidden.
        toggle.isOn = !options.showDebugInfo;
      }
    }

    Button[] buttons = optionsObj.GetComponentsInChildren<Button>();
    foreach (Button button in buttons)
    {
      if (button.name == "ControlsBtn")
      {
        Text controlTxt = button.GetComponentInChildren<Text>();
        controlTxt.text = options.GetControlsText ();
      }

      if (button.name == "GhostBtn")
      {
        Text ghostTxt = button.GetComponentInChildren<Text>();
        ghostTxt.text = options.GetShowGhostsText ();

        ghostX.SetActive (options.ghostMode == GameOptions.GhostVisibility.HIDDEN);
      }
    }

    UpdateOptionsSliders();
    postOptionsInit = true;
  }
}
