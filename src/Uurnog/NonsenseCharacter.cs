/*
 * Drives an autonomous human that wanders, jumps, picks up, throws or uses items and flees danger,
 * with each decision taken in FixedUpdate from countdown timers and random rolls against the
 * variation's nonsense-character data. OnSpawn seeds those timers, records the spawn point as a
 * safe zone and may hand out a starting item and coins. Each physics step gathers a jump request
 * and a movementAction from danger, wall and disturbance checks, and, when configuration.floatA is
 * 0 or the character is disturbed, from move, pickup, carry, mimic, underneath and hole checks.
 * Jump and speed are applied only at the end of the step. Damage callbacks change hearts or use
 * the carried item.
 */
using DravaVia;
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Uurnog
{
	public class NonsenseCharacter : HumanBase
	{
		#region Inspector

		/// <summary>
		/// Its pickupables are scanned for items that hurt on touch or are about to explode;
		/// finding one makes the character turn around and run.
		/// </summary>
		[Header("Nonsense Character")]
		public PickupDetector dangerDetector;
		public PickupDetector underneathDetector;
		/// <summary>
		/// After a scan finds danger, further scans are skipped for this many seconds; while
		/// nothing is found, scanning happens every physics step.
		/// </summary>
		public float dangerCheckPause = .5f;
		/// <summary>
		/// When mimicking walk, the player's absolute horizontal velocity must exceed this for the
		/// character to run; with 0.5, a velocity of 0.4 gives Stand.
		/// </summary>
		public float mimicWalkVelocityThreshold = .5f;

		#endregion

		#region Private

		/// <summary>
		/// Holds whether anything was underneath at the last check, so the stop chance is rolled
		/// only on the step an item is first reached.
		/// </summary>
		bool lastUnderneathStatus;
		MovementAction movementAction;
		/// <summary>
		/// Countdowns use Mathf.Max(value - deltaTime, 0), so they land exactly on 0, which the ==
		/// 0f tests depend on.
		/// </summary>
		float tryPickupCountdown;
		float jumpCountdown;
		float moveCountdown;
		float carryCountdown;
		/// <summary>
		/// Point the character last settled at; moving beyond the square root of disturbSqrRadius
		/// from it disturbs the character and moves the point.
		/// </summary>
		Vector2 safeZone;
		/// <summary>
		/// Nonzero while disturbed; it only counts down when floatA is 1, and while it is nonzero
		/// the behaviour block runs whatever floatA is.
		/// </summary>
		float disturbedCountdown;
		/// <summary>
		/// Rolled once per spawn from a curve; when a carry period ends, a random value above it
		/// throws, otherwise the item is used.
		/// </summary>
		float throwUseBalance;
		/// <summary>
		/// Refilled whenever nothing is ahead, and counts down while blocked; it drives both how
		/// long a wall is pushed and the turn-or-jump decision.
		/// </summary>
		float faceWallCountdown;
		float dangerCheckCountdown;
		float throwAfterUndisturbedCountdown;
		SingletonManager singletonManager;
		SpawnManager spawnManager;
		HumanVariations.Variation.NonsenseCharacterData characterData;
		public ColliderDetector forwardDetector;
		public GroundDetector holeDetector;
		/// <summary>
		/// Edge flag, so the hole jump chance is rolled once per approach to a drop rather than
		/// every step.
		/// </summary>
		bool lastHoleStatus;

		#endregion

		#region Abstract: HumanBase

		/// <summary>
		/// Caches the managers and character data before any use, then starts every timer at a
		/// random value within its configured range.
		/// </summary>
		protected override void OnSpawn()
		{
			base.OnSpawn();

			characterData = variation.nonsenseCharacterData;
			singletonManager = Octopus.GetManager<SingletonManager>();
			spawnManager = Octopus.GetManager<SpawnManager>();

			// A starting item, picked at random among the configured children, is spawned and picked up.
			// The list is then cleared, so the item is not spawned again.
			if (configuration.children.Count >= 1)
			{
				// The int overload of Random.Range excludes its upper bound, so any index from 0
				// to Count - 1 can be chosen.
				SpawnAndPickUp(configuration.children[UnityEngine.Random.Range(0, configuration.children.Count)], false);
				configuration.children.Clear();
			}

			throwUseBalance = characterData.throwUseBalance.Evaluate(UnityEngine.Random.value);
			jumpCountdown = UnityEngine.Random.Range(characterData.minJumpInterval, characterData.maxJumpInterval);
			moveCountdown = UnityEngine.Random.Range(characterData.minMoveInterval, characterData.maxMoveInterval);
			carryCountdown = UnityEngine.Random.Range(characterData.minCarryTime, characterData.maxCarryTime);
			tryPickupCountdown = characterData.tryPickupInterval;
			safeZone = transform.position;

			// floatB is rounded to a coin count, so 2.6 gives 3 coins.
			GiveCoins(Mathf.RoundToInt(configuration.floatB));

			// When stringA matches a watched cutscene, the variation becomes the one that cutscene
			// was watched as; the first match wins.
			if (!string.IsNullOrEmpty(configuration.stringA))
			{
				ProgressManager progressManager = Octopus.GetManager<ProgressManager>();
				for (int i = 0; i < progressManager.watchedCutscenes.Count; i++)
				{
					if (progressManager.watchedCutscenes[i].cutscene == configuration.stringA)
					{
						variation = humanVariations.variations[progressManager.watchedCutscenes[i].watchedAsPlayerVariation];
						break;
					}
				}
			}
		}

		protected override void Update()
		{
			base.Update();

			OnNormalUpdate();
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// A carried dog is thrown once its leash, held by a player, is stretched past
			// leashLength.
			if (carriedPickupable is Doggy doggy)
			{
				if (doggy.GetAttachedLeash() is Leash leash)
				{
					if (leash.player is Player player)
					{
						float distance = Vector2.Distance(leash.doggyTracker.position, leash.playerTracker.position);

						if (distance > leash.leashLength)
							Throw();
					}
				}
			}

			List<Collider2D> forwardColliders = forwardDetector.GetColliders();
			bool forwardIsColliding = forwardColliders.Count >= 1;

			// Tile hits are tracked separately because tiles stop movement at once, while other
			// blockers are pushed for a while first.
			bool forwardIsCollidingWithTile = false;

			for (int i = 0; i < forwardColliders.Count; i++)
			{
				if (LayerTools.IsLayerInMask(forwardColliders[i].gameObject.layer, layerManager.tilemaps))
				{
					forwardIsCollidingWithTile = true;
					break;
				}
			}

			// Every check below may set this; one grounded jump is attempted for all of them at
			// the end.
			bool jumpAtWall = false;

			if (disturbedCountdown != 0f)
			{
				if (configuration.floatA == 1f)
				{
					disturbedCountdown = Mathf.Max(disturbedCountdown - Time.deltaTime, 0f);

					if (disturbedCountdown == 0f)
						throwAfterUndisturbedCountdown = variation.nonsenseCharacterData.throwAfterEndDisturbedTime;
				}
			}

			// Once the disturbance ends, a carried item is thrown after
			// throwAfterEndDisturbedTime; carrying nothing cancels the timer.
			if (disturbedCountdown == 0f && throwAfterUndisturbedCountdown != 0f)
			{
				if (configuration.floatA == 1f)
				{
					if (carriedPickupable is null)
						throwAfterUndisturbedCountdown = 0f;
					else
					{
						throwAfterUndisturbedCountdown = Mathf.Max(throwAfterUndisturbedCountdown - Time.deltaTime, 0f);

						if (throwAfterUndisturbedCountdown == 0f)
							Throw();
					}
				}
			}

			// With a disturbSqrRadius of 4, moving 2.5 units (6.25 squared) from safeZone starts a
			// disturbance.
			if (configuration.floatA == 1f && disturbedCountdown == 0f && Vector2.SqrMagnitude((Vector2)transform.position - safeZone) > characterData.disturbSqrRadius)
			{
				disturbedCountdown = characterData.disturbTime;
				safeZone = transform.position;
				movementAction = MovementAction.Run;
			}

			// Only the first dangerous item matters; the break leaves the rest unchecked, and the
			// pause keeps the direction from flipping back on the next step.
			if (dangerCheckCountdown == 0f)
			{
				List<PickupableBase> dangerDetectorPickupables = dangerDetector.GetPickupables();
				for (int i = 0; i < dangerDetectorPickupables.Count; i++)
				{
					Configuration pickupableConfiguration = dangerDetectorPickupables[i].GetConfiguration();
					ConfigurationCopBase configurationCop = spawnManager.GetSpawnableInfoByPrefabID(pickupableConfiguration.prefabID).configurationCop;
					if(configurationCop.HurtsWhenTouched(pickupableConfiguration) || configurationCop.IsAboutToExplode(pickupableConfiguration))
					{
						jumpAtWall = true;
						configuration.direction = -configuration.direction;
						movementAction = MovementAction.Run;

						dangerCheckCountdown = dangerCheckPause;
						disturbedCountdown = characterData.disturbTime;
						safeZone = transform.position;
						break;
					}
				}
			}
			else
				dangerCheckCountdown = Mathf.Max(dangerCheckCountdown - Time.deltaTime, 0f);

			if (!forwardIsColliding)
				faceWallCountdown = characterData.maxFaceWallTime;
			else
			{
				faceWallCountdown = Mathf.Max(faceWallCountdown - Time.deltaTime, 0f);

				if (faceWallCountdown == 0f)
				{
					// With a faceWallTurnJumpBalance of 0.3, about 30% of expiries jump and the
					// rest turn around.
					if (UnityEngine.Random.value < characterData.faceWallTurnJumpBalance)
						jumpAtWall = true;
					else
						configuration.direction = -configuration.direction;

					movementAction = MovementAction.Run;

					faceWallCountdown = characterData.maxFaceWallTime;
					// A random fraction of disturbTime, so this disturbance may be short or even
					// zero.
					disturbedCountdown = characterData.disturbTime * UnityEngine.Random.value;
					safeZone = transform.position;
				}
			}

			if (configuration.floatA == 0f || disturbedCountdown != 0f)
			{
				jumpCountdown = Mathf.Max(jumpCountdown - Time.deltaTime, 0f);

				// This only requests a jump; the timer is refilled at the end even if the
				// character was airborne and did not jump.
				if (jumpCountdown == 0f)
					jumpAtWall = true;

				if (carriedPickupable is null)
				{
					tryPickupCountdown = Mathf.Max(tryPickupCountdown - Time.deltaTime, 0f);

					if (tryPickupCountdown == 0f)
					{
						PickUp();

						tryPickupCountdown = characterData.tryPickupInterval;
					}
				}

				// Checked again rather than using else, so an item picked up this step starts its
				// carry timer at once.
				if (carriedPickupable is object)
				{
					carryCountdown = Mathf.Max(carryCountdown - Time.deltaTime, 0f);

					if (carryCountdown == 0f)
					{
						// With a throwUseBalance of 0.7, a roll of 0.8 throws and a roll of 0.5
						// uses the item.
						if (UnityEngine.Random.value > throwUseBalance)
							Throw();
						else
							UseCarriedPickupable(true);

						carryCountdown = UnityEngine.Random.Range(characterData.minCarryTime, characterData.maxCarryTime);
					}
				}

				if (carriedPickupable is object)
				{
					Configuration pickupableConfiguration = carriedPickupable.GetConfiguration();
					SpawnManager.SpawnableInfo pickupableSpawnableInfo = spawnManager.GetSpawnableInfoByPrefabID(pickupableConfiguration.prefabID);
					ConfigurationCopBase pickupableConfigurationCop = pickupableSpawnableInfo.configurationCop;
					// Runs every step regardless of the carry timer, so an item that becomes
					// dangerous is thrown immediately.
					if (pickupableConfigurationCop.IsDangerousToCarry(pickupableConfiguration))
						Throw();
				}

				moveCountdown = Mathf.Max(moveCountdown - Time.deltaTime, 0f);

				if (moveCountdown == 0f)
				{
					bool mimicked = false;
					Player player = singletonManager.GetSingleton<Player>(true);
					// Mimicking needs a player, a successful mimicChance roll and the player
					// within the square root of mimicSqrRadius; otherwise the random move below is
					// used.
					if (player is object && UnityEngine.Random.value < characterData.mimicChance)
					{
						if (((Vector2)transform.position - (Vector2)player.transform.position).sqrMagnitude < characterData.mimicSqrRadius)
						{
							int playerDirection = player.GetConfiguration().direction;

							if (characterData.mimicDirectioniMode == HumanVariations.Variation.NonsenseCharacterData.MimicDirectionMode.Same)
								configuration.direction = playerDirection;
							else if (characterData.mimicDirectioniMode == HumanVariations.Variation.NonsenseCharacterData.MimicDirectionMode.Opposite)
								configuration.direction = -playerDirection;
							else if (characterData.mimicDirectioniMode == HumanVariations.Variation.NonsenseCharacterData.MimicDirectionMode.Toward)
								configuration.direction = transform.position.x < player.transform.position.x ? 1 : -1;
							else if (characterData.mimicDirectioniMode == HumanVariations.Variation.NonsenseCharacterData.MimicDirectionMode.Away)
								configuration.direction = transform.position.x < player.transform.position.x ? -1 : 1;

							if (characterData.mimicWalk)
								movementAction = Mathf.Abs(player.rigidbody2D.velocity.x) > mimicWalkVelocityThreshold ? MovementAction.Run : MovementAction.Stand;

							// Copies a jump whenever the player is airborne at decision time.
							if (characterData.mimicJump && player.IsGrounded(GroundTestMode.Generous) == false)
								jumpAtWall = true;

							mimicked = true;
						}
					}

					if (!mimicked)
					{
						// With a standMoveBalance of 0.6, rolls above it give Stand, about 40% of
						// the time.
						if (UnityEngine.Random.value > characterData.standMoveBalance)
							movementAction = MovementAction.Stand;
						else
						{
							movementAction = MovementAction.Run;

							if (UnityEngine.Random.value < characterData.turnChance)
								configuration.direction = -configuration.direction;
						}
					}

					moveCountdown = UnityEngine.Random.Range(characterData.minMoveInterval, characterData.maxMoveInterval);
				}

				// Runs only with empty hands; a dangerous item underneath makes the character run
				// away.
				if (carriedPickupable is null)
				{
					bool stopToThrow = false;
					List<PickupableBase> underneathPickupables = underneathDetector.GetPickupables();
					for (int i = 0; i < underneathPickupables.Count; i++)
					{
						Configuration pickupableConfiguration = underneathPickupables[i].GetConfiguration();
						ConfigurationCopBase configurationCop = spawnManager.GetSpawnableInfoByPrefabID(pickupableConfiguration.prefabID).configurationCop;
						if (configurationCop.HurtsWhenTouched(pickupableConfiguration) || configurationCop.IsAboutToExplode(pickupableConfiguration))
						{
							movementAction = MovementAction.Run;
							Throw();
							stopToThrow = true;
							break;
						}
					}

					if (underneathPickupables.Count != 0 && !stopToThrow && !lastUnderneathStatus && UnityEngine.Random.value < characterData.stopAbovePickupableChance)
						movementAction = MovementAction.Stand;

					lastUnderneathStatus = underneathPickupables.Count != 0;
				}

				// True while grounded, running and with nothing under holeDetector, meaning a drop
				// lies ahead.
				bool holeStatus = IsGrounded(GroundTestMode.Generous) && !holeDetector.DoesOverlap() && movementAction == MovementAction.Run;
				if (holeStatus && !lastHoleStatus && characterData.holeJumpChance > UnityEngine.Random.value)
					jumpAtWall = true;
				lastHoleStatus = holeStatus;
			}

			// The jump timer is reset whether or not the character was grounded, so a missed jump
			// is not retried until the next interval.
			if (jumpAtWall)
			{
				if (IsGrounded(GroundTestMode.Generous))
					Jump(false);

				jumpCountdown = UnityEngine.Random.Range(characterData.minJumpInterval, characterData.maxJumpInterval);
			}
			
			// With maxFaceWallTime 3 and maxPushWallTime 1, a non-tile blocker is pushed for 1
			// second, then the character stands until the countdown ends and it turns or jumps.
			bool stopped = forwardIsCollidingWithTile;
			if (!forwardIsCollidingWithTile && forwardIsColliding && faceWallCountdown <= characterData.maxFaceWallTime - characterData.maxPushWallTime)
				stopped = true;

			// Passes direction (1 or -1) only when running and not blocked, otherwise 0.
			SetSpeed(movementAction == MovementAction.Run && !stopped ? configuration.direction : 0, false);

			OnNormalFixedUpdate();
		}

		/// <summary>
		/// Hearts stay within 0 to 2, so healing at 2 stays at 2 and hurting at 0 stays at 0.
		/// </summary>
		protected override void OnDamageCallback(DamageType damageType)
		{
			if (damageType == DamageType.Use)
				UseCarriedPickupable(false);
			else if (damageType == DamageType.Heal)
				numberOfHearts = Mathf.Min(numberOfHearts + 1, 2);
			else if (damageType == DamageType.Hurt)
				numberOfHearts = Mathf.Max(numberOfHearts - 1, 0);
			else if (damageType == DamageType.Rail)
				numberOfHearts = Mathf.Max(numberOfHearts - 1, 0);
		}

		/// <summary>
		/// Once hearts reach zero, the delayed callback applies a Blast at the character's own
		/// position.
		/// </summary>
		protected override void OnDelayedDamageCallback(DamageType damageType)
		{
			if (numberOfHearts != 0)
				return;

			ApplyDamage(zone, DamageType.Blast, transform.position);
		}

		#endregion

		private enum MovementAction
		{
			Stand,
			Run
		}
	}
}
