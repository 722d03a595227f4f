using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plain data for one map; ObstacleTable starts empty, while the lists stay null until assigned.
/// </summary>
public class MapData {

	public int index;
	public int MapIndexX;
	public int MapIndexY;
	//tile
	public string TileConfig;
	public List<string> TileList;
	public List<ObstacleData> ObstacleList;
	public List<WaterData> WaterList;
	public Hashtable ObstacleTable = new Hashtable();

	/// <summary>
	/// The global obstacle config knows this obstacle index.
	/// </summary>
	public bool Has(int index)
	{
		return GameConfig.GlobalObstacleDic.ContainsKey(index);
	}

	/// <summary>
	/// This piece places the obstacle index exactly once.
	/// </summary>
	public bool IsSingle(int index)
	{
		return CountObstacle(index) == 1;
	}

	/// <summary>
	/// This piece places the obstacle index more than once.
	/// </summary>
	public bool IsUsed(int index)
	{
		return CountObstacle(index) > 1;
	}

	int CountObstacle(int index)
	{
		int count = 0;
		for (int i=0; i<ObstacleList.Count; i++)
		{
			if (ObstacleList[i].index == index) count++;
		}
		return count;
	}

	public GameObject GetResLink(int index)
	{
		return Resources.Load("obstacles/OBS_" + index) as GameObject;
	}

	public GameObject GetInstRef(int index)
	{
		return GameConfig.GetObstacle("OBS_" + index);
	}

}
