/*
 * Implements a hidden door that becomes visible once it is revealed. Configuration floatA stores
 * the state as 0 for hidden and 1 for revealed. Opening the door reveals it and triggers a delayed
 * save. Update fades a per-instance material's _Fade value toward floatA and plays a sound while
 * the fade runs.
 */
using UnityEngine;
using Toolbox;

namespace Uurnog
{
    public class MagicalDoor : DoorBase
    {
        [System.Serializable]
		public class Variation
		{
			public bool fitsPickupable;
			public Mesh closedSprite;
			public Mesh openSprite;
		};
        
		[Header("Magical Door")]
		public Variation[] variations = new Variation[0];
		public float fadeSpeed = 2.5f;
		public Bleep revealSFX;
		
        private Variation variation;
		private Material doorMaterial;
		/// <summary>
		/// Current shader fade value, which trails configuration.floatA during the transition.
		/// </summary>
		private float fadeValue;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();
			
			variation = variations[configuration.variation];
			meshFilter.sharedMesh = variation.closedSprite;

			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			// Copies the shared material so setting _Fade on this door does not change other doors
			// that use the same material. OnDestroy frees the copy.
			meshRenderer.sharedMaterial = doorMaterial = new Material(meshRenderer.sharedMaterial);
			meshRenderer.sharedMaterial.SetFloat("_Fade", configuration.floatA);
			// Starting at the stored value means a door loaded as revealed appears without fading
			// in.
			fadeValue = configuration.floatA;
			
			SetupNeverOpenedStatus();
        }

		public override bool IsLocked()
		{
			return configuration.floatA == 0.0f;
		}

		public override bool IsExitOnly()
		{
			return false;
		}

        public override void Open()
        {
			base.Open();
			
			meshFilter.sharedMesh = variation.openSprite;
			
			Reveal();
		}

        public void Reveal()
        {
			if (configuration.floatA == 0.0f)
			{
				configuration.floatA = 1.0f;
				// Saves only on the first reveal, because the guard skips doors that are already
				// revealed.
				saveManager.SaveProgressDelayed(false, true, "Revealing a magical door!");
			}
		}

        public bool IsRevealed()
        {
			return configuration.floatA == 1.0f;
		}

        public override void Close()
        {
			base.Close();
			
			meshFilter.sharedMesh = variation.closedSprite;
		}

        public override bool FitsPickupable()
        {
			return variation.fitsPickupable;
		}

        public override bool IsBig()
        {
			return variation.fitsPickupable;
		}

        public override bool BlocksScanner()
        {
			// Blocks the scanner only while hidden.
			return configuration.floatA == 0.0f;
		}

        private void OnDestroy()
        {
			Object.Destroy(doorMaterial);
		}

        protected override void Update()
        {
            base.Update();
			
			if (fadeValue != configuration.floatA)
			{
				// Moves toward the target at fadeSpeed per second, and Clamp01 keeps the value
				// inside 0 to 1. With the default 2.5, a full fade from 0 to 1 takes 0.4 s.
				fadeValue = Mathf.Clamp01(fadeValue + Mathf.Sign(configuration.floatA - fadeValue) * Time.deltaTime * fadeSpeed);
				doorMaterial.SetFloat("_Fade", fadeValue);
				// Played on every frame of the fade, not once per reveal.
				bleepManager.AllocateAndPlay(revealSFX, transform, 1.0f);
			}
        }
    }
}
