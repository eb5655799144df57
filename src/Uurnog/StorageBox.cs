/*
 * Holds up to maxItems absorbed pickupables inside its own configuration.children and spawns them
 * back out when used. Absorption runs a countdown on the closest detected pickupable; each
 * absorbed configuration is inserted at index 0, and Eject spawns and removes index 0, so the last
 * item in is the first out. A Variation picked in OnSpawn sets meshes, collider material and drag,
 * the body mesh follows the item count, and an optional display mesh previews the front child.
 * While carried with exactly one item, Update mirrors that item whenever the box's direction
 * changes.
 */
using UnityEngine;
using DravaVia;
using System;

namespace Uurnog
{
    public class StorageBox : PickupableBase
    {
        [Header("General")]
        public GameObject spikes;
        public GroundController groundController;
        public bool flipContentDirectionWhenCarried;

        [Header("Insert Settings")]
        public int maxItems = 1;
        public ParticleSystem insertParticles;
        private ParticleSystem.EmissionModule insertParticlesEmissionModule;
        public float insertTime = 0.5f;
        public PickupDetector insertDetector;
        private float insertCountdown;
        private PickupableBase insertPickupable;

        [Header("Insert SFX")]
        public Bleep insertLoop;
        public AnimationCurve insertVolumeCurve = AnimationCurve.Linear(0, 1, 1, 0.3f);
        public AnimationCurve insertPitchCurve = AnimationCurve.Linear(0, 1.3f, 1, 1);
        public float insertLoopReleaseTime = 0.2f;
        private LoopVoice insertLoopVoice;

        [Header("Absorb Effect")]
        public Explosion absorbExplosion;
        public Transform absorbExplosionPoint;
        public Color absorbExplosionColor;

        [Header("Eject")]
        public Transform spawnPoint;
        public Vector2 spawnVelocity = new Vector2(5, 9);
        public ColliderDetector useColliderDetector;
        public float autoEjectDelay = 0.3f;
        private float autoEjectCountdown;
        private bool autoEjecting;
        private LoopManager loopManager;

        [Header("Eject Effect")]
        public Explosion ejectExplosion;
        public Transform ejectExplosionPoint;
        public Color ejectExplosionColor;

        [Header("Sprite")]
        public MeshFilter meshFilter;

        [Header("Display")]
        public MeshFilter displayMeshFilter;
        public Vector3 displayScale = new Vector3(0.65f, 0.65f, 0.65f);
        private bool lastCarryStatus;
        private int lastDirection;

        [Header("Variations")]
        public Variation[] variations;
        public Variation[] spikedVariations;
        private Variation variation;

        [Serializable]
        public class Variation
        {
            public Mesh[] meshes;
            public PhysicsMaterial2D physicsMaterial;
            public float drag = 5;
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();
            // Spiked boxes choose from spikedVariations, others from variations; the rounded
            // configuration.variation must be a valid index into the chosen array.
            variation = (configuration.spikes ? spikedVariations : variations)[Mathf.RoundToInt(configuration.variation)];
            if (spikes != null)
            {
                spikes.SetActive(configuration.spikes);
            }
            for (int i = 0; i < collider2Ds.Length; i++)
            {
                collider2Ds[i].sharedMaterial = variation.physicsMaterial;
            }
            // Drag goes to the GroundController found on this object by GetComponent, not through
            // the groundController field.
            GetComponent<GroundController>().drag = variation.drag;
            insertParticlesEmissionModule = insertParticles.emission;
            loopManager = Octopus.GetManager<LoopManager>();
            // Seeding lastDirection keeps the first Update from reading a direction change.
            lastDirection = configuration.direction;
            UpdateDisplayMesh();
        }

        protected override void Update()
        {
            base.Update();
            // Requiring lastCarryStatus means the box was already carried on the previous frame,
            // so a direction change in the frame it is picked up does not flip the content.
            if (flipContentDirectionWhenCarried && IsCarried() && lastCarryStatus && displayMeshFilter != null && configuration.children.Count == 1 && lastDirection != configuration.direction)
            {
                Configuration child = configuration.children[0];
                child.direction = -child.direction;
                // Mirroring swaps the sideways quarter turns: 1 becomes (1 + 2) % 4 = 3 and 3
                // becomes 1, while 0 and 2 stay unchanged.
                if (child.rotation == 1 || child.rotation == 3)
                {
                    child.rotation = (child.rotation + 2) % 4;
                }
                UpdateDisplayMesh();
            }
            // Both values are recorded every frame, carried or not, so the next frame compares
            // against this one.
            lastCarryStatus = IsCarried();
            lastDirection = configuration.direction;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (configuration.children.Count < maxItems)
            {
                PickupableBase closestPickupable = insertDetector.GetClosestPickupable(insertDetector.transform.position);
                if (insertPickupable != closestPickupable)
                {
                    insertPickupable = closestPickupable;
                    insertCountdown = insertTime;
                }

                if (insertPickupable != null)
                {
                    insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0);
                    // Once at 0, absorption is attempted on each step until Absorb returns a
                    // configuration.
                    if (insertCountdown == 0)
                    {
                        Configuration child = insertPickupable.Absorb(false, false);
                        if (child != null)
                        {
                            // Child rotation is stored relative to the box, in quarter turns
                            // passed through Repeat with period 4.
                            child.rotation = Toolbox.MathTools.Repeat(child.rotation - configuration.rotation, 4);
                            // Inserting at the front, with Eject also taking the front, makes the
                            // box last-in first-out and keeps the display showing the newest item.
                            configuration.children.Insert(0, child);
                            UpdateDisplayMesh();
                            Explosion.Create(absorbExplosion, zone, absorbExplosionPoint.position, absorbExplosionColor, null, null, null, -1);
                            insertPickupable = null;
                        }
                    }
                }
            }

