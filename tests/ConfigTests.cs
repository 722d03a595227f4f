using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Boot, the config, the world's map data and the saved user data.</summary>
public class ConfigTests
{
    /// <summary>
    /// Read through reflection on every use, so it always follows the world that GameConfig
    /// currently holds.
    /// </summary>
    static Hashtable World => Field<Hashtable>(typeof(GameConfig), "GeneratedMap");

    /// <summary>The first obstacle of the piece at that cell of the world, in world grid coordinates.</summary>
    static ObstacleData Obstacle(string piece, out int col, out int row)
    {
        ObstacleData obs = ((MapData)World[piece]).ObstacleList[0];
        // For "1_2" and a first obstacle at local col 3, row 5, this gives col 1*64+3 = 67 and row
        // 2*64+5 = 133; the piece must have at least one obstacle.
        col = int.Parse(piece.Split('_')[0]) * 64 + obs.col;
        row = int.Parse(piece.Split('_')[1]) * 64 + obs.row;
        return obs;
    }

    [Fact]
    public void BootLoadsTheConfigWarmsThePoolAndAsksForTheGameScene()
    {
        Fresh();
        Host.LoadScene(Scenes.Splash);
        // One second in, the config is loaded but the game scene is not yet there, so MapGen is
        // still missing.
        Wait(1);
        Assert.True(GameConfig.isLoaded);
        Assert.Equal(3, GameConfig.GlobalTileDic.Count);
        Assert.Equal("OBS_27", ((GlobalObstacleConfig)GameConfig.GlobalObstacleDic[27]).name);
        // Character ids run 0 to 30 in order, so there are 31 characters.
        Assert.Equal(Enumerable.Range(0, 31), GameConfig.CharacterList.Select(c => c.id));
        Assert.NotNull(GameConfig.ObstacleList["obstacles/OBS_5"]);
        Assert.Null(Find("MapGen"));

        // By 4.5 seconds the second stage has run: the pool is warmed, the misc obstacles and base
        // sprite tile are loaded, and the splash UI has given way to the scene holding MapGen.
        Wait(3.5f);
        Assert.Equal(6, Field<Hashtable>(CacheManager.i, "Pool").Count);
        Assert.NotNull(GameConfig.ObstacleList["misc/MiscHuman13"]);
        Assert.NotNull(Engine.BaseSpriteTile);
        Assert.NotNull(Find("MapGen"));
        Assert.Null(Find("UI Root(Splash)"));
    }

    [Fact]
    public void GenerateWorldPlacesSixteenDistinctPiecesWithTheirWater()
    {
        Boot();
        Assert.True(GameConfig.isMapGenerated);
        Hashtable world = World;
        Assert.Equal(16, world.Count);
        // Each of the 16 world cells holds a different design out of 23, indexes 0 to 22.
        List<int> pieces = world.Values.Cast<MapData>().Select(m => m.index).ToList();
        Assert.Equal(16, pieces.Distinct().Count());
        Assert.All(pieces, p => Assert.InRange(p, 0, 22));

        List<WaterData> water = Field<List<WaterData>>(typeof(GameConfig), "WaterDataList");
        Assert.NotEmpty(water);
        foreach (WaterData w in water)
        {
            // The water entry's tileIndexX and tileIndexY name its world cell, and the piece there
            // must carry the same index as tileIndex.
            MapData piece = (MapData)world[w.tileIndexX + "_" + w.tileIndexY];
            Assert.Equal(piece.index, w.tileIndex);
            // Water ids carry their piece in the thousands: for piece 7 an id such as 7042 loses
            // 42 to the modulo and leaves 7000.
            Assert.Equal(piece.index * 1000, w.id - w.id % 1000);
            // Looking up by piece index and local cell must return this very entry.
            Assert.Equal(GameConfig.GetWaterData(w.tileIndex, w.col, w.row).Value.id, w.id);
            Assert.Contains(w, piece.WaterList);
        }
    }

