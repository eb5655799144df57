/*
 * Assigns an exit door to every door under the zone root. A door with no code in its
 * configuration's stringA exits into itself. Doors that share a code form a ring, each exiting
 * into the next one in discovery order. Afterwards, the locked LockableDoors inside save-room
 * zones are unlocked.
 */
using DravaVia;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
	public class DoorLinker : PlayModeInitializerBase
	{
		private ZoneManager zoneManager;

		public override void Initialize()
		{
			if (zoneManager == null)
			{
				zoneManager = Octopus.GetManager<ZoneManager>();
			}

			// link doors to entrance/exit doors
			Dictionary<string, List<DoorBase>> doorDictionary = new Dictionary<string, List<DoorBase>>();
			DoorBase[] doors = zoneManager.zoneRoot.GetComponentsInChildren<DoorBase>(true);
			for (int i = 0; i < doors.Length; i++)
			{
				string code = doors[i].GetConfiguration(false).stringA;
				if (string.IsNullOrEmpty(code))
				{
					doors[i].exitDoor = doors[i];
				}
				else
				{
					// set up /paired/ doors
					if (!doorDictionary.ContainsKey(code))
					{
						doorDictionary.Add(code, new List<DoorBase>());
					}
					doorDictionary[code].Add(doors[i]);
				}
			}
			string[] codes = doorDictionary.Keys.ToArray();
			for (int i = 0; i < codes.Length; i++)
			{
				List<DoorBase> doorList = doorDictionary[codes[i]];
				for (int j = 0; j < doorList.Count; j++)
				{
					// The modulo wraps the last door around to the first. For three doors A, B and
					// C sharing a code, A exits to B, B to C and C to A. A code used by only one
					// door links that door to itself.
					doorList[j].exitDoor = doorList[(j + 1) % doorList.Count];
				}
			}

			// unlock doors in save rooms by default
			Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);
			for (int i = 0; i < zones.Length; i++)
			{
				// Only zones flagged isSaveRoom are visited, so doors in other zones keep their
				// lock state.
				if (!zones[i].isSaveRoom)
				{
					continue;
				}
				LockableDoor[] lockedDoors = zones[i].GetComponentsInChildren<LockableDoor>(true);
				for (int j = 0; j < lockedDoors.Length; j++)
				{
					// Only doors that report themselves locked are passed to Unlock here.
					if (lockedDoors[j].IsLocked())
					{
						lockedDoors[j].Unlock(false);
					}
				}
			}
		}
	}
}
