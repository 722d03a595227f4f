/*
 * Removes the voxels of the Volume on the parent object, in a sphere that grows step by step or
 * all at once, and turns some removed voxels into VoxelParticleSystem particles. Destruct and
 * DestructDirectional pick a mode and let AutoGenerateRadius place this object at the sphere's
 * centre and set the radius range. Update then calls HandleExplode every StepDelay seconds,
 * widening radius and hiding the active voxels inside it, until radius reaches StopRadius and
 * RemoveObs runs three seconds later. DestructAll instead clears the whole volume in one pass and
 * adds fire and human objects. IsDestroyed is shared, so after any Destruct call DestructAll does
 * nothing.
 */
using UnityEngine;

namespace PicaVoxel
{
    public class DestructorCircularFall : MonoBehaviour {
        public float StepDelay = .1f;
        /// <summary>
        /// Chance, from 0 to 1, that DestructAll sends a removed voxel to the particle batch as
        /// well as hiding it; .05 picks about one voxel in twenty.
        /// </summary>
        private float VoxelSelectPer = .05f;
        /// <summary>
        /// posX and posY are passed unchanged to GameConfig.ReportDestruction when DestructAll
        /// runs.
        /// </summary>
        public int posX;
        public int posY;
	    /// <summary>
	    /// Overwritten in Awake with the parent's Volume, so an inspector value does not last;
	    /// Update does nothing while it is null.
	    /// </summary>
	    public Volume PicaVoxelVolume;
	    /// <summary>
	    /// World-space radii that AutoGenerateRadius derives from the volume's size; the steps grow
	    /// radius until it reaches StopRadius.
	    /// </summary>
	    public float StartRadius;
	    public float StopRadius;
	    public bool CreateParticles;
	    
	    /// <summary>
	    /// Current sphere radius around this object's position; each step removes the active voxels
	    /// whose centres lie within it.
	    /// </summary>
	    private float radius;
	    private float currentTime;

        /// <summary>
        /// Chooses the layout in AutoGenerateRadius and the particle direction function when
        /// spawning; a mode other than the three handled changes neither and spawns no particles.
        /// </summary>
        public CustomDestructMode ExplodeMode;
        /// <summary>
        /// Counts HandleExplode calls. It only grows, so only the first step in this component's
        /// life skips particles.
        /// </summary>
        private int explodeSteps = 0;
        /// <summary>
        /// Voxel sizes added to radius per step; AutoGenerateRadius sets 4 for MODE_EXPLODE and 5
        /// for MODE_DIRECTIONAL, while MODE_FALL keeps the current value.
        /// </summary>
        private int radiusMultiplier = 3;

        /// <summary>
        /// Divisor in SkipOrExplode() and must not be zero. AutoGenerateRadius resets it to 20, so
        /// the inspector value only matters when DestructAll runs without a Destruct call first.
        /// </summary>
        public int SkipCount = 3;
        /// <summary>
        /// True while steps are running; Update ignores the timer until it is set and clears it
        /// once radius reaches StopRadius.
        /// </summary>
        private bool launchDestroy = false;
        public bool IsDestroyed = false;
	    /// <summary>
	    /// Shifts the sphere centre in AutoGenerateRadius and adds a push of five times itself to
	    /// every particle in funcPosDirectional.
	    /// </summary>
	    private Vector3 explodeDirection = Vector3.right;
        /// <summary>
        /// When true, the bottom layer and a random share of the second layer are recoloured and
        /// left standing.
        /// </summary>
        public bool showDebris = true;

        void Awake()
	    {
		    // This object must be a child of the object that holds the Volume.
		    PicaVoxelVolume = transform.parent.GetComponent<Volume>();
	    }
   
	    void Start ()
	    {
            // Start resets the radius to StartRadius, unless a Destruct call that activated this
            // object has already launched the steps.
            if (launchDestroy) return;
            AutoGenerateRadius();
            radius = StartRadius;
            launchDestroy = false;
	    }
        private void Update()
	    {
            if (PicaVoxelVolume == null) return;
            
            if (!launchDestroy) return;

            // Update runs at most one step per frame, even when a long frame spans several
            // StepDelay intervals, because HandleExplode resets currentTime to zero.
            currentTime += Time.deltaTime;
		    if (currentTime >= StepDelay)
		    {
                HandleExplode();
            }
            // RemoveObs is scheduled only once: launchDestroy is cleared here, so later frames
            // return before reaching this check.
            if (radius >= StopRadius)
            {
                launchDestroy = false;
                Invoke("RemoveObs", 3.0f);
            }
        }

