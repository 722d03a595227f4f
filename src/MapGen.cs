/*
 * Runs one game scene from start to finish. Awake finds the UI and scene objects and hides most of
 * them, and OnEnable wires the button handlers. Start begins a timed chain of steps: StartInit,
 * Reset, LoadConfig, Launch, GenerateAllTiles, RenderObstacles and SetTarget, which reveals the
 * Play button once the character, tiles and obstacles exist. During play, Update reads touches,
 * spawns enemies on idle and spawn timers, and moves a window of pooled sprite tiles whenever the
 * player crosses into a new cell. Tiles are tracked in GraphicListTable under "x_z" keys. Replay
 * destroys tiles and obstacles and calls Reset again, which restarts the chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapGen : MonoBehaviour
{
	/// <summary>
	/// Swipe maps each value to a player direction string. NULL maps to the empty string, which
	/// clears the direction.
	/// </summary>
	public enum SwipeDirection
	{
		Up,
		Down,
		Right,
		Left,
		NULL}

	;

	GameObject Player;
	GameObject tileObject;
	GameObject graphicTileObject;
	GameObject voxelTileObject;
	PlayerScript playerScript;

	/// <summary>
	/// The blue missile prefab
	/// </summary>
	GameObject Missile;
	
	/// <summary>
	/// The list of Active tiles
	/// </summary>
	List<Transform> TileList;

	/// <summary>
	/// The list of Graphic tiles
	/// </summary>
	Hashtable GraphicListTable;

	/// <summary>
	/// The ready tile.
	/// </summary>
	bool ReadyTile;
		
	/// <summary>
	/// When downward Swipe happens, report it to character's controller function.
	/// </summary>
	bool swiping;
	bool eventSent;
	Vector2 lastPosition;
	
	/// <summary>
	/// Template that LaunchMissile clones for each missile it launches.
	/// </summary>
	GameObject missileOrigin;
	
	/// <summary>
	/// The count which represents the number of missiles provided in application
	/// </summary>
	private int missileCount;
	
	/// <summary>
	/// The button play
	/// </summary>
	GameObject btnPlay;

	/// <summary>
	/// The title panel
	/// </summary>
	GameObject title;

	/// <summary>
	/// The main screen panel
	/// </summary>
	GameObject MainScreen;

	/// <summary>
	/// The game user interface
	/// </summary>
	GameObject GameUI;

	/// <summary>
	/// The result screen
	/// </summary>
	GameObject ResultScreen;
	
	/// <summary>
	/// The game camera
	/// </summary>
	Camera camera;
	/// <summary>
	/// Awake finds this as "SubCamera" and disables it. HandleAfterGameSelection and
	/// CharacterSelect disable it again when the scene is restored.
	/// </summary>
	public Camera CameraSub;

	
	/// <summary>
	/// Size in cells of the tile window around the player. With 8, InTileRange accepts cells from
	/// base-4 to base+6 on each axis, so the window is 11 by 11, or 121 tiles.
	/// </summary>
	private int TILE_WIDTH = 8;
	private int TILE_HEIGHT = 8;
	private int TILE_GRAPHIC_W = 20;
	private int TILE_GRAPHIC_H = 20;
	private int characterBaseX;
	private int characterBaseZ;
	
	/// <summary>
	/// Orthographic sizes for the camera. OnPlayGame tweens from 40 out to 70, and ShowResult
	/// tweens from 70 back to 40.
	/// </summary>
	private float CameraDefaultSize = 40;
	private float CameraTargetSize = 70;

	/// <summary>
	/// Scratch vector shared by the tile and start-position code. GenerateAllTiles sets its y to 0,
	/// and later tile placement writes only x and z.
	/// </summary>
	Vector3 posVector = Vector3.zero;
	Vector2 centerPos = Vector2.zero;
	int thresold = 1;
	/// <summary>
	/// Static flag. OnPlayGame sets it and ShowResult clears it. It gates touch input, the enemy
	/// timers and the navigation callbacks.
	/// </summary>
	public static bool IsGameStarted = false;

	GameObject ObstacleContainer;

	int EnemyCount;

	GameObject CharacterSelectContainer;

	GameObject CharacterSelectCover;

	GameObject SimpleLoading;

	GameObject UIRoot;

	GameObject PauseScreen;
	GameObject btnReplay;
	GameObject btnPause;
	GameObject btnResume;
	int TotalEnemy;
	private float TileUpdateFrequency = 0;

	GameObject btnGuideL;
	GameObject btnGuideR;
	GameObject GuideContainer;
	GameObject captureTitle;
	GameObject InfamyContainer;

	public int resWidth = 1024;
	public int resHeight = 640;
	
	private bool takeHiResShot = false;

	/// <summary>
	/// When true, Reset makes the camera 5 units smaller and LoadCharacter skips the delayed dance.
	/// </summary>
	private bool IsCapture = false;

	//==================================================================================================================
	// SetUp 
	//==================================================================================================================
	void Awake()
	{
		// Registers this component with the engine singleton first, so later engine calls in this
		// scene can reach it.
		ElretroEngine.i.MapGen = this;
		btnGuideL = GameObject.Find ("GuideTurnLeft");
		btnGuideR = GameObject.Find ("GuideTurnRight");
		GuideContainer = GameObject.Find ("GuideContainer");
		InfamyContainer = GameObject.Find ("InfamyContainer");

		btnPause = GameObject.Find ("btnPause");
		btnResume = GameObject.Find ("btnResume");
		SimpleLoading = GameObject.Find ("LoadingContainer");
			
		CharacterSelectContainer = GameObject.Find( "CharacterSelectContainer" );

		// The character-select UI may be absent. CharacterSelect and ShowCharacterInventory check
		// this field to choose their path.
		if ( CharacterSelectContainer != null )
		{
			CharacterSelectContainer.SetActive(false);
		}

		CameraSub = GameObject.Find( "SubCamera" ).GetComponent<Camera>();
		CameraSub.enabled = false;

		CharacterSelectCover = GameObject.Find( "CharacterSelectCover" );

		if ( CharacterSelectCover != null )
		{
			CharacterSelectCover.SetActive(false);
		}

		UIRoot = GameObject.Find ("UI Root");

		Player = GameObject.Find("Player");
		ElretroEngine.i.ObstacleContainer = GameObject.Find ("ObstacleContainer");
		ElretroEngine.i.TileContainer = GameObject.Find ("TileContainer");
		ElretroEngine.i.RegisterExplodeGuide(GameObject.Find ("DestructGuide"));
		ElretroEngine.i.RegisterItemIndi(GameObject.Find ("ItemIndi"));

		btnPlay = GameObject.Find ("btnPlay");
		// Play stays hidden until SetTarget, the last step of the load chain. The player cannot
		// start before tiles and obstacles are placed.
		btnPlay.SetActive (false);
		title = GameObject.Find ("gameTitle");		
		GameUI = GameObject.Find ("GameUI");
		GameUI.SetActive (false);

		MainScreen = GameObject.Find ("MainScreen");

		// Each panel is found first and deactivated afterwards, because GameObject.Find only
		// returns active objects. btnReplay is looked up under ResultScreen while that panel is
		// still active.
		ResultScreen = GameObject.Find("ResultContainer");
		btnReplay = ResultScreen.transform.Find ("btnReplay").gameObject;
		ResultScreen.SetActive (false);

		PauseScreen = GameObject.Find ("PauseScreen");
		PauseScreen.SetActive (false);
	}

	void OnEnable()
	{
		// OnEnable runs after Awake, so the button fields are already set. OnDisable removes these
		// handlers, so re-enabling the object does not subscribe them twice.
		UIEventListener.Get (btnPlay).onClick += OnPlayGame;
		UIEventListener.Get (btnReplay).onClick += OnReplay;
		UIEventListener.Get (btnPause).onClick += OnPause;
		UIEventListener.Get (btnResume).onClick += OnResume;
	}

	/// <summary>
	/// Each button is null-checked because it may already be destroyed when the component is
	/// disabled during teardown.
	/// </summary>
	void RemoveListeners()
	{
		if (btnPlay != null)
		{
			UIEventListener.Get (btnPlay).onClick -= OnPlayGame;
		}
		if (btnReplay != null)
		{
			UIEventListener.Get (btnReplay).onClick -= OnReplay;
		}
		if (btnPause != null)
		{
			UIEventListener.Get (btnPause).onClick -= OnPause;
		}
		if (btnResume != null)
		{
			UIEventListener.Get (btnResume).onClick -= OnResume;
		}
	}
	
	void OnDisable()
	{	
		RemoveListeners ();
	}

	/// <summary>
	/// In Swipe navigation mode, leaving a button clears the player's direction through
	/// Swipe(NULL).
	/// </summary>
	void OnNavigateOut( GameObject btn )
	{
		if ( ElretroEngine.i.navigationMode == NavigationMode.Swipe )
			Swipe (SwipeDirection.NULL);
	}

	void OnNavigateOver( GameObject btn )
	{		
		if (!IsGameStarted)
			return;
	}

	/// <summary>
	/// Only a release (flag false) does anything. In Swipe mode it clears the direction, and a
	/// press is ignored.
	/// </summary>
	void OnNavigate( GameObject btn, bool flag )
	{
		if (!IsGameStarted)
			return;

		if (flag == true)
		{
		}
		else
		{
			if ( ElretroEngine.i.navigationMode == NavigationMode.Swipe )
				Swipe (SwipeDirection.NULL);
		}
	}

	/// <summary>
	/// Starts a round. It activates the player and the speed meter, swaps the menu for the game UI,
	/// and tweens the camera from 40 to 70 over 1.5 s with an overshooting ease. It then restarts
	/// the guide fade and buttons, and schedules StartMovingCharacter one second later.
	/// </summary>
	private void OnPlayGame( GameObject btn )
	{	
		ElretroAnalytics.i.SendCustom (ElretroAnalytics.ELRETRO_PLAY_GAME);

		ElretroEngine.i.playerScript.IsActive = true;
		ElretroEngine.i.playerScript.StartMoving ();
		ElretroEngine.i.speedMeterScript.Reset ();
		ElretroEngine.i.speedMeterScript.SetVisible (true);

		ElretroEngine.i.soundPlayer.StopBgm ();
		ElretroEngine.i.soundPlayer.PlaySfx ("play_click_sfx");
		MainScreen.transform.GetComponent<MainScreenScript> ().Hide ();
		LeanTween.value (gameObject, CameraDefaultSize, CameraTargetSize, 1.5f).setOnUpdate (setCameraDistance).tweenType = LeanTweenType.easeOutBack;
		IsGameStarted = true;
		GameUI.SetActive (true);

		btnPause.SetActive (true);
		InfamyContainer.transform.GetComponent<InfamyScript> ().ShowTitle (false);

		GuideContainer.SetActive(true);
		GuideContainer.transform.GetComponent<TweenAlpha> ().ResetToBeginning ();
		GuideContainer.transform.GetComponent<TweenAlpha> ().PlayForward ();

		btnGuideL.transform.GetComponent<GuideBtnScript> ().Reset ();
		btnGuideR.transform.GetComponent<GuideBtnScript> ().Reset ();

		// delay for character launch slide show
		Invoke("StartMovingCharacter", 1.0f);
	}

	/// <summary>
	/// Resets the window to 8 by 8 and re-renders tiles around the player's current position.
	/// </summary>
	void StartMovingCharacter()
	{
		ElretroEngine.i.soundPlayer.PlayEarly ();

		TILE_WIDTH = TILE_HEIGHT = 8;
		RenderTilesOnCharacter ();
	}

	/// <summary>
	/// Sets the size of the camera.
	/// </summary>
	/// <param name="value">Value.</param>
	void setCameraDistance( float value )
	{
		// Called by LeanTween on every step. The camera field is set in Reset, so tweens must
		// start only after Reset has run.
		camera.orthographicSize = value;
	}

	/// <summary>
	/// Handles pressing anim of button
	/// </summary>
	private void OnPressBtn( GameObject btn, bool flag )
	{
		if (flag == true)
		{
			btnPlay.transform.GetComponent<UISprite> ().spriteName = "btn_play_pressed";
		}
		else
		{
			btnPlay.transform.GetComponent<UISprite> ().spriteName = "btn_play_press";
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Destroys the splash UI left from the previous scene, if it is present.
		GameObject splashUI = GameObject.Find ("UI Root(Splash)");

		if (splashUI != null)
			Destroy (splashUI);

		// generate the map after 1 sec. Time for cache load
		Invoke ("StartInit", 1);
	}

	/// <summary>
	/// Registers Camera.main with the engine, caps the frame rate at 60, caches assets, then runs
	/// Reset to begin loading.
	/// </summary>
	void StartInit()
	{		
		ElretroEngine.i.MainCamera = Camera.main;
		Application.targetFrameRate = 60;
		GameConfig.CacheAssetCacher ();
		Reset ();
	}

	/// <summary>
	/// Invoked one second after Launch. It hides the loading overlay and resets the main screen.
	/// </summary>
	void AfterLoaded()
	{
		SimpleLoading.transform.GetComponent<SimpleLoadingScript> ().Hide ();
		MainScreen.transform.GetComponent<MainScreenScript> ().Reset ();
		GameUI.SetActive (false);
	}

	/// <summary>
	/// Polls once per frame until config and map are both ready. Reset clears isMapGenerated before
	/// GenerateWorld, so an earlier round's flag cannot end the wait.
	/// </summary>
	IEnumerator LoadConfig()
	{
		do
		{
			yield return null;
		}
		while (GameConfig.isLoaded == false || GameConfig.isMapGenerated == false);
		Launch ();
		Invoke("AfterLoaded", 1f);
	}
	
	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// Rebuilds the round in order: cacher, a fresh tile table, engine, config, then world
		// generation. After that it resets the camera and starts the wait for loading. Before any
		// of this, ReadyTile is set false to pause tile tracking in Update.
		PregameCacher.i.Start ();
		GraphicListTable = new Hashtable ();
		ElretroEngine.i.Reset ();
		GameConfig.Init ();
		GameConfig.isMapGenerated = false;

		GameConfig.GenerateWorld ();

		btnPlay.transform.GetComponent<UISprite>().spriteName = "btn_play";
		camera = Camera.main;
		camera.orthographicSize = CameraDefaultSize;

		if ( IsCapture )
			camera.orthographicSize = CameraDefaultSize - 5;

		StartCoroutine ("LoadConfig");

		ElretroEngine.i.SetParticleCollideY(true);
		// Keeps Update from moving the tile window until GenerateAllTiles has placed the player
		// and the first tiles.
		ReadyTile = false;
	}

	/// <summary>
	/// Launch main action of this game
	/// </summary>
	private void Launch()
	{
		// The character is loaded first, because GenerateAllTiles moves Player and renders tiles
		// around it.
		LoadCharacter();
		TileList = new List<Transform>();
		// delay for pre-cache
		Invoke("GenerateAllTiles", 1f);
	}

	/// <summary>
	/// Analyzes the touch.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	private void AnalyzeTouch( float x, float y )
	{
		if (!IsGameStarted)
			return;

		// A time scale of 0 means paused. OnPause tweens it down to 0.
		if ( Time.timeScale == 0 )
			return;

		// Refrain from touching pause button
		if (y > 0.8f && x > 0.9f)
			return;

		if ( ElretroEngine.i.navigationMode == NavigationMode.LeftRight )
		{
			// Left Right mode
			if (x < 0.5f)
			{
				playerScript.TurnDir(PlayerScript.DIR_LEFT);
				btnGuideL.transform.GetComponent<GuideBtnScript> ().Hit ();
			}
			else
			{
				playerScript.TurnDir(PlayerScript.DIR_RIGHT);
				btnGuideR.transform.GetComponent<GuideBtnScript> ().Hit ();
			}
		}
		else if ( ElretroEngine.i.navigationMode == NavigationMode.Wide )
		{
			if (x <= 0.5f)
			{
				if (y < 0.5f)
				{
					playerScript.ChangeDir (PlayerScript.DIR_LEFT);
				}
				else
				{
					playerScript.ChangeDir (PlayerScript.DIR_UP);
				}
			}
			else
			{
				if (y < 0.5f)
				{
					playerScript.ChangeDir (PlayerScript.DIR_DOWN);
				}
				else
				{
					playerScript.ChangeDir (PlayerScript.DIR_RIGHT);
				}
			}
		}
	}

	/// <summary>
	/// Handles only touches in the Began phase, so each finger is read once per press. Positions
	/// are divided by the screen size; for example, (540, 1600) on a 1080×1920 screen gives (0.5,
	/// 0.833).
	/// </summary>
	private void GetNavigation()
	{
		if (!IsGameStarted)
			return;

		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				float posX = touch.position.x / Screen.width;
				float posY = touch.position.y / Screen.height;
				
				AnalyzeTouch (posX, posY);
			}
		}
	}

	void Update ()
	{
		// Escape is checked before the scene and play guards, so the exit dialog is available
		// outside a round too.
		if (Input.GetKeyDown("escape"))
		{
			AskTerminate ();
		}

		if (ElretroEngine.i.CurrentSceneMode != SceneMode.Game )
			return;

		if (!ElretroEngine.i.IsPlaying)
			return;

		if (Player == null)
			return;
		
		if ( ElretroEngine.i.navigationMode == NavigationMode.LeftRight || ElretroEngine.i.navigationMode == NavigationMode.Wide )
		{
			GetNavigation ();	
		}

		
		if ( IsGameStarted )
		{			
			// When the idle timer passes 5 s, it returns to 0 and ForceEnemy spawns an idle enemy
			// ahead of the player. This repeats about every 5 s of play unless something else
			// resets the timer.
			ElretroEngine.i.IdleTime += Time.deltaTime;

			// Make Fail Situations			
			ElretroEngine.i.LastEnemySpawnTime += Time.deltaTime;
			if (ElretroEngine.i.IdleTime > 5f)
			{
				ElretroEngine.i.IdleTime = 0;				
				ForceEnemy ();
			}
		
			ElretroEngine.i.StageElapsed += Time.deltaTime;
			// Once more than 8 s pass since the last recorded spawn, ForceEnemyRandom spawns a
			// forced enemy.
			if ( ElretroEngine.i.LastEnemySpawnTime > 8f )
			{
				ForceEnemyRandom();
			}
		}

		// The window is moved only when the rounded cell changes. With a tile size of 10, x = 14
		// rounds to cell 1 and x = 16 rounds to cell 2. This uses the same rounding as
		// RenderSpriteTilesOnCharacter.
		if ( ReadyTile )
			if(characterBaseX != Mathf.RoundToInt(Player.transform.position.x / GameConfig.TileSize) || characterBaseZ != Mathf.RoundToInt(Player.transform.position.z / GameConfig.TileSize))
				RenderSpriteTilesOnCharacter();
	}

	void LateUpdate () 
	{

	}

	/// <summary>
	/// Picks a point 300 units from the player, on the axis set by the player's current direction
	/// string. For example, DOWN adds 300 to z. An unmatched direction leaves the point on the
	/// player. The enemy is spawned through SpawnEnemyForce.
	/// </summary>
	void ForceEnemyRandom()
	{
		Vector3 pos = Player.transform.position;

		string dir = ElretroEngine.i.playerScript.chaDirection;
		if ( dir == PlayerScript.DIR_DOWN )
			pos = pos + Vector3.forward * 300f;
		else if ( dir == PlayerScript.DIR_UP )
			pos = pos + Vector3.back * 300f;
		else if ( dir == PlayerScript.DIR_LEFT )
			pos = pos + Vector3.right * 300f;
		else if ( dir == PlayerScript.DIR_RIGHT )
			pos = pos + Vector3.left * 300f;

		ElretroEngine.i.SpawnEnemyForce (pos);
	}

	/// <summary>
	/// Uses the same 300-unit offset as ForceEnemyRandom, but spawns the named enemy in idle state.
	/// </summary>
	void ForceEnemy(string enemyName)
	{
		Vector3 pos = Player.transform.position;

		string dir = ElretroEngine.i.playerScript.chaDirection;
		if ( dir == PlayerScript.DIR_DOWN )
			pos = pos + Vector3.forward * 300f;
		else if ( dir == PlayerScript.DIR_UP )
			pos = pos + Vector3.back * 300f;
		else if ( dir == PlayerScript.DIR_LEFT )
			pos = pos + Vector3.right * 300f;
		else if ( dir == PlayerScript.DIR_RIGHT )
			pos = pos + Vector3.left * 300f;

		ElretroEngine.i.SpawnEnemyIdle (pos,  enemyName);
	}
	
	/// <summary>
	/// Forces to spawn an enemy
	/// </summary>
	void ForceEnemy()
	{
		Vector3 pos = Player.transform.position;
		
		string dir = ElretroEngine.i.playerScript.chaDirection;
		if ( dir == PlayerScript.DIR_DOWN )
			pos = pos + Vector3.forward * 300f;
		else if ( dir == PlayerScript.DIR_UP )
			pos = pos + Vector3.back * 300f;
		else if ( dir == PlayerScript.DIR_LEFT )
			pos = pos + Vector3.right * 300f;
		else if ( dir == PlayerScript.DIR_RIGHT )
			pos = pos + Vector3.left * 300f;

		ElretroEngine.i.SpawnEnemyIdle (pos);
	}

	/// <summary>
	/// Swipe navigation for testing purposes
	/// </summary>
	/// <param name="direction">Direction.</param>
	void Swipe(SwipeDirection direction )
	{
		if ( direction == SwipeDirection.Down )
		{
			playerScript.ChangeDir(PlayerScript.DIR_DOWN);
		}
		else if ( direction == SwipeDirection.Up )
		{
			playerScript.ChangeDir(PlayerScript.DIR_UP);
		}
		else if ( direction == SwipeDirection.Left )
		{
			playerScript.ChangeDir(PlayerScript.DIR_LEFT);
		}
		else if ( direction == SwipeDirection.Right )
		{
			playerScript.ChangeDir(PlayerScript.DIR_RIGHT);
		}
		else if ( direction == SwipeDirection.NULL )
		{
			playerScript.ChangeDir(string.Empty);
		}
	}

	/// <summary>
	/// Keeps at most 20 missiles alive at once. MissileExploded decrements the count. Each launched
	/// missile starts at (20, 10, 0) and targets the player. The method reschedules itself every
	/// second whether or not it launched one.
	/// </summary>
	void LaunchMissile ()
	{
		if (missileCount < 20)
		{
			GameObject m = GameObject.Instantiate (missileOrigin);
			Vector3 newPos = new Vector3 (20, 10, 0);
			
			m.transform.position = newPos;
			m.transform.GetComponent<MissleScript> ().SetTarget (Player.transform);
			m.SetActive (true);
			missileCount ++;
		}
		Invoke ("LaunchMissile", 1);
	}

	/// <summary>
	/// Final step of the load chain: reveals the Play button.
	/// </summary>
	void SetTarget()
	{		
		btnPlay.SetActive(true);
	}

	/// <summary>
	/// Gets a map tile
	/// </summary>
	/// <returns>The map tile.</returns>
	private GameObject GetSpriteTile ()
	{
		// The QuadTile prefab is loaded once and cached on ElretroEngine. Later calls only clone it.
		if ( ElretroEngine.i.BaseSpriteTile == null )
			ElretroEngine.i.BaseSpriteTile = Resources.Load("QuadTile") as GameObject;
		return Instantiate(ElretroEngine.i.BaseSpriteTile);
	}

	private GameObject GetGraphicTile ()
	{
		return Instantiate(graphicTileObject);
	}

	private GameObject GetVoxelTile ()
	{
		return Instantiate(voxelTileObject);
	}

	/// <summary>
	/// Marks the clone and its children static.
	/// </summary>
	private GameObject GetMapTile(int index)
	{	
		GameObject go = Instantiate(tileObject);

		go.isStatic = true;
		ElretroUtil.ObsStaticRecursive (go);
		return go;
	}

	/// <summary>
	/// Invoked one second after Launch. It plays the player's dance, then builds the first tile
	/// window.
	/// </summary>
	private void GenerateAllTiles()
	{
		// initial explore
		ElretroEngine.i.playerScript.Dance ();
		GenerateAllTiles( TILE_WIDTH, TILE_HEIGHT);		
	}

	private void RenderTilesOnCharacter()
	{
		RenderSpriteTilesOnCharacter ();
	}

	/// <summary>
	/// Moves the sprite tile window in three passes. The first releases tiles outside the window.
	/// The second fills empty in-window cells, reusing released tiles in first-in, first-out order
	/// before creating new ones. The third destroys released tiles that were not reused. mapIndex
	/// numbers only the tiles placed during this call, starting at 1. It finishes by spawning an
	/// enemy near the player.
	/// </summary>
	private void RenderSpriteTilesOnCharacter()
	{		
		// Rounds to the nearest cell. Update compares positions with this same rounding.
		characterBaseX = Mathf.RoundToInt(Player.transform.position.x / GameConfig.TileSize);
		characterBaseZ = Mathf.RoundToInt(Player.transform.position.z / GameConfig.TileSize);
		string key = string.Empty;		

		List<GameObject> garbageStack = new List<GameObject>();

		Vector3 enemyPlace = Vector3.zero;

		// First clean up obsolete sprite tiles
		for (int i = characterBaseZ - TILE_HEIGHT / 2 - 2; i < characterBaseZ + TILE_HEIGHT / 2 + 5; i++ )
		{
			for (int j = characterBaseX - TILE_WIDTH / 2 - 2; j < characterBaseX + TILE_WIDTH / 2 + 5; j++)
			{
				bool inRange = InTileRange(j, i, characterBaseX, characterBaseZ, TILE_WIDTH, TILE_HEIGHT);
				if(!inRange)
				{
					// Cell key "column_row". For example, column -3, row 12 gives "-3_12".
					key = j + "_" + i;
					if ( GraphicListTable[key] != null )
					{
						GameObject tile = (GameObject)GraphicListTable[key];
						tile.transform.GetComponent<SpriteTileScript> ().Remove();
						garbageStack.Add(tile);

						// The entry is set to null rather than removed. A Hashtable lookup of a
						// missing key also returns null, so both read as an empty cell.
						GraphicListTable[key] = null;
					}
				}
			}
		}
		
		int mapIndex = 1;
		for (int i = characterBaseZ - TILE_HEIGHT / 2 - 2; i < characterBaseZ + TILE_HEIGHT / 2 + 5; i++ )
		{
			for (int j = characterBaseX - TILE_WIDTH / 2 - 2; j < characterBaseX + TILE_WIDTH / 2 + 5; j++)
			{
				bool inRange = InTileRange(j, i, characterBaseX, characterBaseZ, TILE_WIDTH, TILE_HEIGHT);
				if(inRange)
				{
					key = j + "_" + i;
					if ( GraphicListTable[key] == null )
					{
						if (garbageStack.Count == 0)
						{
							GameObject tile = GetSpriteTile();
							tile.isStatic = true;
							tile.SetActive (true);
							tile.transform.parent = ElretroEngine.i.TileContainer.transform;																									
							
							// The small 0.01 offset is part of every sprite tile's position.
							// Recycled tiles get the same offset below.
							posVector.x = j * GameConfig.TileSize + 0.01f;
							posVector.z = i * GameConfig.TileSize + 0.01f;						
							tile.transform.position = posVector;
							GraphicListTable[key] = tile;
							
							tile.transform.GetComponent<SpriteTileScript> ().SetPos (j, i, mapIndex);
							mapIndex ++;
							
							if (ElretroUtil.IsRoadTile(tile.transform.GetComponent<SpriteTileScript> ().tileIndex))
							{
								enemyPlace = tile.transform.position;
							}
						}
						else
						{
							GameObject tile = garbageStack[0];
							
							posVector.x = j * GameConfig.TileSize + 0.01f;
							posVector.z = i * GameConfig.TileSize + 0.01f;
							tile.transform.position = posVector;
							
							GraphicListTable[key] = tile;
							tile.transform.parent = ElretroEngine.i.TileContainer.transform;
							tile.transform.GetComponent<SpriteTileScript>().SetPos(j, i, mapIndex);													
							mapIndex ++;

							// Removes the reused tile from the front, so released tiles are handed
							// out in the order they were freed.
							garbageStack.RemoveAt(0);
							
							if (ElretroUtil.IsRoadTile(tile.transform.GetComponent<SpriteTileScript> ().tileIndex))
							{
								enemyPlace = tile.transform.position;
							}
						}
					}
				}
			}
		}
		
		//Trash remaining addtiional tiles
		for (int i = 0; i < garbageStack.Count; i++)
		{
			garbageStack[i].transform.GetComponent<SpriteTileScript>().Remove();
			Destroy(garbageStack[i] );
		}

		// The spawn point is taken from the player's transform with a -200 offset through
		// tunedTargetPos.
		enemyPlace = ElretroUtil.tunedTargetPos( Player.transform, -200f );

		SpawnEnemy (enemyPlace);
	}

	/// <summary>
	/// Spawns the enemy // given pos
	/// </summary>
	void SpawnEnemy(Vector3 pos)
	{
		if ( pos == Vector3.zero	)
			return;

		ElretroEngine.i.SpawnEnemy (pos);
	}

	/// <summary>
	/// Voxel version of the window move. It floors the cell instead of rounding, scans one fewer
	/// margin cell on the high side (up to base+7), and adds no 0.01 offset. With a 20% chance
	/// while EnemyCount is below 8, it records a released road tile's position as the spawn point.
	/// If no such tile is released, the point stays zero and SpawnEnemy does nothing.
	/// </summary>
	private void RenderVoxelTilesOnCharacter()
	{		
		characterBaseX = Mathf.FloorToInt(Player.transform.position.x / GameConfig.TileSize);
		characterBaseZ = Mathf.FloorToInt(Player.transform.position.z / GameConfig.TileSize);
		string key = string.Empty;
		
		// enemy divide
		bool isEnemyPlaced = false;
		
		if (EnemyCount < 8 && ElretroUtil.PercentFlag(0.2f))
		{
			isEnemyPlaced = true;
		}

		List<GameObject> garbageStack = new List<GameObject>();
		Vector3 enemyPlace = Vector3.zero;

		// First clean up obsolete voxel tiles
		for (int i = characterBaseZ - TILE_HEIGHT / 2 - 2; i < characterBaseZ + TILE_HEIGHT / 2 + 4; i++ )
		{
			for (int j = characterBaseX - TILE_WIDTH / 2 - 2; j < characterBaseX + TILE_WIDTH / 2 + 4; j++)
			{
				key = j + "_" + i;
				bool inRange = InTileRange(j, i, characterBaseX, characterBaseZ, TILE_WIDTH, TILE_HEIGHT);
				if(!inRange && GraphicListTable[key] != null )
				{
					((GameObject)GraphicListTable[key]).transform.GetComponent<VoxelTileScript>().Remove();
					GameObject tile = (GameObject)GraphicListTable[key];
					garbageStack.Add(tile);
					if ( isEnemyPlaced )
					{
						if (ElretroUtil.IsRoadTile(tile.transform.GetComponent<VoxelTileScript> ().tileIndex))
						{
							enemyPlace = tile.transform.position;
						}
					}
					
					GraphicListTable[key] = null;
				}
			}
		}
		
		int mapIndex = 1;
		for (int i = characterBaseZ - TILE_HEIGHT / 2 - 2; i < characterBaseZ + TILE_HEIGHT / 2 + 4; i++ )
		{
			for (int j = characterBaseX - TILE_WIDTH / 2 - 2; j < characterBaseX + TILE_WIDTH / 2 + 4; j++)
			{
				key = j + "_" + i;
				bool inRange = InTileRange(j, i, characterBaseX, characterBaseZ, TILE_WIDTH, TILE_HEIGHT);
				if(inRange && GraphicListTable[key] == null )
				{
					if (garbageStack.Count == 0)
					{
						GameObject tile = GetVoxelTile();						
						tile.isStatic = true;
						tile.SetActive (true);
						tile.transform.parent = ElretroEngine.i.TileContainer.transform;
						
						
						posVector.x = j * GameConfig.TileSize;
						posVector.z = i * GameConfig.TileSize;						
						tile.transform.position = posVector;
						
						GraphicListTable[key] = tile;
						
						tile.transform.GetComponent<VoxelTileScript> ().SetPos (j, i, mapIndex);
						mapIndex ++;
					}
					else
					{
						GameObject tile = garbageStack[0];
						
						posVector.x = j * GameConfig.TileSize;
						posVector.z = i * GameConfig.TileSize;
						tile.transform.position = posVector;
						
						GraphicListTable[key] = tile;
						tile.transform.parent = ElretroEngine.i.TileContainer.transform;
						tile.transform.GetComponent<VoxelTileScript>().SetPos(j, i, mapIndex);													
						mapIndex ++;
						garbageStack.RemoveAt(0);
					}
				}
			}
		}		
		
		//Trash remaining addtiional tiles
		for (int i = 0; i < garbageStack.Count; i++)
		{
			garbageStack[i].transform.GetComponent<VoxelTileScript>().Remove();
			Destroy(garbageStack[i] );
		}

		SpawnEnemy (enemyPlace);
	}

	/// <summary>
	/// Uses half-open bounds: from base - max/2 inclusive to base + max/2 + 3 exclusive. With base
	/// 10 and max 8, cells 6 through 16 pass. That is 4 behind the player and 6 ahead. Integer
	/// division means an odd max of 7 uses 3.
	/// </summary>
	private bool InTileRange(int x, int z, int baseX, int baseZ, int xMax, int zMax)
	{
		if ( x >= baseX - xMax / 2 && x < baseX + xMax / 2 + 3 &&
		    z >= baseZ - zMax / 2 && z < baseZ + zMax / 2 + 3 )
			return true;
		else
			return false;
		
	}

	/// <summary>
	/// Generates all tiles in query. Mainly used for initial generation.
	/// </summary>
	/// <param name="width">Width.</param>
	/// <param name="height">Height.</param>
	private void GenerateAllTiles( int width, int height )
	{
		// The tile window comes from TILE_WIDTH and TILE_HEIGHT; width and height are only logged
		// here.
		Debug.Log ("GenerateAllTiles : " + width + "/" + height);	

		// used to locate bottom left corner to align beginning position into the center
		posVector.x = 0;
		posVector.y = 0;
		posVector.z = 600;

		characterBaseX = Mathf.RoundToInt(posVector.x / GameConfig.TileSize);
		characterBaseZ = Mathf.RoundToInt(posVector.x / GameConfig.TileSize);
		// Puts the player at the fixed start (0, 0, 600) before the first render, so the window is
		// built around that point.
		Player.transform.position = posVector;
		RenderTilesOnCharacter ();		

		// Enables per-frame window tracking in Update, then schedules obstacles one second later.
		ReadyTile = true;
		CheckObstacleCache ();
	}	

	void CheckObstacleCache()
	{
		Invoke ("RenderObstacles", 1);
	}

	/// <summary>
	/// Schedules SetTarget first, then places every obstacle record. Records whose index is missing
	/// from the map data are logged and skipped. Used indices clone the instance reference. Unused
	/// single indices clone the resource link. Each obstacle is placed at column and row times the
	/// tile size, and turned about the y axis by its rotation in degrees.
	/// </summary>
	void RenderObstacles()
	{
		Invoke("SetTarget",0.1f);

		MapData mapData = GameConfig.GetMapData ();
		
		foreach (ObstacleData obsData in mapData.ObstacleList)
		{
			GameObject go = null;
			
			// errored obsolete
			if ( mapData.Has (obsData.index) == false )
			{
				Debug.LogError(string.Format("obsolete found {0} {1}", mapData.IsUsed(obsData.index), mapData.IsSingle(obsData.index)));
				continue;
			}
			
			if (mapData.IsUsed (obsData.index) == false)
			{
				// this is a sole instance
				if ( mapData.IsSingle( obsData.index ) )
				{
					// load the single
					go = Instantiate(mapData.GetResLink(obsData.index));
				}
			}
			else
			{
				go = Instantiate(mapData.GetInstRef(obsData.index));
			}			
			
			go.SetActive (true);
			go.transform.parent = ElretroEngine.i.ObstacleContainer.transform;
			Vector3 pos = new Vector3();
			pos.x = obsData.col * GameConfig.TileSize;
			pos.y = 0;
			pos.z = obsData.row * GameConfig.TileSize;
			go.transform.position = pos;
			
			if (obsData.rotation != 0)
				go.transform.Rotate( 0, obsData.rotation, 0);
		}
	}
	
	/// <summary>
	/// An empty direction is ignored. Any other direction re-renders the tile window around the
	/// player.
	/// </summary>
	public void ReportPos(Transform transform, string direction)
	{
		if ( direction == string.Empty )
			return;
			
		ChangePos(direction);
		RenderTilesOnCharacter ();	
		
	}

	private void ChangePos(string direction)
	{
	}

	/// <summary>
	/// Frees a slot so LaunchMissile can launch another missile.
	/// </summary>
	public void MissileExploded()
	{
		missileCount--;
	}
	
	/// <summary>
	/// Loads the character.
	/// </summary>
	public void LoadCharacter()
	{
		// when just initiated
		int data = ElretroUserData.i.CurrentCharacter;

		if ( data == -2 )
		{
			ElretroUserData.i.CurrentCharacter = 0;
			data = 0;
		}

		if ( data > 0 )
		{
			if ( ElretroUserData.i.HasCharacter( ElretroUserData.i.CurrentCharacter ) == false )
				data = 0;
		}

		// -1 asks for a random pick. The current player is always destroyed in this case and never
		// reused.
		if ( ElretroUserData.i.CurrentCharacter == -1  )
		{	
			// randomPick
			Destroy (Player);
			data = ElretroUserData.i.PickRandomCharacter();
		}
		//	if the proper character is equipped
		else if ( Player != null )
		{
			// If the current player already has the selected id, it is reset and reused instead of
			// reloaded, and the method returns early.
			if ( Player.transform.GetComponent<PlayerScript>().characterId == ElretroUserData.i.CurrentCharacter )
			{
				Player.transform.GetComponent<PlayerScript>().IsDead = false;
				Player.transform.GetComponent<PlayerScript>().Reset ();
				Player.transform.GetComponent<PlayerScript>().Dance ();
				// The tile offset always follows the loaded character's data. CharacterSelect then
				// broadcasts UpdateTileOffset so the existing tiles pick it up.
				GameConfig.TileOffset = Player.transform.GetComponent<PlayerScript>().data.tileOffset;
				return;
			}
			else
				Destroy(Player);
		}

		ElretroEngine.i.speedMeterScript.Reset ();
		// Prefab path built from the id; for example, 3 gives "characters/CHA_3".
		Player = Instantiate(Resources.Load("characters/CHA_" + data) as GameObject);
		Player.transform.parent = this.transform;				
		Player.transform.position = new Vector3(0,0,600);	
		Player.transform.localScale = Vector3.one;
		playerScript = Player.transform.GetComponent<PlayerScript>();
		playerScript.CameraFollow = true;
		playerScript.IsDead = false;
		playerScript.UpdateData();
		GameConfig.TileOffset = playerScript.data.tileOffset;
		ElretroEngine.i.RegisterPlayer (Player);

		// The dance is delayed 0.1 s and skipped in capture mode. IsPlaying is set so Update
		// starts processing.
		if ( IsCapture == false )
			Invoke ("DanceDance", 0.1f);
		ElretroEngine.i.IsPlaying = true;
	}

	/// <summary>
	/// Opens the selection UI and its cover, and passes the cover and the current character to the
	/// inventory script.
	/// </summary>
	public void ShowCharacterInventory()
	{
		if ( CharacterSelectContainer != null )
		{
			CharacterSelectCover.SetActive(true);
			CharacterSelectContainer.SetActive(true);

			CharacterSelectContainer.transform.GetComponent<CharacterInventoryNested>().Check();
			CharacterSelectContainer.transform.GetComponent<CharacterInventoryNested>().SetUI(CharacterSelectCover);
			CharacterSelectContainer.transform.GetComponent<CharacterInventoryNested>().SetCurrentCharacter(ElretroUserData.i.CurrentCharacter);
		}
	}

	/// <summary>
	/// Restores the main camera, tile and obstacle containers, and this object after selection,
	/// then turns the sub camera back off.
	/// </summary>
	public void HandleAfterGameSelection()
	{
		CharacterSelectCover.SetActive(false);
		ElretroEngine.i.MainCamera.gameObject.SetActive(true);
		ElretroEngine.i.TileContainer.SetActive(true);
		ElretroEngine.i.ObstacleContainer.SetActive(true);
		gameObject.SetActive(true);
		
		CameraSub.enabled = false;
	}

	/// <summary>
	/// -2 closes the UI without a change. Picking the already-selected id returns early, except -1,
	/// which always reloads with a new random pick. Otherwise it stores the id, reloads the
	/// character and refreshes tile offsets.
	/// </summary>
	public void CharacterSelect( int index )
	{
		if ( CharacterSelectContainer != null )
		{
			CharacterSelectCover.SetActive(false);
			CharacterSelectContainer.SetActive(false);
		}
		else
		{
			// Without a selection container, this restores the scene the same way
			// HandleAfterGameSelection does.
			CharacterSelectCover.SetActive(false);
			ElretroEngine.i.MainCamera.gameObject.SetActive(true);
			ElretroEngine.i.TileContainer.SetActive(true);
			ElretroEngine.i.ObstacleContainer.SetActive(true);
			gameObject.SetActive(true);
			
			CameraSub.enabled = false;
		}

		if ( index == -2 ) // NULL
			return;

		if ( index != -1 )
			if ( ElretroUserData.i.CurrentCharacter == index )
			return;

		ElretroUserData.i.CurrentCharacter = index;
		LoadCharacter();
		ElretroEngine.i.TileContainer.BroadcastMessage ("UpdateTileOffset");
	}

	void DanceDance ()
	{
		ElretroEngine.i.playerScript.Dance ();
	}

	private void OnReplay(GameObject btn)
	{		
		OnReplayAction ();
	}

	public void OnReplayAction()
	{
		// Time scale is set back to 1 first. ShowResult slows it to 0.3 and OnPause sets it to 0,
		// and Invoke delays run on scaled time. ResetObjects then calls Reset two seconds later.
		Time.timeScale = 1;
		GameUI.SetActive (false);
		SimpleLoading.SetActive (true);
		SimpleLoading.transform.GetComponent<SimpleLoadingScript> ().FadeIn ();		
		SimpleLoading.transform.GetComponent<SimpleLoadingScript> ().Show ();		
		ResultScreen.SetActive (false); 
		ResetObjects ();
	}

	/// <summary>
	/// The IsGameStarted guard makes this run once per round. The camera snaps to 55, the midpoint
	/// of 70 and 40, then tweens to 40. After 0.02 s the time scale drops to 0.3. Because Invoke
	/// uses scaled time, the remaining ~0.98 s of the result delay lasts about 3.3 real seconds.
	/// </summary>
	public void ShowResult()
	{
		if ( IsGameStarted == false )
			return;

		IsGameStarted = false;		

		ElretroEngine.i.PlayedCharacter = ElretroEngine.i.playerScript.characterId;
		ElretroEngine.i.speedMeterScript.SetVisible (false);
		btnPause.SetActive (false);
		ElretroEngine.i.itemScript.gameObject.SetActive (false);
		ElretroEngine.i.speedMeterScript.gameObject.SetActive (false);
		camera.orthographicSize = (CameraTargetSize + CameraDefaultSize) / 2;

		Invoke ("SetTimeScale", 0.02f);

		LeanTween.value(gameObject, CameraTargetSize, CameraDefaultSize, 0.5f).setOnUpdate(setCameraDistance).tweenType = LeanTweenType.easeOutBack;
		ElretroEngine.i.playerScript.IsActive = false;

		Invoke ("ShowResultScreen", 1f);
	}

	void SetTimeScale()
	{
		Time.timeScale = 0.3f;
	}

	void CaptureScreen()
	{
		takeHiResShot = true;
	}

	public void GetTexture( Texture2D texture )
	{
	}

	void ShowResultScreen()
	{
		InfamyContainer.transform.GetComponent<InfamyScript> ().ShowTitle (true);
		ResultScreen.SetActive (true);
		ResultScreen.transform.GetComponent<ResultScript>().Reset ();
	}	

	/// <summary>
	/// Destroys all tiles not in ObjectPoolingParent, and all tiles in Pooler
	/// </summary>
	public void ResetObjects()
	{
		GameObject container = ElretroEngine.i.TileContainer;

		for (int i = 0; i < container.transform.childCount; i++)
		{
			GameObject go = container.transform.GetChild (i).gameObject;
			if (go == null)
				continue;

			// Each child of the tile container is expected to carry a SpriteTileScript.
			go.transform.GetComponent<SpriteTileScript>().Remove();
			Destroy (go);
		}
		TileList = new List<Transform> ();
		GraphicListTable = new Hashtable();
		
		container = ElretroEngine.i.ObstacleContainer;
		for (int i = 0; i < container.transform.childCount; i++)
		{			
			GameObject go = container.transform.GetChild (i).gameObject;
			if (go == null)
				continue;
			
			Destroy (go);
		}

		System.GC.Collect ();
		Invoke ("Reset", 2);
	}

	/// <summary>
	/// Mouse click event when pause button pressed
	/// </summary>
	private void OnPause(GameObject btn)
	{
		btnGuideL.SetActive (false);
		btnGuideR.SetActive (false);

		ElretroEngine.i.soundPlayer.StopAllSound();
		ElretroEngine.i.soundPlayer.Click();

		ElretroEngine.i.speedMeterScript.SetVisible (false);

		btnPause.SetActive (false);
		PauseScreen.SetActive (true);

		LeanTween.value(gameObject, 0.1f, 0f, 0.01f).setOnUpdate(SetTimeScale);
	}

	/// <summary>
	/// Mouse click event when resume button pressed
	/// </summary>
	private void OnResume(GameObject btn)
	{
		btnGuideL.SetActive (true);
		btnGuideR.SetActive (true);

		ElretroEngine.i.soundPlayer.RestoreAllSound();
		ElretroEngine.i.soundPlayer.Click();

		ElretroEngine.i.speedMeterScript.SetVisible (true);

		btnPause.SetActive (true);
		PauseScreen.SetActive (false);
		Time.timeScale = 1;
	}

	void SetTimeScale(float value)
	{
		Time.timeScale = value;
	}

	/// <summary>
	/// Shows a native two-button dialog. The app quits only when the pressed label equals the first
	/// entry, "Yes".
	/// </summary>
	void AskTerminate()
	{	
		string[] m_buttonList	= new string[]{"Yes", "Not now!"};
		
		// request for sending native android alert box
		NPBinding.UI.ShowAlertDialogWithMultipleButtons("Exit Watch Yo! Back?",
		                                                "Do you want to close Watch Yo! Back?",
		                                                m_buttonList , (string _buttonName)=>{                                        
			if(_buttonName.Equals(m_buttonList[0]))
			{
				Application.Quit ();
			}
		});
	}
	
}