    [Fact]
    public void LookUpsWrapNegativeAndFarPositionsRoundTheWorld()
    {
        Boot();
        for (int x = -3; x < 3; x++)
            Assert.Equal(GameConfig.GetGraphicTileIndex(x + 64, 70), GameConfig.GetGraphicTileIndex(x, 6));
        // Map data wraps by piece: column -1 falls in the last piece of row 0, "3_0", and row 127
        // in "0_3".
        Assert.Same(World["3_0"], GameConfig.GetMapDataByPos(-1, 0));
        Assert.Same(World["0_3"], GameConfig.GetMapDataByPos(0, 127));

        Obstacle("1_2", out int col, out int row);
        Assert.True(GameConfig.GetObstacleData(col, row).HasValue);
        // A shift of 256, four pieces of 64, on each axis must land on the same obstacle.
        Assert.Equal(GameConfig.GetObstacleData(col, row), GameConfig.GetObstacleData(col - 256, row + 256));
        // Every fourth tile of a piece is a road, with no building on it.
        Assert.False(GameConfig.GetObstacleData(col - col % 16, row).HasValue);

        Engine.IsPlaying = false;
        // With Engine.IsPlaying off, the look-up at 5,5 answers "0" rather than a world tile.
        Assert.Equal("0", GameConfig.GetGraphicTileIndex(5, 5));
    }

    [Fact]
    public void WaterLookUpsFindTheWaterCellsOnly()
    {
        Boot();
        // Table order changes from run to run, so the keys are sorted; the rectangle is wider than
        // one cell.
        string key = World.Keys.Cast<string>().OrderBy(k => k).First(k => ((MapData)World[k]).WaterList.Exists(v => v.colCount > 1));
        WaterData w = ((MapData)World[key]).WaterList.Find(v => v.colCount > 1);
        // Water cells count 16 a piece: for key "2_1" and local col 5, row 3, this gives col 37
        // and row 19.
        int col = int.Parse(key.Split('_')[0]) * 16 + w.col, row = int.Parse(key.Split('_')[1]) * 16 + w.row;

        Assert.True(GameConfig.IsWaterTile(col, row));
        // Minus 64 columns and plus 64 rows is four 16-cell pieces each way, so the same water
        // cell answers.
        Assert.True(GameConfig.IsWaterTile(col - 64, row + 64));
        // Positions are 40 units a cell, with col*40 at the cell's centre, so an offset of 3 stays
        // in the cell.
        Assert.True(GameConfig.IsWaterByPosition(col * 40 + 3, row * 40 - 3));
        // Off the centre, the neighbour on that side decides: a rectangle's corner cell has water
        // to its right and none to its left.
        Assert.True(GameConfig.IsWaterByPosition(col * 40 + 10, row * 40 + 10));
        Assert.False(GameConfig.IsWaterByPosition(col * 40 - 10, row * 40 - 10));
        Assert.False(GameConfig.IsWaterTile(0, row));
        Assert.False(GameConfig.IsWaterByPosition(0, row * 40));
    }

    [Fact]
    public void ReportedDestructionsKeepTheDestroyedFlagInTheWorld()
    {
        Boot();
        Obstacle("1_2", out int col, out int row);
        // col+256 and row-256 name the same cell a world away, so the flag lands on the obstacle
        // at col, row.
        GameConfig.ReportDestruction(col + 256, row - 256);
        Assert.True(GameConfig.GetObstacleData(col, row).Value.destroyed);

        ObstacleData other = ((MapData)World["2_1"]).ObstacleList[1];
        // ReportDestruct takes the piece key and the local cell as "colxrow"; piece 2_1 starts at
        // column 128 and row 64, hence the offsets below.
        GameConfig.ReportDestruct("2_1", other.col + "x" + other.row);
        Assert.True(GameConfig.GetObstacleData(128 + other.col, 64 + other.row).Value.destroyed);
        // The piece's first obstacle keeps its flag clear, so only the reported cell changed.
        Assert.False(GameConfig.GetObstacleData(128 + ((MapData)World["2_1"]).ObstacleList[0].col, 64 + ((MapData)World["2_1"]).ObstacleList[0].row).Value.destroyed);
    }

    /// <summary>
    /// Two tile entries and three obstacles: index 1 covering two cells from 1,1, index 3 alone at
    /// 2,2 turned 90 degrees, and index 99, which the map's Has does not know.
    /// </summary>
    const string TestMap = "<map><tiles>129,12</tiles>" +
        "<obstacle index=\"1\" col=\"1\" row=\"1\" colCount=\"2\" rowCount=\"1\" />" +
        "<obstacle index=\"3\" col=\"2\" row=\"2\" rotation=\"90\" /><obstacle index=\"99\" col=\"5\" row=\"5\" /></map>";

