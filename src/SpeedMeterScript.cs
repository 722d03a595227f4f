using UnityEngine;

/// <summary>
/// Shows the player's current speed on its label during a run.
/// </summary>
public class SpeedMeterScript : MonoBehaviour
{
	private UILabel label;

	void Awake()
	{
		label = GetComponent<UILabel>();
		ElretroEngine.i.speedMeterScript = this;
	}

	void Update()
	{
		if (ElretroEngine.i.playerScript == null) return;

		label.text = Mathf.RoundToInt(ElretroEngine.i.playerScript.currentSpeed) + " km/h";
	}

	public void Reset()
	{
		label.text = "0 km/h";
	}

	public void SetVisible(bool flag)
	{
		gameObject.SetActive(flag);
	}
}
