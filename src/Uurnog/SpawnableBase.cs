/*
 * Base for objects placed into a zone from a Configuration. Spawn rolls the spawn chance, enforces
 * one live instance per singleton type, instantiates under the zone, registers it, attaches price
 * and preview stickers, staggers rotary update phases, applies rotation, then calls OnSpawn and
 * optionally OnPostSpawn, saving progress in save rooms. Update writes the current quarter-turn
 * rotation back into the configuration each frame, so the configuration handed out by Absorb or
 * GetConfiguration carries it. Despawn and Absorb undo the stickers, singleton and zone
 * registrations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Toolbox;
using DravaVia;

namespace Uurnog
{
	public class SpawnableBase : PlayObjectBase
	{
		[NonSerialized]
		public Zone zone;
		public bool flaggedForRemoval { get; private set; }
		protected Configuration configuration = new Configuration();
		public float timeSinceSpawned { get; private set; }
		[NonSerialized]
		public List<StickerBase> stickers = new List<StickerBase>();
		private bool isSingleton = false;

		/// <summary>
		/// Shared counters handing each new spawnable the next phase, so rotary updates spread over
		/// fixed steps; the 1st spawnable gets 0, the 10th gets 9, the 11th gets 0 again.
		/// </summary>
		private static int nextRotaryUpdateOffset10 = 0;
		private int rotaryUpdateOffset10;
		private static int nextRotaryUpdateOffset40 = 0;
		private int rotaryUpdateOffset40;

		private bool alreadyAbsorbed = false;

		public static SpawnableBase Spawn(
			Configuration configuration,
			Zone zone,
			Vector2 position,
			bool cloneConfiguration = false,
			bool save = true,
			bool triggerPostSpawnNow = true,
			float spawnChance = 1f)
		{
			// E.g. spawnChance 0.25 spawns only when the roll is at most 0.25; the default 1
			// always spawns.
			if (UnityEngine.Random.value > spawnChance)
				return null;

			// Without cloning, the new object keeps the caller's Configuration instance, and later
			// writes such as rotation in Update land in it.
			if (cloneConfiguration)
				configuration = Configuration.Clone(configuration);

			SingletonManager manager = DravaVia.Octopus.GetManager<SingletonManager>();

			SpawnManager.SpawnableInfo spawnableInfo = configuration.spawnableInfo;
			SpawnableBase prefab = spawnableInfo.prefab;

			// A singleton type that already has a live instance spawns nothing and returns null.
			if (spawnableInfo.singleton && manager.GetSingleton(prefab.GetComponent<SpawnableBase>().GetType(), false) != null)
				return null;

			SpawnableBase spawnable = UnityEngine.Object.Instantiate<SpawnableBase>(prefab, position, Quaternion.identity);
			spawnable.name = prefab.name;
			if (spawnableInfo.singleton)
			{
				manager.RegisterSingleton(spawnable);
				spawnable.isSingleton = true;
			}
			spawnable.transform.parent = zone.spawnablesRoot;
			spawnable.configuration = configuration;
			spawnable.zone = zone;

			zone.RegisterSpawnable(spawnable);

			// Price sticker only for a price of at least 1.
			if (configuration.price >= 1)
				PriceSticker.Attach(spawnable, spawnable.GetStickerOffset());

			if (configuration.preview)
				PreviewSticker.Attach(spawnable, spawnable.GetStickerOffset());

			spawnable.rotaryUpdateOffset10 = nextRotaryUpdateOffset10;
			nextRotaryUpdateOffset10 = (nextRotaryUpdateOffset10 + 1) % 10;
			spawnable.rotaryUpdateOffset40 = nextRotaryUpdateOffset40;
			nextRotaryUpdateOffset40 = (nextRotaryUpdateOffset40 + 1) % 40;

			// Rotation is in quarter turns, e.g. 3 gives 270°.
			if (spawnable.EnableRotation())
				spawnable.transform.eulerAngles = new Vector3(0f, 0f, configuration.rotation * 90);

			// Runs after configuration, zone, parent and stickers are set, so overrides can read
			// them.
			spawnable.OnSpawn();

			if (save && zone.isSaveRoom)
			{
				Octopus.GetManager<SaveManager>().SaveProgressDelayed(false, true, string.Concat(new object[]
				{
					"Spawned ",
					prefab.name,
					" in zone ",
					zone.name,
					"."
				}));
			}

			// When false, the caller is expected to call PostSpawn later.
			if (triggerPostSpawnNow)
			{
				spawnable.OnPostSpawn();
			}
			
			return spawnable;
		}

		protected virtual Vector2 GetStickerOffset()
		{
			return Vector2.zero;
		}

		protected virtual void OnSpawn()
		{

		}

		/// <summary>
		/// Runs OnPostSpawn, then for an active object one immediate Update and FixedUpdate, so its
		/// state is current before the next frame.
		/// </summary>
		public void PostSpawn()
		{
			OnPostSpawn();

			if (gameObject.activeInHierarchy) // Hard-coded fun!
			{
				Update();
				FixedUpdate();
			}
		}

		protected virtual void OnPostSpawn()
		{

		}

		protected virtual void Update()
		{
			// Angle of the local right axis in whole quarter turns, wrapped by 4; e.g. right
			// pointing left is 180°, stored as 2.
			configuration.rotation = MathTools.Repeat(Mathf.RoundToInt(Mathf.Atan2(transform.right.y, transform.right.x) * Mathf.Rad2Deg / 90f), 4);

			timeSinceSpawned += Time.deltaTime;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Each hook fires once per 10 or 40 fixed steps at the phase handed out in Spawn; e.g.
			// offset 3 reaches 0 on the 8th call, after 3,4,…,9.
			if (rotaryUpdateOffset10 == 0) FixedRotaryUpdate10();
			rotaryUpdateOffset10 = (rotaryUpdateOffset10 + 1) % 10;

			if (rotaryUpdateOffset40 == 0) FixedRotaryUpdate40();
			rotaryUpdateOffset40 = (rotaryUpdateOffset40 + 1) % 40;
		}

		protected virtual void FixedRotaryUpdate10()
		{

		}

		protected virtual void FixedRotaryUpdate40()
		{

		}

		public virtual void OnAdopted()
		{

		}

		public virtual bool EnableRotation()
		{
			return true;
		}

		public Configuration GetConfiguration(bool cloneConfiguration = false)
		{
			if (cloneConfiguration)
				return Configuration.Clone(configuration);
			else
				return configuration;
		}

		/// <summary>
		/// Returns null for an object already flagged or absorbed, so repeated calls yield the
		/// configuration only once. putIntoBackpack requires the object to be a PickupableBase.
		/// </summary>
		public Configuration Absorb(bool wasDamaged, bool putIntoBackpack)
		{
			if (flaggedForRemoval)
				return null;

			if (alreadyAbsorbed) return null;

			if (putIntoBackpack)
			{
				((PickupableBase)this).OnPutIntoBackpack();
			}

			alreadyAbsorbed = true;
			Despawn(wasDamaged);
			return configuration;
		}

		public virtual void Despawn(bool wasDamaged = true)
		{
			// Flagged before teardown so Absorb refuses this object from now on.
			flaggedForRemoval = true;

			for (int i = 0; i < stickers.Count; i++)
			{
				Destroy(stickers[i].gameObject);
			}
			stickers.Clear();

			if (isSingleton)
				Octopus.GetManager<SingletonManager>().UnregisterSingleton(GetType());

			zone.UnregisterSpawnable(this);

			if (zone.isSaveRoom)
			{
				Octopus.GetManager<SaveManager>().SaveProgressDelayed(false, true, string.Concat(new object[]
				{
					"Despawned ",
					name,
					" in zone ",
					zone.name,
					"."
				}));
			}

			// Unity destroys the GameObject at the end of the current frame, not immediately.
			Destroy(gameObject);
		}

	}
}
