/*
 * Tests the runner, touch steering, tile streaming, smashing, coins, items, water and character
 * selection. Each test runs a full game through Play, moves the runner or places objects near it,
 * and advances time. It then checks the engine, the saved user data, the UI labels and the scene
 * objects. NearestBuilding and Building set up a building for the runner to hit. Building skips
 * Boot and Frame, so it is only called during a run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>The character, the run and the world it smashes.</summary>
public class PlayerTests
{
    /// <summary>The intact map building nearest the runner; the runner is put 30 units before it.</summary>
    static ObstacleScript NearestBuilding()
    {
        Transform container = Engine.ObstacleContainer.transform;
        // Skips children without an ObstacleScript, buildings already destroyed, names not
        // starting with OBS_, and index 27. Index 27 is the building the mushroom test places
        // itself.
        ObstacleScript obs = Enumerable.Range(0, container.childCount)
            .Select(i => container.GetChild(i).GetComponent<ObstacleScript>())
            .Where(o => o != null && !o.IsDestroyed && o.name.StartsWith("OBS_") && o.data.index != 27)
            .OrderBy(o => Vector3.Distance(o.transform.position, Player.transform.position)).First();
        Player.ChangeDir(PlayerScript.DIR_UP);
        // The runner faces up and is placed 30 units south and 5 units east of the building, so it
        // runs into it.
        Player.transform.position = obs.transform.position + new Vector3(5, 0, -30);
        return obs;
    }

    /// <summary>A new building of that type 20 units ahead of the runner.</summary>
    static ObstacleScript Building(int index)
    {
        // Unlike the destructor tests' helper, this neither boots nor steps a frame.
        GameObject go = Object.Instantiate(GameConfig.GetObstacle("OBS_" + index));
        go.transform.parent = Engine.ObstacleContainer.transform;
        // The building is 20 units ahead of the runner and 10 units to its left.
        go.transform.position = Player.transform.position + new Vector3(-10, 0, 20);
        ObstacleScript obs = go.GetComponent<ObstacleScript>();
        obs.ParseData(new ObstacleData { index = index, name = "OBS_" + index });
        return obs;
    }

    [Fact]
    public void FirstLaunchLoadsCharacterZeroWhichDancesUnderTheCamera()
    {
        Boot();
        Assert.Equal(0, Player.characterId);
        Assert.Equal(0, ElretroUserData.i.CurrentCharacter);
        Assert.Equal("anim_dance", Player.GetComponent<Animation>().current);
        // On the main screen the camera sits 60 units behind the runner on z, checked to 3 decimal
        // places.
        Assert.Equal(Player.transform.position.z - 60, Camera.main.transform.position.z, 3);
    }

    /// <summary>
    /// Each row is the saved character id, the owned ids, and the acceptable loaded ids. An unowned
    /// saved 5 falls back to 0. A saved -1 may load 0 or the owned 7.
    /// </summary>
    [Theory]
    [InlineData(5, new int[0], new[] { 0 })]
    [InlineData(5, new[] { 5 }, new[] { 5 })]
    [InlineData(-1, new[] { 7 }, new[] { 0, 7 })]
    public void SavedCharacterLoadsWhenOwnedElseZeroAndMinusOneIsAnOwnedPick(int saved, int[] owned, int[] expected)
    {
        Boot(() =>
        {
            ElretroUserData.i.CurrentCharacter = saved;
            foreach (int id in owned) ElretroUserData.i.PickCharacter(id);
        });
        Assert.Contains(Player.characterId, expected);
    }

    [Fact]
    public void PlayStartsTheRunAndTapsOnEitherHalfTurnLeftOrRight()
    {
        Run();
        Assert.True(Player.IsActive);
        float z = Player.transform.position.z;
        Wait(1);
        // The runner covers more than 50 units of z in the first second.
        Assert.True(Player.transform.position.z > z + 50);

        // Tap positions are fractions of the screen. In the default mode a tap turns relative to
        // the current heading. From up, a right-half tap gives right. From right, a left-half tap
        // gives up, and a second one gives left.
        Tap(0.8f, 0.3f);
        Assert.Equal(PlayerScript.DIR_RIGHT, Player.chaDirection);
        float x = Player.transform.position.x;
        Wait(1);
        Assert.True(Player.transform.position.x > x + 50);
        Tap(0.2f, 0.3f);
        Assert.Equal(PlayerScript.DIR_UP, Player.chaDirection);
        Tap(0.2f, 0.3f);
        Assert.Equal(PlayerScript.DIR_LEFT, Player.chaDirection);
    }

    [Fact]
    public void WideModeQuadrantsSetTheHeadingAndThePauseCornerIsIgnored()
    {
        Run();
        // In wide mode each screen quadrant sets an absolute heading. The tap at (0.95, 0.9) falls
        // in the pause corner and leaves the heading unchanged.
        Engine.navigationMode = NavigationMode.Wide;
        Tap(0.2f, 0.3f);
        Assert.Equal(PlayerScript.DIR_LEFT, Player.chaDirection);
        Tap(0.8f, 0.3f);
        Assert.Equal(PlayerScript.DIR_DOWN, Player.chaDirection);
        Tap(0.8f, 0.7f);
        Assert.Equal(PlayerScript.DIR_RIGHT, Player.chaDirection);
        Tap(0.95f, 0.9f);
        Assert.Equal(PlayerScript.DIR_RIGHT, Player.chaDirection);
        Tap(0.2f, 0.7f);
        Assert.Equal(PlayerScript.DIR_UP, Player.chaDirection);
    }

    [Fact]
    public void TheTileWindowFollowsTheRunnerAcrossCells()
    {
        Run();
        Wait(3);
        Transform tiles = Engine.TileContainer.transform;
        List<SpriteTileScript> live = Enumerable.Range(0, tiles.childCount).Select(i => tiles.GetChild(i).GetComponent<SpriteTileScript>()).ToList();
        // 121 tiles exist after three seconds of running.
        Assert.Equal(121, live.Count);
        // Tiles are 40 units apart, so z = 720 gives row 18. A row above 16 shows the runner has
        // crossed many cells.
        int col = Mathf.RoundToInt(Player.transform.position.x / 40), row = Mathf.RoundToInt(Player.transform.position.z / 40);
        Assert.True(row > 16);
        Assert.Contains(live, t => t.col == col && t.row == row);
        // No tile more than four rows behind the runner's row is still alive.
        Assert.DoesNotContain(live, t => t.row < row - 4);
    }

    [Fact]
    public void SmashingABuildingScoresAndLeavesFirePeopleDebrisAndTheDestroyedFlag()
    {
        Run();
        ObstacleScript obs = NearestBuilding();
        int particles = Particles;
        // Setting IdleTime to 3 lets the smash be shown to reset the idle timer below 1.
        Engine.IdleTime = 3;
        Wait(0.6f);

        Assert.True(obs.IsDestroyed);
        Transform container = Engine.ObstacleContainer.transform;
        // The runner may smash more than one building in 0.6 s, so the score is compared with the
        // count of all destroyed obstacles.
        Assert.Equal(Enumerable.Range(0, container.childCount).Count(i => container.GetChild(i).GetComponent<ObstacleScript>()?.IsDestroyed == true), Engine.Score);
        Assert.True(Engine.IdleTime < 1);
        Transform vs = obs.transform.Find("VS");
        Assert.Contains(Enumerable.Range(0, vs.childCount), i => vs.GetChild(i).name == "FireFlame(Clone)");
        Assert.Contains(Enumerable.Range(0, vs.childCount), i => vs.GetChild(i).name.StartsWith("MiscHuman"));
        Assert.True(Particles > particles);
        // The smash leaves voxel sequences cached under the obstacle's data name.
        Assert.True(SequenceCacher.i.HasVoxelSequences(obs.data.name));

        // Rebuilt, the tile shows debris where the building stood.
        DestructorCircular(obs, out int posX, out int posY);
        // posX and posY are map grid cells; four of them span one tile. For example, posX 37
        // belongs to tile column floor(37 / 4) = 9.
        Assert.True(GameConfig.GetObstacleData(posX, posY).Value.destroyed);
        Transform tiles = Engine.TileContainer.transform;
        SpriteTileScript tile = Enumerable.Range(0, tiles.childCount).Select(i => tiles.GetChild(i).GetComponent<SpriteTileScript>())
            .First(t => t.col == Mathf.FloorToInt(posX / 4f) && t.row == Mathf.FloorToInt(posY / 4f));
        // Re-placing the tile rebuilds its content. A DEB_ obstacle then stands within a unit of
        // where the building was.
        tile.SetPos(tile.col, tile.row, 1);
        Wait(0.2f);
        Transform obstacles = Engine.ObstacleContainer.transform;
        Assert.Contains(Enumerable.Range(0, obstacles.childCount).Select(i => obstacles.GetChild(i)),
            t => t.name.StartsWith("DEB_") && Vector3.Distance(t.position, obs.transform.position) < 1);
    }

    static void DestructorCircular(ObstacleScript obs, out int posX, out int posY)
    {
        PicaVoxel.DestructorCircularFall d = obs.transform.Find("VS").Find("Destructor").GetComponent<PicaVoxel.DestructorCircularFall>();
        posX = d.posX;
        posY = d.posY;
    }

    [Fact]
    public void EveryCoinEveryThSmashDropsACoinInTheRunnersWay()
    {
        Run();
        // Each GetCoin call counts toward a coin. After 39 calls return false, the next smash
        // drops a Coin.
        for (int i = 0; i < 39; i++) Assert.False(Engine.GetCoin());
        Building(1);
        Wait(0.4f);
        Assert.Equal(1, Engine.Score);
        Assert.NotNull(Find("Coin(Clone)"));
    }

    [Fact]
    public void ATouchedCoinIsEarnedSavedAndShown()
    {
        Run();
        // A 3x coin placed 15 units ahead is touched within half a second. It adds 3 to both the
        // saved and the run coins, shows +3, and disappears.
        GameObject coin = Object.Instantiate(GameConfig.Get3xCoin());
        coin.transform.position = Player.transform.position + new Vector3(0, 0, 15);
        Wait(0.5f);
        Assert.Equal(3, ElretroUserData.i.Coin);
        Assert.Equal(3, Engine.Coin);
        Assert.Equal("+3", Text("UI Root/GameUI/CoinEffect"));
        Assert.Null(Find("Coin3x(Clone)"));
    }

    [Fact]
    public void TheMushroomBuildingGivesAnItemOrCoins()
    {
        Run();
        Building(27);
        Wait(0.5f);
        // The test passes if the item bar is active or 4 coins were paid.
        Assert.True(Engine.itemScript.gameObject.activeSelf || ElretroUserData.i.Coin == 4);
    }

    [Fact]
    public void RedMakesTheRunnerInvincibleUntilTheItemBarRunsOut()
    {
        Run();
        // No idle missile comes in this test, so only the GameOver calls below can end the run.
        Engine.IdleTime = -20;
        // Red puts mushroom_red on the item bar. While the bar lasts, GameOver returns false and
        // the run goes on.
        Engine.EffectItem(MushroomType.Red);
        Assert.Equal("mushroom_red", Path("UI Root/GameUI/ItemBar/progress").GetComponent<UISprite>().spriteName);
        Assert.False(Engine.GameOver());
        Assert.True(Engine.IsPlaying);
        Wait(5);
        // At 5 s the bar is 0.4 to 0.6 full. By 10.5 s it is hidden, invincibility is off, and
        // GameOver succeeds.
        Assert.InRange(Path("UI Root/GameUI/ItemBar/progress").GetComponent<UISprite>().fillAmount, 0.4f, 0.6f);
        Wait(5.5f);
        Assert.False(Engine.itemScript.gameObject.activeSelf);
        Assert.False(Player.Invinsible);
        Assert.True(Engine.GameOver());
    }

    [Fact]
    public void BlueSpeedsTheRunnerUpAndGreenPaysCoins()
    {
        Run();
        Engine.EffectItem(MushroomType.Blue);
        float z = Player.transform.position.z;
        Wait(1);
        // With Blue the runner covers 85 to 95 units of z in a second.
        Assert.InRange(Player.transform.position.z - z, 85, 95);

        Engine.EffectItem(MushroomType.Green);
        // Green pays 4 coins. Once character 22 is owned, the next Green pays 12, taking the total
        // from 4 to 16.
        Assert.Equal(4, ElretroUserData.i.Coin);
        ElretroUserData.i.PickCharacter(22);
        Engine.EffectItem(MushroomType.Green);
        Assert.Equal(16, ElretroUserData.i.Coin);
    }

    [Fact]
    public void RunningIntoWaterRaisesItsColliderAndDrownsTheRunner()
    {
        Run();
        // GeneratedMap is a private static table, so Field is given the type. Its keys are two
        // numbers joined by '_'. Keys are sorted first so the same water chunk is picked each
        // time.
        Hashtable map = Field<Hashtable>(typeof(GameConfig), "GeneratedMap");
        string key = map.Keys.Cast<string>().OrderBy(k => k).First(k => ((MapData)map[k]).WaterList.Count > 0);
        WaterData water = ((MapData)map[key]).WaterList[0];
        // Chunks are 16 cells wide. For example, key 2_3 with water at cell (5, 7) gives col 37
        // and row 55.
        int col = int.Parse(key.Split('_')[0]) * 16 + water.col, row = int.Parse(key.Split('_')[1]) * 16 + water.row;
        Assert.True(GameConfig.IsWaterTile(col, row));
        Player.ChangeDir(PlayerScript.DIR_UP);
        // The runner faces up and starts 45 units before the water cell's z = row * 40.
        Player.transform.position = new Vector3(col * 40, 0, row * 40 - 45);
        Wait(1.5f);

        // Drowning creates a WaterObject and ends the run. The result screen appears within 4 more
        // seconds.
        Assert.NotNull(Find("WaterObject"));
        Assert.False(Engine.IsPlaying);
        Wait(4);
        Assert.NotNull(Find("ResultContainer"));
    }

    [Fact]
    public void ChoosingAnotherCharacterReloadsThePlayerAndTheTilesTakeItsTileOffset()
    {
        // Character 10 is owned before the splash scene loads. Ten presses of btnRight bring the
        // selector to it.
        Boot(() => ElretroUserData.i.PickCharacter(10));
        Click("btnCharacter");
        for (int i = 0; i < 10; i++) Click("btnRight");
        // The name label includes NGUI colour markup around the name.
        Assert.Equal("[709F97]Boomer[-]", Text("CharacterSelectCover/TxtCharacterName"));
        Click("btnCharacterSelect");
        Wait(0.5f);

        Assert.Equal(10, Player.characterId);
        Assert.Equal(10, ElretroUserData.i.CurrentCharacter);
        // Character 10 uses tile offset 1, so the tiles' first material name starts with
        // TileSet1_.
        Assert.Equal(1, GameConfig.TileOffset);
        Assert.Null(Find("CharacterSelectContainer"));
        Assert.StartsWith("TileSet1_", Engine.TileContainer.transform.GetChild(0).GetComponent<MeshRenderer>().materials[0].name);
    }
}