    [Fact]
    public void LoadMapTestMakesThatPieceTheOneMapGenRenders()
    {
        Boot();
        GameConfig.LoadMapTest(TestMap);
        MapData map = GameConfig.GetMapData();
        Assert.Equal(new[] { "129", "12" }, map.TileList);
        // The 2-by-1 obstacle is split into one entry per covered cell, 1x1 and 2x1, both also in
        // ObstacleTable.
        Assert.Equal(new[] { "1x1", "2x1" }, map.ObstacleList.Where(o => o.index == 1).Select(o => o.col + "x" + o.row));
        Assert.True(map.ObstacleTable.ContainsKey("2x1"));
        // IsUsed and IsSingle tell the multi-cell index 1 apart from the single-cell index 3.
        Assert.True(map.IsUsed(1) && !map.IsSingle(1));
        Assert.True(map.IsSingle(3) && !map.IsUsed(3));
        Assert.False(map.Has(99));

        // RenderObstacles is invoked by name with no delay, and the wait lets it run; only
        // children with z below 100 are counted.
        Find("MapGen").GetComponent<MapGen>().Invoke("RenderObstacles", 0);
        Wait(0.2f);
        Transform container = Engine.ObstacleContainer.transform;
        List<Transform> placed = Enumerable.Range(0, container.childCount).Select(container.GetChild).Where(t => t.position.z < 100).ToList();
        // Cell 2,2 at 40 units a cell gives 80, 0, 80; the y angle is rounded because it comes
        // back through a quaternion.
        Assert.Contains(placed, t => t.name == "OBS_3(Clone)" && t.position == new Vector3(80, 0, 80) && Mathf.RoundToInt(t.eulerAngles.y) == 90);
        // Both cells of the 2-by-1 obstacle get an instance.
        Assert.Equal(2, placed.Count(t => t.name.StartsWith("OBS_1")));
        Assert.Contains(Host.Errors, e => e.StartsWith("obsolete found"));
    }

    /// <summary>
    /// Loads only the config, with no scene booted, for tests that need no world.
    /// </summary>
    static void Config()
    {
        Fresh();
        GameConfig.Init();
    }

    [Fact]
    public void EarlyAndEveryTenthGachaDrawAnUnownedTierOneCharacter()
    {
        Config();
        // Each of the first four draws gives a tier-1 character the user did not own, and the user
        // owns it afterwards; with the character owned from the start, that makes five.
        for (int draw = 1; draw <= 4; draw++)
        {
            CharacterData c = GameConfig.PickGacha();
            Assert.Equal(1, c.tier);
            Assert.True(c.IsNew);
            Assert.True(ElretroUserData.i.HasCharacter(c.id));
        }
        Assert.Equal(5, ElretroUserData.i.TotalCharacter);
        // A GachaCount of 9 makes the next draw the tenth, which again must be tier 1 and new.
        ElretroUserData.i.GachaCount = 9;
        CharacterData tenth = GameConfig.PickGacha();
        Assert.Equal(1, tenth.tier);
        Assert.True(tenth.IsNew);
    }

    [Fact]
    public void LaterGachaDrawsWeighByOddAndRepeatsAreNotNew()
    {
        Config();
        ElretroUserData.i.GachaCount = 10;
        List<CharacterData> draws = new List<CharacterData>();
        for (int i = 0; i < 300; i++)
        {
            // Stepping past every count ending in 9 keeps all 300 draws away from the guaranteed
            // tier-1 draw, so they follow the odds.
            if (ElretroUserData.i.GachaCount % 10 == 9) ElretroUserData.i.GachaCount++;
            draws.Add(GameConfig.PickGacha());
        }
        Assert.DoesNotContain(draws, c => c.odd == 0);
        // Weighted by odd, tier 1 comes out more than three times as often as tier 3, and
        // characters with odd 0 never.
        Assert.True(draws.Count(c => c.tier == 1) > 3 * draws.Count(c => c.tier == 3));
        Assert.Contains(draws, c => c.tier == 3);
        Assert.Contains(draws, c => !c.IsNew);
    }

