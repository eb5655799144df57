/*
 * Casts a pair of parallel 2D rays each physics tick, sizes a line and particle effects to the
 * nearest hit, and periodically damages a DestructArea the rays strike. OnSpawn picks a Variation
 * from configuration.variation, clones the line material and spawns the ray and hit particle
 * systems that share it. OnPostSpawn collects the pressure buttons that share this emitter's
 * stringA. FixedUpdate first asks CheckRayStatus whether the ray is on, then calls Raycast, which
 * both measures the length and applies damage, then resizes the visuals. Update cycles the line
 * colour through the variation's gradient and advances rayDelayMachine, which fires RayBleep.
 */
using UnityEngine;

using DravaVia;

namespace Uurnog
{
    public class RayEmitter : DestructableBase
    {
        #region Members

        #region Serialized properties

        [Header("Settings")]
        public Variation[] variations;

        public Transform rayScaler;
        public Transform hitPoint;
        public Transform raySourceA;
        public Transform raySourceB;
        public LineRenderer lineRenderer;
        public float lineGradientSpeed = 8;
        public float raycastDistance = 32;
        public float applyDamageInterval = 0.2f;
        public float smoothHitDistanceTime = 0.16f;
        public float bleepInterval = .5f;

        #endregion

        [System.Serializable]
        public class Variation
        {
            public Mesh mesh;
            public DamageType damageType;
            public Gradient gradient;
            public ParticleSystem rayParticleSystem;
            public ParticleSystem hitParticleSystem;
            public bool disableIfStackIsFull;
            public Bleep bleep;
            public Color damageEffectColor;
        }

        /// <summary>
        /// Counts down once per FixedUpdate from 3. While it is above zero the raycast is skipped
        /// and the ray stays at 0.01, so the first three physics ticks after spawn never hit or
        /// damage anything: the ticks that start at 3, 2 and 1 skip, and the fourth casts.
        /// </summary>
        private int initialActivateCountdown = 3;
        /// <summary>
        /// Eased copy of the ray length that drives the particle box. It starts at the same 0.01
        /// floor that FixedUpdate uses for a zero-length ray.
        /// </summary>
        private float smoothHitDistance = 0.01f;

        private Variation variation;
        /// <summary>
        /// Per-instance copy of the line material, shared with both particle renderers, so the
        /// _Greyout value set in FixedUpdate tints the line and the particles together.
        /// </summary>
        private Material material;
        private float lineGradientCursor;
        private UnityEngine.ParticleSystem rayParticleSystem;
        private UnityEngine.ParticleSystem.ShapeModule rayShapeModule;
        private UnityEngine.ParticleSystem.EmissionModule rayEmissionModule;
        /// <summary>
        /// Emission rate of the spawned ray particles at the full raycastDistance. FixedUpdate
        /// scales the rate down in proportion to the current hit distance.
        /// </summary>
        private float rayMaxRate;
        private UnityEngine.ParticleSystem hitParticleSystem;
        private UnityEngine.ParticleSystem.EmissionModule hitEmissionModule;
        /// <summary>
        /// DestructArea damaged most recently. Every branch of Raycast that does not damage clears
        /// it, so striking the same area again after a gap damages it at once.
        /// </summary>
        private DestructArea lastHitDestructArea;
        private float applyDamageCountdown;
        private float smoothHitDistanceVelocity;
        private LayerManager layerManager;
        private StackRelayManager stackRelayManager;
        /// <summary>
        /// Recomputed each FixedUpdate by CheckRayStatus before Raycast runs; Raycast and RayBleep
        /// both read it.
        /// </summary>
        private bool rayIsEnabled = true;
        private CallaLia.DelayMachine<bool> rayDelayMachine = new CallaLia.DelayMachine<bool>(null, 0);
        private System.Collections.Generic.List<PressureButton> linkedPressureButtons = new System.Collections.Generic.List<PressureButton>();

        #endregion

