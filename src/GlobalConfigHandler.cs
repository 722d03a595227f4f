/*
 * Only element starts carry data, read from attributes, so the end and text callbacks stay empty;
 * a later tile with the same hex, or a later obstacle with the same index, replaces the earlier
 * entry.
 */
using System.Collections;
using Mono.Xml;

/// <summary>
/// Reads GlobalConfig: tile types keyed by their hex colour, and obstacle types keyed by index.
/// </summary>
public class GlobalConfigHandler : SmallXmlParser.IContentHandler
{
	public Hashtable GlobalTileDic = new Hashtable();
	public Hashtable GlobalObstacleDic = new Hashtable();

	public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
	{
		if (name == "tile")
		{
			GlobalTileConfig tile = new GlobalTileConfig();
			tile.index = int.Parse(attrs.GetValue("index"));
			tile.key = attrs.GetValue("key");
			tile.name = attrs.GetValue("name");
			tile.hex = attrs.GetValue("hex");
			tile.hexIndex = tile.hex;
			tile.color = ElretroUtil.HexToColor(tile.hex);
			// Keyed by the hex string exactly as written, so a lookup must use the same spelling
			// and letter case.
			GlobalTileDic[tile.hex] = tile;
		}
		else if (name == "obstacle")
		{
			GlobalObstacleConfig obs = new GlobalObstacleConfig();
			obs.index = int.Parse(attrs.GetValue("index"));
			// The prefab is obstacles/OBS_<index>.
			obs.name = "OBS_" + obs.index;
			obs.colorHex = attrs.GetValue("color");
			// Only the exact text "true" counts; "True" or a missing attribute gives false.
			obs.breakable = attrs.GetValue("breakable") == "true";
			GlobalObstacleDic[obs.index] = obs;
		}
	}

	public void OnEndElement(string name)
	{
	}

	public void OnChars(string text)
	{
	}
}
