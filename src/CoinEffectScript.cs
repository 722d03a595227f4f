using UnityEngine;

/// <summary>
/// Shows each earning as "+value" on its label.
/// </summary>
public class CoinEffectScript : MonoBehaviour
{
	private UILabel label;

	void Awake()
	{
		label = GetComponent<UILabel>();
		ElretroEngine.i.coinEffectScript = this;
	}

	public void Show(int value)
	{
		label.text = "+" + value;
	}
}
