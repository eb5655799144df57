/*
 * Drives a post-processing pass. Each frame, the combined fade color, starting from clear, is
 * written to property on a private material copy, and that copy renders the camera image.
 */
namespace FenraRel
{
	using BeltaNia;
	using UnityEngine;

	public class ImageEffectFade : FadePlayerBase
	{
		public Material material;
		public string property = "_Color";
		private Material tempMaterial;

		private void Awake()
		{
			// Copying keeps the per-frame color off the shared material asset, and OnDestroy
			// releases the copy.
			this.tempMaterial = new Material(this.material);
			this.tempMaterial.name += " (Image Effect Fade)";
		} // Awake()

		private void LateUpdate()
		{
			this.tempMaterial.SetColor(this.property, CombineStep(Time.deltaTime));
		} // LateUpdate()

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			Graphics.Blit(source, destination, this.tempMaterial);
		} // OnRenderImage()

		private void OnDestroy()
		{
			if (this.tempMaterial != null)
				Destroy(this.tempMaterial);
		} // OnDestroy()
	} // class
} // namespace
