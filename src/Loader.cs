/*
 * Animates a "Loading" label and, once the scene has run past startLoadTime seconds, starts a
 * single asynchronous load of MainMenu, guarded by startedLevelLoad.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class Loader : MonoBehaviour {
	private const int maxDots = 3;
	public Text LoadingText;
	
	public float startLoadTime = 0.2f;
	public float animateDotTime = 0.166f;
	private float timePassed = 0f;

	private bool startedLevelLoad = false;
	private int dots = -1;

	// Update is called once per frame
	void Update () {
		UpdateLoadingText();

		if (!startedLevelLoad && Time.timeSinceLevelLoad > startLoadTime) {
			startedLevelLoad = true;
			StartCoroutine(LoadLevelAsync());
		}
	}

	void UpdateLoadingText() {
		timePassed += Time.deltaTime;

		if (timePassed > animateDotTime) {
			timePassed = 0f;
			// From -1 the first step shows bare "Loading"; counts 3, 4 and 5 all show three dots,
			// holding the full label for three steps.
			dots = (dots + 1) % 6;

			string text = "Loading";
			for (int i = 0; i < dots && i < maxDots; i++) {
				text += ".";
			}

			LoadingText.text = text;
		}
	}

	IEnumerator LoadLevelAsync() {
		yield return Application.LoadLevelAsync("MainMenu");
	}
}
