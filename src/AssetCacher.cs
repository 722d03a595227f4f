using UnityEngine;

/// <summary>
/// The AssetCacher prefab's holder of tile materials. TileMaterials and TileMaterials1 are the two
/// tile sets that GameConfig.TileOffset picks from, indexed by tile index - 1.
/// </summary>
public class AssetCacher : MonoBehaviour
{
	public Material TileAtlas;
	public Material[] TileMaterials;
	public Material[] TileMaterials1;
}
