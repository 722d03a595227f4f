/*
 * Mirrors ElretroEngine.i.InfamyLevel on six star sprites, the children "InfamyLevel1" to
 * "InfamyLevel6". Update polls the engine level each frame and calls SetInfamy only when it
 * differs from the cached value. SetInfamy lights stars up to the level, pulses the newest one and
 * plays sounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class InfamyScript : MonoBehaviour {
	
	private List<GameObject> InfamyList;
	private GameObject TitleInfamy;

	private int currentInfamy = -1;

	void Awake () {
		InfamyList = new List<GameObject> ();
		TitleInfamy = transform.Find ("TitleInfamy").gameObject;
		TitleInfamy.SetActive (false);

		for (int i=1;i<=6;i++) {
			GameObject star = transform.Find ("InfamyLevel"+i).gameObject;
			InfamyList.Add (star);
		}
	}

	public void ShowTitle (bool flag) {
		TitleInfamy.SetActive (flag);
	}


	// Use this for initialization
	void Start () {
		SetInfamy (ElretroEngine.i.InfamyLevel);
	}
	
	// Update is called once per frame
	void Update () {
		if (currentInfamy != ElretroEngine.i.InfamyLevel) {
			SetInfamy (ElretroEngine.i.InfamyLevel);
		}
	}

	void SetInfamy (int newLevel) {
		Debug.Log("SetInfamy : "+ currentInfamy + "/" + newLevel);
		currentInfamy = newLevel;
		// A level of 0 or below updates the stars silently.
		if (currentInfamy > 0) {
			ElretroEngine.i.soundPlayer.PlaySfx("play_click_2_sfx");
		}
	
		for (int i=0;i<6;i++) {
			GameObject star = InfamyList [i];
			// Indexes below newLevel are lit; level 3 lights 0 to 2 and pulses index 2 to 1.5x
			// over 0.1 s, scaling back after 0.5 s.
			if(i <= (newLevel -1)){
				star.transform.GetComponent<UISprite>().spriteName = "infamy_star";
				if(i == (newLevel -1)){
					LeanTween.scale (star, new Vector3 (1.5f, 1.5f, 1.5f), 0.1f);
					LeanTween.scale (star, Vector3.one, 0.1f).delay = 0.5f;
				}
			}else{
				star.transform.GetComponent<UISprite>().spriteName = "label_infamy_";
			}
			// Tied to i == 0, so PlayLate runs once per call at level 4.
			if(newLevel == 4 && i == 0){
				ElretroEngine.i.soundPlayer.PlayLate();
			}
		}
	}
}
