using UnityEngine;

/// <summary>
/// A lazily created singleton that warms the CacheManager pool with one of each enemy before the
/// game scene, then raises onLoaded.
/// </summary>
public class PregameCacher
{
	static PregameCacher _instance;

	public event System.Action onLoaded;

	private bool warmed = false;

	private static string[] Enemies = new string[] {
		"Enemy_hommingMissile", "Enemy_policecar", "Enemy_SwatVan", "EnemyGunShooter", "Enemy_tank", "Enemy_bot"
	};

	public static PregameCacher i
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PregameCacher();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The pool is filled on the first call only; every call raises onLoaded.
	/// </summary>
	public void Start()
	{
		if (!warmed)
		{
			warmed = true;
			for (int i = 0; i < Enemies.Length; i++)
			{
				GameObject go = CacheManager.i.GetObject("enemy", Enemies[i]);
				go.SetActive(false);
				CacheManager.i.ReturnObject(go);
			}
		}

		if (onLoaded != null)
		{
			onLoaded();
		}
	}
}
