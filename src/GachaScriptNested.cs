using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The gacha of the result screen: it spends the price, draws a character by GameConfig.PickGacha
/// and shows it between two characters it did not give.
/// </summary>
public class GachaScriptNested : MonoBehaviour
{
	public int Price = 100;

	private UILabel picked;
	private UILabel left;
	private UILabel right;

	void Awake()
	{
		picked = transform.FindChild("Picked").GetComponent<UILabel>();
		left = transform.FindChild("Left").GetComponent<UILabel>();
		right = transform.FindChild("Right").GetComponent<UILabel>();
		ElretroEngine.i.gachaScript = this;
	}

	public void Reset()
	{
		ElretroUserData.i.Coin -= Price;

		CharacterData c = GameConfig.PickGacha();
		ElretroAnalytics.i.SendPick(c.id);

		List<CharacterData> unpicked = GameConfig.GachaUnpicked(c);
		picked.text = c.name;
		left.text = unpicked[0].name;
		right.text = unpicked[1].name;

		// A character drawn again brings nothing new.
		if (c.IsNew)
		{
			ElretroEngine.i.coinReward.ReceiveCharacter(c.id);
		}
	}
}
