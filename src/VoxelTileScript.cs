/*
 * Builds one map tile. From grid coordinates it reads a tile code from GameConfig, splits it into
 * a tile index and rotation, adds a randomly chosen voxel tile mesh as a child, and after a delay
 * spawns the obstacles of its 4x4 cell block. SetPos places the tile and schedules
 * CreateObstacles. UpdatePos only shifts the coordinates and re-reads the code, so obstacles are
 * not rebuilt. Obstacles are parented under the engine's ObstacleContainer and tracked so Remove
 * can destroy them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VoxelTileScript : MonoBehaviour
{
    List<GameObject> Obstacles = new List<GameObject>();

    public int tileIndexX, tileIndexY;
    public int col, row;

    public ObstacleData? obsData;
    GameObject voxelTile;

    public int tileIndex, tileRotation;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Remove()
    {
        for (int i = 0; i < Obstacles.Count; i++)
        {
            Destroy(Obstacles[i]);
        }
    }

    /// <summary>
    /// Obstacle creation is delayed by count*0.05 seconds, so tiles placed in sequence spread the
    /// work. For example, count 10 waits 0.5 seconds.
    /// </summary>
    public void SetPos(int x, int y, int count)
    {
        col = x;
        row = y;

        parseIndex(GameConfig.GetGraphicTileIndex(col, row));

        Invoke("CreateObstacles", (count) * 0.05f);
    }
    public void UpdatePos(int deltaX, int deltaY)
    {
        col += deltaX;
        row += deltaY;

        parseIndex(GameConfig.GetGraphicTileIndex(col, row));
    }

    public void parseIndex(string value)
    {
        parseIndex(int.Parse(value));
    }
    /// <summary>
    /// The band of the value chooses the rotation, and the band start is subtracted to get the
    /// index. For example, 130 falls in 128..191 and gives index 2 with rotation 0.
    /// </summary>
    public void parseIndex(int value)
    {
        int rot = 0;
        int realIndex = 0;
        if (value < 64)
        {
            realIndex = value;
            rot = 180;
        }
        else if (value < 128)
        {
            realIndex = value - 64;
            rot = 90;
            rot = 270;
        }
        else if (value < 192)
        {
            realIndex = value - 128;
            rot = 0;
        }
        else
        {
            realIndex = value - 192;
            rot = 270;
            rot = 90;
        }

        SetValue(realIndex, rot);
    }

    void CreateObstacles()
    {
        Obstacles = new List<GameObject>();
        // The tile covers cells col*4 to col*4+3 and row*4 to row*4+3.
        ObstacleData? obContent; int cellX = col * 4;
        for (; cellX < col * 4 + 4; cellX++)
        {
            for (int cellY = row * 4; cellY < row * 4 + 4; cellY++)
            {
                obContent = GameConfig.GetObstacleData(cellX, cellY);

                if (obContent.HasValue == true)
                {
                    GameObject new_Obs;

                    string name = "OBS_" + obContent.Value.index;
                    // A destroyed obstacle is spawned as generic debris instead of its named
                    // prefab.
                    if (obContent.Value.destroyed == true)
                    {
                        new_Obs = Instantiate(GameConfig.GetDebris());
                    }
                    else
                    {
                        new_Obs = Instantiate(GameConfig.GetObstacle(name));
                    }
                    // Offsets run from -2 to +1 and are multiplied by 10 units. For example, cellX
                    // = col*4 lands 20 units left of the tile's x.
                    int offsetX = cellX - (col * 4) - 2;
                    int offsetY = cellY - (row * 4) - 2;
                    new_Obs.SetActive(true);
                    new_Obs.isStatic = true;

                    new_Obs.transform.parent = ElretroEngine.i.ObstacleContainer.transform;

                    Vector3 pos = new Vector3(transform.position.x + (offsetX * 10),
                                                   0,
                                                   transform.position.z + (offsetY * 10)
                                                   );

                    new_Obs.transform.localPosition = pos;
                    new_Obs.transform.GetComponent<ObstacleScript>().ParseData(obContent.Value);
                    Obstacles.Add(new_Obs);
                }
            }
        }
    }

    public void SetValue(int index, int rot)
    {
        tileIndex = index;
        tileRotation = rot;

        // The mesh is one of two variants chosen at random. Any previous mesh is destroyed first,
        // so calling SetValue again replaces it.
        int tileRand = UnityEngine.Random.Range(0, 2);
        if (voxelTile != null) Destroy(voxelTile);
        voxelTile = Instantiate(GameConfig.GetVoxelTile(tileRand));
        
        voxelTile.transform.parent = transform;
        voxelTile.transform.localPosition = new Vector3(0, 17.5f, 0);
    }
}
