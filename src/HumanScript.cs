/*
 * Walks a figure forward in short bursts of random length, turning to a random yaw after each.
 * After a random number of turns it deactivates and returns itself to CacheManager. Start plays
 * the animations of the first child and "newbody" children and hides "body" children.
 */
using UnityEngine;

public class HumanScript : MonoBehaviour {

	public int deadCount = 20;

	int routine;
	float speed = 40.0f;

	private Vector3 direction;

	private float current;
	private float duration;

	// Use this for initialization
	void Start () {
		// Overrides the inspector value; the integer Random.Range excludes its upper bound, giving
		// 10 to 19.
		deadCount = Random.Range (10, 20);

		transform.GetChild (0).GetComponent<Animation>().Play();
		for (int i=0; i<transform.childCount; i++) {

			if(transform.GetChild(i).gameObject.name.StartsWith ("body")){
				transform.GetChild(i).gameObject.SetActive(false);
			}else if(transform.GetChild(i).gameObject.name.StartsWith ("newbody")){
				transform.GetChild (i).GetComponent<Animation>().Play();
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// Time keeps accumulating even while movement is paused for characterId 26, so turns still
		// happen.
		current += Time.deltaTime;
		// duration starts at 0, so the first frame turns at once and sets up the first burst.
		if (current > duration) {
			Turn();
		}else{
			if(ElretroEngine.i.playerScript != null && ElretroEngine.i.playerScript.characterId == 26){
				return;
			}
			transform.Translate(Vector3.forward * Time.deltaTime * speed);		
		}
	}

	void Turn(){
		routine ++;
		// With deadCount 12 the figure is removed on the 13th turn.
		if (routine > deadCount) {
			remove ();			
		}else{
			current = 0;
			duration = GetRandomDuration();	
			this.transform.rotation = Quaternion.Euler(Vector3.up * Random.Range(0f,360f));
		}
	}

	void Reset(){
		routine ++;
		if (routine > deadCount) {
			remove ();			
		}else{
			current = 0;
			duration = GetRandomDuration();	
			direction = GetRandomDirection();
			transform.Rotate(direction);
		}
	}

	void remove(){
		gameObject.SetActive(false);
		CacheManager.i.ReturnObject (gameObject);
	}


	
	Vector3 GetRandomDirection()
	{
		// Moves a random unit-circle point onto the XZ plane and halves it, so the result lies
		// within 0.5 of the origin on the ground.
		Vector3 dir = Random.insideUnitCircle;
		dir.z = dir.y;
		dir.y = 0;
		return dir/2;
	}
	
	float GetRandomDuration()
	{
		return Random.Range(0.30f, 1.20f);
	}
}
