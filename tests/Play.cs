using System;
using System.Reflection;
using PicaVoxel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game on the stand-in host with the example's scenes and prefabs, from a fresh start
/// (empty saved data, a new seed) in every test.
/// </summary>
static class Play
{
    static bool registered;

    /// <summary>A fresh host and game; saved data can be set before the splash scene loads.</summary>
    public static void Fresh(Action prefs = null)
    {
        if (!registered) Scenes.Register();
        registered = true;
        Host.Reset();
        foreach (Type t in new[] { typeof(ElretroEngine), typeof(ElretroUserData), typeof(CacheManager), typeof(PregameCacher), typeof(SequenceCacher) })
            t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        GameConfig.isLoaded = false;
        MapGen.IsGameStarted = false;
        CharacterInventoryNested.NeedToReload = false;
        CharacterInventoryNested.Restored = false;
        CharacterInventoryNested.ScrollEnabled = true;
        prefs?.Invoke();
    }

    /// <summary>Boots to the main screen: the world is generated and btnPlay shows.</summary>
    public static void Boot(Action prefs = null)
    {
        Fresh(prefs);
        Host.LoadScene(Scenes.Splash);
        Wait(8);
        Assert.NotNull(GameObject.Find("btnPlay"));
    }

    /// <summary>Boots and starts a run; the runner moves once the launch delay has passed.</summary>
    public static void Run(Action prefs = null)
    {
        Boot(prefs);
        Click("btnPlay");
        Wait(1.2f);
    }

    public static void Wait(float seconds) => Program.Wait(seconds);
    public static void Frame() => Host.Step(Program.Frame);
    public static void Click(string path) => Assert.True(Program.Click(path), path);
    public static void Tap(float x, float y) => Program.Tap(x, y);

    public static ElretroEngine Engine => ElretroEngine.i;
    public static PlayerScript Player => ElretroEngine.i.playerScript;
    public static GameObject Find(string name) => GameObject.Find(name);
    public static string Text(string path) => Path(path).GetComponent<UILabel>().text;

    /// <summary>An object by "Root/child/..." path, inactive ones included below the root.</summary>
    public static GameObject Path(string path)
    {
        string[] parts = path.Split('/');
        Transform t = GameObject.Find(parts[0]).transform;
        for (int i = 1; i < parts.Length; i++) t = t.Find(parts[i]);
        return t.gameObject;
    }

    public static T Field<T>(object target, string name) =>
        (T)(target as Type ?? target.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
            .GetValue(target is Type ? null : target);

    public static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    public static int Particles => VoxelParticleSystem.Instance.Spawned.Count;
}
