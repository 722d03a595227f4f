/*
 * A swipeable character carousel that lets the player choose an owned character, buy one through
 * in-app billing, or unlock one by rating the app. SetCurrentCharacter builds one preview object
 * per configured character inside a container, plus a leading random entry, and centres the
 * requested character. Touches in LateUpdate drive StartSlide, Slide and EndSlide, and
 * SlideToTarget snaps to a list index and passes that entry to HandleCurrentCharacter, which
 * restyles it and has HandleButton pick the button mode. A purchase runs PurchaseProduce, then
 * RealPurchase, then the billing callback DidReceiveTransactionInfoEvent, which maps product
 * identifiers back to character ids. IsPressed blocks button input while a purchase is pending,
 * and ResetPressed clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;


public class CharacterInventoryNested : MonoBehaviour 
{
	/// <summary>
	/// Static, so once a restore is started it stays set for this and every later instance, and
	/// OnRestore ignores further presses.
	/// </summary>
	public static bool Restored = false;
	/// <summary>
	/// LateUpdate ignores touches while this is false; the rate flow clears it for 0.4 seconds.
	/// </summary>
	public static bool ScrollEnabled = true;
	/// <summary>
	/// When set, choosing or closing also replays the map through MapGen.OnReplayAction and then
	/// clears the flag.
	/// </summary>
	public static bool NeedToReload = false;

	private GameObject characterSelected;
	private int currentIndex;
	private GameObject container;
	private LTDescr tween;
	/// <summary>
	/// Layer given to a whole unselected hierarchy through RecursiveSetLayer; LayerSelected marks
	/// the front character.
	/// </summary>
	private int LayerSelection = 8;
	private int LayerSelected = 9;
	/// <summary>
	/// Entry i sits at (i*gap, 0, 600-i*gap) and the container at (-k*gap, 0, k*gap), so the two
	/// offsets cancel for entry k. With gap 10 and k 3, entry 3 lands at x 0, z 600 and entry 4 at
	/// x 10, z 590.
	/// </summary>
	private float gap = 10;
	private Vector3 scaleSelected;
	private Vector3 scaleUnSelected;
	private float downScale = 0.35f;

	/// <summary>
	/// Count of configured characters; the list holds one more because the random entry takes index
	/// 0.
	/// </summary>
	private int totalCharacters = 21; 
	private bool isMoving = false;

	public GameObject UI;
	private UISprite selectBtn;
	private UISprite closeBtn;
	private List<GameObject> CharacterList = new List<GameObject>();

	private Vector3 deltaM = Vector3.zero;
	private Vector3 lastPos = Vector3.zero;

	private bool IsChoose = true;
	private CharacterData currentData;
	/// <summary>
	/// Holds "CHOOSE", "BUY", "RATE" or "NONE" as set by HandleButton; OnChoose reads it only when
	/// IsChoose is false.
	/// </summary>
	private string NextMode = "CHOOSE";
	private GameObject btnRestore;
	private GameObject Cover;

	private bool SlideStarted = false;
	private bool coolDown = false;

	/// <summary>
	/// Id captured when Buy is pressed; PurchasedCharacter grants the reward for this id.
	/// </summary>
	private int purchasingCharacterId;

	private string iapPrefix = "com.callavel.m.elretro.cha_";

	/// <summary>
	/// Only the finger that began the drag may move or end it.
	/// </summary>
	private int fingerId = -1;
	private bool IsPressed = false;

	void Awake () 
	{
		container = transform.FindChild("Container").gameObject;
		scaleSelected = new Vector3(1f,1f,1f);
		scaleUnSelected = new Vector3(downScale,downScale,downScale);

		UI = GameObject.Find("CharacterSelectCover");
		selectBtn = UI.transform.FindChild("btnCharacterSelect").GetComponent<UISprite>();
		closeBtn = UI.transform.FindChild("btnClose").GetComponent<UISprite>();

		btnRestore = UI.transform.FindChild("btnRestore").gameObject;


		// Registers this instance on the engine so other code can reach it.
		ElretroEngine.i.inventory = this;

	}
	void OnEnable()
	{
		UIEventListener.Get(selectBtn.gameObject).onClick += OnChoose;
		UIEventListener.Get(closeBtn.gameObject).onClick += OnClose;
		UIEventListener.Get(btnRestore).onClick += OnRestore;

		// The delegates built with new in OnDisable compare equal to these by target and method,
		// so the -= there removes these handlers.
		Billing.DidFinishProductsRequestEvent +=new VoxelBusters.NativePlugins.Billing.ProductsRequestCompletion(DidFinishProductsRequestEvent);
		Billing.DidReceiveTransactionInfoEvent +=new VoxelBusters.NativePlugins.Billing.TransactionResponse(DidReceiveTransactionInfoEvent);
	}

	void OnDisable()
	{		
		// Guards against button references that are null or already destroyed during teardown.
		if (selectBtn!=null)
		{
		UIEventListener.Get(selectBtn.gameObject).onClick	-= OnChoose;
		}
		if (closeBtn!=null)
		{
			UIEventListener.Get(closeBtn.gameObject).onClick -= OnClose;
		}
		if (btnRestore!=null)
		{
		UIEventListener.Get(btnRestore).onClick -= OnRestore;
		}

		Billing.DidFinishProductsRequestEvent -=new VoxelBusters.NativePlugins.Billing.ProductsRequestCompletion(DidFinishProductsRequestEvent);
		Billing.DidReceiveTransactionInfoEvent -=new VoxelBusters.NativePlugins.Billing.TransactionResponse(DidReceiveTransactionInfoEvent);
	}

	public void Check()
	{
		 // Does nothing once store info has been received.
		 RequestBillingProducts();
	}

	void Start () 
	{
		SetCurrentCharacter(ElretroUserData.i.CurrentCharacter);
		Input.multiTouchEnabled = false;
	}
	public void SetUI(GameObject inui)
	{
		// Rebinding the same UI root is skipped; otherwise the select and close buttons are looked
		// up again under the new root.
		if (inui==UI)
		{
		return;
		}
		UI = inui;
		selectBtn = UI.transform.FindChild("btnCharacterSelect").GetComponent<UISprite>();
		closeBtn = UI.transform.FindChild("btnClose").GetComponent<UISprite>();
	}
	void OnDestroy()
	{

	}


	/// <summary>
	/// Ignored while a purchase is pending. An owned character is either stored and replayed when
	/// NeedToReload is set, or passed to MapGen.CharacterSelect; then the carousel entries are
	/// hidden.
	/// </summary>
	private void OnChoose(GameObject btn)
	{
		if (IsPressed) 
		{
			return;
		}
		ElretroEngine.i.soundPlayer.Click();


		if (IsChoose)
		{
			if (NeedToReload)
			{
				UI.SetActive(false);
				ElretroUserData.i.CurrentCharacter = characterSelected.transform.GetComponent<PlayerScript>().characterId;
				ElretroEngine.i.MapGen.HandleAfterGameSelection();
				ElretroEngine.i.CurrentSceneMode = SceneMode.Game;
				ElretroEngine.i.MapGen.OnReplayAction();
				NeedToReload = false;

				RemoveAll();
			}else
			{
		     ElretroEngine.i.MapGen.CharacterSelect(characterSelected.transform.GetComponent<PlayerScript>().characterId);
		     UI.SetActive(false);
		     ElretroEngine.i.CurrentSceneMode = SceneMode.Game;

			 RemoveAll();
			}
		}
		else
		{
			if (NextMode=="NONE")
			{
				return;
			}
		        // PurchaseProduce returns at once until store info has arrived, so Buy does
		        // nothing before then.
		        if (NextMode=="BUY")
		        { if (!IsPressed)
			{

			purchasingCharacterId = characterSelected.transform.GetComponent<PlayerScript>().characterId;
			PurchaseProduce(iapPrefix + characterSelected.transform.GetComponent<PlayerScript>().characterId);
			}
            }else
            if (NextMode=="RATE")
            {
				// Grants the rating character, opens the store page, and pauses scrolling until
				// ReceiveGeena runs 0.4 seconds later.
				ElretroUserData.i.PickCharacter(GameConfig.RateCharacterId);
				ElretroUserData.i.RatedApp = true;
				NPBinding.Utility.OpenStoreLink("com.callavel.m.elretro");
				ScrollEnabled = false;
				Invoke("ReceiveGeena",0.4f);
            }
		}
	}

	/// <summary>
	/// Re-enables scrolling, rebuilds the carousel around the rating character so its button shows
	/// as owned, and updates the owned count.
	/// </summary>
	void ReceiveGeena()
	{
		ScrollEnabled = true;
		SetCurrentCharacter(GameConfig.RateCharacterId);
		ElretroEngine.i.coinReward.ReceiveCharacter(GameConfig.RateCharacterId,false);
		RefreshCount();
	}

	void OnClose(GameObject btn)
	{
		if (IsPressed) 
		{
			return;
		}
		ElretroEngine.i.soundPlayer.Click();

		// Passes -2 to MapGen.CharacterSelect rather than a character id, then hides both the
		// carousel and its UI.
		ElretroEngine.i.MapGen.CharacterSelect(-2);
		gameObject.SetActive(false);
		UI.SetActive(false);
		ElretroEngine.i.CurrentSceneMode = SceneMode.Game;

		if (NeedToReload)
		{
		ElretroEngine.i.MapGen.OnReplayAction();
		NeedToReload = false;
		}
	}

	/// <summary>
	/// Starts a slide, moves by a random amount between -10 and 10 that Slide clamps to ±1, and
	/// schedules itself again every 2 seconds.
	/// </summary>
	void TriggerNext()
	{
		StartSlide();
	    Slide(Random.Range(-10f,10f));
		Invoke("TriggerNext",2f);
	}

	/// <summary>
	/// Demotes the previous selection, resets every other entry's tween, scale and slot position,
	/// then tweens the new one to full scale and refreshes the labels and button.
	/// </summary>
	void HandleCurrentCharacter(GameObject cha)
	{
		if (characterSelected != null)
		{
			characterSelected.transform.localScale = scaleUnSelected;
			characterSelected.transform.GetComponent<PlayerScript>().UpdateOwned();
			ElretroUtil.RecursiveSetLayer(characterSelected,LayerSelection);
		}

		characterSelected = cha;
		currentData = characterSelected.transform.GetComponent<PlayerScript>().data;

		for ( int i = 0 ; i < CharacterList.Count ; i++)
		{
			GameObject ch = CharacterList[i];
			if (ch!=cha)
			{
				LeanTween.cancel(ch);
				ch.transform.localScale = scaleUnSelected;
				// Putting each entry back in its slot removes any offset left by a cancelled
				// tween.
				ch.transform.localPosition = new Vector3(i*gap,0,600-i*gap);
			}
		}



		LeanTween.cancel(cha);
		LeanTween.scale(characterSelected,scaleSelected,0.1f);
		characterSelected.transform.GetComponent<PlayerScript>().SetColorOwned();

		ElretroUtil.RecursiveSetLayer(characterSelected,LayerSelected);
		
		UI.transform.FindChild("TxtCharacterName").GetComponent<UILabel>().text = "[709F97]"+currentData.name+"[-]";
		// Character id 22 is the only one with a description line; all others get an empty one.
		if (currentData.id==22)
		{
		UI.transform.FindChild("TxtCharacterDescription").GetComponent<UILabel>().text = "[CF5A46]3x Coins Forever![-]";
		}else
		{
        UI.transform.FindChild("TxtCharacterDescription").GetComponent<UILabel>().text = string.Empty;
		}
		HandleButton();
	}

	/// <summary>
	/// Cancelling TimeOut here means any selection change or billing callback drops the pending 120
	/// second timeout. Owned entries get CHOOSE; the rating character gets RATE; entries that are
	/// not purchasable get a grey button and NONE; the rest get BUY with a price, dimmed while
	/// store info is missing.
	/// </summary>
	private void HandleButton()
	{

			CancelInvoke("TimeOut");
			selectBtn.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("FFFFFF");

			if (characterSelected==null)
			{
				return;
			}

			if (characterSelected.GetComponent<PlayerScript>().Owned)
			{
				IsChoose = true;
				NextMode = "CHOOSE";
				selectBtn.spriteName = "btn_characterselect";
				selectBtn.MakePixelPerfect();
				selectBtn.transform.FindChild("TxtPrice").GetComponent<ShowDots>().ShowText(string.Empty);
			}else
			{
		       IsChoose = false;
		       selectBtn.spriteName = "btn_green";
		       selectBtn.MakePixelPerfect();
		       if (currentData.id==GameConfig.RateCharacterId)
				{
					selectBtn.transform.FindChild("TxtPrice").GetComponent<ShowDots>().ShowText("RATE US");
					NextMode = "RATE";
				}else
				{
				  if (!currentData.Purchasable)
				  {
					selectBtn.spriteName = "btn_characterselect";
					selectBtn.transform.FindChild("TxtPrice").GetComponent<ShowDots>().ShowText(string.Empty);
					selectBtn.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("616161");
					NextMode = "NONE";
				  }else
				  {
				  if (!ElretroEngine.i.ReceivedStoreInfo)
				  {
					 selectBtn.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("818181");
				  }
				  selectBtn.transform.FindChild("TxtPrice").GetComponent<ShowDots>().ShowText("$ "+currentData.priceInDollar);
				  NextMode = "BUY";
				  }
			    }
		}
	}

	/// <summary>
	/// Entries are hidden, not destroyed, so the next SetCurrentCharacter finds a non-empty list
	/// and reuses them.
	/// </summary>
	private void RemoveAll()
	{
		for ( int i = 0 ; i < CharacterList.Count ; i++)
		{
			GameObject ch = CharacterList[i];
		    ch.SetActive(false);
		}

	}

	/// <summary>
	/// Takes a character id, not a list index; currentIndex ends as the list index of the matching
	/// entry.
	/// </summary>
	public void SetCurrentCharacter(int index)
	{
		Time.timeScale = 1;
		ElretroEngine.i.CurrentSceneMode = SceneMode.CharacterSelect;


		if (GameConfig.isLoaded)
		{
			totalCharacters = GameConfig.GetTotalCharacterCount();
		}else
		{
			totalCharacters = 21;
		}


		currentIndex = index;
		int listIndex = 0;
		// The objects are built only on the first call; later calls just reactivate and refresh
		// them.
		if (CharacterList.Count==0)
		{
			// The random entry has id -1, is always owned, and uses data from GetRandomData rather
			// than from config.
			GameObject rnd = (GameObject)Instantiate(Resources.Load("characters/CHA_RANDOM"));
			PlayerScript script = rnd.transform.GetComponent<PlayerScript>();
			script.data = GetRandomData();
			script.CameraFollow = false;
			script.characterId = -1;
			script.SetCollider(false);
			rnd.transform.parent = container.transform;
			rnd.transform.localScale = scaleUnSelected;
			ElretroUtil.RecursiveSetLayer(rnd,LayerSelection);
			script.Owned = true;


            rnd.transform.localPosition = new Vector3(0*gap,0,600-0*gap);
			CharacterList.Add(rnd);

			for ( int i = 0 ; i < totalCharacters ; i ++ )
			{
				CharacterData dat = GameConfig.CharacterList[i];
				// Prefabs are loaded by id, so each configured id needs a matching resource.
				GameObject loadObj = (GameObject)Instantiate(Resources.Load("characters/CHA_"+dat.id));
				PlayerScript loadScript = loadObj.transform.GetComponent<PlayerScript>();
				loadScript.CameraFollow = false;
				loadScript.characterId = dat.id;
				loadScript.SetCollider(false);
				loadObj.transform.parent = container.transform;
				if (index==dat.id)
				{
				loadObj.transform.localScale = scaleSelected;
				ElretroUtil.RecursiveSetLayer(loadObj,LayerSelected);
				}
				else
				{
				loadObj.transform.localScale = scaleUnSelected;
				ElretroUtil.RecursiveSetLayer(loadObj,LayerSelection);
				}

				loadObj.transform.localPosition = new Vector3((i+1)*gap,0,600-(i+1)*gap);
				CharacterList.Add(loadObj);
		   }
		}

		for ( int i = 0 ; i < CharacterList.Count ; i ++ )
		{
			GameObject obj = CharacterList[i];
			obj.SetActive(true);

			if (GameConfig.isLoaded)
			{

				// Index 0 is skipped because the random entry has no config data to refresh.
				if (i>0)
				{
			    obj.transform.GetComponent<PlayerScript>().UpdateData();
				obj.transform.GetComponent<PlayerScript>().UpdateOwned();
				}
			}

			// If no entry has this id, listIndex stays 0, the container centres the random entry,
			// and the previous selection is kept.
			if (obj.transform.GetComponent<PlayerScript>().characterId==index)
			{
				HandleCurrentCharacter(obj);
				listIndex = i;
			}
		}
		
		currentIndex = listIndex;
		container.transform.localPosition = new Vector3(-listIndex*gap,0,listIndex*gap);
		gameObject.SetActive(true);
		RefreshCount();
	}
	
	private void UpdateOwned()
	{
		for ( int i = 0 ; i < CharacterList.Count ; i++)
		{
			GameObject ch = CharacterList[i];
			ch.transform.GetComponent<PlayerScript>().UpdateOwned();
		}
	}

	public void RefreshCount()
	{
		// Shows owned count over total, such as 5/21.
		UI.transform.FindChild("TxtCharacterCount").GetComponent<UILabel>().text = ElretroUserData.i.TotalCharacter +"/"+GameConfig.GetTotalCharacterCount();
	}

	/// <summary>
	/// Input stops for 0.2 seconds after a release (coolDown) and while ScrollEnabled is false. A
	/// drag begins only for touches between 40% and 70% of screen height; on a 1000 pixel screen, a
	/// touch at y 500 gives 0.5 and starts one.
	/// </summary>
	void LateUpdate()
	{
		if (coolDown)
		{
			return;
		}

		if (!ScrollEnabled)
		{
         return;
		}

		foreach (Touch touch in Input.touches) 
		{
		if (!isMoving && touch.phase == TouchPhase.Began)
		{
			
		float y = touch.position.y/Screen.height;

			if (y>0.4f && y<0.7f )
				{
			   			isMoving = true;
						fingerId = touch.fingerId;
						StartSlide();
						return;
				}
		}else
		if (isMoving)
		{
			if (touch.fingerId!=fingerId)
			{
			continue;
			}
		if (touch.phase == TouchPhase.Moved)
		{

			// Scales the touch delta by the frame time over the touch's own delta time; the NaN
			// check skips the 0/0 case.
			Vector2 analyzeDeltaP = touch.deltaPosition * Time.deltaTime / touch.deltaTime;

			if (!float.IsNaN(analyzeDeltaP.x))
			{
			// The drag is negated and divided by 30, so a 60 pixel drag to the right gives
			// Slide(-2), which Slide clamps to -1.
			Slide(-analyzeDeltaP.x/30f);
			}
		}else
		if (touch.phase==TouchPhase.Ended)
		{
			// Release snaps to the nearest entry with no flick.
			EndSlide(0f);
		}

		}
		}
	}
	
	void Update () 
	{
		if (IsPressed)
		{
			return;
		}

		if (!ScrollEnabled)
		{
         return;
		}
	}

	/// <summary>
	/// Moves a whole number of entries from the current one; SlideToTarget clamps the result.
	/// </summary>
	public void FixedSlide(int step)
	{
		LeanTween.cancel(container);
		if (characterSelected!=null)
		{
			characterSelected.transform.localScale = scaleUnSelected;
			ElretroUtil.RecursiveSetLayer(characterSelected,LayerSelection);
		}

		SlideToTarget(currentIndex+step);
	}

	/// <summary>
	/// The index is clamped to 0..totalCharacters, which matches the list size of
	/// totalCharacters+1. currentIndex and the selection update at once, while the container tweens
	/// for 0.1 seconds.
	/// </summary>
	private void SlideToTarget(int targetIndex)
	{
		if (targetIndex<0)
		{
			targetIndex = 0;
		}
		if (targetIndex>=totalCharacters+1)
		{
			targetIndex = totalCharacters;
		}
		LeanTween.cancel(container);
		tween = LeanTween.moveLocal(container,new Vector3(-targetIndex*gap,0,targetIndex*gap),0.1f);
		tween.setOnComplete(onFinishedSlide);
		currentIndex = targetIndex;

		HandleCurrentCharacter(CharacterList[currentIndex]);
	}

	void onFinishedSlide()
	{
		LeanTween.cancel(container);
	}

	/// <summary>
	/// Requires a current selection, since characterSelected is dereferenced. It is cleared at the
	/// end and is set again only by SlideToTarget.
	/// </summary>
	public void StartSlide()
	{
		isMoving = true;
		LeanTween.cancel(container);
		ElretroEngine.i.soundPlayer.PlaySfx("character_scroll_sfx");
		LeanTween.cancel(characterSelected);
		LeanTween.scale(characterSelected,scaleUnSelected,0.05f);
		ElretroUtil.RecursiveSetLayer(characterSelected,LayerSelection);
		characterSelected.transform.GetComponent<PlayerScript>().UpdateOwned();

		characterSelected = null;
	}

	/// <summary>
	/// Each call moves at most π/2 along z, with x mirrored. With gap 10 and 21 characters, z above
	/// 225 snaps to 220, and z below -5 is held at -5.
	/// </summary>
	public void Slide(float delta)
	{
		if (!isMoving)
		{
			return;
		}

	float fac = 2f;

		fac = 1f;

	if (delta>fac)
	{
	delta = fac ;
	}
	if (delta<-fac)
	{
	   delta = -fac ;
	}

     float add = delta * Mathf.PI/2;
	float target = container.transform.localPosition.z+add;
	if (target>gap*(totalCharacters+1)+gap/2)
	{
	target = gap*(totalCharacters+1);
	}
	if (target<-gap/2)
	{
		target = -gap/2;
	}

	container.transform.localPosition = new Vector3(-target,0,target);



	}
	/// <summary>
	/// The flick is clamped to ±2, adds up to π, and the result is rounded to an index: z 34 gives
	/// 3.4, so entry 3. A z above 212 becomes 220, which is index 22, and SlideToTarget clamps that
	/// to 21.
	/// </summary>
	public void EndSlide(float flick)
	{
		if (!isMoving)
		{
			return;
		}
		if (flick>2)
		{
		flick = 2 ;
		}
		if (flick<-2)
		{
		flick = -2;
		}
		isMoving = false;
		float add = flick * Mathf.PI/2;
		float target = container.transform.localPosition.z+add;

		if (target>gap*totalCharacters+2)
		{
			target = gap*(totalCharacters+1);
		}
		if (target<0)
		{
			target = 0;
		}
		int step = Mathf.RoundToInt(target/gap);
		coolDown = true;
		Invoke("ResetCoolDown",0.2f);
		SlideToTarget(step);
	}

	void ResetCoolDown()
	{
		coolDown = false;
	}


	private CharacterData GetRandomData()
	{
		CharacterData data = new CharacterData();
		data.id = -1;
		data.name = "Random Character";
		data.Owned = true;
		return data;
	}

   /// <summary>
   /// Does nothing until store info has been received. It locks input, shows loading dots, buys 0.2
   /// seconds later, and arms a 120 second TimeOut.
   /// </summary>
   public void PurchaseProduce(string IAP_ID)
   {
	   if (!ElretroEngine.i.ReceivedStoreInfo)
	   {
		return;
		}
       CancelInvoke("TimeOut");

		IsPressed = true;
		selectBtn.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("818181");
		UnityEngine.Debug.Log("PurchaseProduct : "+IAP_ID+"/"+NPBinding.Billing.enabled);
		selectBtn.transform.FindChild("TxtPrice").GetComponent<ShowDots>().Dots();

		lastIapID = IAP_ID;
		Invoke("RealPurchase",0.2f);
		Invoke ("TimeOut",120);
   }

   /// <summary>
   /// Restores the button for the current selection and releases the input lock 0.2 seconds later.
   /// </summary>
   void TimeOut()
   {
   	    Invoke("ResetPressed",0.2f);
		HandleButton();
   }

   void RealPurchase()
   {
   		NPBinding.Billing.BuyProduct( lastIapID );
   }

   public void RestorePurchase()
   {
   		// Clearing lastIapID means a PURCHASED transaction seen during a restore takes the
   		// non-reward branch in PurchasedCharacter.
   		lastIapID = string.Empty;
   		NPBinding.Billing.RestoreCompletedTransactions();
   }


	private string lastIapID = string.Empty;
	/// <summary>
	/// ReceivedStoreInfo becomes true even when the request fails or returns no products, which
	/// re-enables Buy.
	/// </summary>
	private void DidFinishProductsRequestEvent (BillingProduct[] _regProductsList, string _error)
	{
		AddNewResult (string.Format ("Billing products request finished. Error = {0}.", _error));
		
		if (_regProductsList != null) 
		{
			AddNewResult (string.Format ("Totally {0} billing products information were received.", _regProductsList.Length));
			
			foreach (BillingProduct _iter in _regProductsList) 
			{
				AddNewResult (_iter.ToString ());
				StoreInfoReceived (_iter.ProductIdentifier);				
			}
		}
		ElretroEngine.i.ReceivedStoreInfo = true;
		Invoke("ResetPressed",0.1f);
		selectBtn.transform.GetComponent<UISprite>().color = ElretroUtil.HexToColor("FFFFFF");
		HandleButton();
	}

	private void StoreInfoReceived(string id)
	{
		int e = GetIdFromPID(id);
	}

	/// <summary>
	/// Transactions with FAILED verification are skipped. PURCHASED, RESTORED, REFUNDED and FAILED
	/// states each update ownership. If nothing was purchased, the input lock is released after 0.1
	/// seconds.
	/// </summary>
	private void DidReceiveTransactionInfoEvent (BillingTransaction[] _transactionList, string _error)
	{	
		Debug.LogWarning("DidReceiveTransactionInfoEvent");
		AddNewResult (string.Format ("Billing transaction finished. Error = {0}.", _error));
		
		bool handled = false;
		if (_transactionList != null) 
		{			
			AddNewResult (string.Format ("Count of transaction information received = {0}.", _transactionList.Length));
			
			foreach (BillingTransaction _iter in _transactionList) 
			{
				AddNewResult ("Product Identifier = " + _iter.ProductIdentifier);
				AddNewResult ("Transaction State = " + _iter.TransactionState);
				AddNewResult ("Verification State = " + _iter.VerificationState);
				AddNewResult ("Transaction Date[UTC] = " + _iter.TransactionDateUTC);
				AddNewResult ("Transaction Date[Local] = " + _iter.TransactionDateLocal);
				AddNewResult ("Transaction Identifier = " + _iter.TransactionIdentifier);
				AddNewResult ("Transaction Receipt = " + _iter.TransactionReceipt);
				AddNewResult ("Error = " + _iter.Error);

				if (_iter.VerificationState==eBillingTransactionVerificationState.FAILED)
					{
						continue;
					}

				if (_iter.TransactionState==eBillingTransactionState.PURCHASED)
					{
					PurchasedCharacter(_iter.ProductIdentifier);
					handled = true;
					}else
				if (_iter.TransactionState==eBillingTransactionState.REFUNDED)
					{
						RefundCharacter(_iter.ProductIdentifier);
					}else
				if (_iter.TransactionState==eBillingTransactionState.RESTORED)
					{
						RestoreCharacter(_iter.ProductIdentifier);
					}else
					if (_iter.TransactionState==eBillingTransactionState.FAILED)
					{
						RefundCharacter(_iter.ProductIdentifier);
					}
			}
		}
		HandleButton();
		if (!handled)
		{
		ResetPressedDelay();
		}

		RefreshCount();
	}

	public void ResetPressedDelay()
	{
		Invoke("ResetPressed",0.1f);
	}

	public void ResetPressed()
	{
		IsPressed = false;
	}

	/// <summary>
	/// The reward, analytics and owned flag apply only when the product matches the one bought in
	/// PurchaseProduce; the analytics price comes from the current selection's data.
	/// </summary>
	private void PurchasedCharacter(string id)
	{
		int value = GetIdFromPID(id);
		ElretroUserData.i.PickCharacter(value);

		if (id==lastIapID)
		{

		Debug.Log("RestoreCharacter : "+id+"/"+purchasingCharacterId);
		ElretroEngine.i.coinReward.ReceiveCharacter(purchasingCharacterId,false);
		
		ElretroAnalytics.i.SendTransaction(lastIapID,currentData.priceInDollar);
		characterSelected.transform.GetComponent<PlayerScript>().Owned = true;
		characterSelected.transform.GetComponent<PlayerScript>().UpdateOwned();
		HandleButton();
		}else
		{
		Invoke("ResetPressed",0.2f);
		}
	}

	/// <summary>
	/// Resets ownership display on the matching entry and refreshes the button when that entry is
	/// the one selected.
	/// </summary>
	private void RestoreCharacter(string id)
	{
		int value = GetIdFromPID(id);
		ElretroUserData.i.PickCharacter(value);
		Debug.Log("RestoreCharacter : "+id+"/"+value);
		for ( int i = 0 ; i< CharacterList.Count ; i++)
			{
				GameObject obj = CharacterList[i];
				if (obj.transform.GetComponent<PlayerScript>().characterId==value)
				{
				obj.transform.GetComponent<PlayerScript>().ResetOwned();
				}
			if (characterSelected != null)
			{
			if (characterSelected.transform.GetComponent<PlayerScript>().characterId==value)
			{
               HandleButton();
            }
		   }
			}

	}

	private void RefundCharacter(string id)
	{
		int value = GetIdFromPID(id);
		ElretroUserData.i.RemoveCharacter(value);
	}

	/// <summary>
	/// Drops as many characters as the prefix has and parses the rest, so the prefix followed by
	/// "7" gives 7. A shorter id makes Remove throw, and a non-numeric remainder makes int.Parse
	/// throw.
	/// </summary>
	private int GetIdFromPID(string id)
	{
		string real = id.Remove(0,iapPrefix.Length);
		return int.Parse(real);
	}

	private void AddNewResult (string value)
	{
		Debug.Log (value);
	}


	/// <summary>
	/// A single restore per process because Restored is static; the sprite switches at once and the
	/// restore starts 0.2 seconds later.
	/// </summary>
	void OnRestore(GameObject btn)
	{
		if (IsPressed)
		{ 
		return;
		}

		if (Restored)
		{
		return;
		}
		ElretroEngine.i.soundPlayer.Click();
		Restored = true;
		btnRestore.transform.GetComponent<UISprite>().spriteName = "btn_restorepurchase_done";
		Invoke("RestorePurchase",0.2f);

	}

	private void RequestBillingProducts ()
	{
			if (ElretroEngine.i.ReceivedStoreInfo)
			{
			return;
			}

			// The product list comes from the plugin's configured settings.
			BillingProduct[] _regProductsList	=	NPSettings.Billing.Products;
		
			//Request for billing products
			NPBinding.Billing.RequestForBillingProducts (_regProductsList);
	}

}
