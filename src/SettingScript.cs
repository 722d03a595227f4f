/*
 * Runs the settings panel. Awake caches four buttons, registers the panel as
 * ElretroEngine.i.settingPanel and hides it; Reset is how it is opened, and it also syncs the
 * sound icon. While the panel is enabled, clicks go to OnBtnClick. Close hides the panel, which
 * also unhooks the handlers through OnDisable. Sound flips SoundEnabled, contact opens a mail
 * link, and the page button tries the app link before the web page.
 */
using UnityEngine;

public class SettingScript : MonoBehaviour {
	private GameObject btnClose;
	private GameObject btnSound;
	private GameObject btnContact;
	private GameObject btnFacebook;

	private string LinkFacebookApp = "fb://profile/000000000000000";
	private string LinkFacebookAddress = "https://www.facebook.com/example-game-page/";


	void Awake()
	{
		btnClose = transform.Find("btnClose").gameObject;
		btnSound = transform.Find("btnSound").gameObject;
		btnContact = transform.Find("btnContact").gameObject;
		btnFacebook = transform.Find("btnFacebook").gameObject;

		ElretroEngine.i.settingPanel = this;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Showing the panel fires OnEnable, which hooks the buttons. UpdateSound then matches the icon
	/// to the stored setting.
	/// </summary>
	public void Reset()
	{
		gameObject.SetActive(true);

		UpdateSound();
	}

	void OnEnable()
	{
		UIEventListener.Get(btnClose).onClick += OnBtnClick;
		UIEventListener.Get(btnSound).onClick += OnBtnClick;
		UIEventListener.Get(btnContact).onClick += OnBtnClick;
		UIEventListener.Get(btnFacebook).onClick += OnBtnClick;
	}

	void OnDisable()
	{
		UIEventListener.Get(btnClose).onClick -= OnBtnClick;
		UIEventListener.Get(btnSound).onClick -= OnBtnClick;
		UIEventListener.Get(btnContact).onClick -= OnBtnClick;
		UIEventListener.Get(btnFacebook).onClick -= OnBtnClick;
	}

	void OnBtnClick(GameObject btn)
	{
		if(btn == btnClose)
		{
			gameObject.SetActive(false);
		}
		else if(btn == btnSound)
		{
			// The flag is flipped first, so UpdateSound picks the sprite and refreshes the sound
			// player from the new value.
			ElretroUserData.i.SoundEnabled = !ElretroUserData.i.SoundEnabled;

			UpdateSound();

			ElretroEngine.i.soundPlayer.Click();
		}
		else if(btn == btnContact)
		{
			// 메일 본문을 채울 수 있다.
			Application.OpenURL("mailto:support@contact.example?subject=&body=");
		}
		else if(btn == btnFacebook)
		{
			OpenFacebookPage();
		}

	}

	void UpdateSound()
	{
		if(ElretroUserData.i.SoundEnabled)
		{
			btnSound.transform.GetComponent<GeneralBtnScript>().SetSpriteName("btnsetting_sound_on");
		}
		else 
		{
			btnSound.transform.GetComponent<GeneralBtnScript>().SetSpriteName("btnsetting_sound_off");
		}

		ElretroEngine.i.soundPlayer.UpdateSound();
	}

	void OpenFacebookPage()
	{
		ElretroAnalytics.i.SendCustom(ElretroAnalytics.ELRETRO_FACEBOOK);

		// Reads level time before and after opening the app link. When 1 second or less has
		// passed, the web page is opened as well.
		float oldtime = Time.timeSinceLevelLoad;
		
		Application.OpenURL (LinkFacebookApp);

		if (Time.timeSinceLevelLoad-oldtime <= 1f)
		{
			Application.OpenURL (LinkFacebookAddress);
		}
	}

	/// <summary>
	/// Fills the credit label using NGUI color tags, where [rrggbb] starts a color and [-] ends it.
	/// </summary>
	void UpdateCredit()
	{
		UILabel creditLabel = transform.Find("Label").GetComponent<UILabel>();

		// 개발자, 디자이너 순으로 각각 입력하면 됩니다. (대략 30자)
		creditLabel.text = "[cf5a46]Design/art[-] [183f3e]................ Alex Moore[-]\n"+
							"[cf5a46]Design/coding[-] [183f3e]....... Sam Rivera[-]\n"+
							"[cf5a46]Design/art[-] [183f3e]....... Chris Patel[-]\n"+
							"[cf5a46]Sound[-] [183f3e]....................... Dana Fox[-]";
	}
}
