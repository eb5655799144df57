/*
 * Shared base for talking cubes: it holds the mesh filter and puff settings and is always usable
 * by the player. Using a cube notifies the "Cube" modulation source, creates a coloured puff
 * explosion credited to whoever carries it, and despawns the cube as damaged. Subclasses supply
 * their meshes through the two abstract variation methods.
 */
using System;
using DravaVia;
using UnityEngine;

namespace Uurnog
{
    public abstract class CubeBase : TalkerBase
    {
        /// <summary>
        /// One look: a resting mesh, an eyes-closed mesh and talk meshes indexed by talk frame.
        /// </summary>
        [Serializable]
        public class CubeVariation
        {
            public Mesh normal;

            public Mesh closeEyes;

            public Mesh[] talk;
        }

        [Header("Cube")]
        public MeshFilter meshFilter;

        [Header("Puff")]
        public Explosion puffExplosion;

        public Color puffExplosionColor;

        private CubeModulationSource modulationSource;

        protected CubeBase() : base()
        {
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();
            // The cast expects the source registered under "Cube" to be a CubeModulationSource.
            this.modulationSource = (CubeModulationSource)Octopus.GetManager<ModulationManager>().GetSourceByID("Cube");
        }

        protected override bool OnIsUsableByPlayer()
        {
            return true;
        }

        protected override void OnUse()
        {
            this.modulationSource.OnBlast();
            Explosion.Create(this.puffExplosion, this.zone, this.transform.position, this.puffExplosionColor, null, this.GetCarryingHuman(), null);
            this.Despawn(true);
        }

        public abstract int GetVariationCount();

        public abstract CubeVariation GetCubeVariation(Configuration c);
    }
}
