using UnityEngine;

/// <summary>
/// A coin on misc/Coin (value 1) or misc/Coin3x (value 3), tagged "Coin" for the player's body.
/// </summary>
public class CoinScript : MonoBehaviour
{
	public int value = 1;

	public void Earn()
	{
		ElretroEngine.i.EarnCoin(value);
		Destroy(gameObject);
	}
}
