/// <summary>
/// One water rectangle of a map piece, in tile cells of that piece. A value type: a copy read from
/// a list must be written back to keep a change.
/// </summary>
public struct WaterData
{
	public int id;
	public int tileIndex;
	public int tileIndexX, tileIndexY;
	public int col, row;
	public int colCount, rowCount;
	public bool IsDrawn;
}
