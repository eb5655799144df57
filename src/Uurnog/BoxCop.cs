/*
 * Box configuration rules. The preview mesh is picked by the spikes flag, the variation and the
 * number of children held. Both the danger check and the detail display hand off to the cop of the
 * first child, which is looked up through spawnManager by prefab ID. Other children affect only
 * the child count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class BoxCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		[System.Serializable]
		public class Variation
		{
			/// <summary>
			/// Indexed by child count: entry 0 is the empty box, and entry n is shown when n
			/// children are held.
			/// </summary>
			public Mesh[] meshByChildcount;
		}

		public Variation[] variations;
		public Variation[] spikyVariations;

		/// <summary>
		/// When false, GetDetailMesh returns no mesh for the contents.
		/// </summary>
		public bool useDisplay;
		public Vector3 displayScale = new Vector3 (0.6f, 0.6f, 0.6f);

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return (configuration.spikes ? spikyVariations : variations) [configuration.variation].meshByChildcount [configuration.children.Count];
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variations.Length;
		}

		public override bool IsDangerousWhenUsed (Configuration configuration)
		{
			// An empty box is never dangerous to use. Otherwise the result is whether its first
			// child hurts when touched or is dangerous to carry.
			if (configuration.children.Count == 0) return false;
			Configuration childConfiguration = configuration.children [0];
			var childInfo = spawnManager.GetSpawnableInfoByPrefabID (childConfiguration.prefabID);
			var childCop = childInfo.configurationCop;
			return (childCop.HurtsWhenTouched (childConfiguration) || childCop.IsDangerousToCarry (childConfiguration));
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Box}";
		}

		public override Mesh GetDetailMesh (Configuration configuration, out Vector3 scale, out bool useDirection, out Configuration detailConfiguration)
		{
			// C# requires every out parameter to be set before the early returns; useDirection is
			// later overwritten by the child's cop.
			scale = displayScale;
			useDirection = false;
			detailConfiguration = null;
			if (!useDisplay) {
				return null;
			}
			if (configuration.children.Count == 0) return null;
			detailConfiguration = configuration.children [0];
			var info = spawnManager.GetSpawnableInfoByPrefabID (detailConfiguration.prefabID);
			var cop = info.configurationCop;
			return cop.GetPreviewMesh (detailConfiguration, out useDirection);
		}

	}
}
