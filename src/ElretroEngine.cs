/*
 * Holds the state of one run in a lazily created singleton: score, coins, infamy level, tracked
 * enemies, camera shake and the voxel volume used for explosion particles. Scene scripts assign
 * themselves into its public fields (player, item script, map generator, sound player, missile
 * base) before gameplay calls reach it. Reset starts each run and rebuilds the enemy name lists
 * and counters. Score raises InfamyLevel through the infamyScore thresholds, and InfamyLevel in
 * turn indexes the enemy cap, spawn chance and enemy name pool that SpawnEnemy uses. The
 * DestructCache methods turn randomly chosen voxels of the registered volume into particles and
 * store that choice by name so it can be replayed.
 */
using UnityEngine;
using System.Collections;
using PicaVoxel;
using System.Collections.Generic;
using System;
using UnityStandardAssets.ImageEffects;

public class ElretroEngine
{
    static ElretroEngine _instance;

    public int Score = 0;
    public int Coin = 0;

    public int InfamyLevel = 0;
    LTDescr cameraTween;
    GameObject go;


    public GameObject ObstacleContainer;
    public GameObject TileContainer;


    public bool DestroyObstacle = true;
    GameObject explodeGuide;
    public Volume PicaVoxelVolume;
    public Frame PicaVoxelFrame;

    public ItemScript itemScript;
    public PlayerScript playerScript;
    List<int> WaterTileList;
    public SceneMode CurrentSceneMode;

    public MapGen MapGen;
    
    public Camera MainCamera;

    public GameObject BaseSpriteTile;

    /// <summary>
    /// Random per-axis offset written by setCameraValue while a shake tween runs, and set back to
    /// zero when the tween completes.
    /// </summary>
    public Vector3 cameraShake = Vector3.zero;

    /// <summary>
    /// Counts GetCoin calls since it last returned true, compared against CoinEvery.
    /// </summary>
    int CoinCount = 0;
    /// <summary>
    /// Counts SpawnEnemy calls held back by the cooldown; SpawnEnemyForce sets it to 0.
    /// </summary>
    int currentSpawn = 0;

    /// <summary>
    /// Palette that GetDebrisColor picks from.
    /// </summary>
    Color32[] colors = new Color32[]{Color.black, Color.gray};

    public int currentEnemyCount = 0;

    public GameObject EnemyMissileBase;


    public bool CharacterSelectIsolated;
    bool ForceSpawn = false;

    public bool ShowExplosion = true;


    public string GameScene = "SceneGameStableBaked";
    
    public CoinEffectScript coinEffectScript;

    /// <summary>
    /// Number of GetCoin calls per coin. Reset sets it to 18 with double coin and to 40 otherwise,
    /// so the initial 50 only applies before the first Reset.
    /// </summary>
    int CoinEvery = 50;

    public float MinAngle = -60f;
    public float MaxAngle = 60f;

    public float IdleTime = 0;
    public float LastEnemySpawnTime = 0;


    public int StageCoinEarned = 0;
    public float StageElapsed = 0;

    public bool IsDebug = false;


    public CoinRewardScript coinReward;
    public SettingScript settingPanel;
    public SpeedMeterScript speedMeterScript;
    public SoundPlayerInGame soundPlayer;


    public int PlayedCharacter = 0;

    public bool IsPlaying = true;


    List<GameObject> EnemyList = new List<GameObject>();

    /// <summary>
    /// Indexed by InfamyLevel 0 to 6. EarnScore raises the level when Score exceeds the entry for
    /// the current level, one level per call. For example, at level 1 a score of 151 passes 150 and
    /// moves the level to 2.
    /// </summary>
    int[] infamyScore = new int[] {1, 150, 400, 1000, 2000, 3333, 7000};
    /// <summary>
    /// Maximum tracked enemies per infamy level, so level 0 allows none.
    /// </summary>
    int[] enemyTotalCount = new int[] {0, 1, 2, 5, 8, 10, 12};