        protected override void OnSpawn()
        {
            base.OnSpawn();

            // Pick variation
            var meshFilter = GetComponent<MeshFilter>();
            // configuration.variation indexes variations, so it must lie in
            // 0..variations.Length-1.
            variation = variations[configuration.variation];
            damageEffectColor = variation.damageEffectColor;
            meshFilter.sharedMesh = variation.mesh;

            // Cache managers
            layerManager = DravaVia.Octopus.GetManager<LayerManager>();
            stackRelayManager = DravaVia.Octopus.GetManager<StackRelayManager>();

            // Create material
            material = new Material(lineRenderer.sharedMaterial);
            material.name += " (Ray Emitter)";
            lineRenderer.sharedMaterial = material;

            // Create ray effect
            rayParticleSystem = Instantiate(variation.rayParticleSystem);
            // Parented with worldPositionStays false, so the prefab's local placement is kept
            // relative to the emitter.
            rayParticleSystem.transform.SetParent(transform, false);
            rayEmissionModule = rayParticleSystem.emission;
            rayShapeModule = rayParticleSystem.shape;
            rayMaxRate = rayEmissionModule.rateOverTime.constantMax;
            rayParticleSystem.GetComponent<ParticleSystemRenderer>().sharedMaterial = material;

            // Create hit effect
            hitParticleSystem = Instantiate(variation.hitParticleSystem);
            hitParticleSystem.transform.SetParent(transform, false);
            hitParticleSystem.GetComponent<ParticleSystemRenderer>().sharedMaterial = material;
            hitEmissionModule = hitParticleSystem.emission;

            // Start bleep loop
            rayDelayMachine.Delay(false, bleepInterval * 2, -1, RayBleep);
            rayDelayMachine.Delay(true, bleepInterval, bleepInterval * 2f, -1, RayBleep);
        }

