/*
 * Drives the player character on top of HumanBase through a two-state machine whose indexes match
 * StateEnum. Normal handles backpack mode and item transfer, leash shaking and door entry. Door
 * runs a timed chain that opens the entry door, hides the player, moves it to the exit door
 * (activating that zone if needed), reappears and closes up before returning to Normal. A leashed
 * doggy with player2joined is kept or absorbed on entry and restored on exit. Coins owed from the
 * loading game are paid out one at a time, and most player actions are reported to the "Player"
 * modulation source.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Uurnog {
	public class Player : HumanBase {
		[Header("Doors")]
		public Transform doorTestPoint;
		/// <summary>
		/// Chosen in NormalFixedUpdate just before switching to the Door state, then read by
		/// DoorEnter to schedule the door sequence.
		/// </summary>
		private DoorBase enterDoor;
		/// <summary>
		/// Its callbacks advance only through DoorUpdate, so the scheduled door steps run only
		/// while the Door state is current.
		/// </summary>
		private CallaLia.DelayMachine<DoorBase> doorDelayMachine = new CallaLia.DelayMachine<DoorBase>();
		public float doorBlockTime = 0.2f;
		/// <summary>
		/// Set to doorBlockTime after each entry; a new entry needs it back at zero, and it counts
		/// down only in NormalFixedUpdate frames where controls aren't blocked.
		/// </summary>
		private float doorBlockCountdown;

		[Header("Use")]
		public Explosion failedUseExplosion;

		[Header("Backpack")]
		public Bleep failedBackpackBleep;
		public Bleep putInBleep;
		public Bleep takeOutBleep;

		[Header("Doggy")]
		public Transform recreateDoggyRoot;
		public Transform regularLeashAttachPoint;
		public Vector2 shakeLeash = new Vector2(0.35f, 0.1f);
		/// <summary>
		/// Flips after each shake so the leash point alternates between +x and -x offsets.
		/// </summary>
		private bool shakeLeashFlipFlop;
		public float shakeLeashInterval = 0.33f;
		private float shakeLeashCountdown;
		public float shakeLeashThreshold = 1f;
		/// <summary>
		/// Rest position captured at spawn; every shake is applied relative to it, and the point
		/// snaps back to it whenever shaking stops.
		/// </summary>
		private Vector2 regularLeashOrigin;
		public Transform carryingLeashAttachPoint;
		public Explosion absorbDoggyExplosion;
		public Explosion recreateDoggyExplosion;
		private Leash attachedLeash;
		/// <summary>
		/// Set by AbsorbPlayer2 when the leashed doggy is the carried item; RecreatePlayer2
		/// re-leashes it and clears this field.
		/// </summary>
		private Doggy recreateCarriedDoggy;
		/// <summary>
		/// Stored configuration of a doggy absorbed on door entry; RecreatePlayer2 respawns it and
		/// then clears this field.
		/// </summary>
		private Configuration recreateAbsorbedDoggy;
		private Color recreateLeashColor;

		[Header("Minigame")]
		public Bleep getMinigameCoinSFX;
		public float getMinigameCoinsWait = 1f;
		private float getMinigameCoinCountdown;
		public float getMinigameCoinInterval = 0.1f;

		private StateMachine stateMachine;
		private ModulationManager modulationManager;
		private PlayerModulationSource playerModulationSource;

		private HUDManager hudManager;
		private InitializationManager initializationManager;
		private ProgressManager progressManager;
		private SaveManager saveManager;
		private SpawnManager spawnManager;

		/// <summary>
		/// Moves the leash end to a separate point whenever something is being carried.
		/// </summary>
		public Transform leashAttachPoint {
			get {
				return carriedPickupable == null ? regularLeashAttachPoint : carryingLeashAttachPoint;
			}
		}

		/// <summary>
		/// While true, controlledByInputManager is false, so input drives the backpack instead of
		/// movement.
		/// </summary>
		public bool exploreBackpack { get; private set; }

		protected override void OnSpawn() {
			initializationManager = DravaVia.Octopus.GetManager<InitializationManager>();
			progressManager = DravaVia.Octopus.GetManager<ProgressManager>();
			// Assigned before base.OnSpawn runs, so the base spawn already works with the selected
			// character.
			configuration.variation = initializationManager.selectedCharacter;

			base.OnSpawn();

			modulationManager = DravaVia.Octopus.GetManager<ModulationManager>();
			// Cast throws if the source registered as "Player" is not a PlayerModulationSource.
			playerModulationSource = (PlayerModulationSource)modulationManager.GetSourceByID("Player");
			hudManager = DravaVia.Octopus.GetManager<HUDManager>();
			saveManager = DravaVia.Octopus.GetManager<SaveManager>();
			spawnManager = DravaVia.Octopus.GetManager<SpawnManager>();

			getMinigameCoinCountdown = getMinigameCoinsWait;
			regularLeashOrigin = regularLeashAttachPoint.transform.localPosition;
			// States are indexed in the order given: 0 is Normal with update and fixed-update
			// handlers, 1 is Door with an enter handler and an update handler.
			stateMachine = new StateMachine(0, false, true,
				new StateMachine.State(null, NormalUpdate, NormalFixedUpdate, null),
				new StateMachine.State(DoorEnter, DoorUpdate, null, null)
			);
		}

		protected override void OnJump() {
			playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.Jump);
			// A jump is always reported; the generous ground test adds a second GroundedJump
			// report.
			if (IsGrounded(GroundTestMode.Generous)) {
				playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.GroundedJump);
			}
		}

		protected override void OnThrow() {
			base.OnThrow();
			playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.Throw);
		}

		protected override void OnDoubleJump() {
			base.OnDoubleJump();
			playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.DoubleJump);
		}

		/// <summary>
		/// Returns true only when something is carried and it reports itself usable by the player.
		/// On an unusable item, the spark and explosion appear only for an active decision, but the
		/// item is told of the failure either way.
		/// </summary>
		protected override bool VerifyUseCarriedPickupable(bool wasActiveDecision) {
			if (carriedPickupable == null) {
				return false;
			}

			if (!carriedPickupable.IsUsableByPlayer()) {
				if (wasActiveDecision) {
					hudManager.itemGuideDisplay.TriggerFailedUseSpark();
					Explosion.Create(failedUseExplosion, zone, carriedPickupable.transform.position, Color.white, carriedPickupable.transform);
				}
				carriedPickupable.OnFailedPlayerUse(wasActiveDecision);
				return false;
			}

			return true;
		}

		protected override void OnTooExpensive(PickupableBase pickupable) {
			base.OnTooExpensive(pickupable);

			Explosion.Create(failedUseExplosion, zone, pickupable.transform.position, Color.white, pickupable.transform);
			hudManager.coinDisplay.TriggerFailedUseSpark();
		}

		/// <summary>
		/// The coins action is reported only when the base accepted the coins.
		/// </summary>
		public override bool GiveCoins(int count) {
			bool retVal = base.GiveCoins(count);
			if (retVal) {
				playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.OnGetCoins);
			}
			return retVal;
		}

		public override void GiveHeart() {
			base.GiveHeart();
			playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.OnGetHeart);
		}

		protected override void OnPurchase() {
			base.OnPurchase();
			playerModulationSource.OnPlayerAction(PlayerModulationSource.PlayerAction.OnPurchase);
		}

		protected override void Update() {
			base.Update();

			stateMachine.Update();

			// Pays out coins owed from the loading game. Example with 3 owed: after
			// getMinigameCoinsWait (1s) one coin is given, then one every getMinigameCoinInterval
			// (0.1s); at zero the countdown resets to the full wait for the next batch.
			if (modeManager.coinsFromLoadingGame > 0) {
				getMinigameCoinCountdown = Mathf.Max(getMinigameCoinCountdown - Time.deltaTime, 0f);
				if (getMinigameCoinCountdown == 0f) {
					if (GiveCoins(1)) {
						bleepManager.AllocateAndPlay(getMinigameCoinSFX, Camera.main.transform);
						--modeManager.coinsFromLoadingGame;
						getMinigameCoinCountdown = getMinigameCoinInterval;
					} else {
						modeManager.coinsFromLoadingGame = 0;
					}
					if (modeManager.coinsFromLoadingGame == 0) {
						getMinigameCoinCountdown = getMinigameCoinsWait;
					}
				}
			}
		}

		protected override void FixedUpdate() {
			base.FixedUpdate();

			stateMachine.FixedUpdate();

			// Leaves backpack mode when the backpack is locked or joint mode is off. Control is
			// restored only in Normal, because CloseExitDoor restores it at the end of a door
			// trip.
			if (!progressManager.backpackUnlocked || !inputManager.JointBackpackMode()) {
				if (exploreBackpack && stateMachine.GetCurrentState() == (int)StateEnum.Normal) {
					controlledByInputManager = true;
				}
				exploreBackpack = false;
			}
		}

		private void NormalUpdate() {
			OnNormalUpdate();

			// Shakes only while grounded and moving at least shakeLeashThreshold horizontally.
			// With shakeLeash (0.35, 0.1) the point jumps to origin plus (0.35, y), then (-0.35,
			// y), with y random in ±0.1, once per shakeLeashInterval. The countdown starts at
			// zero, so the first shake is immediate.
			if (IsGrounded(GroundTestMode.Precise) && Mathf.Abs(rigidbody2D.velocity.x) >= shakeLeashThreshold) {
				if (shakeLeashCountdown == 0f) {
					Vector2 shake = new Vector2(shakeLeashFlipFlop ? shakeLeash.x : -shakeLeash.x, Random.Range(-shakeLeash.y, shakeLeash.y));
					shakeLeashFlipFlop = !shakeLeashFlipFlop;
					regularLeashAttachPoint.transform.localPosition = regularLeashOrigin + shake;
					shakeLeashCountdown = shakeLeashInterval;
				} else {
					shakeLeashCountdown = Mathf.Max(shakeLeashCountdown - Time.deltaTime, 0f);
				}
			} else {
				regularLeashAttachPoint.transform.localPosition = regularLeashOrigin;
			}
		}

		private void NormalFixedUpdate() {
			// With controls blocked, all input handling is skipped but OnNormalFixedUpdate still
			// runs.
			if (!blockControls) {
				if (progressManager.backpackUnlocked && inputManager.JointBackpackMode() && inputManager.PressedToggleBackpack()) {
					exploreBackpack = !exploreBackpack;
					// Toggling into backpack mode hands movement away from the input manager and
					// stops the player.
					controlledByInputManager = !exploreBackpack;
					if (exploreBackpack) {
						SetSpeed(0f, false);
					}
				}

				ProgressManager.BackpackDirection direction = inputManager.PressedBackpack();
				if (progressManager.backpackUnlocked && direction != ProgressManager.BackpackDirection.None) {
					// In joint mode directions act only while exploring the backpack; otherwise
					// they act at any time.
					if (exploreBackpack || !inputManager.JointBackpackMode()) {
						bool triggeredFailSpark;
						PutIntoBackpack(direction, out triggeredFailSpark);
						// Taking out runs only when storing didn't fail on a full slot or curse.
						// Example: empty-handed with nothing highlighted, storing returns false
						// without a spark, so the press takes the slot's item out. Carrying an
						// item toward a full slot sparks, so nothing is taken out.
						if (!triggeredFailSpark) {
							TakeOutOfBackpack(direction);
						}
					}
				}

				// Entry needs the door at doorTestPoint to be closed, unlocked, not exit-only and
				// unused by an NPC on either side. The player must also be empty-handed or the
				// door must fit the carried item.
				if (IsGrounded(GroundTestMode.Generous) && inputManager.PressedDoor() && doorBlockCountdown == 0f) {
					if (!exploreBackpack || !inputManager.JointBackpackMode()) {
						Collider2D doorCollider = Physics2D.OverlapPoint(doorTestPoint.position, layerManager.doors);
						if (doorCollider != null) {
							DoorBase doorBase = doorCollider.GetComponent<DoorBase>();
							if (!doorBase.doorIsOpen && !doorBase.npcIsUsingDoor && !doorBase.IsExitOnly() && !doorBase.IsLocked()) {
								if (doorBase.FitsPickupable() || carriedPickupable == null) {
									if (!doorBase.exitDoor.npcIsUsingDoor) {
										enterDoor = doorBase;
										stateMachine.ChangeState(1);
										doorBlockCountdown = doorBlockTime;
										// Returning skips the countdown decrement and
										// OnNormalFixedUpdate for this frame.
										return;
									}
								}
							}
						}
					}
				}
				doorBlockCountdown = Mathf.Max(doorBlockCountdown - Time.deltaTime, 0f);
			}

			OnNormalFixedUpdate();
		}

		/// <summary>
		/// Freezes the player on the door and shows the standing mesh of the current pose set. It
		/// then schedules the five door steps at 0.1s intervals, counted in Time.deltaTime by
		/// DoorUpdate, and finally detaches or absorbs the leashed doggy.
		/// </summary>
		private void DoorEnter() {
			Toolbox.TransformTools.SetPositionXY(transform, enterDoor.transform.position);
			rigidbody2D.isKinematic = true;
			rigidbody2D.velocity = Vector2.zero;
			HumanVariations.AnimationState animState = carriedPickupable == null ? variation.normalState : variation.carryingState;
			meshFilter.sharedMesh = animState.standing;
			controlledByInputManager = false;
			doorDelayMachine.Delay(enterDoor, 0.1f, OpenEntryDoor);
			doorDelayMachine.Delay(enterDoor, 0.3f, CloseEntryDoor);
			doorDelayMachine.Delay(enterDoor, 0.5f, SwapDoor);
			doorDelayMachine.Delay(enterDoor, 0.7f, OpenExitDoor);
			doorDelayMachine.Delay(enterDoor, 0.9f, CloseExitDoor);
			AbsorbPlayer2();
		}

		private void DoorUpdate() {
			doorDelayMachine.Update(Time.deltaTime);
		}

		private void OpenEntryDoor(DoorBase door) {
			door.Open();

			// Entering is reported as pattern travel when the two doors' zones return different
			// patterns.
			bool isRegionTraveling = door.zone.GetPattern() != door.exitDoor.zone.GetPattern();
			PlayerModulationSource.PlayerAction playerAction = isRegionTraveling ?
				PlayerModulationSource.PlayerAction.EnterPatternDoor : PlayerModulationSource.PlayerAction.EnterDoor;
			playerModulationSource.OnPlayerAction(playerAction);
		}

		private void CloseEntryDoor(DoorBase door) {
			door.Close();
			// The player mesh and carried item stay hidden until OpenExitDoor.
			meshFilter.gameObject.SetActive(false);
			if (carriedPickupable != null) {
				carriedPickupable.gameObject.SetActive(false);
			}
		}

		private void SwapDoor(DoorBase door) {
			Toolbox.TransformTools.SetPositionXY(transform, door.exitDoor.transform.position);
			Zone zone = door.exitDoor.zone;
			// The player and any carried item are handed to the exit zone, and that zone is
			// activated, only when it differs from the current zone.
			if (zone != modeManager.currentZone) {
				zone.AdoptSpawnable(this, true);
				if (carriedPickupable != null) {
					zone.AdoptSpawnable(carriedPickupable, false);
				}
				DravaVia.Octopus.GetManager<ModeManager>().ActivateZone(modeManager.currentZone, zone, true, true, true, true, true, false);
			}
		}

		private void OpenExitDoor(DoorBase door) {
			door.exitDoor.Open();

			bool isRegionTraveling = door.zone.GetPattern() != door.exitDoor.zone.GetPattern();
			PlayerModulationSource.PlayerAction playerAction = isRegionTraveling ?
				PlayerModulationSource.PlayerAction.ExitPatternDoor : PlayerModulationSource.PlayerAction.ExitDoor;
			playerModulationSource.OnPlayerAction(playerAction);

			meshFilter.gameObject.SetActive(true);
			if (carriedPickupable != null) {
				carriedPickupable.gameObject.SetActive(true);
			}
		}

		private void CloseExitDoor(DoorBase door) {
			door.exitDoor.Close();
			LockableDoor lockableDoor = door.exitDoor as LockableDoor;
			// A locked exit door is unlocked after passing through it.
			if (lockableDoor != null && lockableDoor.IsLocked()) {
				lockableDoor.Unlock(true);
			}
			rigidbody2D.isKinematic = false;
			// Restores physics, returns to Normal and gives control back before recreating the
			// doggy.
			stateMachine.ChangeState(0);
			controlledByInputManager = true;
			RecreatePlayer2();
		}

		public void AbsorbPlayer2() {
			Leash leash = GetAttachedLeash();
			// A carried doggy is only remembered; a free one is absorbed into a stored
			// configuration with an explosion. Either way the leash colour is saved. The leash is
			// detached even when no joined doggy is on it.
			if (leash != null && leash.doggy != null && leash.doggy.player2joined) {
				if (carriedPickupable == leash.doggy) {
					recreateCarriedDoggy = leash.doggy;
					recreateLeashColor = leash.GetColor();
				} else {
					Explosion.Create(absorbDoggyExplosion, zone, leash.doggy.transform.position, leash.doggy.damageEffectColor, leash.doggy.transform, leash.doggy);
					recreateAbsorbedDoggy = leash.doggy.Absorb(false, false);
					recreateLeashColor = leash.GetColor();
				}
			}
			if (leash != null) {
				leash.DetachBothEnds();
			}
		}

		public void RecreatePlayer2() {
			if (recreateCarriedDoggy != null) {
				StartCoroutine(DelayedReattachDoggy(recreateCarriedDoggy, recreateLeashColor));
				recreateCarriedDoggy = null;
			} else if (recreateAbsorbedDoggy != null) {
				// Candidate spawn points are the direct children of recreateDoggyRoot; the lowest
				// score wins.
				Transform[] spawnTransforms = new Transform[recreateDoggyRoot.childCount];
				for (int i = 0; i < spawnTransforms.Length; ++i) {
					spawnTransforms[i] = recreateDoggyRoot.GetChild(i);
				}

				int[] scores = new int[spawnTransforms.Length];
				for (int i = 0; i < scores.Length; ++i) {
					Vector2 point = spawnTransforms[i].position;
					// Each child's name must parse as an integer and serves as its base score, so
					// smaller names are preferred; a non-numeric name throws.
					int score = int.Parse(spawnTransforms[i].name);
					float xDist = point.x - transform.position.x;
					// Penalties are +32 for overlapping tilemaps, +16 for overlapping pickupables
					// or players, and +1 for lying more than 0.5 away on the side the player
					// doesn't face. Example: child "2" inside a wall scores 34, while child "3" in
					// open space ahead scores 3, so "3" is chosen.
					if (Physics2D.OverlapBox(point, Vector2.one * 0.4f, 0f, layerManager.tilemaps)) {
						score += 32;
					}
					if (Physics2D.OverlapBox(point, Vector2.one * 0.4f, 0f, layerManager.pickupables | layerManager.playerColliders)) {
						score += 16;
					}
					if (Mathf.Abs(xDist) > 0.5f) {
						if (Mathf.RoundToInt(Mathf.Sign(point.x - transform.position.x)) != configuration.direction) {
							++score;
						}
					}
					scores[i] = score;
				}
				List<Vector2> tiedPoints = new List<Vector2>();
				// All points sharing the lowest score are collected and one is picked at random.
				int lowestScore = int.MaxValue;
				for (int i = 0; i < scores.Length; ++i) {
					if (scores[i] == lowestScore) {
						tiedPoints.Add(spawnTransforms[i].transform.position);
					} else if (scores[i] < lowestScore) {
						tiedPoints.Clear();
						tiedPoints.Add(spawnTransforms[i].transform.position);
						lowestScore = scores[i];
					}
				}
				Vector2 spawnPoint = tiedPoints[Random.Range(0, tiedPoints.Count)];

				Doggy doggy = (Doggy)SpawnableBase.Spawn(recreateAbsorbedDoggy, zone, spawnPoint);
				Explosion.Create(recreateDoggyExplosion, zone, doggy.transform.position, doggy.damageEffectColor, doggy.transform, doggy);
				StartCoroutine(DelayedReattachDoggy(doggy, recreateLeashColor));
				recreateAbsorbedDoggy = null;
			}
		}

		/// <summary>
		/// Waits one physics step, then leashes only if neither the player nor the doggy already
		/// has a leash and the doggy still exists.
		/// </summary>
		private System.Collections.IEnumerator DelayedReattachDoggy(Doggy doggy, Color color) {
			yield return new WaitForFixedUpdate();
			if (!IsLeashAttached() && doggy != null && !doggy.IsLeashAttached()) {
				Leash.Create(spawnManager.leashPrefab, zone, this, doggy, true, color);
				doggy.SetPlayer2Mode(true, false);
			}
		}

		public StateEnum GetState() {
			return (StateEnum)stateMachine.GetCurrentState();
		}

		public void AttachLeash(Leash leash) {
			attachedLeash = leash;
		}

		/// <summary>
		/// Also clears the leash's back-reference to the player, so neither side keeps pointing at
		/// the other.
		/// </summary>
		public void DetachLeash() {
			if (attachedLeash != null) {
				attachedLeash.player = null;
			}
			attachedLeash = null;
		}

		public bool IsLeashAttached() {
			return attachedLeash != null;
		}

		public Leash GetAttachedLeash() {
			return attachedLeash;
		}

		/// <summary>
		/// Stores the carried item, or else the highlighted one, in the given slot and returns true
		/// only on success. triggeredFailSpark is set only for a full slot while carrying or for a
		/// cursed zone, which lets the caller fall back to taking out.
		/// </summary>
		private bool PutIntoBackpack(ProgressManager.BackpackDirection backpackDirection, out bool triggeredFailSpark) {
			triggeredFailSpark = false;
			if (!CanPerformFrameExclusiveAction()) {
				return false;
			}

			if (carriedPickupable == null && hilightedPickupable == null) {
				return false;
			}

			// Empty-handed with a full slot fails silently, so the caller moves on to
			// TakeOutOfBackpack.
			if (carriedPickupable == null && progressManager.backpackContent[(int)backpackDirection] != null) {
				return false;
			}

			if (progressManager.backpackContent[(int)backpackDirection] != null) {
				bleepManager.AllocateAndPlay(failedBackpackBleep, transform);
				hudManager.backpackDisplay.TriggerFailedUseSpark(backpackDirection);
				triggeredFailSpark = true;
				return false;
			}

			// Cursed zones block storing. The block effect plays on the glyph nearest the camera,
			// with the y offset multiplied by the aspect ratio, so a glyph 1 unit above counts as
			// about 1.78 at 16:9.
			if (zone.isCursed) {
				List<SpawnableBase> curseGlyphs = zone.GetSpawnablesByType(typeof(CurseGlyph));
				CurseGlyph closest = null;
				float minDist = float.MaxValue;
				for (int i = 0; i < curseGlyphs.Count; ++i) {
					float sqrDist = Vector2.Scale((Vector2)(curseGlyphs[i].transform.position - Camera.main.transform.position), new Vector2(1f, Camera.main.aspect)).sqrMagnitude;
					if (sqrDist < minDist) {
						closest = (CurseGlyph)curseGlyphs[i];
						minDist = sqrDist;
					}
				}
				if (closest != null) {
					closest.PlayEffect(CurseGlyph.Mode.Block);
				}
				bleepManager.AllocateAndPlay(failedBackpackBleep, transform);
				hudManager.backpackDisplay.TriggerFailedUseSpark(backpackDirection);
				triggeredFailSpark = true;
				return false;
			}

			Configuration storage;
			if (carriedPickupable != null) {
				// A null configuration means the item refused absorption; it stays carried.
				storage = carriedPickupable.Absorb(false, true);
				if (storage == null) {
					return false;
				}
				carriedPickupable = null;
			} else {
				// Highlighted items must not be burrowed and must be paid for unless free before
				// absorption.
				if (spawnManager.GetSpawnableInfoByPrefabID(hilightedPickupable.GetConfiguration().prefabID).isBurrowed) {
					return false;
				}
				if (!PurchaseUnlessFree(hilightedPickupable)) {
					return false;
				}
				storage = hilightedPickupable.Absorb(false, true);
				if (storage == null) {
					return false;
				}
				hilightedPickupable = null;
			}

			progressManager.backpackContent[(int)backpackDirection] = storage;
			ReserveFrameExclusiveAction();
			// The slot change is persisted through a delayed save.
			saveManager.SaveProgressDelayed(false, false, "Putting item into backpack.");
			bleepManager.AllocateAndPlay(putInBleep, transform);
			return true;
		}

		/// <summary>
		/// Works only empty-handed. An empty slot or failed spawn gives the fail bleep and spark
		/// and leaves the slot untouched; success empties the slot and saves.
		/// </summary>
		private bool TakeOutOfBackpack(ProgressManager.BackpackDirection backpackDirection) {
			if (!CanPerformFrameExclusiveAction()) {
				return false;
			}

			if (carriedPickupable != null) {
				return false;
			}

			Configuration storage = progressManager.backpackContent[(int)backpackDirection];
			if (storage == null || !SpawnAndPickUp(storage, false)) {
				bleepManager.AllocateAndPlay(failedBackpackBleep, transform);
				hudManager.backpackDisplay.TriggerFailedUseSpark(backpackDirection);
				return false;
			}

			progressManager.backpackContent[(int)backpackDirection] = null;
			ReserveFrameExclusiveAction();
			saveManager.SaveProgressDelayed(false, false, "Taking item out of backpack.");
			bleepManager.AllocateAndPlay(takeOutBleep, transform);
			return true;
		}

		protected override void OnDamageCallback(DamageType damageType) {
			// Damage is ignored during the door sequence. Hearts stay between 0 and 2: Heal adds
			// one, and Hurt and Rail each remove one.
			if (stateMachine.GetCurrentState() != (int)StateEnum.Normal) {
				return;
			}

			if (damageType == DamageType.Use) {
				// Passing false marks the use as passive, so an unusable item gets no failed-use
				// spark or explosion.
				UseCarriedPickupable(false);
			} else if (damageType == DamageType.Heal) {
				numberOfHearts = Mathf.Min(numberOfHearts + 1, 2);
			} else if (damageType == DamageType.Hurt) {
				numberOfHearts = Mathf.Max(numberOfHearts - 1, 0);
			} else if (damageType == DamageType.Rail) {
				numberOfHearts = Mathf.Max(numberOfHearts - 1, 0);
			}
		}

		/// <summary>
		/// Once hearts are at zero in Normal state, any delayed damage is turned into a Blast on
		/// the player itself.
		/// </summary>
		protected override void OnDelayedDamageCallback(DamageType damageType) {
			if (stateMachine.GetCurrentState() != (int)StateEnum.Normal) {
				return;
			}

			if (numberOfHearts != 0) {
				return;
			}

			ApplyDamage(zone, DamageType.Blast, transform.position, 0f, null, null);
		}

		public override void Despawn(bool wasDamaged) {
			base.Despawn(wasDamaged);

			DravaVia.Octopus.GetManager<BookManager>().CloseBook();

			// Death through damage forfeits owed loading-game coins and notifies the mode manager;
			// the book is closed on every despawn.
			if (wasDamaged) {
				modeManager.coinsFromLoadingGame = 0;
				modeManager.OnPlayerDied();
			}
		}

		public enum StateEnum {
			Normal,
			Door
		}
	}
}
