using UnityEngine;
using PicaVoxel;

/// <summary>
/// The game scene's missile base. At the top infamy Launch fires homing missiles at the player
/// until Stop; Explode shows the debris of a hit and shakes the camera.
/// </summary>
public class EnemyExplodeBaseScript : MonoBehaviour
{
	public float LaunchGap = 2f;
	public float LaunchDistance = 300f;

	private DestructorSim sim;

	void Awake()
	{
		sim = GetComponent<DestructorSim>();
		ElretroEngine.i.EnemyMissileBase = gameObject;
	}

	public void Launch()
	{
		CancelInvoke("Fire");
		Invoke("Fire", LaunchGap);
	}

	public void Stop()
	{
		CancelInvoke("Fire");
	}

	void Fire()
	{
		// Fired from behind the runner, like an idle missile.
		ElretroEngine.i.SpawnEnemyIdle(ElretroUtil.tunedTargetPos(ElretroEngine.i.playerScript.transform, -LaunchDistance));
		Invoke("Fire", LaunchGap);
	}

	public void Explode(Vector3 position, float scale)
	{
		sim.Destruct(position, Color.gray);
		ElretroEngine.i.ShakeCamera(scale * 3f, 0.5f);
	}
}
