/*
 * Animates a label as a row of one to four dots that grows every 0.2 seconds once Dots is called.
 * ShowText stops the animation and shows fixed text.
 */
using UnityEngine;

public class ShowDots : MonoBehaviour {
	private bool IsShowing = false;

	private int count = 0;
	private float elapsed = 0;

	private UILabel label;

	void Awake()
	{
		label = transform.GetComponent<UILabel>();
	}

	// Update is called once per frame
	void Update () {
		if(IsShowing)
		{
			elapsed+=Time.deltaTime;
			// The count runs 1, 2, 3, 4 and then back to 1. Resetting elapsed to 0 drops any
			// overshoot past 0.2 seconds.
			if(elapsed > 0.2f)
			{
				count++;
				elapsed=0;

				if(count>4){
					count=1;
				}

				label.text = "";
				for(int i=0; i<count; i++)
				{
					label.text+=".";
				}
			}
		}
	}

	public void Dots()
	{
		IsShowing = true;
		count=1;
		elapsed=0;

		label.text = ".";
	}

	public void ShowText(string txt)
	{
		IsShowing = false;

		label.text = txt;
	}
}
