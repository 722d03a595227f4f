/*
 * Removes the voxels of PicaVoxelVolume layer by layer from the bottom up, sending each layer's
 * outline voxels to VoxelParticleSystem as particles. Once active, Update adds frame time and
 * calls ThreadFloor, which every StepDelay seconds hands floorStep layers to DestructOnYStep;
 * DestructOnY then hides each layer's voxels and batches its edges. currentFloor carries progress
 * between steps, and the object deactivates once it passes the volume's height. DestructFloor
 * removes one whole layer in a single scan; Destruct removes every voxel inside a radius and is
 * driven by ThreadRadius.
 */
using UnityEngine;

namespace PicaVoxel
{
public class DestructorLinear : MonoBehaviour {
	/// <summary>
	/// Must be assigned before Start, which reads its size; Update does nothing while it is null.
	/// </summary>
	public Volume PicaVoxelVolume;
	public float StepDelay = .1f;
	private float StartRadius;
	private float StopRadius;
	public bool CreateParticles;
    /// <summary>
    /// Layers removed per step. Example: with YSize 10 and floorStep 4, steps take layers 0 to 3, 4
    /// to 7 and 8 to 9; then currentFloor reaches 12 and the object deactivates.
    /// </summary>
    public int floorStep = 4;
    /// <summary>
    /// Period of the z columns that DestructOnY hides without particles; must not be zero, since
    /// both modulo operations by it would throw.
    /// </summary>
    public int skipCount = 4;
	private float radius;
	private float currentTime;

    /// <summary>
    /// Lowest layer of the next step; it only grows, so a later activation finds every layer done
    /// and deactivates again.
    /// </summary>
    private int currentFloor;
    private int MaxFloor;

	/// <summary>
	/// Any activation that runs Start is undone at once, so the layers start falling only on a
	/// later activation, when Start does not run again.
	/// </summary>
	void Start ()
	{
		radius = StartRadius;
		gameObject.SetActive(false);

            Debug.Log($"{PicaVoxelVolume.XSize}/{PicaVoxelVolume.YSize}/{PicaVoxelVolume.ZSize}");
            MaxFloor = PicaVoxelVolume.YSize;
	}
    private void Update()
    {
        if (PicaVoxelVolume == null) return;
        currentTime += Time.deltaTime;
        ThreadFloor();
    }
    /// <summary>
    /// Grows radius by one voxel each StepDelay and runs Destruct, deactivating the object once
    /// radius reaches StopRadius.
    /// </summary>
    private void ThreadRadius()
	{
		if (currentTime >= StepDelay)
		{
			currentTime = 0;
			radius += PicaVoxelVolume.VoxelSize;
			Destruct();
		}

		if (radius >= StopRadius)
			gameObject.SetActive(false);
	}

    private void ThreadFloor()
    {
        // currentTime grows in Update, so steps come about every StepDelay.
        if (currentTime >= StepDelay)
        {
            currentTime = 0;
            DestructOnYStep(currentFloor, floorStep );
            currentFloor += floorStep;
            
        }

        // Checked every frame, so the step that lifts currentFloor past the top also deactivates
        // the object in the same frame.
        if (currentFloor >= MaxFloor)
            gameObject.SetActive(false);
    }

    private void DestructOnYStep(int floor,int step)
    {
        Batch batch = new Batch(PicaVoxelVolume);
        for (int i = 0; i < step; i++)
        {
            // All layers of one step share a single batch. Each DestructOnY call spawns its own
            // layer's voxels and then clears the batch.
            DestructOnY(floor + i, batch);
        }
        batch.Dispose();
    }

    private void DestructOnY(int floor,Batch batch)
    {
        // Layers at or above YSize are ignored, which lets the last step overrun the top.
        if (floor >= PicaVoxelVolume.YSize) return;
        // World-space centre of voxel (0, 0, 0); the increments step one voxel along the volume's
        // rotated axes.
        Vector3 initialPosition = PicaVoxelVolume.transform.position + (transform.rotation * (-PicaVoxelVolume.Pivot + Vector3.one * (PicaVoxelVolume.VoxelSize * 0.5f)));
        Vector3 xIncrement = PicaVoxelVolume.transform.rotation * new Vector3(PicaVoxelVolume.VoxelSize, 0, 0);
        Vector3 yIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, PicaVoxelVolume.VoxelSize, 0);
        Vector3 zIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, 0, PicaVoxelVolume.VoxelSize);
        Vector3 constructorPosition = transform.position;
        Frame frame = PicaVoxelVolume.GetCurrentFrame();

