/*
 * Base for per-prefab components that describe and check Configuration values. A subclass must
 * supply its ParameterInfo and a preview mesh. It may override the permissive or fixed defaults
 * for validation, danger flags, builder marking, use text and infection immunity. The SpawnManager
 * is fetched from Octopus on first access and then cached.
 */
using System;
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public abstract class ConfigurationCopBase : MonoBehaviour
	{
		private SpawnManager _spawnManager;

		protected SpawnManager spawnManager
		{
			get
			{
				if (this._spawnManager == null)
				{
					this._spawnManager = Octopus.GetManager<SpawnManager>();
				}
				return this._spawnManager;
			}
		}

		public abstract ConfigurationCopBase.ParameterInfo GetParameterInfo();

		public virtual Mesh GetDetailMesh(Configuration configuration, out Vector3 scale, out bool useDirection, out Configuration detailConfiguration)
		{
			scale = Vector3.one;
			useDirection = false;
			detailConfiguration = null;
			return null;
		}

		public abstract Mesh GetPreviewMesh(Configuration configuration, out bool useDirection);

		/// <summary>
		/// Returns a one-element array holding a default CategoryContent, not an empty array.
		/// </summary>
		public virtual SpawnManager.CategoryContent[] GetAllowedChildCategories()
		{
			return new SpawnManager.CategoryContent[1];
		}

		/// <summary>
		/// Prices from 0 to 99 inclusive pass, including the default 0.
		/// </summary>
		public virtual bool IsValidPrice(int price)
		{
			return price >= 0 && price <= 99;
		}

		public virtual bool IsValidVariation(int variation)
		{
			return true;
		}

		public virtual bool IsValidDirection(int direction)
		{
			return direction == -1 || direction == 1;
		}

		/// <summary>
		/// Four rotation steps, 0 to 3 inclusive.
		/// </summary>
		public virtual bool IsValidRotation(int rotation)
		{
			return 0 <= rotation && rotation <= 3;
		}

		public virtual bool IsValidFloatA(float value)
		{
			return true;
		}

		public virtual bool IsValidFloatB(float value)
		{
			return true;
		}

		public virtual bool IsValidFloatC(float value)
		{
			return true;
		}

		public virtual bool IsValidFloatD(float value)
		{
			return true;
		}

		public virtual bool IsValidStringA(string value)
		{
			return true;
		}

		public virtual bool HurtsWhenTouched(Configuration configuration)
		{
			return configuration.spikes;
		}

		public virtual bool IsDangerousToCarry(Configuration configuration)
		{
			return false;
		}

		public virtual bool IsDangerousWhenUsed(Configuration configuration)
		{
			return false;
		}

		public virtual bool IsAboutToExplode(Configuration configuration)
		{
			return false;
		}

		/// <summary>
		/// True when a cutscene name is set or the configuration exists only during a cutscene.
		/// </summary>
		public virtual bool MarkInBuilder(Configuration configuration)
		{
			return !string.IsNullOrEmpty(configuration.cutscene) || configuration.onlyDuringCutscene;
		}

		public virtual string GetUseText(Configuration configuration)
		{
			return string.Empty;
		}

		public virtual bool IsImmuneToInfection(Configuration configuration)
		{
			return false;
		}

		public virtual string GetLocalizationValue(Configuration configuration)
		{
			return null;
		}

		/// <summary>
		/// Holds maxChildren plus one string per Configuration parameter. The last three strings
		/// have non-empty defaults and the rest start empty.
		/// </summary>
		[Serializable]
		public class ParameterInfo
		{
			public int maxChildren;

			public string price = string.Empty;

			public string spikes = string.Empty;

			public string direction = string.Empty;

			public string rotation = string.Empty;

			public string floatA = string.Empty;

			public string floatB = string.Empty;

			public string floatC = string.Empty;

			public string floatD = string.Empty;

			public string stringA = string.Empty;

			public string variation = string.Empty;

			public string preview = "Preview";

			public string spawnCutscene = "Spawn Cutscene";

			public string onlyDuringCutscene = "Only During Cutscene";
		}
	}
}
