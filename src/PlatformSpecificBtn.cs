/*
 * Sets a UI object's visibility on Start and whenever RefreshState is called. Rules are checked in
 * order, and the first one that hides the object stops the check.
 */
using UnityEngine;

// this is attached to UI button and will enable/disable it dependant on the platform
public class PlatformSpecificBtn : MonoBehaviour
{
  public enum Platforms
  {
    All,
    IOS,
    IOS_GameCenter,
    Android
  }
  public Platforms platform;
  public bool devOnly;
  private bool showDevOptions = false;
  public bool showAfterUnlock = false;
  private HighScores highscores;

  void Awake()
  {
    highscores = FindObjectOfType( typeof(HighScores) ) as HighScores;
  }

  void Start()
  {
    RefreshState ();
  }

  /// <summary>
  /// showAfterUnlock hides until world 2 is unlocked, unless no HighScores was found. devOnly hides
  /// while showDevOptions is false. All leaves the active state as it was.
  /// </summary>
  public void RefreshState()
  {
    if ( (showAfterUnlock == true) && (highscores != null) && (highscores.IsWorldUnlocked(2)==false) )
    {
      gameObject.SetActive (false);
      return;
    }

    if ( (devOnly == true) && (showDevOptions == false) )
    {
      gameObject.SetActive (false);
      return;
    }

    if (platform == Platforms.IOS_GameCenter)
    {
      bool isActive = ((Application.platform == RuntimePlatform.IPhonePlayer) && (Social.localUser.authenticated == true));
      gameObject.SetActive(isActive);
    }

    if (platform == Platforms.IOS)
    {
      gameObject.SetActive (Application.platform == RuntimePlatform.IPhonePlayer);
    }

    if (platform == Platforms.Android)
    {
      gameObject.SetActive (Application.platform == RuntimePlatform.Android);
    }
  }
}
