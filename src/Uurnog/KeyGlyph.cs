/*
 * Shows a key glyph as locked while any door linked to its variation index is still locked, and as
 * unlocked otherwise. Links live in a static dictionary shared by every KeyGlyph, keyed by
 * variation. RefreshMesh prunes doors that report unlocked, and drops the key once its list is
 * empty. The mesh is refreshed on spawn, on re-enable after spawning, once 0.2 s after the first
 * Update, and on every FixedRotaryUpdate40 tick.
 */
using DravaVia;
using System.Collections.Generic;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class KeyGlyph : SpawnableBase
	{
		//================================================================================
		// Static
		//--------------------------------------------------------------------------------

		[System.Serializable]
		public class Variation
		{
			public Mesh locked;
			public Mesh unlocked;
		}

		/// <summary>
		/// Shared by all glyphs: pruning done by one glyph is seen by every glyph of the same
		/// variation.
		/// </summary>
		public static Dictionary<int, List<LockableDoor>> linkedDoors = new Dictionary<int, List<LockableDoor>>();

		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		private MeshFilter meshFilter;

		public Variation[] variations;
		private Variation variation;

		/// <summary>
		/// Delay before one extra refresh; set to -1 afterwards to mark it done.
		/// </summary>
		private float initialRefreshCountdown = 0.2f;
		private bool initialized = false;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		protected override void OnSpawn()
		{
			base.OnSpawn();

			meshFilter = GetComponent<MeshFilter>();
			variation = variations[configuration.variation];

			initialized = true;
			RefreshMesh();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// OnEnable can run before OnSpawn, when meshFilter and variation are still unset.
			if (initialized)
			{
				RefreshMesh();
			}
		}

		protected override void Update()
		{
			base.Update();

			if (initialRefreshCountdown != -1)
			{
				initialRefreshCountdown = Mathf.Max(initialRefreshCountdown - Time.deltaTime, 0f);
				if (initialRefreshCountdown == 0f)
				{
					RefreshMesh();
					initialRefreshCountdown = -1f;
				}
			}
		}

		protected override void FixedRotaryUpdate40()
		{
			base.FixedRotaryUpdate40();

			RefreshMesh();
		}

		private void RefreshMesh()
		{
			// A variation with no entry counts as unlocked.
			if (!linkedDoors.ContainsKey(configuration.variation))
			{
				meshFilter.sharedMesh = variation.unlocked;
				return;
			}
			
			List<LockableDoor> doors = linkedDoors[configuration.variation];

			int i = 0;
			while (i < doors.Count)
			{
				LockableDoor door = doors[i];
				// Unlocked doors are removed from the shared list, so they are never checked
				// again.
				if (!door.IsLocked())
				{
					doors.RemoveAt(i);
					continue;
				}
				i++;
			}
			
			if (doors.Count != 0)
			{
				meshFilter.sharedMesh = variation.locked;
			}
			else
			{
				meshFilter.sharedMesh = variation.unlocked;
				// Removing the empty entry makes later refreshes take the fast path above.
				linkedDoors.Remove(configuration.variation);
			}
		}
    }
}