    [Fact]
    public void WithEveryTierOneOwnedAnEarlyDrawFallsBackToAll()
    {
        Config();
        // With every tier-1 character owned, no unowned tier-1 is left for an early draw.
        foreach (CharacterData c in GameConfig.CharacterList.Where(c => c.tier == 1)) ElretroUserData.i.PickCharacter(c.id);
        Assert.NotEqual(1, GameConfig.PickGacha().tier);
    }

    [Fact]
    public void GachaUnpickedGivesTwoOtherCharacters()
    {
        Config();
        CharacterData picked = GameConfig.GetCharacterData(7);
        List<CharacterData> others = GameConfig.GachaUnpicked(picked);
        Assert.Equal(2, others.Select(c => c.id).Distinct().Count());
        // Character 0 is kept out as well as the picked one.
        Assert.DoesNotContain(others, c => c.id == 7 || c.id == 0);
    }

    [Fact]
    public void UserDataIsSavedAndReadBackAfterARestart()
    {
        Fresh();
        ElretroUserData user = ElretroUserData.i;
        // A new user starts with CurrentCharacter -2, sound on and no tribute wait.
        Assert.Equal(-2, user.CurrentCharacter);
        Assert.True(user.SoundEnabled);
        Assert.Equal(0, user.LeftTribute());
        user.Coin = 120;
        user.BestScore = 33;
        user.PlayCount = 4;
        user.CurrentCharacter = 22;
        user.SoundEnabled = false;
        user.RatedApp = true;
        user.PickCharacter(22);
        user.PickCharacter(5);
        // Picking 5 twice still counts once: with 0 owned from the start, 22 and 5 give a total of
        // three.
        user.PickCharacter(5);
        user.ResetTribute();

        // Clearing the PlayerPrefs cache and the user-data singleton forces both to be read back
        // from the file, as after a restart.
        typeof(PlayerPrefs).GetField("values", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(ElretroUserData).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        user = ElretroUserData.i;
        Assert.Equal((120, 33, 4, 22, false, true), (user.Coin, user.BestScore, user.PlayCount, user.CurrentCharacter, user.SoundEnabled, user.RatedApp));
        Assert.Equal(3, user.TotalCharacter);
        // ResetTribute started a six-hour wait, 21600 seconds, less up to 5 for the time the test
        // took.
        Assert.InRange(user.LeftTribute(), 6 * 3600 - 5, 6 * 3600);
        // With character 22 owned and current, double coin is on; RemoveCharacter(22) below turns
        // it off.
        Assert.True(user.IsDoubleCoin);
        Assert.Contains(user.PickRandomCharacter(), new[] { 0, 5, 22 });

        user.RemoveCharacter(22);
        Assert.False(user.IsDoubleCoin);
        // Character 0 stays owned, and the total drops from 3 to 2.
        Assert.True(user.HasCharacter(0));
        Assert.Equal(2, user.TotalCharacter);
    }

    [Fact]
    public void CacheManagerHandsOutPooledObjectsByName()
    {
        Fresh();
        GameConfig.Init();
        // GetObject takes a group and a name and gives the object under that plain name; while
        // nothing is returned, each call makes a new one.
        GameObject car = CacheManager.i.GetObject("enemy", "Enemy_policecar");
        Assert.Equal("Enemy_policecar", car.name);
        Assert.True(car.activeSelf);
        Assert.NotSame(car, CacheManager.i.GetObject("enemy", "Enemy_policecar"));

        car.SetActive(false);
        CacheManager.i.ReturnObject(car);
        // The same object is returned twice, and the next GetObject hands that object back, active
        // again.
        CacheManager.i.ReturnObject(car);
        Assert.Same(car, CacheManager.i.GetObject("enemy", "Enemy_policecar"));
        Assert.True(car.activeSelf);

        CacheManager.i.ReturnObject(car);
        UnityEngine.Object.Destroy(car);
        // After a frame the pooled object counts as destroyed, so GetObject makes a new one
        // instead of handing it out.
        Frame();
        Assert.NotSame(car, CacheManager.i.GetObject("enemy", "Enemy_policecar"));
    }
}
