/*
 * Keeps a label showing the live score by polling ElretroEngine.i.Score each frame. Each change
 * replays a scale and a color tween. When the score passes the best score captured for this run, a
 * HighScoreSet sibling appears once for three seconds. A score of 0 marks a new run: it reloads
 * the best score and re-arms the banner.
 */
using UnityEngine;

public class ScoreTextScript : MonoBehaviour {
	private TweenScale tweenS;
	private TweenColor tweenC;
	private UILabel label;

	int BestScore;
	/// <summary>
	/// Reset puts this back to -1 so the next Update sees a change and redraws the label.
	/// </summary>
	int currentScore = -1;

	private GameObject HighScoreSet;

	private bool IsBestShown;

	void Awake()
	{
		label = transform.GetComponent<UILabel>();

		tweenS = GetComponent<TweenScale>();
		tweenC = GetComponent<TweenColor>();

		HighScoreSet = transform.parent.Find("HighScoreSet").gameObject;

		HighScoreSet.SetActive(false);
	}

	// Use this for initialization
	void Start () {
		BestScore = ElretroUserData.i.BestScore;
		currentScore = ElretroEngine.i.Score;

		IsBestShown = false;
	}

	public void Reset()
	{
		currentScore = -1;
	}

	// Update is called once per frame
	void Update () {
		if(ElretroEngine.i.Score != currentScore)
		{
			currentScore = ElretroEngine.i.Score;

			ShowEffect();

            // BestScore != 0 means no record banner appears until a best score has been saved.
            if (currentScore > BestScore && BestScore != 0 && currentScore > 0) {
                ShowNewHigh();
            }
		}
	}

	void ShowEffect()
	{
		label.text = ElretroEngine.i.Score+"";

		// reseted
		if(currentScore==0)	
		{
			BestScore = ElretroUserData.i.BestScore;
			IsBestShown = false;
			Debug.Log("SetBestScore : "+BestScore);

			return;
		}

		tweenS.ResetToBeginning();
		tweenS.PlayForward();

		tweenC.ResetToBeginning();
		tweenC.PlayForward();
	}

	void ShowNewHigh()
	{
		// IsBestShown limits the banner to once until a zero score clears the flag.
		if(IsBestShown)	return;

		IsBestShown = true;

		HighScoreSet.SetActive(true);

		HighScoreSet.transform.GetComponent<TweenAlpha>().ResetToBeginning();
		HighScoreSet.transform.GetComponent<TweenAlpha>().PlayForward();

		Invoke("RemoveHighScore", 3f);
	}

	void RemoveHighScore()
	{
		HighScoreSet.SetActive(false);
	}
}
