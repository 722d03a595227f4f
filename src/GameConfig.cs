/*
 * Loads game settings and character definitions from XML text assets, builds a wrapping world out
 * of randomly chosen map pieces, and answers position queries against that world. Init parses the
 * global tile and obstacle tables and the characters, preloads the obstacle prefabs, and marks
 * loading done. GenerateWorld then parses one distinct piece per grid cell into GeneratedMap,
 * keyed "x_y", and gathers each piece's water rectangles. Position lookups wrap coordinates around
 * the world's size, pick the piece, and index into that piece's data. The prefab getters share
 * ObstacleList as a load-once cache, and the gacha methods draw character ids weighted by each
 * character's odd value.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Mono.Xml;


public class GameConfig
{
	/// <summary>
	/// Holds pieces by integer key. LoadMapConfig replaces it with an empty table, and LoadMapTest
	/// and LoadTileConfig fill it. Because it starts null, LoadMapTest fails until LoadMapConfig
	/// has run.
	/// </summary>
	public static System.Collections.Hashtable MapDic;

    public GameConfig()
    {
    }
	
	/// <summary>
	/// TileWidth and TileHeight are grid cells per piece, and MapWidth and MapHeight are pieces per
	/// world. With the defaults the world wraps every 4 * 16 = 64 cells on each axis.
	/// GenerateWorld(width, height) overwrites MapWidth and MapHeight.
	/// </summary>
	public static int TileWidth = 16;
	public static int TileHeight = 16;
	public static int MapWidth = 4;
	public static int MapHeight = 4;
	private static bool IsTileCached = false;

	/// <summary>
	/// World units per grid step. Positions are divided by it and rounded, so x = 140 gives 3.5,
	/// which rounds to 4.
	/// </summary>
	public static float TileSize = 40.0f;

	public static Hashtable GlobalTileDic = new Hashtable();
	public static Hashtable GlobalObstacleDic = new Hashtable();

	/// <summary>
	/// Number of piece assets, named mapconfig/mapconfig_0 up to
	/// mapconfig/mapconfig_(TILES_MADE-1). GenerateWorld takes one distinct piece per cell, so
	/// width * height must not exceed this count, or loadIndex[counter] throws.
	/// </summary>
	private static int TILES_MADE = 23;
	/// <summary>
	/// Exclusive upper bound for GetRandomConfig(). LoadMapTest sets it to 1, so only key 0 can be
	/// picked.
	/// </summary>
	private static int TOTAL_TILES = 16;
	/// <summary>
	/// Maps "x_y" piece coordinates to a MapData, and each GenerateWorld call replaces it. Lookups
	/// of an absent key give null, and callers that then read a member throw
	/// NullReferenceException.
	/// </summary>
	private static Hashtable GeneratedMap = new Hashtable();

	/// <summary>
	/// Set by LoadMapConfig or LoadMapTest. While it is set, Init returns at once; until it is set,
	/// ReportDestruction does nothing.
	/// </summary>
	public static bool isLoaded = false;

	/// <summary>
	/// The parameterless GenerateWorld clears it, and InputConfig sets it when LoadingCount reaches
	/// zero.
	/// </summary>
	public static bool isMapGenerated = false;

	/// <summary>
	/// Shared prefab cache keyed by resource path, or by "VoxelTile"+index. A getter loads only
	/// when the stored value is null, so a path that fails to load is tried again on every call.
	/// </summary>
	public static Hashtable ObstacleList = new Hashtable();
	
	/// <summary>
	/// Pulls numbered 1 to this value draw only unowned tier-1 characters.
	/// </summary>
	private static int EarlyGachaThreshold = 4;

	/// <summary>
	/// ParseGlobalConfig must run before CacheObstacle, which walks the GlobalObstacleDic it fills.
	/// isLoaded is set last, inside LoadMapConfig, so a second call does nothing. assetCacher is
	/// set only by CacheAssetCacher, which Init does not call, so that must happen before any
	/// material getter is used.
	/// </summary>
	public static void Init()
	{
		if (isLoaded) return;

		GameConfig.ParseGlobalConfig();
		GameConfig.ParseCharacter();
		CacheObstacle();
		CacheTileMaterial();
		LoadMapConfig();
	}

	/// <summary>
	/// SmallXmlParser pushes parse events into the handler. The StreamReader is built with encoding
	/// detection, so a byte order mark is honoured. If the asset is missing, the as-cast gives null
	/// and text.bytes throws.
	/// </summary>
	private static void ParseGlobalConfig()
	{
		SmallXmlParser p = new SmallXmlParser();		
		GlobalConfigHandler h = new GlobalConfigHandler();

		TextAsset text = Resources.Load("GlobalConfig") as TextAsset;
		MemoryStream ms = new MemoryStream(text.bytes);
		TextReader reader= new StreamReader(ms, true);

		p.Parse(reader, h);

		// Replaces both tables wholesale instead of merging into them.
		GlobalTileDic = h.GlobalTileDic;
		GlobalObstacleDic = h.GlobalObstacleDic;
 	}

	/// <summary>
	/// Same parse pattern for CharacterConfig. It fills the list and map that the gacha methods
	/// read.
	/// </summary>
	private static void ParseCharacter()
	{
		SmallXmlParser p = new SmallXmlParser();		
		GlobalCharacterConfigHandler h = new GlobalCharacterConfigHandler();

		TextAsset text = Resources.Load("CharacterConfig") as TextAsset;
		MemoryStream ms = new MemoryStream(text.bytes);
		TextReader reader= new StreamReader(ms, true);

		p.Parse(reader, h);

		CharacterList = h.CharacterList;
		CharacterMap = h.CharacterMap;
	}

	public static void CacheAssetCacher()
	{
		assetCacher = (Resources.Load("AssetCacher") as GameObject).GetComponent<AssetCacher>();
	}
	///////////////////////////////////////////////////////////////////////
	///
	///	MAP SECTIONS
	///
	////////////////////////////////////////////////////////////////////////
	private static void LoadMapConfig()
	{
		// Starts with an empty piece table and an empty water list.
		MapDic = new Hashtable();
		WaterDataList = new List<WaterData>();

		List<int> loadIndex = new List<int>();
		for (int i=0; i<TILES_MADE; i++)
		{
			loadIndex.Add(i);
		}

		ElretroUtil.Shuffle(loadIndex);

		Debug.Log ("LoadMapConfig complete : " + loadIndex);

		isLoaded = true;
	}

	/// <summary>
	/// Parses XML supplied as a string instead of a resource and makes it the only piece that
	/// GetRandomConfig() and GetMapData() can return.
	/// </summary>
	public static void LoadMapTest(string str)
	{
		SmallXmlParser p = new SmallXmlParser();		
		MapHandler h = new MapHandler();


		Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(str);
		MemoryStream memoryStream = new MemoryStream(byteArray);
		TextReader reader = new StreamReader(memoryStream, true);

		h.Init();
		p.Parse(reader, h);

		MapData data = h.mapData;
		MapDic[0]  = data;

		TOTAL_TILES = 1;
		isLoaded = true;
	}

	/// <summary>
	/// Parses a piece into MapDic[index]. Its water ids follow the same index * 1000 + i scheme as
	/// GetMapData, but it records no grid coordinates and adds nothing to WaterDataList.
	/// </summary>
	private static void LoadTileConfig(int index, int loadIndex)
	{
		SmallXmlParser p = new SmallXmlParser();		
		MapHandler h = new MapHandler();

		TextAsset text = Resources.Load("mapconfig/mapconfig_"+loadIndex) as TextAsset;
		MemoryStream ms = new MemoryStream(text.bytes);
		TextReader reader= new StreamReader(ms, true);

		h.Init();
		p.Parse(reader, h);

		MapData data = h.mapData;
		data.index = index;

		for (int i=0; i<data.WaterList.Count;i++)
		{
			WaterData w = data.WaterList[i];
			w.id = index * 1000 + i;
			// WaterData is a value type, because it is used as WaterData?. That means w is a copy,
			// and the change is lost unless it is written back.
			data.WaterList[i] = w;
		}

		MapDic[index] = data;
	}

	/// <summary>
	/// Linear search of WaterDataList for the entry whose piece load index and top-left col/row
	/// match. It returns null when nothing matches. tileIndex here is the load index, not a grid
	/// position.
	/// </summary>
	public static WaterData? GetWaterData(int tileIndex, int posX, int posY)
	{
		for (int i=0; i<WaterDataList.Count; i++)
		{
			WaterData w = WaterDataList[i];
			if (w.tileIndex == tileIndex && w.col == posX && w.row == posY)
			{
				return w;
			}
		}
		return null;
	}

	/// <summary>
	/// Parses the piece again on every call, so two cells never share a MapData.
	/// </summary>
	private static MapData GetMapData(int loadIndex, int tileIndexX, int tileIndexY)
	{
		SmallXmlParser p = new SmallXmlParser();		
		MapHandler h = new MapHandler();

		TextAsset text = Resources.Load("mapconfig/mapconfig_"+loadIndex) as TextAsset;
		MemoryStream ms = new MemoryStream(text.bytes);
		TextReader reader= new StreamReader(ms, true);

		h.Init();
		p.Parse(reader, h);

		// Water ids are loadIndex * 1000 + position in the piece, so the third water entry of
		// piece 7 gets 7002. They stay unique only while a piece has fewer than 1000 water
		// entries. The piece's WaterList and WaterDataList both keep these ids.
		MapData data = h.mapData;
		data.index = loadIndex;
		
		for (int i=0; i<data.WaterList.Count;i++)
		{
			WaterData w = data.WaterList[i];
			w.id = loadIndex * 1000 + i;
			// Records the grid cell so RemoveWater can find this piece in GeneratedMap again.
			w.tileIndex = loadIndex;

			w.tileIndexX = tileIndexX;
			w.tileIndexY = tileIndexY;
			data.WaterList[i] = w;

			WaterDataList.Add(w);
		}

		return data;
	}

	/// <summary>
	/// Rebuilds the world with the current MapWidth and MapHeight.
	/// </summary>
	public static void GenerateWorld()
	{
		isMapGenerated = false;
		GenerateWorld(MapWidth, MapHeight);
	}

	public static void GenerateWorld(int width, int height)
	{
		GeneratedMap = new Hashtable();
		MapWidth = width;
		MapHeight = height;

		WaterDataList = new List<WaterData>();
		DrawnWaterList = new List<WaterData>();

		MapIndex = new List<string>();
		// Filled column by column, with cell (i, j) at position i * height + j. On a 4x4 world,
		// (2, 3) lands at 11 as "2_3".
		MapIndexArray = new string[width * height];

		List<int> loadIndex = new List<int>();

        for (int i = 0; i < TILES_MADE; i++)
        {
            loadIndex.Add(i);
        }
				
		for (int i=0; i<width; i++)
		{
			for (int j=0; j<height; j++)
			{
				MapIndexArray[i * height + j] = i + "_" + j;
			}
		}

		// Set before any InputConfig call, so the last of the width * height calls is the one that
		// sets isMapGenerated.
		LoadingCount = width * height;
		
		// The shuffle decides which piece each cell gets. Cells are visited (0,0), (0,1) and
		// onward, consuming loadIndex in order.
		ElretroUtil.Shuffle(loadIndex);

		int counter = 0;

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
				Debug.Log ("GEN!:"+loadIndex[counter]);
				InputConfig(i, j, GetMapData(loadIndex[counter], i, j));

				counter++;
            }
        }

		RemoveMapDic();
	}

	private static void RemoveMapDic()
	{
	}

	private static int LoadingCount = 0;

	private static MapData GetRandomConfig(int index)
	{
		return (MapData)MapDic[index];
	}

	private static MapData GetRandomConfig()
	{
		// The integer Random.Range excludes its maximum, so keys run from 0 to TOTAL_TILES - 1.
		return (MapData)MapDic[UnityEngine.Random.Range(0, TOTAL_TILES)];
	}


	/// <summary>
	/// Builds the "x_y" key format. Several lookups below build the same string inline, so a format
	/// change must be made in all of them.
	/// </summary>
	private static string GetMapIndex(int offsetx, int offsety)
	{
		return offsetx + "_" + offsety;
	}

	/// <summary>
	/// Counts calls rather than distinct cells. Storing the same offsets twice still decrements
	/// LoadingCount.
	/// </summary>
	public static void InputConfig(int offsetx, int offsety, MapData data)
	{
		string index = GetMapIndex(offsetx, offsety);
		GeneratedMap[index] = data;
		LoadingCount--;
		if (LoadingCount <= 0)
		{
			isMapGenerated = true;
		}
	}

	/// <summary>
	/// Clears the destroyed flag in both the obstacle list and the obstacle table of a piece.
	/// </summary>
	private static void ResetMapData(MapData data)
	{
		for (int i=0; i<data.ObstacleList.Count; i++)
		{
			ObstacleData ob = data.ObstacleList[i];
			ob.destroyed = false;
			data.ObstacleList[i] = ob;
		}

		// The keys are copied first because assigning into a Hashtable while enumerating its Keys
		// throws InvalidOperationException.
		foreach (object key in new ArrayList(data.ObstacleTable.Keys))
		{
			ObstacleData ob = (ObstacleData)data.ObstacleTable[key];
			ob.destroyed = false;
			data.ObstacleTable[key] = ob;
		}
	}

	private static string[] MapIndexArray;

	/// <summary>
	/// Chooses the material set in GetTileMaterial: 0 uses TileMaterials, 1 uses TileMaterials1,
	/// and any other value uses CachedMaterialList.
	/// </summary>
	public static int TileOffset = 0;

	/// <summary>
	/// C# % keeps the sign of the dividend, so negative results are shifted up by one world width.
	/// With the defaults, posX = -1 gives 63 and then piece 3, while posX = 70 gives 6 and then
	/// piece 0.
	/// </summary>
	public static int GetTileX(int posX)
	{
		int mapPosX = posX % (MapWidth * TileWidth);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth) + mapPosX;
		}
		
		// The value is already non-negative integer division, so the floor leaves it unchanged.
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth);
		return tileIndexX;
	}

	public static int GetTileY(int posY)
	{
		int mapPosY = posY % (MapHeight * TileHeight);
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight) + mapPosY;
		}
		
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight);
		return tileIndexY;
	}

	/// <summary>
	/// Uses the same wrapping as GetTileX and GetTileY, then reads the piece's TileConfig entry as
	/// a string.
	/// </summary>
	public static string GetTileIndex(int posX, int posY)
	{
		int mapPosX = posX % (MapWidth * TileWidth);
		int mapPosY = posY % (MapHeight * TileHeight);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth) + mapPosX;
		}
		
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight) + mapPosY;
		}
		
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth);
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight);
		
		int localPositionX = mapPosX % TileWidth;
		int localPositionY = mapPosY % TileHeight;

		MapData data = (GeneratedMap[tileIndexX + "_" + tileIndexY]) as MapData;

		return data.TileConfig[localPositionY * 64 + localPositionX].ToString();
	}

	/// <summary>
	/// Converts world coordinates to grid steps. Mathf.RoundToInt rounds halves to even, so x = 100
	/// gives 2.5 and then 2.
	/// </summary>
	public static string GetGraphicTileByPosition(float x, float y)
	{
		int posX = Mathf.RoundToInt(x / TileSize);
		int posY = Mathf.RoundToInt(y / TileSize);

		return GetGraphicTileIndex(posX, posY);
	}

	public static bool IsWaterTile(int posX, int posY)
	{
		string i = GetGraphicTileIndex(posX, posY);
		// int.Parse throws FormatException if the stored code is not numeric.
		int index = ElretroUtil.ParseTileIndex(int.Parse(i));
		return ElretroEngine.i.IsWater(index);
	}

	/// <summary>
	/// Treats a point as water when its nearest grid point is water and either the point lies
	/// within 5 units of it on both axes, or the neighbour on the side the point leans toward is
	/// also water. With TileSize 40 and x = 100, posX is 2 and distX is -20, so posX + 1 is
	/// checked. Diagonal neighbours are never checked.
	/// </summary>
	public static bool IsWaterByPosition2(float x, float y)
	{
		int posX = Mathf.RoundToInt(x / TileSize);
    	int posY = Mathf.RoundToInt(y / TileSize);

		string i = GetGraphicTileIndex(posX, posY);
		int index = ElretroUtil.ParseTileIndex(int.Parse(i));


		bool ret = ElretroEngine.i.IsWater(index);

		if (! ret)
			return false;

		float distX = (posX*TileSize) - x;
		float distY = (posY*TileSize) - y;

		Debug.Log ("IsWaterByPosition2 : " + x + "/" + posX + "/" + distX + "    =    " + y + "/" + posY + "/" + distY);

		if (Mathf.Abs(distX) < 5 && Mathf.Abs(distY) < 5)
		{
			return true;
		}
		if (distX < 0)
		{
         	if (IsWaterTile(posX+1,posY)) return true;
		}
		else
		{
         	if (IsWaterTile(posX-1,posY)) return true;
		}

		if (distY < 0)
		{
			if (IsWaterTile(posX,posY+1)) return true;
		}
		else
		{
			if (IsWaterTile(posX,posY-1)) return true;
		}

		return false;
	}

	public static bool IsWaterByPosition(float x, float y)
	{
		return IsWaterByPosition2(x, y);
	}
	
	/// <summary>
	/// Spawns a collider for the first water rectangle in this piece that covers the cell and is
	/// not already drawn. At most one is spawned per call. If no piece is stored for the position,
	/// data is null and the loop throws.
	/// </summary>
	public static void HandleWaterMap(int posX, int posY, Vector3 position)
	{
		MapData data = GetMapDataByPos(posX, posY);
		
		int mapPosX = posX % (MapWidth * TileWidth);
		int mapPosY = posY % (MapHeight * TileHeight);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth) + mapPosX;
		}
		
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight) + mapPosY;
		}
		
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth);
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight);
		
		int localPositionX = mapPosX % TileWidth;
		int localPositionY = mapPosY % TileHeight;
		
		for (int i=0; i<data.WaterList.Count; i++)
		{
			WaterData w = data.WaterList[i];
			if (localPositionX >= w.col && localPositionX < w.col + w.colCount)
			{
				if (localPositionY >= w.row && localPositionY < w.row + w.rowCount)
				{
					if (DrawnWaterList.IndexOf(w) != -1)
					{
						continue;	// already exist
					}					
					// These are negative or zero offsets to the rectangle's top-left corner. For
					// example, w.col 3 with local x 5 gives -2, which moves the collider 80 units
					// left with the default TileSize.
					int offsetX = w.col - localPositionX;
					int offsetY = w.row - localPositionY;
					DrawWaterCollider(w, position, offsetX, offsetY);
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Tracks rectangles that currently have a collider. GenerateWorld resets it and RemoveWater
	/// takes entries out of it.
	/// </summary>
	private static List<WaterData> DrawnWaterList = new List<WaterData>();
	
	private static void DrawWaterCollider(WaterData data, Vector3 position, int offsetX, int offsetY)
	{
		// Recorded before spawning, so the HandleWaterMap check skips this rectangle from now on.
		DrawnWaterList.Add(data);
		GameObject s = CacheManager.i.GetObject("misc","WaterObject");
		s.transform.GetComponent<WaterObjectScript>().ParseData(data);
		// Grid rows map onto world z, so y is left unchanged.
		position.x += offsetX * TileSize;		
		position.z += offsetY * TileSize;

		s.transform.position = position;
		s.transform.parent = ElretroEngine.i.ObstacleContainer.transform;
	}
	
	/// <summary>
	/// Finds the piece through the grid coordinates stamped by GetMapData. It clears IsDrawn on
	/// every entry with the same id, then destroys the collider object.
	/// </summary>
	public static void RemoveWater(GameObject obj, WaterData waterData)
	{
		MapData data = GeneratedMap[waterData.tileIndexX + "_" + waterData.tileIndexY] as MapData;
		
		DrawnWaterList.Remove(waterData);
		for (int i=0; i<data.WaterList.Count; i++)
		{
			WaterData w = data.WaterList[i];
			if (w.id == waterData.id)
			{
				w.IsDrawn = false;
				data.WaterList[i] = w;
			}
		}
		
		UnityEngine.Object.Destroy(obj);
	}
	
	/// <summary>
	/// Wraps the position like GetTileX and GetTileY and returns the piece, or null when none is
	/// stored for that cell.
	/// </summary>
	public static MapData GetMapDataByPos(int posX, int posY)
	{
		int mapPosX = posX % (MapWidth * TileWidth);
		int mapPosY = posY % (MapHeight * TileHeight);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth) + mapPosX;
		}
		
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight) + mapPosY;
		}
		
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth);
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight);
		
		int localPositionX = mapPosX % TileWidth;
		int localPositionY = mapPosY % TileHeight;
		

		return (GeneratedMap[tileIndexX + "_" + tileIndexY]) as MapData;
	}

	public static string GetGraphicTileIndex(int posX, int posY)
	{
		// Every query made while the engine is not playing sees code "0".
		if (! ElretroEngine.i.IsPlaying)
		{
			return "0";
		}
		int mapPosX = posX % (MapWidth * TileWidth);
		int mapPosY = posY % (MapHeight * TileHeight);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth) + mapPosX;
		}
		
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight) + mapPosY;
		}
		
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth);
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight);
		
		int localPositionX = mapPosX % TileWidth;
		int localPositionY = mapPosY % TileHeight;
		

		MapData data = (GeneratedMap[tileIndexX + "_" + tileIndexY]) as MapData;
		
		// TileList is read row by row, TileWidth codes a row.
		return data.TileList[localPositionY * TileWidth + localPositionX];
	}

	/// <summary>
	/// Keyed by the strings the global config handler stored.
	/// </summary>
	public static Color GetTileColor(string hex)
	{
		return ((GlobalTileConfig)GlobalTileDic[hex]).color;
	}

	/// <summary>
	/// Returns key 0, the piece that LoadMapTest stores.
	/// </summary>
	public static MapData GetMapData()
	{
		return ((MapData)MapDic[0]);
	}

	/// <summary>
	/// Obstacle positions use a grid four times finer than tiles. With the defaults the world wraps
	/// every 256 steps, each piece spans 64 of them, and the key is "lx" + "x" + "ly". For example,
	/// posX = -1 becomes 255, which is piece 3 at local 63.
	/// </summary>
	public static void ReportDestruction(int posX, int posY)
	{
		if (! isLoaded) return;
		
		int mapPosX = posX % (MapWidth * TileWidth * 4);
		int mapPosY = posY % (MapHeight * TileHeight * 4);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth * 4) + mapPosX;
		}
		
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight * 4) + mapPosY;
		}
		
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth / 4);
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight / 4);
		
		int localPositionX = mapPosX % (TileWidth * 4);
		int localPositionY = mapPosY % (TileHeight * 4);
		
		MapData data = (MapData)GeneratedMap[tileIndexX + "_" + tileIndexY];
		
		// An absent key unboxes to an empty nullable, so unknown positions are ignored.
		ObstacleData? obData = (ObstacleData?)data.ObstacleTable[localPositionX + "x" + localPositionY];
		if (obData.HasValue)
		{
			ObstacleData d = obData.Value;
			
			d.destroyed = true;

			// ObstacleData is a value type, so the changed copy must be stored back into the
			// table.
			data.ObstacleTable[localPositionX + "x" + localPositionY] = d;
		}
	}

	/// <summary>
	/// Same as ReportDestruction, but takes a ready "x_y" piece key and an obstacle key.
	/// </summary>
	public static void ReportDestruct(string tileIndex, string obstacleIndex)
	{
		ObstacleData? obData = (ObstacleData?)((MapData)GeneratedMap[tileIndex]).ObstacleTable[obstacleIndex];
		if (obData.HasValue)
		{
			ObstacleData d = obData.Value;
			
			d.destroyed = true;

			((MapData)GeneratedMap[tileIndex]).ObstacleTable[obstacleIndex] = d;
		}
	}

	/// <summary>
	/// Uses the same fourfold obstacle grid as ReportDestruction. It returns null when that spot
	/// has no obstacle, and throws if the piece is absent.
	/// </summary>
	public static ObstacleData? GetObstacleData(int posX, int posY)
	{
		int mapPosX = posX % (MapWidth * TileWidth * 4);
		int mapPosY = posY % (MapHeight * TileHeight * 4);
		
		if (mapPosX < 0)
		{
			mapPosX = (TileWidth * MapWidth * 4) + mapPosX;
		}
		
		if (mapPosY < 0)
		{
			mapPosY = (TileHeight * MapHeight * 4) + mapPosY;
		}
		
		int tileIndexX = Mathf.FloorToInt(mapPosX / TileWidth / 4);
		int tileIndexY = Mathf.FloorToInt(mapPosY / TileHeight / 4);
		
		int localPositionX = mapPosX % (TileWidth * 4);
		int localPositionY = mapPosY % (TileHeight * 4);

        string index = GetMapIndex(tileIndexX, tileIndexY);

		return (ObstacleData?)((MapData)GeneratedMap[index]).ObstacleTable[localPositionX + "x" + localPositionY];
	}

	private static List<Material> CachedMaterialList;

	public static Shader ShaderStandard;

	public static AssetCacher assetCacher;

	private static void CacheTileMaterial()
	{
	}

	public static Material GetTileAtlasMaterial()
	{
		return assetCacher.TileAtlas;
	}
	
	/// <summary>
	/// Index 0 is treated as 1, and the arrays are read 1-based.
	/// </summary>
	public static Material GetTileMaterial(int index)
	{
		if (index == 0)
		{
            index = 1;
		}
        if (TileOffset == 0)
        {
            return assetCacher.TileMaterials[index - 1];
        }
        else if (TileOffset == 1)
        {
            return assetCacher.TileMaterials1[index - 1];
        }
		else
		{
			return CachedMaterialList[index - 1];
		}
	}

	/// <summary>
	/// Preloads each configured obstacle under "obstacles/" + name, the same key GetObstacle uses,
	/// so later lookups hit the cache.
	/// </summary>
	public static void CacheObstacle()
	{
		foreach (DictionaryEntry pair in GlobalObstacleDic)
		{
			GlobalObstacleConfig obs = (GlobalObstacleConfig)pair.Value;
			string path = "obstacles/" + obs.name;
			GameObject obj = Resources.Load(path) as GameObject;
			CacheObstaclePrefab(path, obj);
		}
	}


		/// <summary>
		/// Passes the prefab through ElretroUtil.ObsStaticRecursive before storing it under name.
		/// </summary>
		public static void CacheObstaclePrefab(string name, GameObject obs)
		{
			Debug.Log ("CacheObstaclePrefab : " + name);
			ElretroUtil.ObsStaticRecursive(obs);
			
			ObstacleList[name] = obs;
		}

	/// <summary>
	/// Cached under "VoxelTile"+index but loaded from the voxeltile folder.
	/// </summary>
	public static GameObject GetVoxelTile(int index)
	{
		if (ObstacleList["VoxelTile"+index] != null) return ((GameObject)ObstacleList["VoxelTile"+index]);
		
		GameObject s = Resources.Load("voxeltile/VoxelTile" + index) as GameObject;
		
		ObstacleList["VoxelTile"+index] = s;
		return s;
	}

	public static GameObject Get1xCoin()
	{
		if (ObstacleList["misc/Coin"] != null) return ((GameObject)ObstacleList["misc/Coin"]);
		
		GameObject s = Resources.Load("misc/Coin") as GameObject;
		
		ObstacleList["misc/Coin"] = s;
		return s;
	}

	public static GameObject Get3xCoin()
	{
		if (ObstacleList["misc/Coin3x"] != null) return ((GameObject)ObstacleList["misc/Coin3x"]);
		
		GameObject s = Resources.Load("misc/Coin3x") as GameObject;
		
		ObstacleList["misc/Coin3x"] = s;
		return s;
	}

	public static GameObject GetCoin()
	{
		// The float Random.Range includes both ends, so about a third of the coins drawn while
		// IsDoubleCoin is set are the 3x coin.
		if (ElretroUserData.i.IsDoubleCoin == true && UnityEngine.Random.Range(0f, 1f) > 0.66f)
		{	
			return Get3xCoin();
		}

		if (ObstacleList["misc/Coin"] != null) return ((GameObject)ObstacleList["misc/Coin"]);
		
		GameObject s = Resources.Load("misc/Coin") as GameObject;
		
		ObstacleList["misc/Coin"] = s;
		return s;
	}

	public static GameObject GetHuman(int index)
	{
		if (ObstacleList["misc/MiscHuman"+index] != null) return ((GameObject)ObstacleList["misc/MiscHuman"+index]);
		
		GameObject s = Resources.Load("misc/MiscHuman" + index) as GameObject;
		
		ObstacleList["misc/MiscHuman"+index] = s;
		return s;
	}

	public static GameObject GetHuman()
	{
		// The integer Range excludes its maximum, so the index runs from 1 to 13.
		int index = UnityEngine.Random.Range(1, 14);

		if (ObstacleList["misc/MiscHuman"+index] != null) return ((GameObject)ObstacleList["misc/MiscHuman"+index]);
		
		GameObject s = Resources.Load("misc/MiscHuman" + index) as GameObject;
		
		ObstacleList["misc/MiscHuman"+index] = s;
		return s;
	}

	public static GameObject GetDebris(int index)
	{
		if (ObstacleList["misc/DEB_"+index] != null) return ((GameObject)ObstacleList["misc/DEB_"+index]);
		
		GameObject s = Resources.Load("misc/DEB_" + index) as GameObject;
		
		ObstacleList["misc/DEB_"+index] = s;
		return s;
	}

	public static GameObject GetDebris()
	{
		// The index runs from 0 to 2.
		int index = UnityEngine.Random.Range(0,3);
		if (ObstacleList["misc/DEB_"+index] != null) return ((GameObject)ObstacleList["misc/DEB_"+index]);
		
		GameObject s = Resources.Load("misc/DEB_" + index) as GameObject;
		
		ObstacleList["misc/DEB_"+index] = s;
		return s;
	}

	public static GameObject FireFlame()
	{
		if (ObstacleList["misc/FireFlame"] != null) return ((GameObject)ObstacleList["misc/FireFlame"]);
		
		GameObject a = Resources.Load("misc/FireFlame") as GameObject;
		ObstacleList["misc/FireFlame"] = a;
		return a;
	}

	/// <summary>
	/// Keys are raw paths, so these entries are shared with the specialised getters. For example,
	/// GetObject("misc", "Coin") returns the same cache slot as Get1xCoin.
	/// </summary>
	public static GameObject GetObjectPath(string path)
	{
		if (ObstacleList[path] != null) return ((GameObject)ObstacleList[path]);

		GameObject a = Resources.Load(path) as GameObject;
		ObstacleList[path] = a;
		return a;
	}

	public static GameObject GetObject(string folder, string name)
	{
		if (ObstacleList[folder + "/" + name] != null) return ((GameObject)ObstacleList[folder + "/" + name]);

		GameObject a = Resources.Load(folder + "/" + name) as GameObject;
		ObstacleList[folder + "/" + name] = a;
		return a;
	}

	public static GameObject GetObstacle(string name)
	{
		if (ObstacleList["obstacles/"+name] != null) return ((GameObject)ObstacleList["obstacles/"+name]);

		GameObject a = Resources.Load("obstacles/" + name) as GameObject;
		ObstacleList["obstacles/"+name] = a;
		return a;
	}

	public static GameObject GetEnemyByName(string name)
	{
		if (ObstacleList["enemy/"+name] != null) return ((GameObject)ObstacleList["enemy/"+name]);
		
		GameObject a = Resources.Load("enemy/" + name) as GameObject;
		ObstacleList["enemy/"+name] = a;
		return a;
	}

	public static int CacheCount = 0;

	////////////////////////////////////////////////////////
	///
	///		CHARACTER SECTION
	///
	///////////////////////////////////////////////////////

	public static List<CharacterData> CharacterList;
	/// <summary>
	/// Looked up by the ids the gacha pickers produce, so its keys are character ids.
	/// </summary>
	public static Hashtable CharacterMap;

	public static CharacterData GetCharacterData(int index)
	{
		return (CharacterData)CharacterMap[index];
	}

	public static int GetTotalCharacterCount()
	{
		return CharacterList.Count;
	}

	public static int GetCharacterTierCount(int tier)
	{
		int ret = 0;
		for (int i=0; i<CharacterList.Count; i++)
		{
			if (CharacterList[i].tier == tier)
			{
				ret ++;
			}
		}

		return ret;
	}

	private static CharacterData TestCharacter()
	{
		CharacterData c = GameConfig.GetCharacterData(29);
		c.IsNew = true;
		
		return c;
	}

	/// <summary>
	/// GachaCount is incremented first, so the first pull is 1. Pulls 1 to EarlyGachaThreshold and
	/// every tenth pull draw from unowned tier-1 characters, and fall back to everyone once all of
	/// those are owned. If no character has odd &gt; 0, Range(0, 0) returns 0 and picker[0] throws.
	/// </summary>
	public static CharacterData PickGacha()
	{
		ElretroUserData.i.GachaCount ++;

		bool earlyBoostTier1 = false;

		if (ElretroUserData.i.GachaCount % 10 == 0)
		{
			earlyBoostTier1 = true;
		}

		if (ElretroUserData.i.GachaCount <= EarlyGachaThreshold)
		{
			earlyBoostTier1 = true;
		}
		List<int> picker = earlyBoostTier1 ? GetTierIndex(1, true) : GetAllIndex();

		if (picker.Count == 0)
		{
			picker = GetAllIndex();
		}

		int randomRange = UnityEngine.Random.Range(0, picker.Count);

		int index = picker[randomRange];

		CharacterData c = GetCharacterData(index);
		// IsNew is decided before PickCharacter records ownership, otherwise it would always be
		// false.
		if (! ElretroUserData.i.HasCharacter(c.id))
		{
			c.IsNew = true;
		}
		else
		{
			c.IsNew = false;
		}
		ElretroUserData.i.PickCharacter(c.id);
		return c;
	}

	/// <summary>
	/// Collects the ids of list entries from position 1 onward, except the picked one, and shuffles
	/// them. It then uses the first two ids as positions in CharacterList, so each id must match
	/// its position. At least two such ids are needed, or data[1] throws.
	/// </summary>
	public static List<CharacterData> GachaUnpicked(CharacterData picked)
	{
		List<int> data = new List<int>();

		for (int i=1; i<CharacterList.Count; i++)
		{
			CharacterData d = CharacterList[i];
			if (d.id == picked.id) continue;
			data.Add(d.id);
		}

		ElretroUtil.Shuffle(data);

		return new List<CharacterData>{CharacterList[data[0]], CharacterList[data[1]]};
	}

	/// <summary>
	/// Each id is added odd times, which weights the draw. With odds of 3 and 1, the first
	/// character is picked 3 times out of 4. When exclude is set, owned characters are left out.
	/// </summary>
	private static List<int> GetTierIndex(int tier, bool exclude)
	{
		List<int> ret = new List<int>();
		for (int i=0; i<CharacterList.Count; i++)
		{
			CharacterData c = CharacterList[i];
			if (exclude)
			{
				if (ElretroUserData.i.HasCharacter(c.id))
				{
					continue;
				}
			}
			if (c.tier == tier)
			{
				for (int j=0;j<c.odd;j++)
					ret.Add(c.id);
			}
		}
		
		
		return ret;
	}

	/// <summary>
	/// Characters with odd of 0 or less are never drawn.
	/// </summary>
	private static List<int> GetAllIndex()
	{
		List<int> ret = new List<int>();
		for (int i=0; i<CharacterList.Count; i++)
		{
			CharacterData c = CharacterList[i];
			if (c.odd > 0)
			{
				for (int j=0; j< c.odd; j++)
				{
					ret.Add(c.id);
				}
			}
		}
		
		return ret;
		}

	private static List<string> MapIndex = new List<string>();

	/// <summary>
	/// GetMapData fills it and GetWaterData searches it. LoadMapConfig and GenerateWorld reset it.
	/// </summary>
	private static List<WaterData> WaterDataList = new List<WaterData>();

	public static int SharePerDayCount = 5;

	public static int ShareCoinReward = 10;

	public static int RateCharacterId = 30;

	public static string CurrentVersion = "1";
}
