using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A lazily created pool of scene objects by name. GetObject hands out a pooled object, active, or
/// a new instance of the Resources prefab; ReturnObject takes an object back under its name.
/// </summary>
public class CacheManager
{
	static CacheManager _instance;

	Hashtable Pool = new Hashtable();

	public static CacheManager i
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CacheManager();
			}
			return _instance;
		}
	}

	public GameObject GetObject(string folder, string name)
	{
		List<GameObject> list = Pool[name] as List<GameObject>;
		while (list != null && list.Count > 0)
		{
			GameObject pooled = list[0];
			list.RemoveAt(0);

			// An object destroyed while pooled (with its parent, say) is dropped.
			if (pooled != null)
			{
				pooled.SetActive(true);
				return pooled;
			}
		}

		GameObject go = Object.Instantiate(GameConfig.GetObject(folder, name));
		go.name = name;
		return go;
	}

	public void ReturnObject(GameObject go)
	{
		List<GameObject> list = Pool[go.name] as List<GameObject>;
		if (list == null)
		{
			list = new List<GameObject>();
			Pool[go.name] = list;
		}

		if (list.IndexOf(go) == -1)
		{
			list.Add(go);
		}
	}
}
