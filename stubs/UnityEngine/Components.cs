// Stand-in for UnityEngine's built-in components and assets (Camera, colliders, renderers, meshes,
// materials, textures, text assets, audio, animation): plain state, nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Host.MainCamera();
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // World bounds from position, center, size and scale; rotation is ignored.
        internal void GetBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 mid = transform.position + Vector3.Scale(scale, center);
            Vector3 half = Vector3.Scale(new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)), size) / 2;
            min = mid - half;
            max = mid + half;
        }
    }

    public class MeshCollider : Collider { }

    public class Renderer : Behaviour
    {
        public Material[] materials = new Material[0];

        /// <summary>As in Unity, the first use gives this renderer its own copy of the material.</summary>
        public Material material
        {
            get
            {
                if (materials.Length > 0 && !materials[0].instanced)
                    materials[0] = new Material(materials[0]) { instanced = true };
                return materials.Length > 0 ? materials[0] : null;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector3[] normals;
        public Vector2[] uv;
    }

    public class Material : Object
    {
        internal bool instanced;
        public Color color = Color.white;

        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; }

        // The stand-in keeps one colour; every colour property reads it.
        public Color GetColor(string property) => color;
    }

    public class Shader : Object { }

    public class Texture2D : Object { }

    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>Records what it plays instead of playing it.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool loop;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public readonly List<string> played = new List<string>();

        public void Play() { isPlaying = true; isPaused = false; played.Add(clip?.name); }
        public void Stop() { isPlaying = false; isPaused = false; }
        public void Pause() { if (isPlaying) isPaused = true; }
        public void UnPause() { isPaused = false; }
        public void PlayOneShot(AudioClip oneShot, float volume = 1) { if (!mute) played.Add(oneShot?.name); }
    }

    public enum AnimationPlayMode { Queue }

    public class AnimationClip : Object
    {
        public AnimationClip(string name) { this.name = name; }
    }

    /// <summary>Keeps the clips by name and which one plays; a clip plays until another replaces it.</summary>
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public List<string> clipNames = new List<string>();
        public string current;

        public bool isPlaying => current != null;

        public void AddClip(AnimationClip newClip, string newName) { if (newClip != null) clipNames.Add(newName); }
        public void Play() => current = clip?.name;
        public bool Play(string animation) { if (!clipNames.Contains(animation)) return false; current = animation; return true; }
        public void Play(string animation, AnimationPlayMode mode) => Play(animation);
        public void PlayQueued(string animation) { }
        public void Stop() => current = null;
    }
}
