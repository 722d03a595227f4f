/*
 * Places one ground tile at grid cell (col,row). SetPos stores the cell and reads its graphic code
 * from GameConfig. parseIndex turns that code into a material index and Y rotation. After a delay,
 * SetPos spawns the obstacles in the tile's 4x4 block of obstacle cells. UpdatePos shifts the cell
 * and redraws without spawning obstacles, and Remove destroys what was spawned.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteTileScript : MonoBehaviour {

	public int tileIndexX;
	public int tileIndexY;

	//owner
	public int col;
	public int row;

	/// <summary>
	/// Nullable struct; UpdateTile reads Value, which throws InvalidOperationException when no
	/// value is held.
	/// </summary>
	public ObstacleData? obsData;

	private MeshRenderer tileRenderer;

	public int tileIndex;
	public int tileRotation;

	private List<GameObject> Obstacles = new List<GameObject>();

	void Awake () {
		tileRenderer = this.transform.GetComponent<MeshRenderer>();
	}
	
	// Use this for initialization
	void Start () {
	}

	public void Remove () {
		for (int i=0;i<Obstacles.Count;i++) {
			// The list itself is kept; CreateObstacles replaces it on the next spawn.
			Destroy(Obstacles[i]);
		}
	}

	public void SetPos(int x,int y, int count){
		col = x;
		row = y;
		this.tileRenderer.enabled = true; 

		parseIndex (GameConfig.GetGraphicTileIndex(col,row));

		// Delay grows with count, e.g. count 10 spawns after 0.5 s, spreading obstacle creation
		// over time.
		Invoke ("CreateObstacles", count * 0.05f);
	}

	public void UpdatePos(int deltaX,int deltaY){
		col += deltaX;
		row += deltaY;
		parseIndex (GameConfig.GetGraphicTileIndex(col,row));
	}
	
	public void parseIndex (string value) {
		parseIndex (int.Parse (value));
	}

	/// <summary>
	/// The code is split into 64-wide bands: the offset within a band is the tile index and the
	/// band picks the rotation, ending as 180, 270, 0 and 90 for the four bands; e.g. 130 gives
	/// index 2 with rotation 0.
	/// </summary>
	public void parseIndex (int value) {
		int index = 0;
		int rot = 0;
		
		if (value < 64) {
			index = value;
			rot = 180;
		}
		else if (value <128) {
			index = value - 64;
			rot = 90;
			rot = 270;
		}else if (value <192) {
			index = value - 128;
			rot = 0;
		}else{
			index = value - 192;
			rot = 270;
			rot = 90;
		}
		
		SetValue (index, rot);
	}

	void CreateObstacles () {
		Obstacles = new List<GameObject> ();
		ObstacleData? data;

		// Each tile owns four obstacle cells per axis; col 2 covers obstacle columns 8 to 11.
		for (int i=col * 4;i<col * 4 + 4;i++) {
			for (int j=row * 4;j<row * 4 + 4;j++) {
				data = GameConfig.GetObstacleData(i,j); 
				if (data != null) {
					GameObject ga;
					string prefabString;

					prefabString = "OBS_"+data.Value.index;
					// Obstacles marked destroyed are spawned as debris instead of their own
					// prefab.
					if(data.Value.destroyed == true){
						ga = Instantiate(GameConfig.GetDebris());
					}else{
						ga = Instantiate(GameConfig.GetObstacle(prefabString));
					}
					// Offsets run from -2 to 1, so at 10 units per cell obstacles sit at -20, -10,
					// 0 and 10 from the tile's position on each axis.
					int x = i - (col*4) - 2;
					int y = j - (row*4) - 2;
					ga.SetActive (true);
					ga.isStatic = true;
					ga.transform.parent = ElretroEngine.i.ObstacleContainer.transform;
					Vector3 pos = new Vector3(this.transform.position.x + x*10f,0f,this.transform.position.z + y*10);
					ga.transform.localPosition = pos;
					ga.transform.GetComponent<ObstacleScript>().ParseData(data.Value);
					Obstacles.Add(ga); 
				}	
			}
		}


		return;
	}

	/// <summary>
	/// Builds a two-triangle mesh with upward normals and UVs spanning 0 to 1, assigns it to the
	/// MeshFilter, then applies the same scale and rotation as SetValue.
	/// </summary>
	void HandleUV(int index,int rot){

		tileIndex = index;
		tileRotation = rot;
		
		Vector3[] verts = new Vector3[4];
		int[] tris = new int[6];
	
		Vector3[] binormals = new Vector3[4];
		Vector2[] nUV = new Vector2[4];
		
		// build triangles
		tris [0] = 0;
		tris [1] = 3;
		tris [2] = 2;	
		tris [3] = 0;
		tris [4] = 1;
		tris [5] = 3;
		
		binormals[0] = Vector3.up;
		binormals[1] = Vector3.up;
		binormals[2] = Vector3.up;
		binormals[3] = Vector3.up;
		
		float _width = 1;
		float _height = 1;
		
		float Multiplier = 0.125f;

		nUV[0] = new Vector2 (0, 1);
		nUV[1] = new Vector2 (1, 1);
		nUV[2] = new Vector2 (0, 0);
		nUV[3] = new Vector2 (1, 0);


		Debug.Log ("HandleUV "+ Multiplier);
		
		Mesh m = new Mesh();
		m.vertices = verts;
		m.triangles = tris;
		m.normals = binormals;
		m.uv = nUV;

		// Get references and set our variable values
		MeshFilter filter = GetComponent<MeshFilter>();
		tileRenderer = this.transform.GetComponent<MeshRenderer>();

		MeshCollider collider = GetComponent<MeshCollider>();

		// assign our generated mesh to the mesh filter object
		filter.mesh = m; 

		this.transform.localScale = new Vector3(4.05f, 1.0f, 4.05f);
		//set rotation backto normal
		this.transform.localRotation = Quaternion.Euler(new Vector3(0,rot,0));
	}

	/// <summary>
	/// Replaces the renderer's materials with the single GameConfig material for this index and
	/// reapplies scale and rotation, so repeated calls leave the same state.
	/// </summary>
	public void SetValue(int index, int rot){
		
		tileIndex = index;
		tileRotation = rot;

		tileRenderer = this.transform.GetComponent<MeshRenderer>();

		Material[] mats = new Material[] {GameConfig.GetTileMaterial (tileIndex)
			};
		
		tileRenderer.materials = mats; 			
		this.transform.localScale = new Vector3(4.05f, 1.0f, 4.05f); 
		this.transform.localRotation = Quaternion.Euler(new Vector3(0,rot,0));;
	}

	/// <summary>
	/// Re-applies the tile so the material set of the current GameConfig.TileOffset shows.
	/// </summary>
	public void UpdateTileOffset () {
		SetValue (tileIndex, tileRotation);
	}

	public void UpdateTile () {
		Material[] mats = tileRenderer.materials;
		// Only the first material slot changes; it is indexed by the obstacle data's index rather
		// than tileIndex.
		mats [0] = GameConfig.GetTileMaterial(obsData.Value.index);
		tileRenderer.materials = mats;
	}
}
