// The host's part of what Unity keeps in scenes and prefabs: the objects the scripts find by name,
// with their children, components and button wiring. Art, clips and sounds are blank placeholders.
using System;
using PicaVoxel;
using UnityEngine;

public static class Scenes
{
    public const string Splash = "SceneSplash";
    public const string Game = "SceneGameStableBaked";

    /// <summary>
    /// The clips are built in this order, so a clip's index in SfxClips is its index in this list.
    /// </summary>
    static readonly string[] Sounds =
    {
        "play_click_sfx", "play_click_2_sfx", "character_scroll_sfx", "death_sfx", "gun_shot_sfx", "missle_launch_sfx",
        "mysterybox_collect_sfx", "police_bot_jet_sfx", "police_siren_1", "tank"
    };

    /// <summary>Registers both scenes and every prefab the scripts load.</summary>
    public static void Register()
    {
        Host.RegisterScene(Splash, BuildSplash);
        Host.RegisterScene(Game, BuildGame);

        // Ids 0 to 30 inclusive, 31 character prefabs.
        for (int id = 0; id <= 30; id++)
        {
            // The loop variable is one variable shared by every lambda, so without this copy all
            // 31 factories would build with its final value, 31.
            int characterId = id;
            Host.RegisterPrefab("characters/CHA_" + id, () => Character(characterId));
        }
        // The random choice is built with id -1, which also gives it the name CHA_RANDOM.
        Host.RegisterPrefab("characters/CHA_RANDOM", () => Character(-1));
        Host.RegisterPrefab("QuadTile", QuadTile);
        foreach (int index in new[] { 1, 2, 3, 4, 5, 6, 27 })
        {
            int obstacle = index;
            // Only OBS_5 gets the floor-by-floor destructor; each of these obstacles is solid and
            // ten voxels tall.
            Host.RegisterPrefab("obstacles/OBS_" + index, () => Obstacle("OBS_" + obstacle, 10, obstacle == 5, true));
        }
        for (int i = 0; i < 3; i++)
        {
            int debris = i;
            // Debris is two voxels tall and has no collider.
            Host.RegisterPrefab("misc/DEB_" + i, () => Obstacle("DEB_" + debris, 2, false, false));
        }
        Host.RegisterPrefab("misc/Coin", () => Coin("Coin", 1));
        Host.RegisterPrefab("misc/Coin3x", () => Coin("Coin3x", 3));
        Host.RegisterPrefab("misc/WaterObject", Water);
        for (int i = 1; i <= 13; i++)
        {
            string name = "MiscHuman" + i;
            Host.RegisterPrefab("misc/" + name, () => Human(name));
        }
        Host.RegisterPrefab("misc/FireFlame", () => new GameObject("FireFlame"));
        // The speeds set here replace EnemyBase1's default of 80; only the gunner and the tank get
        // a shoot type and so a launcher.
        Host.RegisterPrefab("enemy/Enemy_policecar", () => Enemy("Enemy_policecar", 25, null));
        Host.RegisterPrefab("enemy/Enemy_SwatVan", () => Enemy("Enemy_SwatVan", 22, null));
        Host.RegisterPrefab("enemy/Enemy_bot", () => Enemy("Enemy_bot", 30, null));
        Host.RegisterPrefab("enemy/EnemyGunShooter", () => Enemy("EnemyGunShooter", 18, ShootType.Bullet));
        Host.RegisterPrefab("enemy/Enemy_tank", () => Enemy("Enemy_tank", 15, ShootType.Homming));
        // Missiles are faster than any pursuer: 105 for the homing one, up to 200 for bullets.
        Host.RegisterPrefab("enemy/Enemy_hommingMissile", () => Missile("Enemy_hommingMissile", 105));
        Host.RegisterPrefab("enemy/Enemy_Missile", () => Missile("Enemy_Missile", 150));
        Host.RegisterPrefab("enemy/Enemy_Bullet", () => Missile("Enemy_Bullet", 200));
        Host.RegisterPrefab("voxeltile/VoxelTile0", () => new GameObject("VoxelTile0"));
        Host.RegisterPrefab("voxeltile/VoxelTile1", () => new GameObject("VoxelTile1"));
        Host.RegisterPrefab("AssetCacher", AssetCacher);
    }

    // ------------------------------------------------------------------ helpers

    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        // Called even when active is true; passing false leaves the new object inactive.
        go.SetActive(active);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component, new() => go.AddComponent<T>();

    static UISprite Sprite(GameObject parent, string name, string sprite)
    {
        UISprite s = Add<UISprite>(Obj(name, parent));
        s.spriteName = sprite;
        return s;
    }

    static UILabel Label(GameObject parent, string name) => Add<UILabel>(Obj(name, parent));

