/*
 * Drives the title screen. Awake finds the title sprite's TweenPosition, disables it and caches
 * the play, setting and character buttons. Hide hides the three buttons and plays the tween
 * forward; Reset rewinds it and shows the buttons.
 */
using UnityEngine;

public class MainScreenScript : MonoBehaviour {

	private GameObject titleImage;
	private TweenPosition tween;

	private GameObject btnPlay;
	private GameObject btnSetting;
	private GameObject btnCharacter;

	void Awake () {
		titleImage = transform.Find ("gameTitle").Find ("titleSprite").gameObject;
		tween = titleImage.transform.GetComponent<TweenPosition>();
		tween.enabled = false;

		btnPlay = transform.Find("btnPlay").gameObject;
		btnSetting = transform.Find("btnSetting").gameObject;
		btnCharacter = transform.Find("btnCharacter").gameObject;
	}

	public void Reset () {
		tween.ResetToBeginning ();

		btnPlay.SetActive (true);
		btnSetting.SetActive (true);
		btnCharacter.SetActive (true);
	}

	public void Hide () {
		btnPlay.SetActive (false);
		btnSetting.SetActive (false);
		btnCharacter.SetActive (false);

		tween.PlayForward ();
	}

	// Update is called once per frame
	void Update () {
	
	}
}