    /// <summary>
    /// Chance per spawn roll at each infamy level. SpawnEnemy doubles it when no enemy is tracked.
    /// </summary>
    float[] enemyPossibiliy = new float[] {0, 0.35f, 0.35f, 0.5f, 0.5f, 0.7f, 0.7f};

    int SpawnCoolTime = 5;
    

    public AudioClip clickSound;
    AudioSource audioSource;

    public NavigationMode navigationMode = NavigationMode.LeftRight;

    /// <summary>
    /// Maps an infamy level to its list of enemy pool names; CacheEnemies fills it.
    /// </summary>
    Hashtable EnemyNames = new Hashtable();

    public GachaScriptNested gachaScript;
    public CharacterInventoryNested inventory;

    public bool ReceivedStoreInfo = false;


    /// <summary>
    /// The empty GameObject go serves as the LeanTween owner for camera shakes. WaterTileList holds
    /// the tile indices that IsWater reports as water.
    /// </summary>
    public ElretroEngine(){
        go = new GameObject();

        int[] list = new int[] {27, 28, 29, 30, 31, 32, 33, 48, 49};

        WaterTileList = new List<int>();
        WaterTileList.AddRange(list);
    }


	/// <summary>
	/// This is a plain object held in a static, so its fields outlive scene loads. Reset clears the
	/// run counters but does not clear the registered references.
	/// </summary>
	public static ElretroEngine i {
		get {
			if (_instance == null) {
				_instance = new ElretroEngine ();
			}
			
			return _instance;
		}
	}

    /// <summary>
    /// itemScript must already be assigned, because Reset calls itemScript.Reset. Reset rebuilds
    /// the enemy name lists with fresh shuffles. currentSpawn starts at 3, so the first spawn roll
    /// comes after fewer calls than the full cooldown.
    /// </summary>
    public void Reset()
    {
        currentSpawn = 3;
        Score = 0;
        Coin = 0;
        InfamyLevel = 0;
        CoinCount = 0;

        IsPlaying = true;

        CacheEnemies();

        StageCoinEarned = 0;

        StageElapsed = 0;
        currentEnemyCount = 0;
        RemoveAllEnemy();
        itemScript.Reset();

        if (ElretroUserData.i.IsDoubleCoin)
        {
            CoinEvery = 18;
        }else
        {
            CoinEvery = 40;
        }
    }

    /// <summary>
    /// Once the run has ended this does nothing. Otherwise the value is added to the run total, the
    /// stage total and the persistent user balance, and the coin effect is shown if one is
    /// assigned.
    /// </summary>
    public void EarnCoin(int value)
    {
        if (IsPlaying == false) {
            return;
        }
        Coin += value;

        StageCoinEarned += value;


        ElretroUserData.i.Coin += value;

        if (coinEffectScript != null)
        {
            coinEffectScript.Show(value);
        }
    }

    public void EarnScore(int value)
    {
        if (IsPlaying == false) {
            return;
        }
        Score += value;
        if (Score > infamyScore[InfamyLevel])
        {
            IncreaseInfamy();
        }
    }

    public void Explode(Vector3 position, float scale)
    {
        EnemyMissileBase.transform.GetComponent<EnemyExplodeBaseScript>().Explode(position, scale);
    }
    
    /// <summary>
    /// The level is clamped at 6, the last index of the per-level arrays. Reaching 6 launches the
    /// missile base. Later calls return before setting ForceSpawn, so only real level-ups force the
    /// next SpawnEnemy call to spawn at once.
    /// </summary>
    public void IncreaseInfamy()
    {
        InfamyLevel++;
        if (InfamyLevel > 6)
        {
            InfamyLevel = 6;
            return;
        }

        if (InfamyLevel == 6)
        {
            EnemyMissileBase.transform.GetComponent<EnemyExplodeBaseScript>().Launch();
        }

        ForceSpawn = true;
    }

