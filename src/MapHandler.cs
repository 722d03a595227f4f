using System.Collections.Generic;
using Mono.Xml;

/// <summary>
/// Reads one mapconfig piece: 16 x 16 tile codes, the obstacles (single cells or blocks) on the
/// 64 x 64 obstacle grid and the water rectangles.
/// </summary>
public class MapHandler : SmallXmlParser.IContentHandler
{
	public MapData mapData;

	private bool readingTiles;

	public void Init()
	{
		mapData = new MapData();
		mapData.TileConfig = string.Empty;
		mapData.TileList = new List<string>();
		mapData.ObstacleList = new List<ObstacleData>();
		mapData.WaterList = new List<WaterData>();
	}

	public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
	{
		if (name == "tiles")
		{
			readingTiles = true;
		}
		else if (name == "obstacle")
		{
			ObstacleData obs = new ObstacleData();
			obs.index = int.Parse(attrs.GetValue("index"));
			obs.name = "OBS_" + obs.index;
			obs.col = int.Parse(attrs.GetValue("col"));
			obs.row = int.Parse(attrs.GetValue("row"));
			if (attrs.GetValue("rotation") != null)
			{
				obs.rotation = int.Parse(attrs.GetValue("rotation"));
			}

			// Like a water rectangle, colCount x rowCount fills a block of cells with this building.
			int colCount = attrs.GetValue("colCount") != null ? int.Parse(attrs.GetValue("colCount")) : 1;
			int rowCount = attrs.GetValue("rowCount") != null ? int.Parse(attrs.GetValue("rowCount")) : 1;
			for (int c = 0; c < colCount; c++)
			{
				for (int r = 0; r < rowCount; r++)
				{
					ObstacleData cell = obs;
					cell.col = obs.col + c;
					cell.row = obs.row + r;
					mapData.ObstacleList.Add(cell);
					mapData.ObstacleTable[cell.col + "x" + cell.row] = cell;
				}
			}
		}
		else if (name == "water")
		{
			WaterData water = new WaterData();
			water.col = int.Parse(attrs.GetValue("col"));
			water.row = int.Parse(attrs.GetValue("row"));
			water.colCount = int.Parse(attrs.GetValue("colCount"));
			water.rowCount = int.Parse(attrs.GetValue("rowCount"));
			mapData.WaterList.Add(water);
		}
	}

	public void OnEndElement(string name)
	{
		if (name == "tiles")
		{
			readingTiles = false;
		}
	}

	public void OnChars(string text)
	{
		if (!readingTiles) return;

		// Codes are separated by commas and line breaks, row by row.
		mapData.TileConfig += text;
		foreach (string code in text.Split(new char[] {',', ' ', '\t', '\r', '\n'}, System.StringSplitOptions.RemoveEmptyEntries))
		{
			mapData.TileList.Add(code);
		}
	}
}
