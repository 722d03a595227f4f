using UnityEngine;
using PicaVoxel;

/// <summary>
/// A building on obstacles/OBS_<index>. Its child "VS" holds the voxel volume and the collider the
/// player hits, with the destructor under it. Destruct brings the building down, and may drop a
/// coin and show cached debris.
/// </summary>
public class ObstacleScript : MonoBehaviour
{
	public ObstacleData data;
	public GlobalObstacleConfig config;
	public bool IsDestroyed;

	private DestructorCircularFall destructor;
	private DestructorLinear floors;

	void Awake()
	{
		Transform vs = transform.FindChild("VS");
		destructor = vs.FindChild("Destructor").GetComponent<DestructorCircularFall>();
		if (vs.FindChild("Floors") != null)
		{
			floors = vs.FindChild("Floors").GetComponent<DestructorLinear>();
		}
	}

	/// <summary>
	/// Takes its place's data. The obstacle grid is 10 units a cell, two cells off the tile centre,
	/// so a building at x = 30 stands in grid column 5.
	/// </summary>
	public void ParseData(ObstacleData input)
	{
		data = input;
		config = (GlobalObstacleConfig)GameConfig.GlobalObstacleDic[data.index];
		destructor.posX = Mathf.RoundToInt(transform.position.x / 10f) + 2;
		destructor.posY = Mathf.RoundToInt(transform.position.z / 10f) + 2;
	}

	public void Destruct()
	{
		IsDestroyed = true;

		if (floors != null)
		{
			// A tower collapses floor by floor, so it is counted here rather than by DestructAll.
			destructor.SetDestroyed();
			GameConfig.ReportDestruction(destructor.posX, destructor.posY);
			ElretroEngine.i.EarnScore(1);
			floors.gameObject.SetActive(true);
		}
		else
		{
			destructor.DestructAll();
		}

		if (ElretroEngine.i.GetCoin())
		{
			GameObject coin = Instantiate(GameConfig.GetCoin());
			coin.transform.parent = ElretroEngine.i.ObstacleContainer.transform;
			coin.transform.position = transform.position;
		}

		ElretroEngine.i.DestructCache(data.name, transform.position, transform, 0.1f, ElretroUtil.HexToColor(config.colorHex));
	}
}
