/*
 * Renders a glyph mesh from the configured variation, with a glow whose tint animates on demand.
 * OnSpawn gives the glow renderer a private material copy that starts fully clear. PlayEffect
 * restarts a one-shot tint animation through one of two gradients, at a speed that depends on the
 * mode. Update advances the animation until it reaches 1. OnDestroy destroys the material copy.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class CurseGlyph : SpawnableBase
	{
		public enum Mode
		{
			ActivateCurse,
			Block,
		}
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public Mesh[] variations;
		public MeshRenderer glowRenderer;
		private Material glowMaterial;

		public float activateCurseSpeed = 0.5f;

		public float blockSpeed = 2f;

		private float speed;

		public Gradient activateCurseGradient;

		public Gradient blockGradiet;

		/// <summary>
		/// Animation progress from 0 to 1; a value of 1 means idle, so Update skips work until
		/// PlayEffect resets it.
		/// </summary>
		private float t = 1f;
		private Mode mode;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		protected override void OnSpawn()
		{
			base.OnSpawn();

			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.sharedMesh = variations[configuration.variation];
			// Copied so that tint changes affect only this glyph and not others sharing the asset.
			glowRenderer.sharedMaterial = glowMaterial = new Material(glowRenderer.sharedMaterial);
			glowMaterial.name += " (Curse Glyph)";
			glowMaterial.SetColor("_TintColor", Color.clear);
		}

		public void PlayEffect(Mode mode)
		{
			this.mode = mode;
			t = 0f;
			speed = (mode == Mode.ActivateCurse) ? activateCurseSpeed : blockSpeed;
		}

		protected override void Update()
		{
			base.Update();

			if (t == 1f)
				return;

			// The duration is 1/speed. For example, activateCurseSpeed 0.5 gives a 2-second effect
			// and blockSpeed 2 gives 0.5 seconds.
			t = Mathf.Min(t + Time.deltaTime * speed, 1f);
			Gradient gradient = (mode == Mode.ActivateCurse) ? activateCurseGradient : blockGradiet;
			glowMaterial.SetColor("_TintColor", gradient.Evaluate(t));
		}

		private void OnDestroy()
		{
			Destroy(glowMaterial);
		}
	}
}
