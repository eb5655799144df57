/*
 * Module configuration rules with inspector-set inclusive ranges for each of floatA through
 * floatD. The variation indexes the module prefab's variations, and that variation's inactive mesh
 * is previewed facing the configured direction.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Uurnog
{
	public class UurnogModuleCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;
		public UurnogModuleBase prefab;

		/// <summary>
		/// Minimums default to 0 and maximums to 1, so an unconfigured module accepts each float
		/// from 0 to 1 inclusive.
		/// </summary>
		public float floatAMin;
		public float floatBMin;
		public float floatCMin;
		public float floatDMin;
		
		public float floatAMax = 1;
		public float floatBMax = 1;
		public float floatCMax = 1;
		public float floatDMax = 1;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = true;
			return prefab.variations [configuration.variation].inactiveMesh;
		}

		public override bool IsValidVariation (int variation)
		{
			// Both bounds are checked, so only indices into the variations array pass this test.
			return variation >= 0 && variation < prefab.variations.Length;
		}

		public override bool IsValidFloatA (float value)
		{
			// Both ends are inclusive: with the defaults, 0 and 1 pass while 1.01 fails. If a
			// minimum is set above its maximum, no value passes.
			return floatAMin <= value && value <= floatAMax;
		}
		
		public override bool IsValidFloatB (float value)
		{
			return floatBMin <= value && value <= floatBMax;
		}
		
		public override bool IsValidFloatC (float value)
		{
			return floatCMin <= value && value <= floatCMax;
		}
		
		public override bool IsValidFloatD (float value)
		{
			return floatDMin <= value && value <= floatDMax;
		}
	}
}
