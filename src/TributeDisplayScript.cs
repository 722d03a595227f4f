using UnityEngine;

/// <summary>
/// The tribute offer's label: that it is due, or the time left until it is.
/// </summary>
public class TributeDisplayScript : MonoBehaviour
{
	public void Reset()
	{
		int left = ElretroUserData.i.LeftTribute();
		UILabel label = transform.FindChild("Label").GetComponent<UILabel>();

		if (left == 0)
		{
			label.text = "FREE COINS!";
		}
		else
		{
			label.text = string.Format("{0}:{1:00}:{2:00}", left / 3600, left / 60 % 60, left % 60);
		}
	}
}
