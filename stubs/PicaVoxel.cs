// Stand-in for the PicaVoxel voxel engine: volumes keep real voxel data per frame (nothing is
// meshed or drawn), batches collect voxels, and the particle system records the particles it
// spawns (position, colour, velocity from the caller's function) instead of drawing them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
    public enum VoxelState : byte { Inactive, Active, Hidden }

    public struct Voxel
    {
        public VoxelState State;
        public Color32 Color;

        public bool Active => State == VoxelState.Active;
    }

    public class Volume : MonoBehaviour
    {
        public int XSize, YSize, ZSize;
        public float VoxelSize = 1;
        public Vector3 Pivot;
        public Material Material;
        public Frame Frame;

        public Frame GetCurrentFrame() => Frame;
    }

    /// <summary>One frame of a volume; Voxels is indexed x + XSize * (y + YSize * z).</summary>
    public class Frame : MonoBehaviour
    {
        public Voxel[] Voxels;

        // Nothing is meshed, so there are no chunks to rebuild.
        public void SetChunkAtVoxelPositionDirty(int x, int y, int z) { }
        public void UpdateChunks(bool immediate) { }
    }

    public struct BatchVoxel
    {
        public Voxel Voxel;
        public Vector3 WorldPosition;
    }

    public class Batch : IDisposable
    {
        public List<BatchVoxel> Voxels = new List<BatchVoxel>();

        public Batch(Volume volume) { }

        public void Add(Voxel voxel, int x, int y, int z, Vector3 worldPos) =>
            Voxels.Add(new BatchVoxel { Voxel = voxel, WorldPosition = worldPos });

        public void Dispose() => Voxels = new List<BatchVoxel>();
    }

    public struct Particle
    {
        public Vector3 Position, Velocity;
        public Color32 Color;
    }

    public class VoxelParticleSystem : MonoBehaviour
    {
        public static VoxelParticleSystem Instance;
        public bool CollideNegativeY;
        public List<Particle> Spawned = new List<Particle>();

        void Awake() => Instance = this;

        public void SpawnBatch(Batch batch, Func<Vector3, Vector3> velocityFn)
        {
            foreach (BatchVoxel v in batch.Voxels)
                Spawned.Add(new Particle { Position = v.WorldPosition, Color = v.Voxel.Color, Velocity = velocityFn(v.WorldPosition) });
        }

        public void SpawnBatch2Param(Batch batch, Func<Vector3, Vector3, Vector3> velocityFn, Vector3 basePos)
        {
            foreach (BatchVoxel v in batch.Voxels)
                Spawned.Add(new Particle { Position = v.WorldPosition, Color = v.Voxel.Color, Velocity = velocityFn(v.WorldPosition, basePos) });
        }
    }
}
