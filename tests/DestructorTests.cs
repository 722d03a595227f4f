/*
 * Checks the voxel destructors that sit on obstacle prefabs by driving the real game loop. Each
 * test boots to the main screen and builds an obstacle through Building. It reaches the building's
 * DestructorCircularFall under VS/Destructor and calls one of its destruct methods. Game time is
 * then advanced with Wait or Frame. The test reads the volume's current-frame voxels, the particle
 * count and the engine score. Active counts one horizontal layer, taking a voxel's layer as index
 * / 10 % 10.
 */
using System.Linq;
using PicaVoxel;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>The destructors of src/PicaVoxel on the obstacle prefabs (10 x 10 x 10 voxels of size 1).</summary>
public class DestructorTests
{
    /// <summary>A new building of that type beside the runner on the main screen, started.</summary>
    static ObstacleScript Building(int index, bool start = true)
    {
        // Boot gives every building a freshly generated game, so score and particle counts start
        // from that boot.
        Boot();
        GameObject go = Object.Instantiate(GameConfig.GetObstacle("OBS_" + index));
        go.transform.parent = Engine.ObstacleContainer.transform;
        // The building is placed 100 units along x from the runner.
        go.transform.position = Player.transform.position + new Vector3(100, 0, 0);
        ObstacleScript obs = go.GetComponent<ObstacleScript>();
        obs.ParseData(new ObstacleData { index = index, name = "OBS_" + index });
        // One frame lets the new components start; start: false skips it for the test that
        // destructs before any frame has run.
        if (start) Frame();
        return obs;
    }

    static DestructorCircularFall Destructor(ObstacleScript obs) => obs.transform.Find("VS").Find("Destructor").GetComponent<DestructorCircularFall>();

    /// <summary>
    /// The destructor's edits show up in this current-frame array. For example, index 345 is in
    /// layer 345 / 10 % 10 = 4.
    /// </summary>
    static Voxel[] Voxels(ObstacleScript obs) => obs.transform.Find("VS").GetComponent<Volume>().GetCurrentFrame().Voxels;

    /// <summary>The active voxels of layer y.</summary>
    static int Active(ObstacleScript obs, int y) => Voxels(obs).Where((v, i) => i / 10 % 10 == y).Count(v => v.Active);

    [Fact]
    public void DestructAllHidesTheBuildingOverARubbleFloorAndCountsItOnce()
    {
        ObstacleScript obs = Building(1);
        int particles = Particles;
        // DestructAll runs twice, but Score is still 1 afterwards, so a building is counted only
        // once.
        Destructor(obs).DestructAll();
        Destructor(obs).DestructAll();

        Assert.Equal(1, Engine.Score);
        Assert.True(Particles > particles);
        Voxel[] voxels = Voxels(obs);
        // For i from 0 to 99 the index i % 10 + 100 * (i / 10) always falls in layer 0. For
        // example, i = 23 gives 3 + 200 = 203, and 203 / 10 % 10 = 0. This selects the whole
        // rubble floor.
        Assert.All(Enumerable.Range(0, 100).Select(i => voxels[i % 10 + 100 * (i / 10)]), v =>
        {
            Assert.True(v.Active);
            Assert.Contains(v.Color, new Color32[] { Color.black, Color.gray });
        });
        // Layers 2 to 9 must be hidden; layer 1 is left unchecked.
        Assert.All(voxels.Where((v, i) => i / 10 % 10 >= 2), v => Assert.Equal(VoxelState.Hidden, v.State));
    }

    /// <summary>
    /// topLeft is how many top-layer voxels are still active right after Destruct: 0 for fall, all
    /// 100 for explode, and 84 for directional.
    /// </summary>
    [Theory]
    [InlineData(CustomDestructMode.MODE_FALL, 0)]
    [InlineData(CustomDestructMode.MODE_EXPLODE, 100)]
    [InlineData(CustomDestructMode.MODE_DIRECTIONAL, 84)]
    public void SteppedDestructionGrowsFromItsCentreAndThenRemovesTheVolume(CustomDestructMode mode, int topLeft)
    {
        ObstacleScript obs = Building(1);
        DestructorCircularFall destructor = Destructor(obs);
        int particles = Particles;
        destructor.Destruct(mode);
        Assert.Equal(topLeft, Active(obs, 9));

        // Half a second later every layer from 2 up is empty and the floor layer is full again.
        Wait(0.5f);
        Assert.All(Enumerable.Range(2, 8), y => Assert.Equal(0, Active(obs, y)));
        Assert.Equal(100, Active(obs, 0));
        Assert.True(Particles > particles);
        // Neither this stepped destruction nor the DestructAll that follows it adds to the score.
        destructor.DestructAll();
        Assert.Equal(0, Engine.Score);

        // After three more seconds the Volume component has been removed from VS and the
        // destructor object is inactive.
        Wait(3);
        Assert.Null(obs.transform.Find("VS").GetComponent<Volume>());
        Assert.False(destructor.gameObject.activeSelf);
    }

