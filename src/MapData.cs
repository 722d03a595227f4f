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

}
