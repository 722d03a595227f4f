/*
 * Shows a timed mushroom item as a draining fill on the "progress" child sprite. Awake registers
 * it as ElretroEngine.i.itemScript and hides it. SetItem picks sprite and duration by type and
 * shows it. Update drains fillAmount, and when time runs out it calls ElretroEngine.i.ResetItem
 * and hides. Reset stops it without notifying the engine.
 */
using UnityEngine;

public class ItemScript : MonoBehaviour {

	private float currentTime = 0;
	private float totalTime = 10;

	private GameObject icon;
	private bool ItemActive;

	private UISprite progressSprite;

	// Use this for initialization
	void Awake () {
		icon = transform.FindChild ("progress").gameObject;
		progressSprite = icon.transform.GetComponent<UISprite>();
		ElretroEngine.i.itemScript = this;
		gameObject.SetActive (false);
	}

	void Start () {

	}

	// Update is called once per frame
	void Update () {
		if (ItemActive == false) return;

		currentTime += Time.deltaTime;

		// Falls linearly; with totalTime 7, after 3.5 s the fill is 0.5, and it may dip just below
		// 0 on the final frame.
		progressSprite.fillAmount = 1 - currentTime / totalTime;

		if (currentTime > totalTime) {
			ItemActive = false;
			ElretroEngine.i.ResetItem();
			gameObject.SetActive(false);
			Debug.Log ("SetItem REMOVE");
		}
	}

	public void Reset () {
		ItemActive = false;
		gameObject.SetActive(false);
		currentTime = 0f;
	}

	public void SetItem (MushroomType type) {
		// A type not listed here keeps the previous sprite and duration.
		if (type == MushroomType.Red) {
			progressSprite.spriteName = "mushroom_red";
			totalTime = 10;
		}else if (type == MushroomType.Blue) {
			progressSprite.spriteName = "mushroom_blue";
			totalTime = 10;
		}else if (type == MushroomType.Green) {
			progressSprite.spriteName = "mushroom_yellow";
			totalTime = 7;
		}else if (type == MushroomType.Purple) {
			progressSprite.spriteName = "mushroom_purple";
			totalTime = 7;
		}

		currentTime = 0;
		progressSprite.fillAmount = 1;
		ItemActive = true;
		gameObject.SetActive(true);

		Debug.Log ("SetItem "+type + "?" +currentTime + "/" +totalTime);
	}
}