        protected override void OnPostSpawn()
        {
            base.OnPostSpawn();

            // Get linked pressure buttons
            var spawnables = zone.GetSpawnablesByType(typeof(PressureButton));
            for (int i = 0; i < spawnables.Count; i++)
            {
                PressureButton pressureButton = (PressureButton)spawnables[i];
                // Only buttons whose stringA equals this emitter's are linked, and null entries
                // are skipped. The list is filled once here and read by CheckRayStatus every tick.
                if (pressureButton != null && pressureButton.GetConfiguration().stringA == configuration.stringA) linkedPressureButtons.Add(pressureButton);
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Check status
            rayIsEnabled = CheckRayStatus();
            // A value of 1 greys out the shared material while the ray is off.
            material.SetFloat("_Greyout", rayIsEnabled ? 0 : 1);

            // Do raycast
            float hitDistance = 0.01f;
            // The 0.01 floor keeps the scale above zero; for example, a hit right at the source
            // (distance 0) still yields 0.01.
            if (initialActivateCountdown == 0) hitDistance = Mathf.Max(Raycast(), 0.01f);

            // Scale ray
            rayScaler.localScale = new Vector3(1f, hitDistance, 1f);
            smoothHitDistance = Mathf.SmoothDamp(smoothHitDistance, hitDistance, ref smoothHitDistanceVelocity, smoothHitDistanceTime);

            // Position particles
            var rate = rayEmissionModule.rateOverTime;
            // The rate is proportional to the length. With raycastDistance 32, a hit at 8 gives a
            // quarter of rayMaxRate, so rate per unit of ray length stays constant.
            rate.constantMax = hitDistance / raycastDistance * rayMaxRate;
            rayEmissionModule.rateOverTime = rate;
            // Centres the emitter box on the midpoint of the smoothed ray, and the box spans the
            // full smoothed length.
            rayParticleSystem.transform.localPosition = rayScaler.localPosition + Vector3.up * (smoothHitDistance / 2f);
            rayShapeModule.box = new Vector3(rayShapeModule.box.x, smoothHitDistance, 0);

            // Position hit
            hitParticleSystem.transform.position = rayScaler.position + transform.up * hitDistance;
            // Hit particles are emitted only while the ray is on, but they keep following the end
            // point either way.
            hitEmissionModule.enabled = rayIsEnabled;

            // Wait-in-start-mode countdown
            initialActivateCountdown = Mathf.Max(initialActivateCountdown - 1, 0);
        }

        protected override void Update()
        {
            base.Update();

            // Gradient color preview
            lineGradientCursor += lineGradientSpeed * Time.deltaTime;
            // Wraps the cursor into [0,1). At the default speed of 8, the gradient cycles eight
            // times per second.
            lineGradientCursor %= 1;
            var lineColor = variation.gradient.Evaluate(lineGradientCursor);
            // Both ends take the same colour, so the whole line shows one gradient sample at a
            // time.
            lineRenderer.startColor = lineRenderer.endColor = lineColor;

            // Update bleeps
            rayDelayMachine.Update(Time.deltaTime);
        }

        /// <summary>
        /// Returns the ray length for this tick and, as a side effect, applies damage. Both rays
        /// use the same range and the same layer mask (tilemaps plus destructAreas). The result is
        /// the nearer hit among the rays that count, or raycastDistance when neither ray hits.
        /// </summary>
        private float Raycast()
        {
            // Primary raycast A
            var hitA = Physics2D.Raycast(raySourceA.position, raySourceA.up, raycastDistance, layerManager.tilemaps | layerManager.destructAreas);

            // Secundary raycast B
            var hitB = Physics2D.Raycast(raySourceB.position, raySourceB.up, raycastDistance, layerManager.tilemaps | layerManager.destructAreas);

            // Check no hit
            if (hitA.collider == null && hitB.collider == null)
            {
                lastHitDestructArea = null;
                return raycastDistance;
            }

            // Check disabled
            if (!rayIsEnabled)
            {
                lastHitDestructArea = null;
                // A missed ray reports distance 0, so when only one ray hits, its own distance
                // is used.
                return hitA.collider == null ? hitB.distance : hitB.collider == null ? hitA.distance : Mathf.Min(hitA.distance, hitB.distance);
            }

            // Check destructable
            var aDestructable = false;
            var bDestructable = false;

            if (hitA.collider != null) aDestructable = Toolbox.LayerTools.IsLayerInMask(hitA.collider.gameObject.layer, layerManager.destructAreas);
            if (hitB.collider != null) bDestructable = Toolbox.LayerTools.IsLayerInMask(hitB.collider.gameObject.layer, layerManager.destructAreas);

            if (!aDestructable && !bDestructable)
            {
                lastHitDestructArea = null;
                // Only tilemaps were hit, so the ray stops at the nearer wall and no damage is
                // dealt.
                return hitA.collider == null ? hitB.distance : hitB.collider == null ? hitA.distance : Mathf.Min(hitA.distance, hitB.distance);
            }

            // Pick and damage destructable component
            DestructArea destructArea = null;
            float hitDistance;

            // When only one ray strikes a destructable area, that ray's distance is used and the
            // other ray's hit, even a nearer tilemap, does not shorten the ray.
            if (aDestructable && !bDestructable)
            {
                destructArea = hitA.collider.GetComponent<DestructArea>();
                hitDistance = hitA.distance;
            }
            else if (!aDestructable && bDestructable)
            {
                destructArea = hitB.collider.GetComponent<DestructArea>();
                hitDistance = hitB.distance;
            }
            else
            {
                destructArea = hitA.collider.GetComponent<DestructArea>();

                // Both rays hit destructable colliders. If they belong to different DestructArea
                // components, neither is damaged this tick and the ray stops at the nearer one.
                if (destructArea != hitB.collider.GetComponent<DestructArea>())
                {
                    lastHitDestructArea = null;
                    return Mathf.Min(hitA.distance, hitB.distance);
                }

                hitDistance = Mathf.Min(hitA.distance, hitB.distance);
            }
            
            // Apply damage
            if (lastHitDestructArea != destructArea || applyDamageCountdown == 0)
            {
                destructArea.destructable.ApplyDamage(zone, variation.damageType, transform.position);
                applyDamageCountdown = applyDamageInterval;
                lastHitDestructArea = destructArea;
            }

            // Countdown damage
            applyDamageCountdown = Mathf.Max(applyDamageCountdown - Time.deltaTime, 0);
            return hitDistance;
        }

        private bool CheckRayStatus()
        {
            // Check StackRelay
            if (variation.disableIfStackIsFull && stackRelayManager.GetLength() == stackRelayManager.maxStackSize) return false;

            // Check pressure buttons
            var pressedCount = 0;

            for (int i = 0; i < linkedPressureButtons.Count; i++)
            {
                // A linked button counts as pressed when its configuration floatA is exactly 1.
                if (linkedPressureButtons[i].GetConfiguration().floatA == 1f) pressedCount++;
            }

            // Rounded configuration.floatA is the number of pressed buttons needed, and floatB
            // picks the polarity. With floatB 0, reaching the count turns the ray off; with any
            // other floatB, reaching it turns the ray on. For example, with floatA 2 and floatB 0,
            // one press keeps the ray on and two switch it off. With floatA 0 and floatB 0, the
            // ray is always off.
            if ((pressedCount >= Mathf.RoundToInt(configuration.floatA)) == (configuration.floatB == 0)) return false;

            return true;
        }

        private void RayBleep(bool emitAtHitPoint)
        {
            // Silent while the ray is off or while the variation has no bleep. The argument picks
            // hitPoint or the emitter itself as the sound source.
            if (!rayIsEnabled) return;
            if (variation.bleep == null) return;
            bleepManager.AllocateAndPlay(variation.bleep, emitAtHitPoint ? hitPoint : transform);
        }

        private void OnDestroy()
        {
            // The material built with new Material in OnSpawn is not owned by the GameObject, so
            // it is destroyed here explicitly along with the emitter.
            if (material != null) Destroy(material);
        }
    }
}