    /// <summary>A button with the press sprites of GeneralBtnScript.</summary>
    static GameObject Button(GameObject parent, string name)
    {
        GameObject go = Sprite(parent, name, name).gameObject;
        Add<GeneralBtnScript>(go);
        return go;
    }

    /// <summary>
    /// Handlers are added with +=, so wiring the same object twice runs both; the clicked object is
    /// ignored.
    /// </summary>
    static void OnClick(GameObject go, Action action) => UIEventListener.Get(go).onClick += _ => action();

    static Material[] Materials(string set, int count)
    {
        Material[] list = new Material[count];
        // Names are numbered from 1: Materials("Tile", 3) gives Tile1, Tile2, Tile3, which matches
        // an index of tile index - 1.
        for (int i = 0; i < count; i++) list[i] = new Material(set + (i + 1));
        return list;
    }

    static Volume Volume(GameObject go, int x, int y, int z, float voxelSize, string color)
    {
        Volume volume = Add<Volume>(go);
        volume.XSize = x;
        volume.YSize = y;
        volume.ZSize = z;
        volume.VoxelSize = voxelSize;
        // A null colour gives white; any other is parsed as a six-digit hex string.
        volume.Material = new Material("Voxel") { color = color == null ? Color.white : ElretroUtil.HexToColor(color) };
        volume.Frame = Add<Frame>(Obj("Frame", go));
        // One frame holds x * y * z voxels, so a 10 by 10 by 10 building has 1000, all active and
        // white.
        volume.Frame.Voxels = new Voxel[x * y * z];
        for (int i = 0; i < volume.Frame.Voxels.Length; i++)
            volume.Frame.Voxels[i] = new Voxel { State = VoxelState.Active, Color = Color.white };
        return volume;
    }

    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size)
    {
        BoxCollider box = Add<BoxCollider>(go);
        box.center = center;
        box.size = size;
        return box;
    }

    // ------------------------------------------------------------------ scenes

    static void BuildSplash()
    {
        GameObject root = Obj("UI Root(Splash)");
        Add<GameSplash>(root);
        GameObject camera = Obj("Camera", root);
        // Tagged MainCamera so a lookup by that tag finds this camera in the splash scene.
        camera.tag = "MainCamera";
        Add<Camera>(camera);
    }

    /// <summary>The game scene; MapGen is created, and so awakes, last.</summary>
    static void BuildGame()
    {
        GameObject mainCamera = Obj("Main Camera");
        mainCamera.tag = "MainCamera";
        Add<Camera>(mainCamera);
        Add<Camera>(Obj("SubCamera"));
        Obj("ObstacleContainer");
        Obj("TileContainer");
        // A 4 by 4 by 4 white volume with unit voxels.
        Volume(Obj("DestructGuide"), 4, 4, 4, 1, null);
        Add<VoxelParticleSystem>(Obj("PicaVoxel Particle System"));
        GameObject missileBase = Obj("EnemyMissileBase");
        // EnemyExplodeBaseScript's Awake looks up the DestructorSim on the same object, so the sim
        // is added first.
        Add<DestructorSim>(missileBase);
        Add<EnemyExplodeBaseScript>(missileBase);

        SoundPlayerInGame sound = Add<SoundPlayerInGame>(Obj("SoundPlayer"));
        sound.SfxClips = Array.ConvertAll(Sounds, s => new AudioClip(s));
        sound.BgmClip = new AudioClip("bgm_menu");
        sound.EarlyClip = new AudioClip("bgm_early");
        sound.LateClip = new AudioClip("bgm_late");
        sound.ClickClip = new AudioClip("click");

        GameObject ui = Obj("UI Root");
        BuildMainScreen(ui);
        BuildGameUI(ui);
        BuildInfamy(ui);
        GameObject pause = Obj("PauseScreen", ui);
        Button(pause, "btnResume");
        BuildResult(ui);
        BuildSettings(ui);
        BuildCharacterSelect(ui);
        // The Label and btnClose children are made before CoinRewardScript is added, because its
        // Awake finds them by name, registers with the engine and then deactivates the popup.
        GameObject reward = Obj("CoinReward", ui);
        Label(reward, "Label");
        Button(reward, "btnClose");
        Add<CoinRewardScript>(reward);
        GameObject loading = Obj("LoadingContainer", ui);
        Add<UIWidget>(loading);
        Sprite(loading, "bg", "bg");
        Sprite(loading, "titleSprite", "title");
        Add<SimpleLoadingScript>(loading);

        // Every other script has been added, and has registered itself with the engine in its
        // Awake, before MapGen is created.
        Add<MapGen>(Obj("MapGen"));
    }

    static void BuildMainScreen(GameObject ui)
    {
        GameObject main = Obj("MainScreen", ui);
        GameObject title = Obj("gameTitle", main);
        // The title tween slides to (0, 400, 0).
        TweenPosition titleTween = Add<TweenPosition>(Sprite(title, "titleSprite", "title").gameObject);
        titleTween.to = new Vector3(0, 400, 0);
        // The play button is a bare sprite, without GeneralBtnScript.
        Sprite(main, "btnPlay", "btn_play");
        GameObject setting = Button(main, "btnSetting");
        GameObject character = Sprite(main, "btnCharacter", "btn_character").gameObject;
        Add<CharacterBtnScript>(character);
        Add<MainScreenScript>(main);

        // The scene's button wiring: settings and character select.
        OnClick(setting, () => ElretroEngine.i.settingPanel.Reset());
        OnClick(character, () => ElretroEngine.i.MapGen.ShowCharacterInventory());
    }

    static void BuildGameUI(GameObject ui)
    {
        GameObject game = Obj("GameUI", ui);
        Button(game, "btnPause");
        GameObject guide = Obj("GuideContainer", game);
        Add<UIWidget>(guide);
        // The guide container fades to alpha 0, while each guide's background fades from 1.
        Add<TweenAlpha>(guide).to = 0;
        foreach (string name in new[] { "GuideTurnLeft", "GuideTurnRight" })
        {
            GameObject button = Obj(name, guide);
            GameObject bg = Sprite(button, "bg", "guide").gameObject;
            Add<TweenAlpha>(bg).from = 1;
            Add<GuideBtnScript>(button);
        }

        GameObject score = Obj("ScoreText", game);
        Add<UILabel>(score);
        Add<TweenScale>(score).from = new Vector3(1.3f, 1.3f, 1);
        Add<TweenColor>(score).from = Color.red;
        GameObject high = Obj("HighScoreSet", game);
        Add<UIWidget>(high);
        Add<TweenAlpha>(high);
        // Added after the score's label and tweens and after the HighScoreSet object exist.
        Add<ScoreTextScript>(score);

        Add<SpeedMeterScript>(Label(game, "SpeedMeter").gameObject);
        Add<CoinEffectScript>(Label(game, "CoinEffect").gameObject);
        GameObject item = Obj("ItemBar", game);
        // State reads this child's sprite name as the current item.
        Sprite(item, "progress", "mushroom_red");
        Add<ItemScript>(item);
    }

    static void BuildInfamy(GameObject ui)
    {
        GameObject infamy = Obj("InfamyContainer", ui);
        Sprite(infamy, "TitleInfamy", "title_infamy");
        // Six labels, InfamyLevel1 to InfamyLevel6, all with the same sprite name.
        for (int i = 1; i <= 6; i++) Sprite(infamy, "InfamyLevel" + i, "label_infamy_");
        Add<InfamyScript>(infamy);
    }

    static void BuildResult(GameObject ui)
    {
        GameObject result = Obj("ResultContainer", ui);
        foreach (string name in new[] { "ResultBtn_gacha", "ResultBtn_AD", "ResultBtn_RateUs", "btnTwitter", "btnShare", "btnReplay" })
            Button(result, name);
        // The tribute button carries its own label and TributeDisplayScript.
        GameObject tribute = Button(result, "ResultBtn_Tribute");
        Label(tribute, "Label");
        Add<TributeDisplayScript>(tribute);
        Label(result, "Label");
        Label(result, "DebugText");
        GameObject gacha = Obj("Gacha", result);
        Label(gacha, "Picked");
        Label(gacha, "Left");
        Label(gacha, "Right");
        Add<GachaScriptNested>(gacha);
        Add<ResultScript>(result);
    }

    static void BuildSettings(GameObject ui)
    {
        GameObject setting = Obj("SettingPanel", ui);
        foreach (string name in new[] { "btnClose", "btnSound", "btnContact", "btnFacebook" }) Button(setting, name);
        Label(setting, "Label");
        Add<SetNaviScript>(Label(setting, "btnNavi").gameObject);
        Add<SettingScript>(setting);
    }

    static void BuildCharacterSelect(GameObject ui)
    {
        GameObject cover = Obj("CharacterSelectCover", ui);
        // The character select button gets a collider and a price label under it.
        UISprite select = Sprite(cover, "btnCharacterSelect", "btn_characterselect");
        Add<BoxCollider>(select.gameObject);
        Add<ShowDots>(Label(select.gameObject, "TxtPrice").gameObject);
        Button(cover, "btnClose");
        Sprite(cover, "btnRestore", "btn_restorepurchase");
        GameObject left = Button(cover, "btnLeft");
        GameObject right = Button(cover, "btnRight");
        Label(cover, "TxtCharacterName");
        Label(cover, "TxtCharacterDescription");
        Label(cover, "TxtCharacterCount");

        // Only this container, and not the cover, is one of the panels that State reports.
        GameObject inventory = Obj("CharacterSelectContainer", ui);
        Obj("Container", inventory);
        Add<CharacterInventoryNested>(inventory);

        // The carousel's arrows.
        OnClick(left, () => ElretroEngine.i.inventory.FixedSlide(-1));
        OnClick(right, () => ElretroEngine.i.inventory.FixedSlide(1));
    }

    // ------------------------------------------------------------------ prefabs

    static GameObject Character(int id)
    {
        GameObject go = Obj(id < 0 ? "CHA_RANDOM" : "CHA_" + id);
        Add<MeshRenderer>(Obj("body", go)).materials = new[] { new Material("Character") };
        // Centred at y 5 with height 10, the box spans y 0 to 10 from the character's feet.
        Box(go, new Vector3(0, 5, 0), new Vector3(6, 10, 6));
        Add<Animation>(go);
        CharacterAnim anim = Add<CharacterAnim>(go);
        anim.MoveAnimation = new AnimationClip("anim_move");
        anim.StopAnimation = new AnimationClip("anim_stop");
        anim.DeathAnimation = new AnimationClip("anim_death");
        anim.PickAnimation = new AnimationClip("anim_pick");
        anim.DanceAnimation = new AnimationClip("anim_dance");
        Add<CharacterBodyScript>(go);
        // -1 for the random choice, otherwise the prefab's id.
        Add<PlayerScript>(go).characterId = id;
        return go;
    }

    static GameObject QuadTile()
    {
        GameObject go = Obj("QuadTile");
        Add<MeshRenderer>(go);
        Add<MeshFilter>(go);
        Add<SpriteTileScript>(go);
        return go;
    }

    /// <summary>
    /// A building: its "VS" child holds the voxel volume, the collider the player hits and the
    /// destructor. Debris is a low volume without a collider; one building type falls by floors.
    /// </summary>
    static GameObject Obstacle(string name, int height, bool floors, bool solid)
    {
        GameObject go = Obj(name);
        GameObject vs = Obj("VS", go);
        vs.tag = "VS";
        Volume volume = Volume(vs, 10, height, 10, 1, "CFC6A5");
        // For height 10 the box is centred at (5, 5, 5) and covers 0 to 10 on each axis, the
        // volume's footprint at unit voxel size.
        if (solid) Box(vs, new Vector3(5, height / 2f, 5), new Vector3(10, height, 10));
        DestructorCircularFall destructor = Add<DestructorCircularFall>(Obj("Destructor", vs));
        destructor.CreateParticles = true;
        if (floors)
        {
            DestructorLinear linear = Add<DestructorLinear>(Obj("Floors", vs));
            // The floor destructor is pointed at the building's own volume.
            linear.PicaVoxelVolume = volume;
            linear.CreateParticles = true;
        }
        Add<ObstacleScript>(go);
        return go;
    }

    static GameObject Coin(string name, int value)
    {
        GameObject go = Obj(name);
        go.tag = "Coin";
        // A 6-unit cube resting on the ground: y runs from 0 to 6.
        Box(go, new Vector3(0, 3, 0), new Vector3(6, 6, 6));
        Add<CoinScript>(go).value = value;
        return go;
    }

    static GameObject Water()
    {
        GameObject go = Obj("WaterObject");
        GameObject col = Obj("col", go);
        // The Water tag sits on the "col" child, not on the root.
        col.tag = "Water";
        Add<BoxCollider>(col);
        Add<WaterObjectScript>(go);
        return go;
    }

    static GameObject Human(string name)
    {
        GameObject go = Obj(name);
        Add<Animation>(Obj("newbody", go)).clip = new AnimationClip("walk");
        Add<HumanScript>(go);
        return go;
    }

    static GameObject Enemy(string name, float speed, ShootType? shoot)
    {
        GameObject go = Obj(name);
        Add<EnemyBase1>(go).speed = speed;
        if (shoot.HasValue)
        {
            GameObject top = Obj("top", go);
            // The launcher spot hangs under a "top" child.
            Add<MissileLauncherSpot>(Obj("MissileLauncher", top));
            Add<RocketShooterScript>(go).shootType = shoot.Value;
        }
        return go;
    }

    static GameObject Missile(string name, float speed)
    {
        GameObject go = Obj(name);
        Add<EnemyHommingMissileScript>(go).speed = speed;
        return go;
    }

    static GameObject AssetCacher()
    {
        GameObject go = Obj("AssetCacher");
        AssetCacher cacher = Add<AssetCacher>(go);
        cacher.TileAtlas = new Material("TileAtlas");
        // 63 materials per set, Tile1 to Tile63 and TileSet1_1 to TileSet1_63.
        cacher.TileMaterials = Materials("Tile", 63);
        cacher.TileMaterials1 = Materials("TileSet1_", 63);
        return go;
    }
}
