/*
 * Runs a win teleporter that takes in the items listed on its zone's single WinComputer, and then
 * the player. Each FixedUpdate reads the player detector and the insert detector, picks an item
 * status (None, Wrong or Right) to display, and requests a state from a three-state machine. In
 * Pickupable state, a matching item near the insert point is absorbed after insertTime. It is then
 * removed from the win list and one stored child configuration is pushed onto the stack relay. In
 * Player state, reached only when the list is empty, the player is absorbed after playerInsertTime
 * and the cutscene in stringA plays. The teleporter stays inactive if that cutscene was already
 * watched.
 */
using DravaVia;
using System.Collections.Generic;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class WinTeleporter : SpawnableBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public enum ItemMode
		{
			None,
			Wrong,
			Right,
		}

		public enum StateEnum
		{
			None,
			Pickupable,
			Player,
		}

		[Header("Insert Settings")]
		public Transform playerInsertExplosionPoint;

		public Transform insertExplosionPoint;

		public Explosion insertExplosion;

		public Color insertExplosionColor;

		public ParticleSystem insertParticles;

		private ParticleSystem.EmissionModule insertParticlesEmissionModule;

		public PickupDetector insertDetector;

		public PlayerDetector playerDetector;

		public Mesh normalMesh;

		public Mesh wrongMesh;

		public Mesh rightMesh;

		private MeshFilter meshFilter;

		public float modeChangeTime = 0.1f;

		/// <summary>
		/// While positive, forces the Right display, so a successful insert keeps showing Right for
		/// insertLockModeTime.
		/// </summary>
		private float insertLockModeCountdown;

		public float insertLockModeTime = 1.6f;

		/// <summary>
		/// Debounce: a new status must persist for modeChangeTime before it is shown.
		/// </summary>
		private float modeChangeCountdown;
		private ItemMode currentMode;
		private ItemMode targetMode;

		public Bleep wrongItemBleep;

		public Bleep rightItemBleep;

		public float insertTime = 0.5f;

		public float playerInsertTime = 0.5f;

		/// <summary>
		/// Time left before the current item or the player is absorbed; it restarts whenever the
		/// candidate changes or an insert is attempted.
		/// </summary>
		private float insertCountdown;

		[Header("SFX")]
		public Bleep insertSFX;

		/// <summary>
		/// Evaluated at the remaining fraction, which runs from 1 down to 0, so volume climbs from
		/// 0.3 to 1 as the insert completes.
		/// </summary>
		public AnimationCurve insertVolumeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.3f);

		/// <summary>
		/// Similarly, pitch rises from 1 to 1.3 over the insert.
		/// </summary>
		public AnimationCurve insertPitchCurve = AnimationCurve.Linear(0f, 1.3f, 1f, 1f);

		public float releaseTime = 0.2f;

		private LoopVoice loopVoice;

		private StateMachine stateMachine;

		private Player player;
		private PickupableBase selectedPickupable;
		private PickupableBase insertPickupable;

		private LoopManager loopManager;
		private StackRelayManager stackRelayManager;
		private bool active = true;
		private WinComputer winComputer;
		private WinTeleporterModulationSource winTeleporterModulationSource;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		protected override void OnSpawn()
		{
			base.OnSpawn();

			meshFilter = GetComponent<MeshFilter>();
			insertParticlesEmissionModule = insertParticles.emission;

			loopManager = DravaVia.Octopus.GetManager<LoopManager>();
			stackRelayManager = DravaVia.Octopus.GetManager<StackRelayManager>();
			winTeleporterModulationSource = (WinTeleporterModulationSource) DravaVia.Octopus.GetManager<ModulationManager>().GetSourceByID("Win Teleporter");

			// States are listed in StateEnum order, because ChangeState receives the enum cast to
			// int.
			stateMachine = new StateMachine(
				(int)StateEnum.None,
				false,
				false,
				// states
				new StateMachine.State(
					EnterNone,
					null,
					null,
					null
				),
				new StateMachine.State(
					EnterPickupableInsert,
					null,
					PickupableUpdate,
					null

				),
				new StateMachine.State(
					EnterPlayerInsert,
					null,
					PlayerUpdate,
					null

				)
			);

			// A watched cutscene matching stringA means this win was already done.
			if (DravaVia.Octopus.GetManager<ProgressManager>().watchedCutscenes.Find(c => c.cutscene == configuration.stringA) != null)
			{
				active = false;
			}
		}

		protected override void OnPostSpawn()
		{
			base.OnPostSpawn();

			// Exactly one WinComputer is required. Otherwise winComputer stays null and
			// FixedUpdate does nothing.
			List<SpawnableBase> spawnables = zone.GetSpawnablesByType(typeof(WinComputer));
			if (spawnables.Count != 1)
			{
				Debug.LogWarning("Zone " + zone.name + " contains a win teleporter but the wrong number of win computers.");
			}
			else
			{
				winComputer = (WinComputer) spawnables[0];
			}

			if (!active && winComputer != null)
				winComputer.Deactivate();
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			if (!active)
				return;

			if (winComputer == null)
				return;

			ItemMode newMode = ItemMode.None;

			player = playerDetector.GetPlayer();

			StateEnum goalState = StateEnum.None;

			if (player != null)
			{
				// With the list empty, a player inside is the last thing to insert.
				if (winComputer.IsWinListEmpty())
				{
					newMode = ItemMode.Right;
					goalState = StateEnum.Player;
				}
				else
				{
					// With items still listed, a player only changes the displayed status by what
					// they carry; no insert state is entered.
					PickupableBase carriedPickupable = player.carriedPickupable;
					if (carriedPickupable == null)
					{
						newMode = ItemMode.Wrong;
					}
					else
					{
						newMode = winComputer.IsMatchOnWinList(carriedPickupable.GetConfiguration(false)) ? ItemMode.Right : ItemMode.Wrong;
					}
				}
			}
			else
			{
				if (!winComputer.IsWinListEmpty())
				{
					// Only an item on the list moves the machine into Pickupable; a wrong item
					// just changes the display.
					selectedPickupable = insertDetector.GetClosestPickupable(insertDetector.transform.position);
					if (selectedPickupable != null)
					{
						if (winComputer.IsMatchOnWinList(selectedPickupable.GetConfiguration(false)))
						{
							newMode = ItemMode.Right;
							goalState = StateEnum.Pickupable;
						}
						else
						{
							newMode = ItemMode.Wrong;
						}
					}
				}
			}

			// The state is requested before the display logic; its update runs at the end of this
			// tick.
			stateMachine.ChangeState((int) goalState);

			if (insertLockModeCountdown > 0)
			{
				newMode = ItemMode.Right;
				insertLockModeCountdown = Mathf.Max(insertLockModeCountdown - Time.deltaTime, 0f);
			}

			// For example, a status that flips for less than modeChangeTime (0.1 s) and flips back
			// is never shown.
			if (targetMode != newMode)
			{
				modeChangeCountdown = modeChangeTime;
				targetMode = newMode;
			}

			modeChangeCountdown = Mathf.Max(modeChangeCountdown - Time.deltaTime, 0f);

			// The computer, mesh and bleep change only on an actual change; None plays no bleep.
			if (modeChangeCountdown == 0 && currentMode != targetMode)
			{
				winComputer.SetItemStatus(targetMode);

				if (targetMode == ItemMode.None)
					meshFilter.sharedMesh = normalMesh;
				if (targetMode == ItemMode.Wrong)
				{
					meshFilter.sharedMesh = wrongMesh;
					bleepManager.AllocateAndPlay(wrongItemBleep, transform, 1, -1);
				}
				if (targetMode == ItemMode.Right)
				{
					meshFilter.sharedMesh = rightMesh;
					bleepManager.AllocateAndPlay(rightItemBleep, transform, 1, -1);
				}

				currentMode = targetMode;
			}

			stateMachine.FixedUpdate();
		}

		void EnterNone()
		{
			insertParticlesEmissionModule.enabled = false;

			// The voice is kept across the two insert states and is released only here.
			if (loopVoice != null)
			{
				loopVoice.ReleaseAndDecay(releaseTime);
				loopVoice = null;
			}
		}

		void EnterPickupableInsert()
		{
			insertParticlesEmissionModule.enabled = true;

			insertCountdown = insertTime;

			// An existing voice is reused when switching directly between insert states.
			if (loopVoice == null)
			{
				loopVoice = loopManager.GetFreeVoice().Take(transform);
			}

			loopVoice.Play(insertSFX);
		}

		void PickupableUpdate()
		{
			// A different closest item restarts the full insert delay.
			if (insertPickupable != selectedPickupable)
			{
				insertPickupable = selectedPickupable;
				insertCountdown = insertTime;
			}

			if (insertPickupable != null)
			{
				// The item is absorbed only if the stack relay has room, or if there is no child
				// token left to push.
				if (insertCountdown == 0 && (stackRelayManager.GetLength() < stackRelayManager.maxStackSize || configuration.children.Count == 0))
				{
					Configuration pickupableConfiguration = insertPickupable.Absorb(false, false);

					// Absorb can return null. The countdown is still restarted below, so the item
					// is retried after another insertTime.
					if (pickupableConfiguration != null)
					{
						insertLockModeCountdown = insertLockModeTime;
						winComputer.RemoveFromList(pickupableConfiguration);

						// visual effect
						Explosion.Create(insertExplosion, zone, insertExplosionPoint.transform.position, insertExplosionColor);

						winTeleporterModulationSource.OnCollectItem();

						// token
						if (configuration.children.Count >= 1)
						{
							// Each child token is handed out once, in order.
							stackRelayManager.Push(configuration.children[0]);
							configuration.children.RemoveAt(0);
						}
					}

					insertCountdown = insertTime;
				}
				else
				{
					insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0f);
					// For example, with insertTime 0.5 and 0.25 s left, t is 0.5, which gives
					// volume 0.65 and pitch 1.15.
					float t = insertCountdown / insertTime;
					loopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(t));
					loopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(t));
				}
			}
		}

		void EnterPlayerInsert()
		{
			insertParticlesEmissionModule.enabled = true;

			insertCountdown = playerInsertTime;

			if (loopVoice == null)
			{
				loopVoice = loopManager.GetFreeVoice().Take(transform);
			}

			loopVoice.Play(insertSFX);
		}

		void PlayerUpdate()
		{
			insertParticlesEmissionModule.enabled = true;

			if (insertCountdown == 0)
			{
				// Uses the player found by the detector this tick.
				Configuration playerConfiguration = player.Absorb(false, false);
				if (playerConfiguration != null)
				{
					insertLockModeCountdown = insertLockModeTime;
					// visual effect
					Explosion.Create(insertExplosion, zone, playerInsertExplosionPoint.transform.position, insertExplosionColor);
					winComputer.RemovePlayerFromDisplay();

					// An empty stringA absorbs the player without starting a cutscene.
					if (!string.IsNullOrEmpty(configuration.stringA))
					{
						DravaVia.Octopus.GetManager<ModeManager>().PlayCutscene(configuration.stringA);
					}
				}
				insertCountdown = playerInsertTime;
			}
			else
			{
				insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0f);
				// Same curve mapping as the item insert, scaled by playerInsertTime.
				float t = insertCountdown / playerInsertTime;
				loopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(t));
				loopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(t));
			}
		}
    }
}
