namespace FenraRel
{
	using BeltaNia;
	using UnityEngine;

	public class ArbitraryMaterialFade : FadePlayerBase
	{
		public Material material;
		public string property = "_Color";

		private Color baseColor;
		private bool isInitialized;

		private void LateUpdate()
		{
			if (this.material == null)
				return;
			// baseColor is read from the material once, on the first frame, and isInitialized
			// is then set.
			if (!this.isInitialized)
			{
				this.baseColor = this.material.GetColor(property);
				this.isInitialized = true;
			}
			this.material.SetColor(this.property, CombineStep(Time.deltaTime, this.baseColor));
		} // LateUpdate()
	} // class
} // namespace

namespace FenraRel
{
	using BeltaNia;
	using UnityEngine;

	public class RendererMaterialFade : FadePlayerBase
	{
		public string property = "_Color";

		private Color baseColor;

		private void Awake()
		{
			// Reading renderer.material gives this renderer its own material instance, and its
			// colour at that point serves as the base.
			this.baseColor = GetComponent<Renderer>().material.GetColor(property);
		} // Awake()

		private void LateUpdate()
		{
			GetComponent<Renderer>().material.SetColor(this.property, CombineStep(Time.deltaTime, this.baseColor));
		} // LateUpdate()

		private void OnDestroy()
		{
			// Destroys that renderer's own material instance when the component goes away.
			Destroy(GetComponent<Renderer>().material);
		} // OnDestroy()
	} // class
} // namespace
