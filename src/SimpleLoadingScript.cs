/*
 * Runs a loading overlay with a background and a title sprite. Start slides the title in and
 * starts the music one second later. Hide slides the title out and fades the whole widget, then
 * deactivates the overlay. FadeIn brings it back at full alpha. Both TileOffset branches set the
 * same background color, and any other offset leaves the color unchanged.
 */
using UnityEngine;

public class SimpleLoadingScript : MonoBehaviour {
	private GameObject bg;
	private GameObject titleSprite;

	void Awake()
	{
		bg = transform.FindChild("bg").gameObject;
		titleSprite = transform.FindChild("titleSprite").gameObject;
	}

	// Use this for initialization
	void Start () {
		Show();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void FadeIn()
	{
		if(GameConfig.TileOffset == 0)
		{
			bg.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("709F97");
		}
		else if(GameConfig.TileOffset == 1)
		{
			bg.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("709F97");
		}

		gameObject.SetActive(true);
		// Alpha is restored to 1 because Hide leaves the widget faded to 0.
		transform.GetComponent<UIWidget>().alpha = 1f;
	}

	public void Show()
	{
		// Starts the title at local (-438, -195), then tweens it to zero over 1 second with an
		// overshooting ease.
		titleSprite.transform.localPosition = new Vector3(-438f, -195f, 0);

		// 텍스트
		var descr = LeanTween.move(titleSprite, Vector3.zero, 1f);
		descr.tweenType = LeanTweenType.easeOutBack;

		Invoke("PlayBgm", 1f);
	}

	public void Hide()
	{
		// 텍스트
		LTDescr descr = LeanTween.moveLocal(titleSprite, new Vector3(438f, 195f, 0), 0.5f);
		descr.tweenType = LeanTweenType.easeInBack;
		descr.delay = 1.2f;

		// 배경
		TweenAlpha tween = TweenAlpha.Begin(gameObject, 0.4f, 0);
		tween.delay = 1.7f;
		tween.AddOnFinished(onHiden);
	}

	void onHiden()
	{
		gameObject.SetActive(false);
	}

	void PlayBgm()
	{
		ElretroEngine.i.soundPlayer.PlayBgm();
	}
}
