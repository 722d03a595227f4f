using UnityEngine;

/// <summary>
/// The reward popup. It pays the tribute and a watched ad, and shows the coins or the character
/// won until its close button is pressed.
/// </summary>
public class CoinRewardScript : MonoBehaviour
{
	public int TributeCoin = 30;
	public int AdCoin = 20;

	private UILabel label;
	private GameObject btnClose;

	void Awake()
	{
		label = transform.FindChild("Label").GetComponent<UILabel>();
		btnClose = transform.FindChild("btnClose").gameObject;

		// Registers with the engine and hides until a reward shows it.
		ElretroEngine.i.coinReward = this;
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		UIEventListener.Get(btnClose).onClick += OnClose;
	}

	void OnDisable()
	{
		UIEventListener.Get(btnClose).onClick -= OnClose;
	}

	void OnClose(GameObject btn)
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A character won after the run (reload) reloads the world when it is chosen.
	/// </summary>
	public void ReceiveCharacter(int id, bool reload = true)
	{
		if (reload)
		{
			CharacterInventoryNested.NeedToReload = true;
		}
		Show("NEW CHARACTER!\n" + GameConfig.GetCharacterData(id).name);
	}

	/// <summary>
	/// Pays the tribute when it is due and starts the wait for the next one.
	/// </summary>
	public void SetTribute()
	{
		if (ElretroUserData.i.LeftTribute() > 0) return;

		ElretroUserData.i.ResetTribute();
		Pay(TributeCoin);
	}

	public void SetAD()
	{
		Pay(AdCoin);
	}

	// The run is over, so coins go straight to the saved balance rather than through EarnCoin.
	private void Pay(int value)
	{
		ElretroUserData.i.Coin += value;
		Show("+" + value + " COINS");
	}

	private void Show(string text)
	{
		label.text = text;
		gameObject.SetActive(true);
	}
}
