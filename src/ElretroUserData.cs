using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A lazily created singleton over the saved player data. Every value is read from and written to
/// PlayerPrefs at once, so it survives a restart.
/// </summary>
public class ElretroUserData
{
	static ElretroUserData _instance;

	// A tribute is due this long after the last one was paid.
	private static int TributeSeconds = 6 * 60 * 60;

	public static ElretroUserData i
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ElretroUserData();
			}
			return _instance;
		}
	}

	public int Coin
	{
		get { return PlayerPrefs.GetInt("Coin", 0); }
		set { PlayerPrefs.SetInt("Coin", value); }
	}

	public int BestScore
	{
		get { return PlayerPrefs.GetInt("BestScore", 0); }
		set { PlayerPrefs.SetInt("BestScore", value); }
	}

	public int PlayCount
	{
		get { return PlayerPrefs.GetInt("PlayCount", 0); }
		set { PlayerPrefs.SetInt("PlayCount", value); }
	}

	public int GachaCount
	{
		get { return PlayerPrefs.GetInt("GachaCount", 0); }
		set { PlayerPrefs.SetInt("GachaCount", value); }
	}

	/// <summary>
	/// -2 until the first launch picks a character, -1 for a random pick each run.
	/// </summary>
	public int CurrentCharacter
	{
		get { return PlayerPrefs.GetInt("CurrentCharacter", -2); }
		set { PlayerPrefs.SetInt("CurrentCharacter", value); }
	}

	public bool RatedApp
	{
		get { return PlayerPrefs.GetInt("RatedApp", 0) == 1; }
		set { PlayerPrefs.SetInt("RatedApp", value ? 1 : 0); }
	}

	public bool SoundEnabled
	{
		get { return PlayerPrefs.GetInt("SoundEnabled", 1) == 1; }
		set { PlayerPrefs.SetInt("SoundEnabled", value ? 1 : 0); }
	}

	/// <summary>
	/// Owned character ids, saved as "3,5,22". Character 0 is owned from the start.
	/// </summary>
	private List<int> Characters
	{
		get
		{
			List<int> list = new List<int> {0};
			foreach (string id in PlayerPrefs.GetString("Characters", "").Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries))
			{
				list.Add(int.Parse(id));
			}
			return list;
		}
		set
		{
			value.Remove(0);
			PlayerPrefs.SetString("Characters", string.Join(",", value));
		}
	}

	public bool HasCharacter(int id)
	{
		return Characters.Contains(id);
	}

	public void PickCharacter(int id)
	{
		List<int> list = Characters;
		if (list.Contains(id)) return;
		list.Add(id);
		Characters = list;
	}

	public void RemoveCharacter(int id)
	{
		List<int> list = Characters;
		list.Remove(id);
		Characters = list;
	}

	public int TotalCharacter
	{
		get { return Characters.Count; }
	}

	public int PickRandomCharacter()
	{
		List<int> list = Characters;
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Owning character 22 triples the coins.
	/// </summary>
	public bool IsDoubleCoin
	{
		get { return HasCharacter(22); }
	}

	/// <summary>
	/// Seconds until the next tribute; 0 when it is due, as it is before the first one.
	/// </summary>
	public int LeftTribute()
	{
		long last = long.Parse(PlayerPrefs.GetString("TributeTime", "0"));
		double left = TributeSeconds - (DateTime.Now - new DateTime(last)).TotalSeconds;
		return left > 0 ? (int)Math.Ceiling(left) : 0;
	}

	/// <summary>
	/// Starts the wait for the next tribute from now.
	/// </summary>
	public void ResetTribute()
	{
		PlayerPrefs.SetString("TributeTime", DateTime.Now.Ticks.ToString());
	}
}