        private void RemoveObs()
        {
            // Destroys only the parent's Volume component, not its GameObject.
            gameObject.SetActive(false);
            Destroy(PicaVoxelVolume);
        }

        private void HandleExplode()
        {
            currentTime = 0;
            // Example: VoxelSize 0.5 and radiusMultiplier 4 widen the sphere by 2 world units per
            // step.
            radius += PicaVoxelVolume.VoxelSize * radiusMultiplier;
            bool showParticle = true;
            // The first step spawns no particle.
            if (explodeSteps == 0) showParticle = false;
            else showParticle = true;
            explodeSteps += 1;
            Destruct(showParticle);
        }

        /// <summary>
        /// Sets up the layout now but starts the steps after delay seconds through Invoke;
        /// IsDestroyed is already true while waiting.
        /// </summary>
        public void Destruct(CustomDestructMode mode, float delay)
        {
            IsDestroyed = true;
            ExplodeMode = mode;
            AutoGenerateRadius();
            Invoke("LaunchDestruct", delay);
        }
        /// <summary>
        /// Sets up the layout and runs the first step at once.
        /// </summary>
        public void Destruct(CustomDestructMode mode)
        {
            IsDestroyed = true;
            ExplodeMode = mode;
            AutoGenerateRadius();
            LaunchDestruct();
        }
        private void LaunchDestruct()
        {
            // Resetting currentTime makes the next Update step wait a full StepDelay after this
            // immediate one; activating the object lets Update run.
            currentTime = 0f;
            launchDestroy = true;
            gameObject.SetActive(true);
            HandleExplode();
        }
        /// <summary>
        /// Unlike Destruct, no step runs immediately. The first step waits for Update and
        /// StepDelay. explodeDirection is set first, so AutoGenerateRadius places the centre on that
        /// side.
        /// </summary>
        public void DestructDirectional(Vector3 inputVector)
        {
            IsDestroyed = true; 
            ExplodeMode = CustomDestructMode.MODE_DIRECTIONAL;
            explodeDirection = inputVector;
            AutoGenerateRadius();
            currentTime = 0f;
            launchDestroy = true;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns true with probability per: .05 gives about 5 percent and 0 never; float
        /// Random.Range can return 1 itself, so 1 is almost, not quite, always.
        /// </summary>
        private bool SkipOrExplode(float per)
        {
            if (UnityEngine.Random.Range(0f, 1f) < per) return true;
            return false;
        }
        /// <summary>
        /// Integer Random.Range returns 0 to 899. With SkipCount 20, the 45 multiples of 20 give a
        /// 5 percent chance; with SkipCount 3, the 300 multiples of 3 give one in three.
        /// </summary>
        private bool SkipOrExplode()
        {
            if (UnityEngine.Random.Range(0, 900) % SkipCount == 0) return true;
            return false;
        }

        /// <summary>
        /// Places this object, in the parent's local space, at the sphere's centre and sets the
        /// radius range, but not radius itself. Example: a 40 by 20 by 30 volume with VoxelSize 0.5
        /// gives StartRadius 20 × 0.5 / 2 = 5 and StopRadius 40 × 0.5 = 20, doubled to 40 in
        /// MODE_DIRECTIONAL.
        /// </summary>
        private void AutoGenerateRadius()
        {
            this.SkipCount = 20;
            if (this.ExplodeMode == CustomDestructMode.MODE_EXPLODE)
            {
                // Middle of the footprint at y = 0, so lower voxels come within the radius before
                // higher ones.
                var checkPosition = new Vector3(PicaVoxelVolume.VoxelSize * PicaVoxelVolume.XSize / 2.0f, 0.0f,
                    PicaVoxelVolume.VoxelSize * PicaVoxelVolume.ZSize / 2.0f);
                transform.localPosition = checkPosition;
                var vSizes = new int[] { PicaVoxelVolume.XSize, PicaVoxelVolume.YSize, PicaVoxelVolume.ZSize };
                int vMax = Mathf.Max(vSizes);
                int vMin = Mathf.Min(vSizes);
                StartRadius = vMin * PicaVoxelVolume.VoxelSize / 2.0f;
                StopRadius = vMax * PicaVoxelVolume.VoxelSize;

                radiusMultiplier = 4;
                StepDelay = .1f;
            }
            else if (this.ExplodeMode == CustomDestructMode.MODE_FALL)
            {
                // Middle of the whole volume, so the sphere grows outward from the centre.
                var checkPosition = new Vector3(PicaVoxelVolume.VoxelSize * PicaVoxelVolume.XSize / 2.0f,
                    PicaVoxelVolume.VoxelSize * PicaVoxelVolume.YSize / 2.0f ,PicaVoxelVolume.VoxelSize * PicaVoxelVolume.ZSize / 2.0f);
                transform.localPosition = checkPosition;
                var vSizes = new int[] { PicaVoxelVolume.XSize, PicaVoxelVolume.YSize, PicaVoxelVolume.ZSize };
                int vMax = Mathf.Max(vSizes);
                int vMin = Mathf.Min(vSizes);
                StartRadius = vMin * PicaVoxelVolume.VoxelSize / 2.0f;
                StopRadius = vMax * PicaVoxelVolume.VoxelSize;
            }
            else if (this.ExplodeMode == CustomDestructMode.MODE_DIRECTIONAL)
            {
                // Half the footprint scaled by the direction's x and z, then one more unit along
                // the direction. Example: a 40 by 30 footprint, VoxelSize 0.5 and direction (1, 0,
                // 0) give (10, 0, 0) + (1, 0, 0) = (11, 0, 0).
                var checkPosition = 
                    new Vector3(
                        (PicaVoxelVolume.VoxelSize * PicaVoxelVolume.XSize / 2.0f)*this.explodeDirection.x, 
                        0.0f ,
                        PicaVoxelVolume.VoxelSize * PicaVoxelVolume.ZSize / 2.0f *this.explodeDirection.z );
                checkPosition = this.explodeDirection + checkPosition;
                transform.localPosition = checkPosition;
                var vSizes = new int[] { PicaVoxelVolume.XSize, PicaVoxelVolume.YSize, PicaVoxelVolume.ZSize };
                int vMax = Mathf.Max(vSizes);
                int vMin = Mathf.Min(vSizes);
                StartRadius = vMin * PicaVoxelVolume.VoxelSize / 2.0f;
                StopRadius = vMax * PicaVoxelVolume.VoxelSize*2f;

                radiusMultiplier = 5;
                StepDelay = .1f;
            }
        }
        /// <summary>
        /// Marks the object destroyed without removing voxels, so DestructAll returns at once
        /// afterwards.
        /// </summary>
        public void SetDestroyed()
        {
            IsDestroyed = true;
        }

        /// <summary>
        /// Removes every active voxel in one pass without radius, timer or AutoGenerateRadius, so
        /// ExplodeMode and SkipCount keep whatever values they hold.
        /// </summary>
        public void DestructAll()
        {
            if (IsDestroyed) return;
            // Behind the IsDestroyed guard, the collider removal, report and score each happen at
            // most once per object.
            Destroy(transform.parent.GetComponent<BoxCollider>());
            GameConfig.ReportDestruction(posX, posY);
            IsDestroyed = true;
            ElretroEngine.i.EarnScore(1);
            var frame = PicaVoxelVolume.GetCurrentFrame();

            // Without the explosion, the frame's whole GameObject is hidden and no particles are
            // made.
            if (!ElretroEngine.i.ShowExplosion)
            {
                frame.gameObject.SetActive(false);
                ShowFire();
                ShowHuman();
                return;
                
            }
            gameObject.SetActive(true);
            Batch batch = new Batch(PicaVoxelVolume);

            // World-space centre of voxel (0, 0, 0): pivot subtracted and half a voxel added; each
            // increment then steps one voxel along the volume's rotated axes.
            Vector3 initialPosition = PicaVoxelVolume.transform.position + (transform.rotation * (-PicaVoxelVolume.Pivot + Vector3.one * (PicaVoxelVolume.VoxelSize * 0.5f)));
            Vector3 xIncrement = PicaVoxelVolume.transform.rotation * new Vector3(PicaVoxelVolume.VoxelSize, 0, 0);
            Vector3 yIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, PicaVoxelVolume.VoxelSize, 0);
            Vector3 zIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, 0, PicaVoxelVolume.VoxelSize);
            Vector3 constructorPosition = transform.position;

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

