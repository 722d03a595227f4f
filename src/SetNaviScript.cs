/*
 * Makes a clickable label that steps ElretroEngine.i.navigationMode through Dpad, LeftRight, Wide,
 * DpadTab and back to Dpad, then shows the current mode. A mode outside these four is left
 * unchanged by a click and leaves the label text as it was.
 */
using UnityEngine;

public class SetNaviScript : MonoBehaviour {
	private UILabel label;

	void OnEnable()
	{
		UIEventListener.Get(gameObject).onClick += SetNavi;
	}

	void OnDisable()
	{
		UIEventListener.Get(gameObject).onClick -= SetNavi;
	}

	// Use this for initialization
	void Start () {
		// The label is fetched here, not in Awake, so SetLabel relies on Start having run first.
		label = transform.GetComponent<UILabel>();

		SetLabel();
	}
	
	// Update is called once per frame
	void Update () {

	}

	void SetNavi(GameObject btn)
	{
		if(ElretroEngine.i.navigationMode == NavigationMode.Dpad)
		{
			ElretroEngine.i.navigationMode = NavigationMode.LeftRight;
		}
		else if(ElretroEngine.i.navigationMode == NavigationMode.LeftRight)
		{
			ElretroEngine.i.navigationMode = NavigationMode.Wide;
		}
		else if(ElretroEngine.i.navigationMode == NavigationMode.Wide)
		{
			ElretroEngine.i.navigationMode = NavigationMode.DpadTab;
		}
		else if(ElretroEngine.i.navigationMode == NavigationMode.DpadTab)
		{
			ElretroEngine.i.navigationMode = NavigationMode.Dpad;
		}

		// Refreshes the label after each click so it names the mode just selected.
		SetLabel();
	}

	void SetLabel()
	{
		if(ElretroEngine.i.navigationMode == NavigationMode.Dpad)
		{
			label.text = "CURRENT : DPAD";
		}
		else if(ElretroEngine.i.navigationMode == NavigationMode.LeftRight)
		{
			label.text = "CURRENT : L/R";
		}
		else if(ElretroEngine.i.navigationMode == NavigationMode.Wide)
		{
			label.text = "CURRENT : WIDE";
		}
		else if(ElretroEngine.i.navigationMode == NavigationMode.DpadTab)
		{
			label.text = "CURRENT : DPAD ONECLICK";
		}
	}
}