    [Fact]
    public void ADestructBeforeTheFirstFrameStillRunsToTheEnd()
    {
        // No frame runs between creation and Destruct, yet the destructor still deactivates within
        // 3.5 seconds.
        DestructorCircularFall destructor = Destructor(Building(1, start: false));
        destructor.Destruct(CustomDestructMode.MODE_EXPLODE);
        Wait(3.5f);
        Assert.False(destructor.gameObject.activeSelf);
    }

    [Fact]
    public void ADirectionalBlastIsCentredOnTheSideItIsAimedAt()
    {
        DestructorCircularFall destructor = Destructor(Building(1));
        destructor.DestructDirectional(Vector3.left);
        // When aimed along Vector3.left, the destructor moves to local x = -6 within the volume.
        Assert.Equal(new Vector3(-6, 0, 0), destructor.transform.localPosition);
    }

    [Fact]
    public void ASecondSmashReplaysTheCachedDebrisInTheBuildingsColour()
    {
        ObstacleScript obs = Building(1);
        // The first smash comes before the particle count is taken, so Skip(particles) below sees
        // only debris from the second smash.
        obs.Destruct();
        int particles = Particles;
        obs.Destruct();
        // The expected colour is the building's own colorHex converted with HexToColor.
        Color32 colour = ElretroUtil.HexToColor(obs.config.colorHex);
        Assert.NotEmpty(VoxelParticleSystem.Instance.Spawned.Skip(particles));
        Assert.All(VoxelParticleSystem.Instance.Spawned.Skip(particles), p => Assert.Equal(colour, p.Color));
    }

    [Fact]
    public void ATowerFallsFourFloorsAStepOnceItsFloorsAreActivated()
    {
        // Building type 5 has a Floors child that stays inactive until the building is destructed.
        ObstacleScript obs = Building(5);
        GameObject floors = obs.transform.Find("VS").Find("Floors").gameObject;
        Assert.False(floors.activeSelf);
        obs.Destruct();
        Assert.True(floors.activeSelf);
        Assert.Equal(1, Engine.Score);

        int particles = Particles;
        Wait(0.1f);
        // After 0.1 s the four bottom layers are gone and layers 4 to 9 are still full.
        Assert.All(Enumerable.Range(0, 10), y => Assert.Equal(y < 4 ? 0 : 100, Active(obs, y)));
        // Each layer's outline crumbles once: 30, 32, 32 and 30 voxels.
        Assert.Equal(particles + 124, Particles);
        // By 0.4 s every layer is empty and Floors has been deactivated. A later DestructAll
        // leaves the score at 1.
        Wait(0.3f);
        Assert.All(Enumerable.Range(0, 10), y => Assert.Equal(0, Active(obs, y)));
        Assert.False(floors.activeSelf);
        Destructor(obs).DestructAll();
        Assert.Equal(1, Engine.Score);
    }

    [Fact]
    public void TheSimBurstsSomeGuideVoxelsAtThePositionAndLeavesTheGuideWhole()
    {
        Boot();
        int particles = Particles;
        Vector3 pos = new Vector3(100, 0, 100);
        // The missile base's DestructorSim is asked for a grey burst at pos.
        Find("EnemyMissileBase").GetComponent<DestructorSim>().Destruct(pos, Color.gray);

        Particle[] burst = VoxelParticleSystem.Instance.Spawned.Skip(particles).ToArray();
        // The burst may hold from 1 to 63 particles. Each one lies 0 to 3 units above pos on every
        // axis.
        Assert.InRange(burst.Length, 1, 63);
        Assert.All(burst, p => Assert.All(new[] { p.Position.x - pos.x, p.Position.y - pos.y, p.Position.z - pos.z }, d => Assert.InRange(d, 0, 3)));
        // The burst does not deactivate any voxel of the engine's PicaVoxelFrame.
        Assert.True(Engine.PicaVoxelFrame.Voxels.All(v => v.Active));
    }
}
