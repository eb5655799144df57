/*
 * Block that, once Break is called, steps through breakMeshes in time with the music, acting on
 * every second beat. After the last mesh it explodes and despawns, and while breaking it jitters
 * its mesh on each physics step.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

using UnityEngine;

using Telravan;


namespace Uurnog {
    public class SacrificialBlock : DestructableBase {
        [Header("Break Sequence")]
        public Mesh[] breakMeshes;

        public MeshFilter meshFilter;

        public Explosion breakExplosion;

        public Explosion finalBreakExplosion;

        public float shakeAmount = 0.02f;

        public float minAngle = 2f;

        public float maxAngle = 5f;

        public Color effectColor = Color.red;

        private bool breaking;

        private bool beatFlipFlop;
        private int breakIndex;

        private MusicPlayer musicPlayer;

        protected override void OnSpawn() {
            base.OnSpawn();

            musicPlayer = DravaVia.Octopus.GetManager<MusicPlayer>();
        }

        public void Break() {
            breaking = true;
        }

        protected override void Update() {
            base.Update();

            if(!breaking) return;

            if(musicPlayer.beat) {
                // beatFlipFlop starts false, so the first beat after Break only toggles it and the
                // second one acts. With three breakMeshes, indices 0 to 2 swap meshes on beats 2,
                // 4 and 6, and index 3 triggers the final break on beat 8.
                if(beatFlipFlop) {
                    if(breakIndex < breakMeshes.Length) {
                        OnBreak(breakIndex, musicPlayer.beatDspTime);
                    } else {
                        OnFinalBreak(breakIndex, musicPlayer.beatDspTime);
                    }
                    breakIndex++;
                }
                beatFlipFlop = !beatFlipFlop;
            }
        }
        protected override void FixedUpdate() {
            base.FixedUpdate();

            if(!breaking) return;

            // Offsets the mesh from its origin by a random point within a circle of radius
            // shakeAmount, 0.02 by default.
            meshFilter.transform.localPosition = Vector2.zero + UnityEngine.Random.insideUnitCircle * shakeAmount;
        }

        private void OnBreak(int index, double dspTime) {
            // Tilts away from the configured quarter-turn rotation by a random minAngle to
            // maxAngle degrees, alternating side by index: even indices add the tilt and odd ones
            // subtract it.
            rigidbody2D.rotation = (configuration.rotation * 90) + UnityEngine.Random.Range(minAngle, maxAngle) * ((index % 2) == 0 ? 1 : -1);
            meshFilter.sharedMesh = breakMeshes[index];
            Explosion.Create(breakExplosion, zone, transform.position, effectColor, sfxDspTime:dspTime);
        }
        private void OnFinalBreak(int index, double dspTime) {
            Explosion.Create(finalBreakExplosion, zone, transform.position, effectColor, sfxDspTime:dspTime);
            Despawn(true);
        }
    }
}