        var checkPosition = initialPosition;
        var y = floor;
        var yOffset = yIncrement * y;
        int xEdgeMin = 0, xEdgeMax = 0;
        // Holds the x of every active voxel in this layer, once per voxel, so its minimum and
        // maximum are the layer's outer x columns.
        var ListMask = new System.Collections.Generic.List<int>();
        for (int x = 0; x < PicaVoxelVolume.XSize; x++)
        { 
            for (int z = 0; z < PicaVoxelVolume.ZSize; z++)
            {
                if(frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active)
                {
                    ListMask.Add(x);
                }
            }
        }
        // An empty layer is left untouched and adds nothing to the batch.
        if(ListMask.Count == 0) return;
        xEdgeMin = Mathf.Min(ListMask.ToArray());
        xEdgeMax = Mathf.Max(ListMask.ToArray());
        Debug.Log($"xEdge : {floor} = {xEdgeMin}/{xEdgeMax}");

        var extMask = new System.Collections.Generic.List<int>();

        // Shifts the hidden-column pattern per layer. Example: skipCount 4 and floor 5 give
        // skipmod 1, so z = 3, 7, 11 are hidden, while floor 4 hides z = 0, 4, 8.
        int skipmod = floor % skipCount;
        for (var x = 0; x < PicaVoxelVolume.XSize; x++)
        {
            var xOffset = xIncrement * x;
            extMask = new System.Collections.Generic.List<int>();
            for (var z = 0; z < PicaVoxelVolume.ZSize; z++)
            {
                // Every skipCount-th column is hidden with no particle, whether it was active or
                // not.
                if ((z + skipmod) % skipCount == 0)
                {
                    frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                    frame.SetChunkAtVoxelPositionDirty(x, y, z);
                }
                else
                {
                    var zOffset = zIncrement * z;
                    checkPosition.x = initialPosition.x + xOffset.x + yOffset.x + zOffset.x;
                    checkPosition.y = initialPosition.y + xOffset.y + yOffset.y + zOffset.y;
                    checkPosition.z = initialPosition.z + xOffset.z + yOffset.z + zOffset.z;

                    if (frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active)
                    {
                        // Voxels in the outermost x columns become particles; the rest are hidden
                        // and their z kept in extMask for the row-edge pass.
                        if (x == xEdgeMin || x == xEdgeMax)
                        {
                            Voxel voxelData = frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];
                            voxelData.Color = (Color32)((Color)voxelData.Color * PicaVoxelVolume.Material.GetColor("_Tint"));
                            batch.Add(voxelData, x, y, z, checkPosition);

                            frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                            frame.SetChunkAtVoxelPositionDirty(x, y, z);
                        }
                        else
                        {
                            extMask.Add(z);
                            frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                            frame.SetChunkAtVoxelPositionDirty(x, y, z);
                        }
                    }
                }
            }
            // For each x row, the lowest and highest z among the hidden inner voxels also become
            // particles, so particles trace the layer's outline; the loop acts only on those two
            // ends, or on one if they match.
            if (extMask.Count > 0)
            {
                int zEdgeMin = 0, zEdgeMax = 0;

                zEdgeMax = Mathf.Max(extMask.ToArray());
                zEdgeMin = Mathf.Min(extMask.ToArray());
                for (var z = zEdgeMin; z <= zEdgeMax; z++)
                {
                    if (z != zEdgeMin && z != zEdgeMax) continue;
                    var zOffset = zIncrement * z;
                    checkPosition.x = initialPosition.x + xOffset.x + yOffset.x + zOffset.x;
                    checkPosition.y = initialPosition.y + xOffset.y + yOffset.y + zOffset.y;
                    checkPosition.z = initialPosition.z + xOffset.z + yOffset.z + zOffset.z;
                    // These voxels were already set to Hidden above and are read again only to add
                    // them to the batch.
                    Voxel voxelData = frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];
                    voxelData.Color = (Color32)((Color)voxelData.Color * PicaVoxelVolume.Material.GetColor("_Tint"));
                    batch.Add(voxelData, x, y, z, checkPosition);

                    frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                    frame.SetChunkAtVoxelPositionDirty(x, y, z);
                }
            }
        }

        // Clearing the list keeps the shared batch from spawning this layer again with the next
        // one; with particles off, the list is not cleared and keeps growing until DestructOnYStep
        // disposes the batch.
        if (CreateParticles && batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
        {
            VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosTransform);
            batch.Voxels.Clear();
        }
    }
    /// <summary>
    /// Removes every active voxel of one layer, each as a particle, scanning all layers but acting
    /// only where y equals floor.
    /// </summary>
    private void DestructFloor(int floor)
	{
		Batch batch = new Batch(PicaVoxelVolume);
        Vector3 initialPosition = PicaVoxelVolume.transform.position + (transform.rotation * (-PicaVoxelVolume.Pivot + Vector3.one * (PicaVoxelVolume.VoxelSize * 0.5f)));
        Vector3 xIncrement = PicaVoxelVolume.transform.rotation * new Vector3(PicaVoxelVolume.VoxelSize, 0, 0);
        Vector3 yIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, PicaVoxelVolume.VoxelSize, 0);
        Vector3 zIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, 0, PicaVoxelVolume.VoxelSize);
        Vector3 constructorPosition = transform.position;
        Frame frame = PicaVoxelVolume.GetCurrentFrame();

        var checkPosition = initialPosition;

        for (var x = 0; x < PicaVoxelVolume.XSize; x++)
        {
            var xOffset = xIncrement * x;
            for (var y = 0; y < PicaVoxelVolume.YSize; y++)
            {
                var yOffset = yIncrement * y;
                for (var z = 0; z < PicaVoxelVolume.ZSize; z++)
                {
                    var zOffset = zIncrement * z;
                    checkPosition.x = initialPosition.x + xOffset.x + yOffset.x + zOffset.x;
                    checkPosition.y = initialPosition.y + xOffset.y + yOffset.y + zOffset.y;
                    checkPosition.z = initialPosition.z + xOffset.z + yOffset.z + zOffset.z;

                    if (frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active && y == floor)
                    {
                        Voxel voxelData = frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];
                        voxelData.Color = (Color32)((Color)voxelData.Color * PicaVoxelVolume.Material.GetColor("_Tint"));
                        batch.Add(voxelData, x, y, z, checkPosition);

                        frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                        frame.SetChunkAtVoxelPositionDirty(x, y, z);
                        Debug.Log($"Particle : [{currentFloor}] {x},{y},{z}:{checkPosition}/{voxelData.Color}");
                    }
                }
            }
        }

        if (CreateParticles && batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
        {
            VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosTransform);
        }
        batch.Dispose();
    }
        /// <summary>
        /// Removes every active voxel whose centre lies within radius of this object's position,
        /// each becoming a particle.
        /// </summary>
        private void Destruct()
	{
		Batch batch = new Batch(PicaVoxelVolume);
        Vector3 initialPosition = PicaVoxelVolume.transform.position + (transform.rotation * (-PicaVoxelVolume.Pivot + Vector3.one * (PicaVoxelVolume.VoxelSize * 0.5f)));
        Vector3 xIncrement = PicaVoxelVolume.transform.rotation * new Vector3(PicaVoxelVolume.VoxelSize, 0, 0);
        Vector3 yIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, PicaVoxelVolume.VoxelSize, 0);
        Vector3 zIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, 0, PicaVoxelVolume.VoxelSize);
        Vector3 constructorPosition = transform.position;
        Frame frame = PicaVoxelVolume.GetCurrentFrame();

        var checkPosition = initialPosition;

        for (var x = 0; x < PicaVoxelVolume.XSize; x++)
        {
            var xOffset = xIncrement * x;
            for (var y = 0; y < PicaVoxelVolume.YSize; y++)
            {
                var yOffset = yIncrement * y;
                for (var z = 0; z < PicaVoxelVolume.ZSize; z++)
                {
                    var zOffset = zIncrement * z;
                    checkPosition.x = initialPosition.x + xOffset.x + yOffset.x + zOffset.x;
                    checkPosition.y = initialPosition.y + xOffset.y + yOffset.y + zOffset.y;
                    checkPosition.z = initialPosition.z + xOffset.z + yOffset.z + zOffset.z;

                    if (frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active &&
                        Vector3.Distance(constructorPosition, checkPosition) <= radius)
                    {
                        Voxel voxelData = frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];
                        voxelData.Color = (Color32)((Color)voxelData.Color * PicaVoxelVolume.Material.GetColor("_Tint"));
                        batch.Add(voxelData, x, y, z, checkPosition);

                        frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                        frame.SetChunkAtVoxelPositionDirty(x, y, z);
                    }
                }
            }
        }

        if (CreateParticles && batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
        {
            VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosTransform);
        }
        batch.Dispose();
    }

	/// <summary>
	/// Vertical-only vector: this object's height minus the voxel's height jittered by up to one
	/// unit; x and z are zeroed so particles do not spread sideways.
	/// </summary>
	Vector3 funcPosTransform(Vector3 pos)
	{
		Vector3 f = (transform.position - (pos + UnityEngine.Random.insideUnitSphere)) * 1f;
		f.x = f.z = 0;
		return f;
	}
	}
}
