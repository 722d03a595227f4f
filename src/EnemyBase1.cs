using UnityEngine;

/// <summary>
/// A pursuer from the enemy pool (police car, SWAT van, gunner, tank, bot). It runs at the player
/// and ends the run on reaching it; left far behind, it goes back to the pool.
/// </summary>
public class EnemyBase1 : MonoBehaviour
{
	public float speed = 80f;
	public float catchDistance = 8f;
	public float leaveDistance = 500f;

	private float currentSpeed;

	/// <summary>
	/// Readies a pooled enemy for its next spawn.
	/// </summary>
	public void Reuse()
	{
		currentSpeed = speed;
	}

	void Update()
	{
		PlayerScript player = ElretroEngine.i.playerScript;
		if (player == null || !ElretroEngine.i.IsPlaying) return;

		transform.LookAt(player.transform);
		transform.Translate(Vector3.forward * currentSpeed * Time.deltaTime);

		float distance = Vector3.Distance(transform.position, player.transform.position);
		if (distance < catchDistance)
		{
			ElretroEngine.i.GameOver();
		}
		else if (distance > leaveDistance)
		{
			ElretroEngine.i.DestroyEnemy(gameObject, true);
		}
	}
}
