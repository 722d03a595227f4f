/*
 * Runs the end-of-run result panel. Awake caches the child buttons and hides most of them. While
 * the panel is enabled, every button routes to one click handler, OnGacha. Reset clears the
 * per-run flags and calls Rearrange, which records the score and stats and stacks up to three
 * buttons in priority order. That order is built from coin, tribute, ad and rating state read from
 * ElretroEngine.i and ElretroUserData.i. Most clicks schedule Rearrange again, so the stack
 * follows the new state. Share is the exception.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using UnityEngine.Advertisements;

public class ResultScript : MonoBehaviour {
	private GameObject ResultBtn_gacha;
	private GameObject ResultBtn_AD;
	private GameObject ResultBtn_RateUs;
	private GameObject ResultBtn_Tribute;

	private GameObject btnShare;
	private GameObject btnReplay;
	private GameObject btnTwitter;
	private int score;

	private string logText = string.Empty;
	/// <summary>
	/// An empty array handed to the share sheet as its excluded options, so no share option is
	/// filtered out.
	/// </summary>
	private eShareOptions[]	   m_excludedOptions   = new eShareOptions[0];
	/// <summary>
	/// Set when the ad button is clicked and cleared only by Reset. While it is true, Rearrange
	/// never offers the ad button again.
	/// </summary>
	private bool AdWatched = false;
	private bool Reported = false;

	void Awake()
	{
		ResultBtn_gacha = transform.FindChild("ResultBtn_gacha").gameObject;
		ResultBtn_AD = transform.FindChild("ResultBtn_AD").gameObject;
		ResultBtn_RateUs = transform.FindChild("ResultBtn_RateUs").gameObject;
		ResultBtn_Tribute = transform.FindChild("ResultBtn_Tribute").gameObject;

		btnTwitter = transform.FindChild("btnTwitter").gameObject;
		btnShare = transform.FindChild("btnShare").gameObject;

		// These start hidden; only the placement loop in Rearrange turns buttons on. btnShare is
		// never hidden here.
		ResultBtn_AD.SetActive(false);
		ResultBtn_RateUs.SetActive(false);
		ResultBtn_Tribute.SetActive(false);
		btnTwitter.SetActive(false);
	}

	void OnEnable()
	{
		// All six buttons share one handler, which tells them apart by reference. OnDisable
		// removes the same delegates, so disabling and re-enabling the panel never stacks
		// duplicate handlers.
		UIEventListener.Get(ResultBtn_gacha).onClick += OnGacha;
		UIEventListener.Get(ResultBtn_AD).onClick += OnGacha;
		UIEventListener.Get(ResultBtn_RateUs).onClick += OnGacha;
		UIEventListener.Get(ResultBtn_Tribute).onClick += OnGacha;
		UIEventListener.Get(btnShare).onClick += OnGacha;
		UIEventListener.Get(btnTwitter).onClick += OnGacha;
	}

	void OnDisable()
	{
		UIEventListener.Get(ResultBtn_gacha).onClick -= OnGacha;
		UIEventListener.Get(ResultBtn_AD).onClick -= OnGacha;
		UIEventListener.Get(ResultBtn_RateUs).onClick -= OnGacha;
		UIEventListener.Get(ResultBtn_Tribute).onClick -= OnGacha;
		UIEventListener.Get(btnShare).onClick -= OnGacha;
		UIEventListener.Get(btnTwitter).onClick -= OnGacha;
	}

	public void Reset()
	{
		// Clearing both flags makes the next Rearrange count the play and send the result again,
		// and it makes the ad button eligible again.
		AdWatched = false;
		Reported = false;
		Rearrange();
	}

	/// <summary>
	/// Besides Reset, this also runs after button clicks from OnGacha and ReceiveGeena. Only the
	/// first call after Reset increments PlayCount and sends analytics and a report.
	/// </summary>
	void Rearrange()
	{
		// gacha
		ResultBtn_gacha.SetActive(false);
		ResultBtn_AD.SetActive(false);
		ResultBtn_RateUs.SetActive(false);
		ResultBtn_Tribute.SetActive(false);

		// update high score
		if(ElretroEngine.i.Score > ElretroUserData.i.BestScore)
		{
			ElretroUserData.i.BestScore = ElretroEngine.i.Score;
		}

		// Cached so ShareCaptured can quote this run's score even if the engine's score changes
		// later.
		score = ElretroEngine.i.Score;

		// best score
		transform.FindChild("Label").GetComponent<UILabel>().text="TOP : "+ElretroUserData.i.BestScore;

		// gacha
		if(ElretroUserData.i.Coin > 100)
		{
			ResultBtn_gacha.SetActive(true);
		}
		else 
		{
			ResultBtn_gacha.SetActive(false);
		}

		if(!Reported) ElretroUserData.i.PlayCount++;

		if(ElretroEngine.i.IsDebug)
		{
			// Splits elapsed seconds for the debug label: 125.7 gives min 2 and sec 5, shown as
			// "2:5" with no zero padding.
			int min = Mathf.FloorToInt(ElretroEngine.i.StageElapsed / 60);
			int sec = Mathf.FloorToInt(ElretroEngine.i.StageElapsed - (min * 60));
			var str = ElretroEngine.i.playerScript.data.name+"\n";
			str+="Coin : "+ElretroEngine.i.StageCoinEarned+"\n";
			str+="Infamy : "+ElretroEngine.i.InfamyLevel+"\n";
			str+="Elapsed : "+min+":"+sec+"\n";
			str+="Enemies : "+ElretroEngine.i.currentEnemyCount;
			transform.FindChild("DebugText").GetComponent<UILabel>().text = str;
		}

		if(!Reported) ElretroAnalytics.i.SendResult(ElretroEngine.i.InfamyLevel, ElretroEngine.i.Score, ElretroEngine.i.StageCoinEarned
			, ElretroEngine.i.playerScript.characterId, Mathf.FloorToInt(ElretroEngine.i.StageElapsed));

		// One tab-separated line: character name, stage coins, infamy, whole seconds, enemy count,
		// score, device name. SendReport posts it as the form field "str".
		string log = ElretroEngine.i.playerScript.data.name+"\t"+
						ElretroEngine.i.StageCoinEarned+"\t"+
						ElretroEngine.i.InfamyLevel+"\t"+
						Mathf.FloorToInt(ElretroEngine.i.StageElapsed)+"\t"+
						ElretroEngine.i.currentEnemyCount+"\t"+
						ElretroEngine.i.Score+"\t"+
						SystemInfo.deviceName;

		if(!Reported) StartCoroutine("SendReport", log);
		Reported = true;


		// Priority list. Gacha comes first when coins are at least 100. Next comes tribute if none
		// is left, otherwise the ad if one is ready and unwatched. Then the rating prompt, and
		// last a pending tribute. Only the first three entries are shown.
		List<GameObject> arranged = new List<GameObject>();

		if(ElretroUserData.i.Coin >= 100)
			arranged.Add(ResultBtn_gacha);

		transform.FindChild("ResultBtn_Tribute").GetComponent<TributeDisplayScript>().Reset();
		if(ElretroUserData.i.LeftTribute() == 0)
		{
			arranged.Add(ResultBtn_Tribute);
		}
		else 
		{
			if(Advertisement.IsReady() && !AdWatched)
			{
				arranged.Add(ResultBtn_AD);
			}
		}

		// Qualifies on play counts 5, 10, 15 and so on, until RatedApp is set.
		if(ElretroUserData.i.PlayCount > 3 && ElretroUserData.i.PlayCount % 5 == 0
			&& ElretroUserData.i.RatedApp == false)
		{
			arranged.Add(ResultBtn_RateUs);
		}

		// A pending tribute is added after everything else, so it is the entry cut when gacha, ad
		// and rating already fill the three slots.
		if(ElretroUserData.i.LeftTribute() != 0)
			arranged.Add(ResultBtn_Tribute);

		// 순서대로 버튼 배치
		float btnY = 59;

		for(int i=0; i<arranged.Count; i++)
		{
			// This returns instead of breaking, so the tribute refresh at the end of the method is
			// skipped whenever a fourth entry exists.
			if(i>=3)	return;

			var btn = arranged[i];
			if(btn==null)	continue;

			btn.SetActive(true);
			btn.transform.localPosition = new Vector3(0, btnY, 0);
			btnY-=50;
		}

		// tribute
		if(ResultBtn_Tribute.activeSelf)
		{
			ResultBtn_Tribute.transform.GetComponent<TributeDisplayScript>().Reset();
		}
	}

	/// <summary>
	/// Plays the click sound and then acts on whichever cached button was pressed.
	/// </summary>
	void OnGacha(GameObject btn)
	{
		ElretroEngine.i.soundPlayer.Click();

		if(btn == ResultBtn_gacha)
		{
			ElretroEngine.i.gachaScript.Reset();
		}
		else if(btn == ResultBtn_AD)
		{
			// Set before the ad plays, so the button drops out at the next layout whether or not
			// the video is finished.
			AdWatched = true;

			var options = new ShowOptions {
				resultCallback = HandleShowResult
			};
			// The reward is not granted here; HandleShowResult grants it when the ad service
			// reports the outcome.
			Advertisement.Show("rewardedVideo", options);

			ElretroAnalytics.i.SendCustom(ElretroAnalytics.ELRETRO_AD);
		}
		else if(btn == ResultBtn_RateUs)
		{
			ElretroAnalytics.i.SendCustom(ElretroAnalytics.ELRETRO_RATE);

			RateUs();
		}
		else if(btn == ResultBtn_Tribute)
		{
			ElretroEngine.i.coinReward.SetTribute();

			ElretroAnalytics.i.SendCustom(ElretroAnalytics.ELRETRO_TRIBUTE);
		}
		else if(btn == btnShare)
		{
			ShareCaptured();
		}
		else if(btn == btnTwitter)
		{
		}

		// Every button except share re-lays out the panel half a second later with the updated
		// state.
		if(btn != btnShare)
			Invoke("Rearrange", 0.5f);
	}

	/// <summary>
	/// Opens the store page and marks the app rated, so the rating button stops qualifying. One
	/// second later ReceiveGeena grants the rate character and lays out the panel again.
	/// </summary>
	void RateUs()
	{
		//store application is a native service to rate the application.
		NPBinding.Utility.OpenStoreLink(NPSettings.Application.StoreIdentifier);

		Invoke("ReceiveGeena", 1f);

		ElretroUserData.i.RatedApp = true;
	}

	void ReceiveGeena()
	{
		ElretroUserData.i.PickCharacter(GameConfig.RateCharacterId);
		ElretroEngine.i.coinReward.ReceiveCharacter(GameConfig.RateCharacterId);

		Rearrange();
	}

	void HandleShowResult (ShowResult result)
	{
		// Only a Finished result pays the ad reward; skipped or failed views give nothing.
		if(result == ShowResult.Finished) {
			ElretroEngine.i.coinReward.SetAD();
		}
	}

	void ShareCaptured()
	{
		ElretroAnalytics.i.SendCustom(ElretroAnalytics.ELRETRO_SHARE_RESULT);

		// Uses the cached run score and the stored best score.
		var txt = string.Format("Watch Yo! Back, I've scored {0}! #watchyoback. My top is {1}.", score.ToString(), ElretroUserData.i.BestScore);
		var url = "http://share.example/result";
		// The image is chosen by PlayedCharacter under Resources/shareScreen. Resources.Load
		// returns null when no such asset exists.
		var picTex = Resources.Load<Texture2D>("shareScreen/screenshot_"+ElretroEngine.i.PlayedCharacter);
		
		ShareSheet createShare = new ShareSheet();
		
		createShare.Text = txt;
		createShare.ExcludedShareOptions= m_excludedOptions;

		createShare.AttachImage(picTex);
		
		createShare.URL = url;

		createShare.URL = "https://www.facebook.com/example-game-page/";
		
		// Anchors the share popover at the last touch position before the sheet is shown.
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();
		
		//show view using sharing component
		NPBinding.Sharing.ShowView( createShare, FinishedSharing );
	}

	
	void FinishedSharing( eShareResult _result )
	{
		Debug.Log ("Share Completed : "+_result);
	}

	/// <summary>
	/// Posts the report line as a form field and waits for the request to complete; the response is
	/// not read.
	/// </summary>
	IEnumerator SendReport(string log)
	{
		string url = "http://reports.example/tool/report.php";

		WWWForm form = new WWWForm();
		form.AddField("str", log);

		WWW www = new WWW(url, form);
		yield return www;
	}
}
