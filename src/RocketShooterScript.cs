/*
 * Runs a turret that turns its "top" child toward a target and fires from a MissileLauncherSpot
 * beneath it. Start falls back to the player as the target and begins Shoots after one second.
 * Shoots fires a burst and then reschedules itself after a random delay between DurationMin and
 * DurationMax, so firing repeats on its own. Update turns the top toward the target each frame
 * while IsTuning is set.
 */
using UnityEngine;

public class RocketShooterScript : MonoBehaviour {
	private MissileLauncherSpot launcher;
	private GameObject shooter;

	public Transform target;
	private float turningSpeed = 20.0f;
	public int ConsecutiveShootCount = 2;
	public float ShootGap = 0.4f;
	public bool IsTuning = true;

	public ShootType shootType = ShootType.Homming;
	public float DurationMin = 4;
	public float DurationMax = 6;

	void Awake()
	{
		shooter = transform.FindChild("top").gameObject;
		launcher = shooter.transform.FindChild("MissileLauncher").GetComponent<MissileLauncherSpot>();
	}

	void Start () {
		if(target==null)	target = ElretroEngine.i.playerScript.transform;

		Invoke("Shoots", 1f);
	}

	void Shoot()
	{
		Vector3 v3 = transform.rotation.eulerAngles;
		v3.x += 90;
		v3.z += 90;

		launcher.Shoot(v3);
	}

	void Shoots()
	{
		ConsecutiveShooting(ConsecutiveShootCount, ShootGap);

		float term = Random.Range(DurationMin, DurationMax);

		Invoke("Shoots", term);
	}

	/// <summary>
	/// Fires the first shot at once and shot i after gap*i seconds: count 3 with gap 0.4 fires at
	/// 0, 0.4 and 0.8. A count of 0 or less fires nothing.
	/// </summary>
	public void ConsecutiveShooting(int count, float gap)
	{
		for (int i=0 ; i<count ; i++) {
			if(i==0)
			{
				ShootHomming();
			}
			else 
			{
				Invoke("ShootHomming", gap * i);
			}
		}
	}

	void ShootBullet()
	{
		// The shot heading is the body's yaw plus the top's local yaw plus 90; the homing branch
		// below adds 180 instead.
		var rangle = transform.rotation.eulerAngles.y + shooter.transform.localRotation.eulerAngles.y + 90;

		Vector3 v3 = new Vector3(0, rangle, 0);

		launcher.ShootBullet(v3, 7f);
	}

	void ShootHomming()
	{
		// ShootType.Bullet fires straight; any other type launches a homing missile at target.
		if(shootType == ShootType.Bullet)	{
			ShootBullet();
		}
		else 
		{
		var rangle = transform.rotation.eulerAngles.y + shooter.transform.localRotation.eulerAngles.y + 180;

		Vector3 v3 = new Vector3(0, rangle, 0);

		launcher.ShootHomming(target, v3, 23.03490f);
		}
	}

	void Update () {
		if(IsTuning)
		{
			Vector3 v3 =  target.transform.position - shooter.transform.position;

			
			Quaternion finalRotation = Quaternion.LookRotation(-v3, target.transform.position);
			
			// turning speed
			Quaternion currentRotation = shooter.transform.rotation;
			// The blend factor is deltaTime*20, so at 60 fps each frame covers about a third of
			// the remaining turn. Slerp clamps the factor at 1.
			Quaternion lerpRotation = Quaternion.Slerp(
				currentRotation,
				finalRotation,
				Time.deltaTime * turningSpeed);
			
			lerpRotation.z = 0;
			lerpRotation.x = 0;
			
			shooter.transform.rotation = lerpRotation;
		}
	}

}