    public Color32 GetDebrisColor()
    {
        // Random.Range with int arguments excludes the maximum, giving 0 to 998. That range has
        // 500 even and 499 odd values, so colors[0] comes up slightly more often.
        int index = UnityEngine.Random.Range(0, 999) % colors.Length;
        return colors[index];
    }

    /// <summary>
    /// Any running shake on go is cancelled first so only one tween writes cameraShake. The tween
    /// then runs from value down to 0 over duration seconds, so the shake decays.
    /// </summary>
    public void ShakeCamera(float value, float duration)
    {
        if (cameraTween != null) {
            cameraTween.cancel(go);
        }

        cameraTween = LeanTween.value(go, value, 0, duration);
        cameraTween.setOnUpdate(setCameraValue);
        cameraTween.setOnComplete(cameraTweenComplete);
    }

    int RandomPM()
    {
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            return -1;
        }
        return 1;
    }
    void setCameraValue(float value)
    {
        // Each axis gets a magnitude between half and all of the current tween value, with a
        // random sign. For example, at value 4 each axis lands in -4..-2 or 2..4.
        cameraShake.x = UnityEngine.Random.Range(value / 2, value) * RandomPM();
        cameraShake.y = UnityEngine.Random.Range(value / 2, value) * RandomPM();
        cameraShake.z = UnityEngine.Random.Range(value / 2, value) * RandomPM();
    }

    void cameraTweenComplete()
    {
        cameraShake = Vector3.zero;
    }

    /// <summary>
    /// The guide's Volume and its current frame become the voxel source for every DestructCache and
    /// Destruct call, and the guide object itself is hidden. DestructCache does nothing until this
    /// has run.
    /// </summary>
    public void RegisterExplodeGuide(GameObject obs)
    {
        explodeGuide = obs;

        PicaVoxelVolume = explodeGuide.transform.GetComponent<Volume>();
        explodeGuide.SetActive(false);

        PicaVoxelFrame = PicaVoxelVolume.GetCurrentFrame();
    }

    public void RegisterItemIndi(GameObject indi)
    {

    }

    /// <summary>
    /// One of the three types is picked uniformly, since the int Range excludes 3. The pickup sound
    /// plays before the effect is applied.
    /// </summary>
    public void GetMushroom()
    {
        int rand = UnityEngine.Random.Range(0, 3);
        MushroomType[] list = new MushroomType[]{
            MushroomType.Red,
            MushroomType.Blue,
            MushroomType.Green
        };

        MushroomType type = list[rand];

        i.soundPlayer.PlaySfx("mysterybox_collect_sfx");
        EffectItem(type);
    }

    /// <summary>
    /// Green is turned into coins at once (12 with double coin, 4 otherwise) and never reaches the
    /// player or the item display. Other types go to both.
    /// </summary>
    public void EffectItem(MushroomType type)
    {
        if (type == MushroomType.Green)
        {
            if (ElretroUserData.i.IsDoubleCoin)
            {
                i.EarnCoin(12);
            }else
            {
                i.EarnCoin(4);
            }
            return;
        }

        playerScript.UseItem(type);
        itemScript.SetItem(type);
    }
    public void ResetItem()
    {
        playerScript.ResetItem();
    }

    public void RegisterPlayer(GameObject player)
    {

        playerScript = player.transform.GetComponent<PlayerScript>();
    }

    /// <summary>
    /// Linear search over the nine water indices set in the constructor.
    /// </summary>
    public bool IsWater(int index)
    {
        if (WaterTileList.IndexOf(index) > -1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true once every CoinEvery calls. For example, with CoinEvery 40 the 40th call
    /// returns true and restarts the count at 0.
    /// </summary>
    public bool GetCoin()
    {
        CoinCount++;

        if (CoinCount >= CoinEvery)
        {
            CoinCount = 0;
            return true;
        }

        return false;

    }

    /// <summary>
    /// Ends the run without the death animation or slow motion. The IsPlaying guard turns repeated
    /// calls into no-ops. Voxel particles stop colliding below Y.
    /// </summary>
    public void GameOverDrown()
    {
        if (IsPlaying == false) {
            return;
        }

        soundPlayer.StopBgm();

        IsPlaying = false;
        i.SetParticleCollideY(false);

        EnemyMissileBase.transform.GetComponent<EnemyExplodeBaseScript>().Stop();
        if (MapGen != null)
        {
            MapGen.ShowResult();
        }
    }

    /// <summary>
    /// Returns false and leaves the run going when the run is already over, no player is
    /// registered, or the player is invincible. Otherwise it ends the run, slows time to 0.01 and
    /// shows the result. Time.timeScale is not restored here.
    /// </summary>
    public bool GameOver()
    {
        if (IsPlaying == false) {
            return false;
        }

        if(playerScript == null) {
            return false;
        }

        if (playerScript.Invinsible) {
            return false;
        }

        IsPlaying = false;

        soundPlayer.StopBgm();
        soundPlayer.PlaySfx("death_sfx");
        playerScript.ColorEffect();

        playerScript.Death();

        Time.timeScale = 0.01f;

        EnemyMissileBase.transform.GetComponent<EnemyExplodeBaseScript>().Stop();

        if (MapGen != null)
        {
            MapGen.ShowResult();
        }




        return true;
    }

    /// <summary>
    /// Replays a stored selection. For each stored entry it takes the voxel at the stored frame
    /// index, applies the stored color, and places it at pos plus the stored offset. A named effect
    /// therefore repeats the same voxels and colors at any position without a new random pick.
    /// </summary>
    void ParseSequence(string name, Vector3 pos)
    {
        DestructSequence seq = SequenceCacher.i.GetVoxelSequences(name);
        Batch newBatch = new Batch(ElretroEngine.i.PicaVoxelVolume);

        Frame originFrame = ElretroEngine.i.PicaVoxelFrame;

        for (int i = 0; i < seq.FrameList.Count; i++)
        {
            DestructFrame df = seq.FrameList[i];
            Voxel tempVox = originFrame.Voxels[df.frameIndex];
            tempVox.Color = df.color;

            newBatch.Add(tempVox, df.x, df.y, df.z, df.Check + pos);
        }

        VoxelParticleSystem.Instance.SpawnBatch2Param(newBatch, funcPosExplode, pos);

        newBatch.Dispose();
    }

    /// <summary>
    /// On the first call for a name, this picks voxels at random and stores the choice through
    /// SequenceCacher. Later calls with that name go to ParseSequence, and VoxelSelectPer, color
    /// and subColor no longer take effect.
    /// </summary>
    public void DestructCache(string name, 
                                  Vector3 pos, 
                                  Transform parent,
                                  float VoxelSelectPer,
                                  Color color,
                                  Color subColor
                                  )
    {
        if (ElretroEngine.i.PicaVoxelVolume == null)
        {
            return;
        }

        if (SequenceCacher.i.HasVoxelSequences(name) == true)
        {
            ParseSequence(name, pos);
            return;
        }

        Volume volume = ElretroEngine.i.PicaVoxelVolume;
        Frame frame = PicaVoxelFrame;

        Batch batch = new Batch(volume);
        float voxelSize = volume.VoxelSize;

        DestructSequence seq = new DestructSequence();
        seq.FrameList = new List<DestructFrame>();
        seq.color = color;

        Color pickedColor = color;

        for (var x = 0; x < volume.XSize; x++)
        {
            for (var y = 0; y < volume.YSize; y++)
            {
                for (var z = 0; z < volume.ZSize; z++)
                {
                    // Skip if not active
                    if (!frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Active)
                    {
                        continue;
                    }

                    // ElretroUtil.PercentFlag decides at random, per active voxel, whether that
                    // voxel joins the effect.
                    if (ElretroUtil.PercentFlag(VoxelSelectPer))
                    {
                        DestructFrame df = new DestructFrame();
                        
                        int frameIndex = x + volume.XSize * (y + volume.YSize * z);
                        Voxel tempVox = frame.Voxels[frameIndex];
                        
                        // The color comes from ElretroUtil.PickColor over the two colors. It is
                        // stored in the entry, so replays reuse the exact color chosen here.
                        tempVox.Color = ElretroUtil.PickColor(color, subColor, 0.8f);

                        Vector3 newPos = new Vector3(pos.x + (x * voxelSize), pos.y + (y * voxelSize), pos.z + (z * voxelSize));

                        df.x = x;
                        df.y = y;
                        df.z = z;
                        df.color = tempVox.Color;

                        df.frameIndex = frameIndex;
                        // The offset is stored relative to pos, so a replay can add it to a
                        // different position.
                        df.Check = newPos - pos;
                        batch.Add(tempVox, x, y, z, newPos);
                        seq.FrameList.Add(df);
                    }
                }
            }
        }


        if (batch.Voxels.Count > 0)
        {
            if (PicaVoxel.VoxelParticleSystem.Instance != null)
            {
                PicaVoxel.VoxelParticleSystem.Instance.SpawnBatch2Param(batch, funcPosExplode, pos);
            }
        }

        // The sequence is stored even when no voxel was chosen or no particle system exists. In
        // that case later calls with this name replay nothing.
        SequenceCacher.i.SetVoxelSequences(name, seq);
        batch.Dispose();
    }

    /// <summary>
    /// Same caching as the two-color overload, with one fixed color. Both overloads share
    /// SequenceCacher keys, so a name first built by either one is replayed by the other.
    /// </summary>
    public void DestructCache(
                            string name,
                            Vector3 pos, 
                            Transform parent,
                            float VoxelSelectPer,
                            Color color)
    {

        if (ElretroEngine.i.PicaVoxelVolume == null) {
            return;
        }
        if (SequenceCacher.i.HasVoxelSequences(name))
        {
            ParseSequence(name, pos);
            return;
        }
        Volume volume = PicaVoxelVolume;
        Frame frame = PicaVoxelFrame;

        Batch batch = new Batch(volume);
        float voxelSize = volume.VoxelSize;

        DestructSequence seq = new DestructSequence();
        seq.FrameList = new List<DestructFrame>();
        seq.color = color;

        for (var x = 0; x < volume.XSize; x++)
        {
            for (var y = 0; y < volume.YSize; y++)
            {
                for (var z = 0; z < volume.ZSize; z++)
                {
                    // Skip if not active
                    if (!frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Active)
                    {
                        continue;
                    }

                    if (ElretroUtil.PercentFlag(VoxelSelectPer))
                    {
                        DestructFrame df = new DestructFrame();
                        int frameIndex = x + volume.XSize * (y + volume.YSize * z);
                        Voxel tempVox = frame.Voxels[frameIndex];
                        tempVox.Color = color;
                        df.color = color;
                        df.frameIndex = frameIndex;
                        Vector3 newPos = new Vector3(pos.x + (x * voxelSize), pos.y + (y * voxelSize), pos.z + (z * voxelSize));
                        df.x = x;
                        df.y = y;
                        df.z = z;
                        df.Check = newPos - pos;
                        batch.Add(tempVox, x, y, z, newPos);
                        seq.FrameList.Add(df);
                    }
                }
            }
        }


        if (batch.Voxels.Count > 0)
        {
            if (PicaVoxel.VoxelParticleSystem.Instance != null)
            {
                PicaVoxel.VoxelParticleSystem.Instance.SpawnBatch2Param(batch, funcPosExplode, pos);
            }
        }

        SequenceCacher.i.SetVoxelSequences(name, seq);
        batch.Dispose();
    }

    /// <summary>
    /// Reads the volume's current frame on every call and makes a fresh random selection each time,
    /// with nothing cached.
    /// </summary>
    public void Destruct(Vector3 pos,
                                      Transform parent,
                                      float VoxelSelectPer,
                                      Color color)
    {
        Volume volume = PicaVoxelVolume;
        Frame frame = volume.GetCurrentFrame();
        Batch batch = new Batch(volume);
        float voxelSize = volume.VoxelSize;

        for (var x = 0; x < volume.XSize; x++)
        {
            for (var y = 0; y < volume.YSize; y++)
            {
                for (var z = 0; z < volume.ZSize; z++)
                {
                    // Skip if not active
                    if (!frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Active)
                    {
                        continue;
                    }

                    if (ElretroUtil.PercentFlag(VoxelSelectPer))
                    {
                        Voxel tempVox = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
                        tempVox.Color = color;
                        Vector3 newPos = new Vector3(pos.x + (x * voxelSize), pos.y + (y * voxelSize), pos.z + (z * voxelSize));
                        batch.Add(tempVox, x, y, z, newPos);
                    }
                }
            }
        }


        if (batch.Voxels.Count > 0)
        {
            if (PicaVoxel.VoxelParticleSystem.Instance != null)
            {
                PicaVoxel.VoxelParticleSystem.Instance.SpawnBatch2Param(batch, funcPosExplode, pos);
            }
        }

        batch.Dispose();
    }

    /// <summary>
    /// Per-voxel vector passed to SpawnBatch2Param: the voxel's offset from the base position, plus
    /// random jitter within radius 2, scaled by a random 1.5 to 3. For example, a voxel 1 unit
    /// right of the base gives roughly (1,0,0) plus jitter, times 1.5 to 3.
    /// </summary>
    Vector3 funcPosExplode(Vector3 pos, Vector3 basePos)
    {
        return (pos - basePos + (UnityEngine.Random.insideUnitSphere * 2.0f)) * UnityEngine.Random.Range(1.5f, 3.0f);
    }

    /// <summary>
    /// Destroys every tracked enemy, including ones taken from CacheManager, and starts a new list.
    /// </summary>
    public void RemoveAllEnemy()
    {
        for (int i = 0; i < EnemyList.Count; i++)
        {
            UnityEngine.Object.Destroy(EnemyList[i]);
        }
        
        EnemyList = new List<GameObject>();
    }

    /// <summary>
    /// With cache set, the enemy is deactivated and handed back to CacheManager for later reuse.
    /// Otherwise it is destroyed. Either way it stops counting toward the cap.
    /// </summary>
    public void DestroyEnemy(GameObject enemy, bool cache)
    {
        EnemyList.Remove(enemy);

        if (cache)
        {
            enemy.SetActive(false);
            CacheManager.i.ReturnObject(enemy);
        }else
        {
            UnityEngine.Object.Destroy(enemy);    
        }
    }
    /// <summary>
    /// Null input is ignored, and any other enemy is always destroyed rather than pooled.
    /// </summary>
    public void DestroyEnemy(GameObject enemy)
    {
        if (enemy != null) {
            EnemyList.Remove(enemy);
            UnityEngine.Object.Destroy(enemy);
        }
    }
    public int EnemyCountObject()
    {
        return EnemyList.Count;
    }

    /// <summary>
    /// The spawn respects the infamy cap. The enemy is placed at height 10 under the map, turned to
    /// face the player, tilted to -20 on X, and tracked.
    /// </summary>
    public void SpawnEnemyIdle(Vector3 position, string enemyName)
    {
        if(EnemyCountObject() >= enemyTotalCount[InfamyLevel])
        {
            return;
        }

        GameObject enemy = CacheManager.i.GetObject("enemy", enemyName);
        position.y = 10;
        currentEnemyCount++;
        LastEnemySpawnTime = 0;

        enemy.transform.parent = MapGen.transform;
        enemy.transform.localPosition = position;
        enemy.transform.LookAt(playerScript.transform);

        Vector3 angle = enemy.transform.localRotation.eulerAngles;
        angle.x = -20;
        enemy.transform.localRotation = Quaternion.Euler(angle);

        EnemyList.Add(enemy);
    }

    /// <summary>
    /// Spawns a homing missile aimed at the player without checking the cap. It is not added to
    /// EnemyList, so EnemyCountObject does not count it and RemoveAllEnemy does not remove it.
    /// </summary>
    public void SpawnEnemyIdle(Vector3 position)
    {
        string spawnName = "Enemy_hommingMissile";
        
        GameObject enemy = CacheManager.i.GetObject("enemy", spawnName);

        position.y = 10;
        currentEnemyCount++;
        LastEnemySpawnTime = 0;
        enemy.transform.GetComponent<EnemyHommingMissileScript>().name = spawnName;
        enemy.transform.GetComponent<EnemyHommingMissileScript>().target = playerScript.transform;



        enemy.transform.parent = MapGen.transform;
        enemy.transform.localPosition = position;
        enemy.transform.LookAt(playerScript.transform);
        
        Vector3 angle = enemy.transform.localRotation.eulerAngles;
        angle.x = -5;
        enemy.transform.localRotation = Quaternion.Euler(angle);

        i.soundPlayer.PlaySfx("missle_launch_sfx");
    }

    /// <summary>
    /// This skips the cooldown and the chance roll but still respects IsPlaying and the cap.
    /// currentEnemyCount is advanced before GetEnemyName, so its value decides which entry of the
    /// current level's list is used.
    /// </summary>
    public void SpawnEnemyForce(Vector3 position)
    {
        if (IsPlaying == false) {
            return;
        }

        if (EnemyCountObject() >= enemyTotalCount[InfamyLevel])
        {
            return;
        }

        currentEnemyCount++;
        currentSpawn = 0;
        LastEnemySpawnTime = 0;

        
        string spawnName = GetEnemyName();
        currentEnemyCount++;
        LastEnemySpawnTime = 0;

        GameObject enemy = CacheManager.i.GetObject("enemy", spawnName);

        // If the pool returns nothing, the name is logged and the spawn stops. The counters have
        // already been advanced by then.
        if (enemy == null) {
            Debug.Log("NULL ENEMY : " + spawnName);
            return;
        }

        enemy.transform.GetComponent<EnemyBase1>().Reuse();


        // Regular enemies sit at ground height 0, while idle spawns use 10.
        position.y = 0;

        enemy.transform.parent = MapGen.transform;
        enemy.transform.localPosition = position;
        enemy.SetActive(true);

        EnemyList.Add(enemy);

        // The sound depends on the enemy type. Enemy_bot matches both the siren check and the jet
        // check, so it plays two sounds.
        if(spawnName == "Enemy_policecar" ||
            spawnName == "Enemy_SwatVan" ||
            spawnName == "Enemy_bot")
        {
            i.soundPlayer.PlaySfx("police_siren_1");
        }

        if (spawnName == "EnemyGunShooter" ||
            spawnName == "Enemy_tank")
        {
            i.soundPlayer.PlaySfx("tank");
        }

        if (spawnName == "Enemy_bot") {
            i.soundPlayer.PlaySfx("police_bot_jet_sfx");
        }
    }
    /// <summary>
    /// The checks run in a fixed order: run over, cap reached, pending forced spawn, cooldown, then
    /// the chance roll.
    /// </summary>
    public void SpawnEnemy(Vector3 position)
    {
        if (IsPlaying == false) {
            return;
        }

        if(EnemyCountObject() >= enemyTotalCount[InfamyLevel])
        {
            return;
        }

        // ForceSpawn is cleared after one attempt, even if SpawnEnemyForce returned without
        // spawning.
        if (ForceSpawn) 
        {
            SpawnEnemyForce(position);
            ForceSpawn = false;
            return;
        }

        // For example, after Reset currentSpawn is 3, so two calls raise it to 4 and then 5, and
        // the third call passes, resets it to 0 and rolls.
        if(currentSpawn < SpawnCoolTime)
        {
            currentSpawn++;
            return;
        }
        
        currentSpawn = 0;

        float spawnPoss = enemyPossibiliy[InfamyLevel];


        // For example, at level 1 the chance rises from 0.35 to 0.7. At level 5, 0.7 doubles to
        // 1.4, so the roll always succeeds.
        if (EnemyCountObject() == 0) {
            spawnPoss *= 2;
        }

        if (UnityEngine.Random.Range(0f, 1f) < spawnPoss)
        {
            SpawnEnemyForce(position);
        }
    }

    /// <summary>
    /// Cycles through the level's shuffled list by currentEnemyCount modulo its length. For
    /// example, level 3 has 7 names, so a count of 9 picks index 2.
    /// </summary>
    string GetEnemyName()
    {
        List<string> temp = (List<string>)EnemyNames[InfamyLevel];

        return temp[currentEnemyCount % temp.Count];
    }

    /// <summary>
    /// Duplicate entries weight the draw, so higher levels lean toward gun shooters and tanks.
    /// Index 7 refers to the same list object as index 6, and that list is shuffled in place again,
    /// so both keys see the same order.
    /// </summary>
    void CacheEnemies()
    {
        List<string> temp = new List<string>();
        temp.Add("Enemy_policecar");
        EnemyNames[0] = temp;

        temp = new List<string>();
        temp.Add("Enemy_policecar");
        ElretroUtil.ShuffleString(temp);
        EnemyNames[1] = temp;

        temp = new List<string>();
        temp.Add("Enemy_SwatVan");
        temp.Add("Enemy_policecar");
        temp.Add("Enemy_policecar");
        ElretroUtil.ShuffleString(temp);
        EnemyNames[2] = temp;

        temp = new List<string>();
        temp.Add("Enemy_policecar");
        temp.Add("Enemy_SwatVan");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("Enemy_policecar");
        ElretroUtil.ShuffleString(temp);
        EnemyNames[3] = temp;


        temp = new List<string>();
        temp.Add("Enemy_policecar");
        temp.Add("Enemy_SwatVan");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_tank");
        ElretroUtil.ShuffleString(temp);
        EnemyNames[4] = temp;

        temp = new List<string>();
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("Enemy_bot");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_policecar");
        temp.Add("Enemy_SwatVan");
        ElretroUtil.Shuffle(temp);
        EnemyNames[5] = temp;

        temp = new List<string>();
        temp.Add("Enemy_policecar");
        temp.Add("Enemy_policecar");
        temp.Add("Enemy_SwatVan");
        temp.Add("Enemy_SwatVan");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("EnemyGunShooter");
        temp.Add("Enemy_bot");
        temp.Add("Enemy_bot");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_tank");
        temp.Add("Enemy_tank");
        ElretroUtil.Shuffle(temp);
        EnemyNames[6] = temp;


        ElretroUtil.Shuffle(temp);
        EnemyNames[7] = temp;
    }

    /// <summary>
    /// Looks up the particle system by object name on every call, and does nothing if it is not
    /// found.
    /// </summary>
    public void SetParticleCollideY(bool flag)
    {
        GameObject obs = GameObject.Find("PicaVoxel Particle System");

        if(obs != null)
        {
            obs.transform.GetComponent<PicaVoxel.VoxelParticleSystem>().CollideNegativeY = flag;
        }
    }

	/// <summary>
	/// Returns -1 while no player is registered.
	/// </summary>
	public int GetCurrentCharacterId () {
		if (playerScript == null) {
            return -1;
        }

        return playerScript.characterId;
	}
}
