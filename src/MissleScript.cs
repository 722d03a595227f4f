using UnityEngine;

/// <summary>
/// A missile of MapGen.LaunchMissile. It flies straight to its target and, on arrival, reports to
/// MapGen.MissileExploded and goes.
/// </summary>
public class MissleScript : MonoBehaviour
{
	public float speed = 100f;

	private Transform target;

	public void SetTarget(Transform value)
	{
		target = value;
	}

	void Update()
	{
		if (target == null) return;

		Vector3 way = target.position - transform.position;
		float step = speed * Time.deltaTime;
		if (way.magnitude <= step)
		{
			ElretroEngine.i.MapGen.MissileExploded();
			Destroy(gameObject);
			return;
		}
		transform.position += way.normalized * step;
	}
}
