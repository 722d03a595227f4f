/*
 * Sizes the box collider of a water body from its WaterData, then checks once per second and asks
 * GameConfig to remove the object once the player is more than 600 units away. The child named col
 * must exist, because Awake looks it up and ParseData writes to it.
 */
using UnityEngine;

public class WaterObjectScript : MonoBehaviour {


    const float Padding = 2;

    public WaterData data;

    BoxCollider col;


    void Awake()
    {
        col = transform.FindChild("col").GetComponent<BoxCollider>();
    }
    public void ParseData(WaterData input)
    {
        data = input;

        // Each extent covers count-1 tile widths plus 4. For example, a three-column body is two
        // TileSize widths plus 4 wide.
        col.size = new Vector3((data.colCount-1) * GameConfig.TileSize + 4, 
                                  40,
                                  (data.rowCount-1) * GameConfig.TileSize + 4);

        Vector3 pos = Vector3.zero;
        pos.y = 20;
        // A single column stays centered on the origin. A longer body is shifted by half its size
        // minus Padding, so it extends from the origin in the positive direction.
        if (data.colCount == 1) {
            pos.x = 0;
        } else {
            pos.x = col.size.x / 2 - Padding;
        }

        if (data.rowCount == 1) 
        {
            pos.z = 0;
        } else {
            pos.z = col.size.z / 2 - Padding;
        }
        col.center = pos;

        gameObject.transform.parent = ElretroEngine.i.ObstacleContainer.transform;
    }

    
    float elapsed;
    void Update()
    {
        elapsed += Time.deltaTime;

        // The distance check is throttled to about once per second.
        if (elapsed > 1) {
            elapsed = 0;

            CheckDistance();
        }
    }

    public void CheckDistance()
    {
        if (ElretroEngine.i.playerScript == null)
        {
            return;
        }


        float distance = Vector3.Distance(ElretroEngine.i.playerScript.transform.position, transform.position);

        if (distance > 600f) {
            GameConfig.RemoveWater(gameObject, data);
        }
    }
}
