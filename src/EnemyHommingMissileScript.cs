using UnityEngine;

/// <summary>
/// A missile that flies forward and turns toward its target at a limited rate, so a runner that
/// turns away in time can escape it. On reaching the target it explodes and ends the run; after
/// its life it goes back to the CacheManager pool. Without a target (bullets) it flies straight.
/// </summary>
public class EnemyHommingMissileScript : MonoBehaviour
{
	public Transform target;
	public float speed = 120f;
	public float turnSpeed = 1f;
	public float life = 8.5f;
	public float hitDistance = 6f;

	private float elapsed;

	void OnEnable()
	{
		elapsed = 0;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed > life)
		{
			Remove();
			return;
		}

		if (target != null)
		{
			Quaternion look = Quaternion.LookRotation(target.position - transform.position);
			transform.rotation = Quaternion.Slerp(transform.rotation, look, turnSpeed * Time.deltaTime);
		}
		transform.Translate(Vector3.forward * speed * Time.deltaTime);

		if (target != null && Vector3.Distance(transform.position, target.position) < hitDistance)
		{
			ElretroEngine.i.Explode(transform.position, 1f);
			ElretroEngine.i.GameOver();
			Remove();
		}
	}

	void Remove()
	{
		gameObject.SetActive(false);
		CacheManager.i.ReturnObject(gameObject);
	}
}
