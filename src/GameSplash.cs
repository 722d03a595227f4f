/*
 * Runs the splash startup sequence: it sets the screen resolution, starts config loading, waits
 * until the config reports loaded, then runs the pregame cacher, requests notification
 * permissions, warms up game objects through GameConfig and loads the game scene additively.
 */
using UnityEngine;
using System.Collections;

public class GameSplash : MonoBehaviour { 

	void Awake(){
		Screen.SetResolution (1024, 600, true);
	}

    void Start() {
        Input.multiTouchEnabled = false;
       
        GameConfig.Init();
        StartCoroutine("LoadConfig");
    }

    void Update() { 

    }

    IEnumerator LoadConfig(){
       
        // Checks once per frame, so nothing after this runs until isLoaded becomes true.
        do{
            yield return null;
        }while(GameConfig.isLoaded == false);
        Invoke("AfterLoaded", 2);
    }

    void AfterLoaded() {
        // Subscribes before Start so that an onLoaded raised during Start still reaches
        // OnPreLoaded.
        PregameCacher.i.onLoaded += OnPreLoaded;
        PregameCacher.i.Start();
    }


	void OnPreLoaded(){
        // Unsubscribes first so that a later onLoaded does not repeat this setup.
        PregameCacher.i.onLoaded -= OnPreLoaded;
        bool original = false;
    	ElretroEngine.i.GameScene = "SceneGameStableBaked";

      
        AskNotification();

        if (!original)
            ElretroEngine.i.BaseSpriteTile = Resources.Load("QuadTile") as GameObject;

        //Cache
		CacheObject ();


    }


    void AskNotification(){
        NPBinding.NotificationService.RegisterNotificationTypes(
            VoxelBusters.NativePlugins.NotificationType.Badge |
            VoxelBusters.NativePlugins.NotificationType.Sound |
            VoxelBusters.NativePlugins.NotificationType.Alert
        );
    }


    void CacheObject(){

		GameConfig.FireFlame ();

        GameConfig.GetDebris(0);
        GameConfig.GetDebris(1);
        GameConfig.GetDebris(2);

        for (int i = 1; i <= 13; ++i) {
            GameConfig.GetHuman(i);
        }

        GameConfig.GetObjectPath("enemy/Enemy_bot");
        GameConfig.GetObjectPath("enemy/Enemy_hommingMissile");
        GameConfig.GetObjectPath("enemy/Enemy_Missile");
        GameConfig.GetObjectPath("enemy/Enemy_policecar");
        GameConfig.GetObjectPath("enemy/Enemy_SwatVan");
        GameConfig.GetObjectPath("enemy/Enemy_tank");
        GameConfig.GetObjectPath("enemy/EnemyGunShooter");

		//Coin
		GameConfig.Get1xCoin ();
		GameConfig.Get3xCoin ();

		Invoke ("Launch", 1);
    }

	void Launch(){
		// Uses the GameScene value that OnPreLoaded set earlier in the sequence.
		Application.LoadLevelAdditiveAsync (ElretroEngine.i.GameScene);
	}
}
