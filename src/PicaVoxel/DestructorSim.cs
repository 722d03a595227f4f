/*
 * Turns a random selection of a voxel volume's active voxels into debris particles. Destruct takes
 * the volume from ElretroEngine.i and walks its current frame. It gathers picked voxels into a
 * Batch at world positions offset from the given origin, then hands the batch to the shared
 * VoxelParticleSystem with funcPosExplode as the function that computes each particle's launch
 * vector.
 */
using UnityEngine;

namespace PicaVoxel
{
    public class DestructorSim : MonoBehaviour
    {
        public int posX;
        public int posY;
        public Volume PicaVoxelVolume;
        public float StartRadius;
        public float StopRadius;
        public bool CreateParticles;
        public float StepDelay = 0.1f;

        float radius;
        int radiusMultiplier = 3;
        float currentTime;
        public CustomDestructMode ExplodeMode;
        Vector3 explodeDirection = Vector3.right;
        int explodeSteps;
        float VoxelSelectPer = 0.05f;
        bool launchDestroy;
        public int SkipCount = 3;
        public bool showDebris = true;
        public bool IsDestroyed;

        void Start()
        {
        }

        private void Update()
        {
        }

        public void Destruct(Vector3 pos, Color color)
        {
            // This overwrites any volume assigned in the inspector on every call.
            PicaVoxelVolume = ElretroEngine.i.PicaVoxelVolume;

            Frame currentFrame = PicaVoxelVolume.GetCurrentFrame();

            Batch batch = new Batch(PicaVoxelVolume);
            float VoxelSize = PicaVoxelVolume.VoxelSize;
            for (int x = 0; x < PicaVoxelVolume.XSize; x++)
            {
                for (int y = 0; y < PicaVoxelVolume.YSize; y++)
                {
                    for (int z = 0; z < PicaVoxelVolume.ZSize; z++)
                    {
                        // The flat index is x-fastest, so with XSize 4 and YSize 3, voxel (1,2,1)
                        // sits at 1 + 4*(2 + 3*1) = 21.
                        if (!currentFrame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active)
                        {
                            continue;
                        }

                        if (ElretroUtil.PercentFlag(VoxelSelectPer))
                        {
                            Voxel v = currentFrame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];

                            // The voxel grid is laid out from pos, each index step adding
                            // VoxelSize along its axis.
                            Vector3 vpos = new Vector3(pos.x + x * VoxelSize,
                                          pos.y + y * VoxelSize,
                                          pos.z + z * VoxelSize);

                            batch.Add(v, x, y, z, vpos);
                        }
                    }
                }
            }

            // With no voxels picked, or no particle system instance, nothing spawns, but the batch
            // is still disposed.
            if (batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
            {
                VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosExplode);
            }

            batch.Dispose();
        }

        Vector3 funcPosExplode(Vector3 pos)
        {
            // The offset from this object, jittered by up to 2 units, is scaled by a random factor
            // from 1.5 to 3.
            return (pos - transform.position + Random.insideUnitSphere * 2.0f) * Random.Range(1.5f, 3.0f);
        }
    }
}
