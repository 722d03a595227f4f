/*
 * Swaps a UISprite between its base name and that name with "_" appended while the object is
 * pressed or dragged over. On release it plays a click through ElretroEngine, but only for an
 * undisturbed press. Awake caches the sprite and its starting name. OnEnable and OnDisable attach
 * and detach the UIEventListener handlers.
 */
using UnityEngine;

public class GeneralBtnScript : MonoBehaviour {

	private string spriteName;
	private UISprite sprite;
	/// <summary>
	/// Set on press and cleared by any drag over or out, so a press that is dragged off and back
	/// does not click on release.
	/// </summary>
	public bool btnPressed = false;

	// Use this for initialization
	void Awake () {
		sprite = GetComponent<UISprite> ();
		spriteName = sprite.spriteName;
	}
	
	void OnEnable () {
		UIEventListener.Get(gameObject).onPress += OnBtnPress;
		UIEventListener.Get(gameObject).onDragOver += OnBtnDragOver;
		UIEventListener.Get(gameObject).onDragOut += OnBtnDragOut; 
	}

	void OnDisable () {
		UIEventListener.Get(gameObject).onPress -= OnBtnPress;
		UIEventListener.Get(gameObject).onDragOver -= OnBtnDragOver;
		UIEventListener.Get(gameObject).onDragOut -= OnBtnDragOut; 
	}

	void Start () {
	
	}

	/// <summary>
	/// Changes the base name; the pressed look is derived from it, e.g. "btn_play" becomes
	/// "btn_play_".
	/// </summary>
	public void SetSpriteName(string value) {
		spriteName = value;
		sprite.spriteName = spriteName;
	}

	void OnBtnPress (GameObject btn, bool pressed) {
		if (pressed) {
			btnPressed = true;
			sprite.spriteName = spriteName + "_";
		}else{
			sprite.spriteName = spriteName;
			if(btnPressed){
				ElretroEngine.i.soundPlayer.Click();
			}
			btnPressed = false;
		}
	}

	void OnBtnDragOver(GameObject btn){
		btnPressed = false;
		sprite.spriteName = spriteName + "_";
	}
	
	void OnBtnDragOut(GameObject btn){
		btnPressed = false;
		sprite.spriteName = spriteName ;
	}

}
