/*
 * Spawns enemy projectiles (a missile, a homing missile or a bullet) at this object's world
 * position under the engine's obstacle container, and plays a launch sound. Each method does
 * nothing unless the engine reports play is active, then instantiates a prefab looked up by name
 * and rotates it from the given Euler angles.
 */
using UnityEngine;

public class MissileLauncherSpot : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	public void Shoot(Vector3 rotation)
	{
		if(!ElretroEngine.i.IsPlaying)
			return ;
		
		Debug.Log(" Shoot : " + rotation);
		GameObject missile = Instantiate(GameConfig.GetEnemyByName("Enemy_Missile"));
		missile.transform.parent = ElretroEngine.i.ObstacleContainer.transform;

		// The local origin transformed to world space is this object's position; its height is
		// then forced to 14.
		Vector3 pos = transform.TransformPoint(Vector3.zero);
		pos.y = 14;
		missile.transform.position = pos;
		missile.transform.rotation = Quaternion.Euler(rotation);
		ElretroEngine.i.soundPlayer.PlaySfx("missle_launch_sfx");
	}
	public void ShootHomming(Transform target, Vector3 rotation, float height)
	{
		if(!ElretroEngine.i.IsPlaying)
			return ;

		GameObject missile = Instantiate(GameConfig.GetEnemyByName("Enemy_hommingMissile"));
		missile.transform.GetComponent<EnemyHommingMissileScript>().target = target;
		// The caller's pitch is replaced with a random value from -9 to -5 degrees; since Vector3
		// is a struct, the caller's vector is not changed.
		rotation.x = Random.Range(-9f,-5f);
		missile.transform.parent = ElretroEngine.i.ObstacleContainer.transform;

		Vector3 pos = transform.TransformPoint(Vector3.zero);
		// Height comes from the caller here, unlike the fixed 14 in Shoot.
		pos.y = height;
		missile.transform.position = pos;
		missile.transform.rotation = Quaternion.Euler(rotation);
		ElretroEngine.i.soundPlayer.PlaySfx("missle_launch_sfx",0.6f);
	}

	public void ShootBullet(Vector3 rotation, float height)
	{
		if(!ElretroEngine.i.IsPlaying)
			return ;

		GameObject bullet = Instantiate(GameConfig.GetEnemyByName("Enemy_Bullet"));
		bullet.transform.parent = ElretroEngine.i.ObstacleContainer.transform;
		
		Vector3 pos = transform.TransformPoint(Vector3.zero);
		pos.y = height;
		bullet.transform.position = pos;
		bullet.transform.rotation = Quaternion.Euler(rotation);
		ElretroEngine.i.soundPlayer.PlaySfx("gun_shot_sfx",0.5f);
	}
	}
