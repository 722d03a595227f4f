using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Small helpers shared by the game: random picks, list shuffles, tile index rules, hierarchy
/// walks and colour parsing.
/// </summary>
public class ElretroUtil
{
	// Tile indices that the map pieces use for roads.
	private static int[] RoadTiles = new int[] {1, 2};

	/// <summary>
	/// True with the chance per, from 0 to 1.
	/// </summary>
	public static bool PercentFlag(float per)
	{
		return Random.Range(0f, 1f) < per;
	}

	/// <summary>
	/// Gives color with the chance per, otherwise subColor.
	/// </summary>
	public static Color PickColor(Color color, Color subColor, float per)
	{
		return PercentFlag(per) ? color : subColor;
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static void ShuffleString(List<string> list)
	{
		Shuffle(list);
	}

	/// <summary>
	/// A tile code's index inside its band of 64, as SpriteTileScript.parseIndex reads it: 150 gives 22.
	/// </summary>
	public static int ParseTileIndex(int code)
	{
		return code % 64;
	}

	public static bool IsRoadTile(int tileIndex)
	{
		return System.Array.IndexOf(RoadTiles, tileIndex) > -1;
	}

	public static void ObsStaticRecursive(GameObject go)
	{
		go.isStatic = true;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			ObsStaticRecursive(go.transform.GetChild(i).gameObject);
		}
	}

	public static void RecursiveSetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			RecursiveSetLayer(go.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// "709F97" or "#709F97" to an opaque colour.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		hex = hex.TrimStart('#');
		byte r = System.Convert.ToByte(hex.Substring(0, 2), 16);
		byte g = System.Convert.ToByte(hex.Substring(2, 2), 16);
		byte b = System.Convert.ToByte(hex.Substring(4, 2), 16);
		return new Color32(r, g, b, 255);
	}

	/// <summary>
	/// The point distance units along the transform's facing; a negative distance lies behind it.
	/// </summary>
	public static Vector3 tunedTargetPos(Transform transform, float distance)
	{
		return transform.position + transform.forward * distance;
	}
}
