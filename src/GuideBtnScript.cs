/*
 * Resets a guide object by reactivating it and dimming its "bg" child sprite to alpha 0.041; Hit
 * restarts that child's TweenAlpha from the beginning.
 */
using UnityEngine;

public class GuideBtnScript : MonoBehaviour {

	private float showDelay = 3;

	private float dimDuration = 2.05f;
	private float initAlpha = 1;

	private string currentMode = "STAY";

	private float elapsed = 0;
	
	private GameObject bg;

	private TweenAlpha tween;

	void Awake () {
		bg = transform.Find ("bg").gameObject;
		tween = bg.transform.GetComponent<TweenAlpha>();
	}

	// Use this for initialization
	void Start () {

	}

	public void Reset(){
		gameObject.SetActive (true);
		elapsed = 0;
		bg.transform.GetComponent<UISprite>().alpha = 0.041f;
	}

	public void OnRemove(){
	}

	//do just once by external event
	public void Hit () {
		tween.ResetToBeginning ();
		tween.PlayForward();
	}
}
