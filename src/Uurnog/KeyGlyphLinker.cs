/*
 * Rebuilds the static KeyGlyph.linkedDoors map, grouping every currently locked LockableDoor under
 * the zone root by its configuration variation. The map is cleared first, so repeated
 * initializations do not accumulate entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
	public class KeyGlyphLinker : PlayModeInitializerBase
	{
		public override void Initialize()
		{
			KeyGlyph.linkedDoors.Clear();
			ZoneManager zoneManager = DravaVia.Octopus.GetManager<ZoneManager>();
			LockableDoor[] lockedDoors = zoneManager.zoneRoot.GetComponentsInChildren<LockableDoor>(true);
			for (int i = 0; i < lockedDoors.Length; i++)
			{
				LockableDoor lockableDoor = lockedDoors[i];
				int variation = lockedDoors[i].GetConfiguration(false).variation;
				// Doors that are unlocked at this point are left out of the map.
				if (lockableDoor.IsLocked())
				{
					if (!KeyGlyph.linkedDoors.ContainsKey(variation))
					{
						KeyGlyph.linkedDoors.Add(variation, new List<LockableDoor>());
					}
					KeyGlyph.linkedDoors[variation].Add(lockableDoor);
				}
			}
		}
	}
}
