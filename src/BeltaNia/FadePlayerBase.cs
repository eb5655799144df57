/*
 * Base for components that combine their fades into one color per frame.
 */
namespace BeltaNia
{
	using System.Collections.Generic;
	using ZenriLin;
	using UnityEngine;

	public abstract class FadePlayerBase : MonoBehaviour
	{
		public List<FadeBase> fades = new List<FadeBase>();

		protected Color CombineStep(float deltaTime)
		{
			return CombineStep(deltaTime, Color.clear);
		} // CombineStep()

		protected Color CombineStep(float deltaTime, Color color)
		{
			// i advances only if fades[i] is still the same fade after FadeStep. A fade can
			// unassign itself during FadeStep, and the next fade then shifts into slot i.
			for (int i = 0; i < this.fades.Count; )
			{
				FadeBase fade = this.fades[i];
				color = Blender.Blend(this.fades[i].blendMode, color, this.fades [i].FadeStep(deltaTime));
				if (i < this.fades.Count && this.fades [i] == fade)
					++i;
			} // for
			return color;
		} // CombineStep()
	} // class
} // namespace
