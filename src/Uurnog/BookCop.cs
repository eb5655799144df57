/*
 * Book configuration rules. The variation picks a mesh from variationMeshes, and a book may hold
 * children from the pickupable, non-pickupable and abstract categories.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class BookCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return variationMeshes [configuration.variation];
		}

		public override bool IsValidVariation (int variation)
		{
			// Accepts only indices into variationMeshes, which keeps the lookup in GetPreviewMesh
			// in range.
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override SpawnManager.CategoryContent[] GetAllowedChildCategories ()
		{
			// A new array is built on each call, so a caller that changes it does not affect later
			// results.
			return new SpawnManager.CategoryContent[] {
				SpawnManager.CategoryContent.Pickupables,
				SpawnManager.CategoryContent.NonPickupable,
				SpawnManager.CategoryContent.Abstract
			};
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Book}";
		}
	}
}
