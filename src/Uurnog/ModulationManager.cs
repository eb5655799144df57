/*
 * Collects the modulation sources on this object's direct children at awake and fans music
 * playback events out to them. OnPlay, OnBeginStep, OnEndStep and OnStop each forward to every
 * source in child order. Sources can also be looked up by their object name. ZoneHasTag checks
 * whether the current zone's music tags contain a tag, optionally requiring the zone's pattern to
 * match the one the music player is playing.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DravaVia;

namespace Uurnog
{
	public class ModulationManager : OctopusManagerBase
	{
		// Component References
		private Telravan.MusicPlayer musicPlayer;
		private ModeManager modeManager;

		private ModulationSourceBase[] modulationSources;
		/// <summary>
		/// Keyed by each source's object name, so the identifiers are child names.
		/// </summary>
		private Dictionary<string, ModulationSourceBase> modulationSourceByID;

		public override void OnAwake()
        {
			this.modeManager    = Octopus.GetManager<ModeManager>();
			this.musicPlayer    = Octopus.GetManager<Telravan.MusicPlayer>();

            // Every direct child needs a ModulationSourceBase and a unique name. Add throws on a
            // duplicate name, and a child without the component makes the name access fail.
            int childCount       = transform.childCount;
            modulationSourceByID = new Dictionary<string, ModulationSourceBase>();
            modulationSources    = new ModulationSourceBase[childCount];

			for (int i = 0; i < childCount; i++)
			{
				ModulationSourceBase modulationSource = transform.GetChild(i).GetComponent<ModulationSourceBase>();
				modulationSources[i] = modulationSource;
                modulationSourceByID.Add(modulationSource.name, modulationSource);
            }

		}

		public ModulationSourceBase GetSourceByID(string identifier)
		{
			// Uses the indexer, so an unknown identifier throws KeyNotFoundException rather than
			// returning null.
			return modulationSourceByID[identifier];
		}

		public string[] GetModulationSourceIdentifiers()
		{
			// Returns a new array on each call, so changing it does not affect the lookup.
			return modulationSourceByID.Keys.ToArray();
		}

        /// <summary>
        /// Each forwarding method runs over the array in child order, so sources lower in the
        /// hierarchy see each event later.
        /// </summary>
        public void OnPlay()
        {
			for (int i = 0; i < modulationSources.Length; i++)
			{
				modulationSources[i].OnPlay();
			}
		}

        public void OnBeginStep(int step)
        {
			for (int i = 0; i < modulationSources.Length; i++)
			{
				modulationSources[i].OnBeginStep(step);
			}
        }

        public void OnEndStep(int step)
        {
			for (int i = 0; i < modulationSources.Length; i++)
			{
				modulationSources[i].OnEndStep(step);
			}
		}

		public void OnStop()
        {
			for (int i = 0; i < modulationSources.Length; i++)
			{
				modulationSources[i].OnStop();
			}
		}

		public bool ZoneHasTag(string tag, bool allowPatternMismatch)
        {
			string tags = modeManager.currentZone.GetMusicTags();
			// The pattern check runs before the tag check. With allowPatternMismatch false, a
			// different pattern returns false even when the tag is present.
			if (!allowPatternMismatch && modeManager.currentZone.GetPattern() != musicPlayer.GetPlayingPattern().name)
				return false;

			if (string.IsNullOrEmpty(tags))
				return false;

			// A substring match on the whole tag string, so the tag "a" also matches the tags
			// "ab".
			return tags.Contains(tag);
		}

    }

}
