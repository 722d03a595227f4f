/*
 * Checks infamy, enemy spawning, turrets and missiles through full runs started by Run. Tests set
 * engine state directly, or through the reflection helpers for private fields, and then advance
 * time with Wait. Enemies and turrets are judged by their distance and heading to the runner, by
 * EnemyCountObject, and by counting active children with a given name. Behind is 200 units back
 * along z, where spawned enemies are placed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Infamy, the enemies, the turrets and the missiles.</summary>
public class EnemyTests
{
    /// <summary>
    /// This point is 200 units behind the runner, where test spawns appear.
    /// </summary>
    static Vector3 Behind => Player.transform.position - new Vector3(0, 0, 200);

    static float Distance(GameObject go) => Vector3.Distance(go.transform.position, Player.transform.position);

    /// <summary>The active objects of that name under the parent.</summary>
    static int Count(Transform parent, string name) =>
        Enumerable.Range(0, parent.childCount).Count(i => parent.GetChild(i).name == name && parent.GetChild(i).gameObject.activeSelf);

    [Fact]
    public void ScorePastTheThresholdsRaisesInfamyAndTheStarsShowIt()
    {
        Run();
        // Two calls, 2 and then 150 points, raise the level twice, to 2.
        Engine.EarnScore(2);
        Engine.EarnScore(150);
        Frame();
        Assert.Equal(2, Engine.InfamyLevel);
        // Star i shows infamy_star only when i is at or below the level, so stars 1 and 2 are lit
        // and stars 3 to 6 are not.
        for (int i = 1; i <= 6; i++)
            Assert.Equal(i <= 2 ? "infamy_star" : "label_infamy_", Path("UI Root/InfamyContainer/InfamyLevel" + i).GetComponent<UISprite>().spriteName);
    }

    /// <summary>
    /// Each row is start level, start score, points earned and expected level. For example, level 5
    /// with score 3333 plus 1 point goes to 6. Level 6 with score 7000 stays at 6, and level 0 plus
    /// 500 points rises only to 1.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 1, 0)]
    [InlineData(0, 0, 500, 1)]
    [InlineData(1, 500, 1, 2)]
    [InlineData(5, 3333, 1, 6)]
    [InlineData(6, 7000, 1, 6)]
    public void EarnScoreRaisesAtMostOneLevelACallUpToSix(int level, int score, int value, int expected)
    {
        Run();
        Engine.InfamyLevel = level;
        Engine.Score = score;
        Engine.EarnScore(value);
        Assert.Equal(expected, Engine.InfamyLevel);
    }

    [Fact]
    public void ALevelRiseSendsAPoliceCarThatChasesAndCatchesTheRunner()
    {
        Run();
        Engine.EarnScore(2);
        Wait(1);
        // The level rise from 2 points puts an Enemy_policecar 180 to 240 units from the runner
        // within a second.
        GameObject car = Find("Enemy_policecar");
        Assert.NotNull(car.GetComponent<EnemyBase1>());
        Assert.InRange(Distance(car), 180, 240);
        Vector3 from = car.transform.position;
        Wait(1);
        // During the next second the car covers 20 to 30 units, and its forward vector points at
        // the runner to within 0.05.
        Assert.InRange(Vector3.Distance(from, car.transform.position), 20, 30);
        Assert.True(Vector3.Distance(car.transform.forward, (Player.transform.position - car.transform.position).normalized) < 0.05f);

        // Once moved to within about 41 units, the car ends the run in under 2 s. Time is slowed
        // to 0.01 and the death animation plays.
        car.transform.position = Player.transform.position + new Vector3(10, 0, 40);
        Wait(2);
        Assert.False(Engine.IsPlaying);
        Assert.Equal(0.01f, Time.timeScale);
        Assert.Equal("anim_death", Player.GetComponent<Animation>().current);
        Wait(6);
        Assert.NotNull(Find("ResultContainer"));
    }

    [Fact]
    public void AnEnemyLeftFarBehindGoesBackToThePool()
    {
        Run();
        Engine.EarnScore(2);
        Wait(1);
        GameObject car = Find("Enemy_policecar");
        // An enemy 600 units behind is deactivated on the next frame. The pool then hands the same
        // object back.
        car.transform.position = Player.transform.position - new Vector3(0, 0, 600);
        Frame();
        Assert.False(car.activeSelf);
        Assert.Equal(0, Engine.EnemyCountObject());
        Assert.Same(car, CacheManager.i.GetObject("enemy", "Enemy_policecar"));
    }

    [Fact]
    public void ALevelRiseForcesTheNextSpawnUpToTheCapOfTheLevelWhileTheRunLasts()
    {
        Run();
        // At level 0 SpawnEnemy adds nothing. After a level rise it adds one enemy, and
        // SpawnEnemyForce still cannot go past the cap of one.
        Engine.SpawnEnemy(Behind);
        Assert.Equal(0, Engine.EnemyCountObject());
        Engine.EarnScore(2);
        Engine.SpawnEnemy(Behind);
        Assert.Equal(1, Engine.EnemyCountObject());
        Engine.SpawnEnemyForce(Behind);
        Assert.Equal(1, Engine.EnemyCountObject());
        Engine.EarnScore(150);
        // At level 2 a second enemy fits.
        Engine.SpawnEnemy(Behind);
        Assert.Equal(2, Engine.EnemyCountObject());

        Engine.EarnScore(250);
        // After GameOver, SpawnEnemy adds nothing, even after more score has been earned.
        Engine.GameOver();
        Engine.SpawnEnemy(Behind);
        Assert.Equal(2, Engine.EnemyCountObject());
    }

    [Fact]
    public void TheThirdCallOfARunRollsAndThenEverySixth()
    {
        Run();
        // Setting InfamyLevel directly raises no level, so no spawn is forced. Removing the enemy
        // after each hit keeps the cap from blocking the next call.
        Engine.InfamyLevel = 5;
        var spawns = new List<int>();
        for (int call = 1; call <= 9; call++)
        {
            Engine.SpawnEnemy(Behind);
            if (Engine.EnemyCountObject() == 0) continue;
            spawns.Add(call);
            Engine.RemoveAllEnemy();
        }
        // Of nine calls, only the 3rd and the 9th spawn.
        Assert.Equal(new[] { 3, 9 }, spawns);
    }

    /// <summary>
    /// Rows give the level, whether one enemy is already present, and the expected spawn rate.
    /// Level 1 with no enemy gives 0.7, and level 2 with an enemy gives half that, 0.35.
    /// </summary>
    [Theory]
    [InlineData(1, false, 0.7f)]
    [InlineData(2, true, 0.35f)]
    [InlineData(4, false, 1f)]
    public void TheRollsChanceFollowsTheLevelAndDoublesWithNoEnemy(int level, bool enemy, float chance)
    {
        Run();
        Engine.InfamyLevel = level;
        int spawned = 0;
        for (int i = 0; i < 200; i++)
        {
            Engine.RemoveAllEnemy();
            if (enemy) Engine.SpawnEnemyForce(Behind);
            // Setting the private counter to 5 before every call makes each of the 200 calls roll.
            SetField(Engine, "currentSpawn", 5);
            int before = Engine.EnemyCountObject();
            Engine.SpawnEnemy(Behind);
            spawned += Engine.EnemyCountObject() - before;
        }
        // The band is ±0.1. For chance 0.35 it accepts 0.25 to 0.45, which is 50 to 90 spawns out
        // of 200.
        Assert.InRange(spawned / 200f, chance - 0.1f, chance + 0.1f);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(4)]
    public void FiveIdleSecondsSendAHomingMissileThatEndsTheRun(int character)
    {
        Run(() =>
        {
            // The character is owned and selected in the saved data before the splash scene loads.
            ElretroUserData.i.PickCharacter(character);
            ElretroUserData.i.CurrentCharacter = character;
        });
        Wait(3);
        Assert.Null(Find("Enemy_hommingMissile"));
        // No missile exists at 3 s, but one does by 4.2 s; Run has already waited 1.2 s. It is
        // aimed at the runner and starts more than 250 units behind on z.
        Wait(1.2f);
        GameObject missile = Find("Enemy_hommingMissile");
        Assert.Same(Player.transform, missile.GetComponent<EnemyHommingMissileScript>().target);
        Assert.True(missile.transform.position.z < Player.transform.position.z - 250);
        // Within 9.8 more seconds the run is over and the missile is inactive.
        Wait(9.8f);
        Assert.False(Engine.IsPlaying);
        Assert.False(missile.activeSelf);
    }

    [Theory]
    [InlineData("EnemyGunShooter", "Enemy_Bullet(Clone)")]
    [InlineData("Enemy_tank", "Enemy_hommingMissile(Clone)")]
    public void TurretsTurnTheirTopToTheRunnerAndFireASecondAfterTheySpawn(string name, string shot)
    {
        Run();
        // The turret is taken from the enemy pool, restarted with Reuse, and placed 100 units back
        // on both x and z.
        GameObject turret = CacheManager.i.GetObject("enemy", name);
        turret.GetComponent<EnemyBase1>().Reuse();
        turret.transform.position = Player.transform.position + new Vector3(-100, 0, -100);
        Transform obstacles = Engine.ObstacleContainer.transform, top = turret.transform.Find("top");
        // No shot exists at 0.9 s. The top's forward matches the flattened runner-to-top direction
        // to within 0.05.
        Wait(0.9f);
        Assert.Equal(0, Count(obstacles, shot));
        Vector3 away = top.position - Player.transform.position;
        away.y = 0;
        Assert.True(Vector3.Distance(top.forward, away.normalized) < 0.05f);
        // By 1.1 s exactly one shot is under the obstacle container.
        Wait(0.2f);
        Assert.Equal(1, Count(obstacles, shot));
    }

    [Fact]
    public void TurretsHoldFireOnceTheRunHasEnded()
    {
        Run();
        GameObject tank = CacheManager.i.GetObject("enemy", "Enemy_tank");
        // The tank is placed 100 units behind, but the run ends before any time passes. Eight
        // seconds then pass with no missile.
        tank.transform.position = Player.transform.position - new Vector3(0, 0, 100);
        Engine.GameOver();
        Wait(8);
        Assert.Equal(0, Count(Engine.ObstacleContainer.transform, "Enemy_hommingMissile(Clone)"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void InfamySixLaunchesTheMissileBaseUntilTheRunEnds(bool drown)
    {
        Run();
        Player.Invinsible = true;
        // This reaches level 6 through EarnScore's threshold, 3333 plus 1. The negative IdleTime
        // keeps the idle missile from coming.
        Engine.InfamyLevel = 5;
        Engine.Score = 3333;
        Engine.EarnScore(1);
        Engine.IdleTime = -30;
        Transform map = Engine.MapGen.transform;
        Wait(2.1f);
        // Missile-base missiles are children of MapGen: one after 2.1 s and two after 4.1 s.
        Assert.Equal(1, Count(map, "Enemy_hommingMissile"));
        Wait(2);
        Assert.Equal(2, Count(map, "Enemy_hommingMissile"));

        Player.Invinsible = false;
        if (drown) Engine.GameOverDrown();
        else Engine.GameOver();
        // After either ending, currentEnemyCount stays unchanged for 12 seconds.
        int spawns = Engine.currentEnemyCount;
        Wait(12);
        Assert.Equal(spawns, Engine.currentEnemyCount);
    }

    [Fact]
    public void AnExplosionThrowsDebrisAndShakesTheCameraForHalfASecond()
    {
        Run();
        int particles = Particles;
        // Explode spawns debris at once. The camera shake is non-zero after one frame and back to
        // zero by 0.6 s.
        Engine.Explode(Player.transform.position, 1);
        Assert.True(Particles > particles);
        Frame();
        Assert.NotEqual(Vector3.zero, Engine.cameraShake);
        Wait(0.6f);
        Assert.Equal(Vector3.zero, Engine.cameraShake);
    }

    [Fact]
    public void AMissileReachingItsTargetReportsToMapGenAndGoes()
    {
        Boot();
        // missileCount is private, so it is set and read through reflection.
        SetField(Engine.MapGen, "missileCount", 1);
        GameObject missile = new GameObject("Missile");
        missile.AddComponent<MissleScript>().SetTarget(Player.transform);
        missile.transform.position = Player.transform.position + new Vector3(50, 10, 0);
        // The missile starts 50 units to the side and 10 above the target. It has not arrived at
        // 0.3 s, but by 0.7 s it has reported and destroyed itself.
        Wait(0.3f);
        Assert.Equal(1, Field<int>(Engine.MapGen, "missileCount"));
        Wait(0.4f);
        Assert.Equal(0, Field<int>(Engine.MapGen, "missileCount"));
        // Unity's equality operator makes a destroyed object compare equal to null.
        Assert.True(missile == null);
    }
}
