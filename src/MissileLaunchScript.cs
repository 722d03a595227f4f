using UnityEngine;

/// <summary>
/// Holds an empty missile launch entry point; Start, Update and LaunchMissile do nothing.
/// </summary>
public class MissileLaunchScript : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void LaunchMissile(Transform target){
	}
}