                        // Voxels are stored x fastest, then y, then z: in a 40 by 20 volume, voxel
                        // (1, 2, 3) sits at 1 + 40 × (2 + 20 × 3) = 2481.
                        if (frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active)
                        {
                            if (showDebris)
                            {
                                // Debris voxels are recoloured but stay active, so they remain as
                                // rubble; continue skips the removal below.
                                if (y == 0)
                                {
                                    frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Color = ElretroEngine.i.GetDebrisColor();
                                    continue;
                                }
                                else if (y == 1 && SkipOrExplode())
                                {
                                    frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Color = ElretroEngine.i.GetDebrisColor();
                                    continue;
                                }
                            }
                            // About one removed voxel in twenty also becomes a particle, its
                            // colour multiplied by the material's _Tint to match the rendered
                            // voxel.
                            if (SkipOrExplode(VoxelSelectPer))
                            {
                                Voxel voxelData = frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];
                                voxelData.Color = (Color32)((Color)voxelData.Color * PicaVoxelVolume.Material.GetColor("_Tint"));
                                batch.Add(voxelData, x, y, z, checkPosition);

                                frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                                frame.SetChunkAtVoxelPositionDirty(x, y, z);
                            }
                            else
                            {
                                frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                                frame.SetChunkAtVoxelPositionDirty(x, y, z);
                            }
                        }
                    }
                }
            }
            frame.UpdateChunks(true);
            if (CreateParticles && batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
            {
                // The batch is disposed whether or not a mode matched.
                if (ExplodeMode == CustomDestructMode.MODE_FALL)
                    VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosTransform);
                else if (ExplodeMode == CustomDestructMode.MODE_EXPLODE)
                    VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosExplode);
                else if (ExplodeMode == CustomDestructMode.MODE_DIRECTIONAL)
                    VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosDirectional);
            }
            batch.Dispose();
            // Fire and human objects are added whether or not the explosion was shown.
            ShowFire();
            ShowHuman();
        }

        private Vector3 GetRandomRotation()
        {
            Vector3 ret = Vector3.zero;
            // Half the time the object turns 90 degrees about y, otherwise it stays unrotated.
            if (UnityEngine.Random.Range(0f, 1f) > .5f) ret.y = 90f;
            return ret;
        }

        private void ShowFire()
        {
            // Integer Random.Range excludes its maximum, so this gives one or two flames.
            int fireCount = UnityEngine.Random.Range(1,3);
            for (int i = 0; i < fireCount; i++)
            {
                var go = Instantiate(GameConfig.FireFlame());
                go.transform.parent = PicaVoxelVolume.transform;
                
                go.transform.localPosition = this.GetRandomPosition();
                go.transform.localRotation = Quaternion.Euler(this.GetRandomRotation());
            }
        }

        /// <summary>
        /// Random point on the volume's local ground plane, 0 to 20 units along x and z, both ends
        /// included.
        /// </summary>
        private Vector3 GetRandomPosition()
        {
            var ret = new Vector3();
            ret.x = UnityEngine.Random.Range(0f,20f);
            ret.z = UnityEngine.Random.Range(0f,20f);
            
            ret.y = 0f;
            return ret;
        }
        private void ShowHuman()
        {
            // Integer Random.Range(1, 2) can only return 1, so exactly one human is created.
            int HumanCount = UnityEngine.Random.Range(1, 2);
            for (int i = 0; i < HumanCount; i++)
            {
                var go = Instantiate(GameConfig.GetHuman());
                go.transform.parent = PicaVoxelVolume.transform;
                go.transform.localPosition = this.GetRandomPosition();
            }
        }

        /// <summary>
        /// One growth step: rescans the whole volume and lets HandleVoxel hide active voxels within
        /// radius. Particles spawn only when showParticleInput is true, so the first step's voxels
        /// vanish without particles.
        /// </summary>
        private void Destruct(bool showParticleInput)
	    {
            Debug.Log(string.Format("Destruct count :{0}/{1}", explodeSteps,showParticleInput));
            Batch batch = new Batch(PicaVoxelVolume);
		    Vector3 initialPosition = PicaVoxelVolume.transform.position + (transform.rotation * (-PicaVoxelVolume.Pivot + Vector3.one * (PicaVoxelVolume.VoxelSize * 0.5f)));
		    Vector3 xIncrement = PicaVoxelVolume.transform.rotation * new Vector3(PicaVoxelVolume.VoxelSize, 0, 0);
		    Vector3 yIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, PicaVoxelVolume.VoxelSize, 0);
		    Vector3 zIncrement = PicaVoxelVolume.transform.rotation * new Vector3(0, 0, PicaVoxelVolume.VoxelSize);
		    Vector3 constructorPosition = transform.position;
            Frame frame = PicaVoxelVolume.GetCurrentFrame();
            var checkPosition = initialPosition;
            
		    for (int x = 0; x < PicaVoxelVolume.XSize; x++)
		    {
			    Vector3 xOffset = xIncrement * x;
			    for (int y = 0; y < PicaVoxelVolume.YSize; y++)
			    {
				    Vector3 yOffset = yIncrement * y;
				    for (int z = 0; z < PicaVoxelVolume.ZSize; z++)
				    {
					    Vector3 zOffset = zIncrement * z;
					    checkPosition.x = initialPosition.x + xOffset.x + yOffset.x + zOffset.x;
					    checkPosition.y = initialPosition.y + xOffset.y + yOffset.y + zOffset.y;
					    checkPosition.z = initialPosition.z + xOffset.z + yOffset.z + zOffset.z;
                            
                        // The debris check runs before any Active or radius test, so every
                        // bottom-layer cell is recoloured each step, even outside the sphere, and
                        // second-layer voxels get a new random chance each step.
                        if (showDebris)
                        {
                            if (y == 0)
                            {
                                frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Color = ElretroEngine.i.GetDebrisColor();
                                continue;
                            }
                            else if (y == 1 && SkipOrExplode())
                            {
                                frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Color = ElretroEngine.i.GetDebrisColor();
                                continue;
                            }
                        }
					  
                        HandleVoxel(x, y, z ,checkPosition, frame , constructorPosition , batch);
				    }
			    }
		    }

		    if (showParticleInput && CreateParticles && batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
            {
                if (ExplodeMode == CustomDestructMode.MODE_FALL)
                    VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosTransform);
                else if (ExplodeMode == CustomDestructMode.MODE_EXPLODE)
                    VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosExplode);
                else if (ExplodeMode == CustomDestructMode.MODE_DIRECTIONAL)
                    VoxelParticleSystem.Instance.SpawnBatch(batch, funcPosDirectional);
            }
            batch.Dispose();
        }

	    /// <summary>
	    /// Removes one voxel if it is active and its centre lies within radius of
	    /// constructorPosition. SkipOrExplode() decides whether it also becomes a particle, about
	    /// one in twenty with SkipCount 20; the chunk is marked dirty either way.
	    /// </summary>
	    private void HandleVoxel(int x, int y ,int z , Vector3 checkPos, Frame frame , Vector3 constructorPosition,Batch batch)
        {
            if (frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].Active &&
                Vector3.Distance(constructorPosition, checkPos) <= radius)
            {
                if (SkipOrExplode())
                {
                    Voxel voxelData = frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)];
                    voxelData.Color = (Color32)((Color)voxelData.Color * PicaVoxelVolume.Material.GetColor("_Tint"));
                    batch.Add(voxelData, x, y, z, checkPos);

                    frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                    frame.SetChunkAtVoxelPositionDirty(x, y, z);
                }
                else
                {
                    frame.Voxels[x + PicaVoxelVolume.XSize * (y + PicaVoxelVolume.YSize * z)].State = VoxelState.Hidden;
                    frame.SetChunkAtVoxelPositionDirty(x, y, z);
                }
            }
        }

    
	    /// <summary>
	    /// Vertical-only vector: this object's height minus the voxel's height jittered by up to
	    /// one unit, so voxels above the centre get a downward value and those below an upward one.
	    /// </summary>
	    Vector3 funcPosTransform(Vector3 pos)
	    {
		    Vector3 f = (transform.position - (pos + UnityEngine.Random.insideUnitSphere)) * 1f;
		    f.x = f.z = 0;
		    return f;
	    }
	    /// <summary>
	    /// Points away from the centre, jittered by up to two units and scaled by a random 1.5 to
	    /// 3.
	    /// </summary>
	    Vector3 funcPosExplode(Vector3 pos)
	    {
            return (pos - transform.position + UnityEngine.Random.insideUnitSphere * 2f) * UnityEngine.Random.Range(1.5f, 3f);
        }

        /// <summary>
        /// Twice the offset from the centre plus five times explodeDirection, so every particle
        /// shares a push along that direction.
        /// </summary>
        Vector3 funcPosDirectional(Vector3 pos)
        {
            return (pos - transform.position)*2f + explodeDirection * 5f;
        }
    }
}
