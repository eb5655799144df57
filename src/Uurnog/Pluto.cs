/*
 * Drives a flying enemy through a cycle: it stalks above a position, extracts items from the stack
 * relay, shoots, drops its shield, and starts over. The StateMachine is built with one entry per
 * State member, in order. Each frame's handler checks stateCountdown for zero and switches state,
 * while the thrust controller flies the body toward the target vectors each state sets. Blast, Zap
 * and Rail hits arrive through OnDamageCallback; they are deflected while the shield is up and
 * otherwise cost health and trigger the Damaged sequence. That sequence stalls the engines,
 * explodes, raises the shield again and either restarts into Extract or, at zero health, spawns a
 * child configuration and despawns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Uurnog
{
	public class Pluto : DestructableBase
	{
		/// <summary>
		/// Per-state timer that each Enter method loads; handlers switch state when it equals
		/// exactly 0.
		/// </summary>
		private float stateCountdown;

		private StateMachine stateMachine;
		private PlutoThrustController thrustController;
		private SingletonManager singletonManager;
		private StackRelayManager stackRelayManager;
		private PlutoModulationSource modulationSource;
		private LoopManager loopManager;

		private Player player;
		private Vector2 lastKnownPlayerPosition;
		private bool playerIsDead;

		[Header("General")]
		public Mesh[] extractorMeshes;
		public MeshFilter extractorMeshFilter;

		[Header("Shield")]
		public MeshRenderer shieldVisuals;
		public CycleAnimator shieldCycleAnimator;
		public ParticleSystem[] shieldParticles;
		public Explosion deflectExplosion;
		public Bleep shieldLoop;
		public Bleep deflectSound;
		public Bleep enableShieldSound;
		public Bleep disableShieldSound;
		private LoopVoice shieldLoopVoice;

		[Header("Extraction")]
		public GameObject gunSafeCollider;
		public GameObject gunTriggeringCollider;
		public ParticleSystem extractParticles;
		private float extractCountdown;
		private int extractCount;
		public Bleep extractLoop;
		private LoopVoice extractLoopVoice;
		public Explosion extractExplosion;
		public Color extractExplosionColor;
		private float averageExtractedXPosition;

		public Bullet bullet;
		public Transform[] guns;
		private float attackCountdown;
		private int nextGun;
		private Collider2D[] bulletIgnoreColliders;

		public Explosion damagedExplosion;
		public Explosion shutdownExplosion;
		public ParticleSystem engineFailParticles;
		public Bleep damagedLoop;
		public Bleep finalDamagedLoop;
		private LoopVoice damagedLoopVoice;
		public CallaLia.DelayMachine<float> shakeDelayMachine;
		public ParticleSystem healthParticles;
		private ParticleSystem.EmissionModule healthParticlesEmission;

		/// <summary>
		/// Spawn position, reused as the extraction height and as the WinPosition target.
		/// </summary>
		public Vector2 origin { get; private set; }
		public DamagedState damagedState { get; private set; }
		public int startHealth { get; private set; }

		public bool shieldIsActive { get; private set; }

		// STATE LIST
		public enum State
		{
			Initialization,
			Stalk,
			Extract,
			Attack,
			ShutdownShield,
			Damaged,
			WinPosition
		}

		[Header("Initialization")]
		public float initializationTime = 2f;

		[Header("Stalk")]
		public Vector2 stalkTarget = new Vector2(0f, 5f);
		public float stalkTime = 3f;
		public float emptyStackExtractTime = 0.5f;
		public float extractTime = 3f;
		public float extractInterval = 0.8f;
		public int numberOfExtractions = 2;
		public AnimationCurve extractVolumeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.3f);
		public AnimationCurve extractPitchCurve = AnimationCurve.Linear(0f, 1.3f, 1f, 1f);

		[Header("Shut Down Shield")]
		public float shutdownShieldLower = 1f;
		public float shutdownShieldTime = 0.8f;

		[Header("Attack")]
		public float attackTime = 4f;
		public float attackHeight = 6f;
		public float attackDelay = 1f;
		public float attackInterval = 0.5f;
		public float fromBulletSpeed = 10f;
		public float toBulletSpeed = 20f;
		public float bulletRandomAngle = 45f;
		public float bulletInheritVelocity = 0.35f;

		[Header("Damaged")]
		public int blastDamage = 2;
		public int zapDamage = 3;
		public int railDamage = 2;
		public int healAmount = 4;
		// this pitch is relative to the life time of the state, in seconds
		public AnimationCurve damagedLoopPitch = AnimationCurve.Linear(6.5f, 3f, 8f, 1f);
		public float damagedTime = 8f;
		public float thrusterFailureChance = 0.3f;
		public float engineFailureMarker = 6.5f;
		public float shutdownExplosionMarker = 3.5f;
		public float activateShieldMarker = 3f;
		public float restartMarker = 1.5f;
		public float damagedStartupHeight = 4f;

		[Header("Death")]
		public float maxSpawnAngle = 45f;
		public float spawnVelocity = 4f;
		public float maxSpawnAngularVelocity = 5f;

		[Header("Health")]
		public int health = 7;
		// note: this curve is not relative to the state's life time
		public AnimationCurve healthToShake = AnimationCurve.Linear(1f, 8f, 7f, 0f);
		public float shakeInterval = 0.1f;
		public AnimationCurve healthToParticleEmission = AnimationCurve.Linear(1f, 25f, 7f, 0f);

		protected override void OnSpawn()
		{
			base.OnSpawn();
			singletonManager = Octopus.GetManager<SingletonManager>();
			stackRelayManager = Octopus.GetManager<StackRelayManager>();
			loopManager = Octopus.GetManager<LoopManager>();
			// The modulation source is looked up by ID and cast, so that source must be a
			// PlutoModulationSource.
			modulationSource = (PlutoModulationSource)Octopus.GetManager<ModulationManager>().GetSourceByID("Pluto");
			thrustController = GetComponent<PlutoThrustController>();
			// Includes inactive children, so the gun colliders switched during extraction are also
			// passed to every Bullet.Create.
			bulletIgnoreColliders = GetComponentsInChildren<Collider2D>(true);
			// States are listed in State enum order, because each ChangeState call passes
			// (int)State as the index.
			stateMachine = new StateMachine((int)State.Initialization, false, true,
				new StateMachine.State(EnterInitialization, null, Initialization, null),
				new StateMachine.State(EnterStalk, null, Stalk, null),
				new StateMachine.State(EnterExtract, null, Extract, ExitExtract),
				new StateMachine.State(EnterAttack, null, Attack, null),
				new StateMachine.State(EnterShutdownShield, null, ShutdownShield, ExitShutdownShield),
				new StateMachine.State(EnterDamaged, null, Damaged, ExitDamaged),
				new StateMachine.State(EnterWinPosition, null, null, null)
			);
			this.origin = lastKnownPlayerPosition = transform.position;
			shakeDelayMachine = new CallaLia.DelayMachine<float>(Shake);
			// Schedules Shake every shakeInterval, which jitters rotation according to current
			// health.
			shakeDelayMachine.Delay(0f, shakeInterval, -1);
			healthParticlesEmission = healthParticles.emission;
			// Cap for healing, so Heal can never raise health above the value set at spawn.
			startHealth = health;
			// The shield starts raised, so hits are only deflected until the first ShutdownShield
			// ends.
			this.shieldIsActive = true;
		}

		protected override void OnDamageCallback(DamageType damageType)
		{
			// Other damage types are ignored, and only modules with callback enabled reach this
			// method.
			if (damageType != DamageType.Blast && damageType != DamageType.Zap && damageType != DamageType.Rail && damageType != DamageType.Heal)
				return;
			// While shielded, every hit only produces a deflect effect; while already Damaged,
			// further hits are dropped.
			if (shieldIsActive == true)
				Explosion.Create(deflectExplosion, this.zone, transform.position, Color.white, transform);
			else if (stateMachine.GetCurrentState() != (int)State.Damaged)
			{
				// DEAL DAMAGE
				if (damageType == DamageType.Blast)
					health = Mathf.Max(health - blastDamage, 0);
				else if (damageType == DamageType.Zap)
					health = Mathf.Max(health - zapDamage, 0);
				else if (damageType == DamageType.Rail)
					health = Mathf.Max(health - railDamage, 0);
				// Healing changes health without entering Damaged. Health 2 healed by 4 with
				// startHealth 7 becomes 6, while Zap on health 2 clamps to 0 and starts the
				// Damaged sequence.
				if (damageType == DamageType.Heal)
					health = Mathf.Min(health + healAmount, startHealth);
				else
					stateMachine.ChangeState((int)State.Damaged);
			}
		}

		private void Shake(float dummy)
		{
			rigidbody2D.rotation += UnityEngine.Random.Range(-1f, 1f) * healthToShake.Evaluate(health);
		}

		public State GetCurrentState()
		{
			return (State)stateMachine.GetCurrentState();
		}

		public bool IsExtracting()
		{
			// True only while particles play, which happens while items are still being pulled
			// from a non-empty stack.
			return stateMachine.GetCurrentState() == (int)State.Extract && extractParticles.isPlaying;
		}

		public bool IsAttacking()
		{
			// With attackDelay 1 and attackInterval 0.5, this stays false for the first half
			// second of Attack, then true while the guns fire.
			return stateMachine.GetCurrentState() == (int)State.Attack && attackCountdown <= attackInterval;
		}

		private void EnterInitialization()
		{
			thrustController.SetEngineStatus(true);
			stateCountdown = initializationTime;
		}

		private void Initialization()
		{
			if (stateCountdown == 0f)
				stateMachine.ChangeState((int)State.Stalk);
		}

		private void EnterStalk()
		{
			stateCountdown = stalkTime;
		}

		private void Stalk()
		{
			if (player == null)
			{
				// PLAYER HAS USED A GAME CHANGER
				stateMachine.ChangeState((int)State.WinPosition);
				return;
			}
			thrustController.SetTargetVector(lastKnownPlayerPosition + stalkTarget);
			if (stateCountdown == 0f)
				stateMachine.ChangeState((int)State.Extract);
		}

		private void EnterExtract()
		{
			gunSafeCollider.SetActive(true);
			gunTriggeringCollider.SetActive(false);
			// An empty stack gives the short emptyStackExtractTime, so the boss hurries on to
			// Attack.
			stateCountdown = stackRelayManager.GetLength() >= 1 ? extractTime : emptyStackExtractTime;
			// Hovers over the last known player x at the spawn height.
			thrustController.SetTargetVector(new Vector2(lastKnownPlayerPosition.x, origin.y));
			extractCount = 0;
			extractCountdown = extractInterval;
		}

		private void Extract()
		{
			if (player == null)
			{
				// PLAYER HAS USED A GAME CHANGER
				stateMachine.ChangeState((int)State.WinPosition);
				return;
			}
			// Extracts at most numberOfExtractions items per visit, one every extractInterval, and
			// stops early when the stack empties.
			if (extractCount < numberOfExtractions && stackRelayManager.GetLength() >= 1)
			{
				if (extractParticles.isPlaying == false)
					extractParticles.Play();
				if (extractLoopVoice == null)
				{
					extractLoopVoice = loopManager.GetFreeVoice().Take(transform);
					extractLoopVoice.Play(extractLoop, 0f, 1f);
				}
				// The fraction falls from 1 to 0 as the next extraction nears. With the default
				// curves, the value 1 gives volume 0.3 and pitch 1, and 0.5 gives 0.65 and 1.15.
				float extractPercent = extractCountdown / extractInterval;
				extractLoopVoice.SetVolumeMultiplier(extractVolumeCurve.Evaluate(extractPercent));
				extractLoopVoice.SetPitchMultiplier(extractPitchCurve.Evaluate(extractPercent));
				// The check comes before the decrement, so an item pops on the frame after the
				// countdown reaches 0.
				if (extractCountdown == 0f)
				{
					PickupableBase pickupableBase = (PickupableBase)SpawnableBase.Spawn(stackRelayManager.Pop(), zone, extractParticles.transform.position, false, true, true);
					// Adds the boss's rotation so the spawned item keeps the boss's tilt.
					pickupableBase.rigidbody2D.rotation += rigidbody2D.rotation;
					Explosion.Create(extractExplosion, zone, extractParticles.transform.position, extractExplosionColor);
					modulationSource.OnPlutoAction(PlutoModulationSource.PlutoAction.ExtractItem);
					extractCountdown = extractInterval;
					extractCount += 1;
				}
				extractCountdown = Mathf.Max(extractCountdown - Time.deltaTime, 0f);
			}
			else
			{
				if (extractParticles.isPlaying)
					extractParticles.Stop();
				if (extractLoopVoice != null)
				{ 
					extractLoopVoice.ReleaseAndDecay(0.2f);
					extractLoopVoice = null;
				}
			}
			if (stateCountdown == 0f)
				stateMachine.ChangeState((int)State.Attack);
		}

		private void ExitExtract()
		{
			// Restores the colliders swapped in EnterExtract, and stops sound and particles if the
			// state is left mid-extraction.
			gunSafeCollider.SetActive(false);
			gunTriggeringCollider.SetActive(true);
			if (extractParticles.isPlaying)
				extractParticles.Stop();
			if (extractLoopVoice != null)
			{
				extractLoopVoice.ReleaseAndDecay(0.2f);
				extractLoopVoice = null;
			}
		}

		private void EnterAttack()
		{
			stateCountdown = attackTime;
			attackCountdown = attackDelay;
		}

		private void Attack()
		{
			if (player == null)
			{
				// PLAYER HAS USED A GAME CHANGER
				stateMachine.ChangeState((int)State.WinPosition);
				return;
			}
			thrustController.SetTargetVector(lastKnownPlayerPosition + Vector2.up * attackHeight);

			attackCountdown = Mathf.Max(attackCountdown - Time.deltaTime, 0f);
			if (attackCountdown == 0f)
			{
				// Guns fire in turn, wrapping back to the first after the last.
				Transform gun = guns[nextGun];
				// Bullets start along the gun at fromBulletSpeed, plus 35% of the boss's velocity
				// by default, and head toward a direction up to 45 degrees off the gun at
				// toBulletSpeed.
				Vector2 fromBulletVelocity = gun.right * fromBulletSpeed;
				fromBulletVelocity += rigidbody2D.velocity * bulletInheritVelocity;
				Vector2 toBulletVelocity = (Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-bulletRandomAngle, bulletRandomAngle)) * gun.right) * toBulletSpeed;
				Bullet.Create(bullet, bulletIgnoreColliders, null, zone, gun.position, fromBulletVelocity, toBulletVelocity, 1f, this);
				modulationSource.OnPlutoAction(PlutoModulationSource.PlutoAction.Shoot);
				attackCountdown = attackInterval;
				nextGun += 1;
				nextGun %= guns.Length;
			}

			// The first attack round ends by dropping the shield; later rounds, after Damaged has
			// restored it, go the same way.
			if (stateCountdown == 0f)
				if (shieldIsActive == true)
					stateMachine.ChangeState((int)State.ShutdownShield);
				else
					stateMachine.ChangeState((int)State.Initialization);
		}

		private void EnterShutdownShield()
		{
			stateCountdown = shutdownShieldTime;
			// Sinks below the current target, so the drop starts from where Attack was aiming.
			thrustController.SetTargetVector(thrustController.GetTargetVector() + Vector2.down * shutdownShieldLower);
		}

		private void ShutdownShield()
		{
			// Blinks the shield by hiding it whenever the cycle animator shows frame 0.
			shieldVisuals.enabled = shieldCycleAnimator.GetFrame() == 0 ? false : true;
			if (stateCountdown == 0f)
				stateMachine.ChangeState((int)State.Initialization);
		}

		private void ExitShutdownShield()
		{
			shieldVisuals.enabled = false;
			// Lowering the shield here is what makes the boss vulnerable in later states.
			shieldIsActive = false;
			for (int i = 0; i < shieldParticles.Length; i++)
				shieldParticles[i].Stop();
		}

		private void EnterDamaged()
		{
			stateCountdown = damagedTime;
			damagedState = DamagedState.ThrusterFailure;
			thrustController.SetThrusterFailure(thrusterFailureChance);
			engineFailParticles.Play();
			// this is played on the destructable base channel
			Explosion.Create(damagedExplosion, zone, transform.position, Color.white, null, this);
			if (damagedLoopVoice == null)
			{
				damagedLoopVoice = loopManager.GetFreeVoice().Take(transform);
				// Initial pitch uses the full damagedTime; with the default curve that is 1 at 8
				// seconds and rises to 3 by 6.5.
				damagedLoopVoice.Play(health == 0 ? finalDamagedLoop : damagedLoop, 1f, damagedLoopPitch.Evaluate(damagedTime));
			}
		}

		private void Damaged()
		{
			if (damagedLoopVoice != null)
				damagedLoopVoice.SetPitchMultiplier(damagedLoopPitch.Evaluate(stateCountdown));
			// Each branch tests one marker, so the sub-state advances at most one step per frame
			// as stateCountdown falls past 6.5, 3.5, 3 and 1.5 by default.
			switch (damagedState)
			{
				case DamagedState.ThrusterFailure:
					if (stateCountdown <= engineFailureMarker)
					{
						damagedState = DamagedState.EngineShutdown;
						thrustController.SetEngineStatus(false);
					}
					break;
				case DamagedState.EngineShutdown:
					if (stateCountdown <= shutdownExplosionMarker)
					{
						damagedState = DamagedState.Explosion;
						engineFailParticles.Stop();
						if (damagedLoopVoice != null)
						{ 
							damagedLoopVoice.ReleaseAndDecay(0.2f);
							damagedLoopVoice = null;
						}
						// At zero health, the boss spawns a child only when its configuration has
						// exactly one, then despawns either way.
						if (health == 0)
						{ 
							// Pluto self destructs
							if (configuration.children.Count == 1)
							{
								// spawn power chip
								SpawnableBase spawnedBase = SpawnableBase.Spawn(configuration.children[0], zone, transform.position, false, false, true);
								DestructableBase destructableBase = spawnedBase as DestructableBase;
								// this is played on the other destructable base's channel
								Explosion.Create(shutdownExplosion, zone, transform.position, Color.white, null, this, destructableBase);
								modulationSource.OnPlutoAction(PlutoModulationSource.PlutoAction.FinalExplosion);
								// give a nice little random velocity/angularvelocity
								Rigidbody2D rigidbody = destructableBase.rigidbody2D;
								if (rigidbody != null)
								{
									// Tilts the spawned body by up to maxSpawnAngle and launches
									// it along its rotated up direction.
									rigidbody.rotation += UnityEngine.Random.Range(-maxSpawnAngle, maxSpawnAngle);
									rigidbody.velocity = Quaternion.Euler(0f, 0f, rigidbody.rotation) * Vector2.up * spawnVelocity;
									rigidbody.angularVelocity = UnityEngine.Random.Range(-maxSpawnAngularVelocity, maxSpawnAngularVelocity);
								}
							}
							Despawn();
						}
						else
						{ 
							// this is played on the destructable base channel
							Explosion.Create(shutdownExplosion, zone, transform.position, Color.white, null, this);
							modulationSource.OnPlutoAction(PlutoModulationSource.PlutoAction.Explosion);
						}
					}
					break;
				case DamagedState.Explosion:
					if (stateCountdown <= activateShieldMarker)
					{
						damagedState = DamagedState.ActivateShield;
						shieldVisuals.enabled = true;
						shieldIsActive = true;
						for (int i = 0; i < shieldParticles.Length; i++)
							shieldParticles[i].Play();
					}
					break;
				case DamagedState.ActivateShield:
					if (stateCountdown <= restartMarker)
					{
						damagedState = DamagedState.Restart;
						thrustController.SetThrusterFailure(0f);
						thrustController.SetEngineStatus(true);
						// Aims the restart climb damagedStartupHeight above where the body came to
						// rest.
						thrustController.SetTargetVector((Vector2)transform.position + Vector2.up * damagedStartupHeight);
					}
					break;
			}
			// Damage always resumes the cycle at Extract once the sequence ends.
			if (stateCountdown == 0f)
				stateMachine.ChangeState((int)State.Extract);
		}

		private void ExitDamaged()
		{
			// Runs on every exit from Damaged, so thrusters, engine, particles and the loop sound
			// are restored even if it ends early.
			thrustController.SetThrusterFailure(0f);
			thrustController.SetEngineStatus(true);
			engineFailParticles.Stop();
			if (damagedLoopVoice != null)
			{
				damagedLoopVoice.ReleaseAndDecay(0.2f);
				damagedLoopVoice = null;
			}
		}

		private void EnterWinPosition()
		{
			// Returns to the spawn position once no player remains.
			thrustController.SetTargetVector(origin);
		}

		public enum DamagedState
		{
			ThrusterFailure,
			EngineShutdown,
			Explosion,
			ActivateShield,
			Restart
		}
	}
}
