/*
 * Serialized option flags that set how builder mode saves, starts, plays music and handles the
 * backpack, cutscene tags and camera; OnAwake does no setup.
 */
using System.Runtime.CompilerServices;
using DravaVia;
using UnityEngine;
using UnityEngine.Serialization;

namespace Uurnog
{
	public class BuilderSettingsManager : OctopusManagerBase
	{
		public ModeManager.SaveMode saveMode;

		public ModeManager.StartFrom startFrom;

		/// <summary>
		/// Keeps values serialized under the older field name "backpack" loading into backpackMode.
		/// </summary>
		[FormerlySerializedAs("backpack")]
		public ModeManager.BackpackMode backpackMode = ModeManager.BackpackMode.On;

		public ModeManager.MusicMode musicMode;

		public bool useCutsceneTagsInBuilder;

		public bool freeCamera;

		public override void OnAwake()
		{
		}
	}
}