            // SFX
            if (insertPickupable == null)
            {
                if (insertLoopVoice != null)
                {
                    insertLoopVoice.ReleaseAndDecay(insertLoopReleaseTime);
                    insertLoopVoice = null;
                }
            }
            else
            {
                if (insertLoopVoice == null)
                {
                    insertLoopVoice = loopManager.GetFreeVoice().Take(transform);
                    insertLoopVoice.Play(insertLoop, 0, 0);
                }
                // t falls from 1 to 0 over the countdown, so the default curves raise the volume
                // from 0.3 to 1 and the pitch from 1 to 1.3.
                float t = insertCountdown / insertTime;
                insertLoopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(t));
                insertLoopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(t));
            }

            // MESH & FX
            meshFilter.sharedMesh = variation.meshes[configuration.children.Count];
            if (configuration.children.Count < maxItems)
            {
                insertParticlesEmissionModule.enabled = insertPickupable != null;
            }
            else
            {
                insertParticlesEmissionModule.enabled = false;
            }

            // Auto eject
            if (autoEjecting)
            {
                autoEjectCountdown -= Time.deltaTime;
                if (autoEjectCountdown <= 0)
                {
                    Eject(rigidbody2D);
                    autoEjecting = false;
                }
            }
        }

        protected override bool OnIsUsableByPlayer()
        {
            return configuration.children.Count != 0 && useColliderDetector.GetColliders().Count == 0;
        }

        protected override void OnUse()
        {
            HumanBase human = GetCarryingHuman();
            // A carried box passes the carrier's rigidbody, so the item leaves with the carrier's
            // velocity.
            Eject(human == null ? rigidbody2D : human.rigidbody2D);
        }

        private void Eject(Rigidbody2D r)
        {
            if (configuration.children.Count == 0 || useColliderDetector.GetColliders().Count != 0)
            {
                return;
            }
            // The child is spawned from the front configuration before RemoveAt drops it, and the
            // display is refreshed afterwards to show the next item or nothing.
            PickupableBase newPickupable = (PickupableBase)SpawnableBase.Spawn(configuration.children[0], zone, spawnPoint.position, false);
            if (newPickupable.rigidbody2D.constraints != RigidbodyConstraints2D.FreezeRotation)
            {
                newPickupable.transform.rotation *= spawnPoint.rotation;
            }
            // Velocity is the source velocity plus transform.up scaled per axis by spawnVelocity;
            // for example, up (0, 1) adds (0, 9).
            newPickupable.rigidbody2D.velocity = r.velocity + Vector2.Scale(transform.up, spawnVelocity);
            Explosion.Create(ejectExplosion, zone, ejectExplosionPoint.position, ejectExplosionColor, null, null, null, -1);
            configuration.children.RemoveAt(0);
            UpdateDisplayMesh();
        }

        private void UpdateDisplayMesh()
        {
            if (displayMeshFilter == null)
            {
                return;
            }
            if (configuration.children.Count == 0)
            {
                displayMeshFilter.sharedMesh = null;
            }
            else
            {
                Configuration child = configuration.children[0];
                bool stretch;
                // The preview mesh comes from the child's own spawnable info, which also sets the
                // stretch flag used below.
                displayMeshFilter.sharedMesh = child.spawnableInfo.configurationCop.GetPreviewMesh(child, out stretch);
                if (stretch)
                {
                    // Only stretch previews take the child's direction on x: direction -1 with the
                    // default scale gives (-0.65, 0.65, 0.65).
                    displayMeshFilter.transform.localScale = Vector3.Scale(displayScale, new Vector3(child.direction, 1, 1));
                }
                else
                {
                    displayMeshFilter.transform.localScale = displayScale;
                }
                // The preview turns 90 degrees per quarter turn, so rotation 3 shows at 270
                // degrees.
                displayMeshFilter.transform.localRotation = Quaternion.Euler(0, 0, 90 * child.rotation);
            }
        }

        public override bool IsGrounded()
        {
            return groundController.IsGrounded();
        }
    }
}
