/*
 * Picks the dog's idle behaviour while it is not player controlled. A state machine moves between
 * waiting, running around a remembered origin, chasing its tail and facing a nearby player, and
 * each choice is held for a random interval from changeMoveInterval. Doggy.OnSpawn calls
 * Initialize, which must run before Update because it fetches the Doggy and builds both machines.
 * Control goes through Doggy's methods, apart from facing, which is written straight into its
 * configuration.
 */
using UnityEngine;
using DravaVia;
using CallaLia;

namespace Uurnog
{
	public class DoggyAIController : MonoBehaviour
	{
		Doggy doggy;
		StateMachine stateMachine;
		DelayMachine<int> delayMachine;
		SingletonManager singletonManager;
		[Header("Origin")]
		public GroundController groundController;
		Vector2 origin;
		public float returnToOriginThreshold = 4;
		public Vector2 resetOriginThreshold = new Vector2(7, 3);
		enum State
		{
			Waiting,
			Running,
			ChasingTail,
			ExcitedAboutPlayer
		}
		[Header("Behaviour")]
		public float playerExcitedDistance = 3;
		public float waitChance = 10;
		public float runChance = 5;
		public float chaseTailChance = 1;
		float totalChance;
		public AnimationCurve changeMoveInterval = AnimationCurve.Linear(0, 0.2f, 1, 4);
		float changeMoveCountdown;
		Player player;
		bool getExcitedAboutPlayer;
		[Header("Running")]
		public AnimationCurve checkOriginInterval = AnimationCurve.Linear(0, 0.2f, 1, 1);
		float checkOriginCountdown;
		public AnimationCurve jumpInterval = AnimationCurve.Linear(0, 0.5f, 1, 4);
		float jumpCountdown;
		[Header("Chasing Tail")]
		public float chaseTailTurnFrequency = 0.25f;
		public float whineInterval = 0.2f;
		float whineCountdown;
		[Header("Excited About Player")]
		public float wagTailInterval = 0.35f;
		float wagTailCountdown;
		bool tailUp;
		[Header("Barking")]
		public AnimationCurve barkInterval = AnimationCurve.Linear(0, 0.5f, 1, 12);
		float barkCountdown;
		float playerExcitedSqrDistance;
		public void Initialize()
		{
			doggy = GetComponent<Doggy>();
			singletonManager = Octopus.GetManager<SingletonManager>();
			// Squared so the periodic distance check can compare sqrMagnitude without a square
			// root.
			playerExcitedSqrDistance = Mathf.Pow(playerExcitedDistance, 2);
			// The chances are weights, not percentages: with the defaults 10, 5 and 1, the total
			// is 16.
			totalChance = waitChance + runChance + chaseTailChance;
			changeMoveCountdown = changeMoveInterval.Evaluate(Random.value);
			barkCountdown = barkInterval.Evaluate(Random.value);

			origin = transform.position;
			// States are listed in the order of the State enum, because ChangeState is called with
			// the enum cast to int.
			stateMachine = new StateMachine((int)State.Waiting, false, true,
				new StateMachine.State(
					EnterWaiting
				),
				new StateMachine.State(
					EnterRunning,
					RunningUpdate
				),
				new StateMachine.State(
					null,
					ChasingTailUpdate
				),
				new StateMachine.State(
					EnterExcitedAboutPlayer,
					ExcitedAboutPlayerUpdate
				)
			);

			// Player proximity is refreshed through the delay machine rather than every frame.
			delayMachine = new DelayMachine<int>(OnTwiceEverySecond);
			delayMachine.Delay(0, 0.5f, -1);
		}

		void Update()
		{
			// While a join sticker is up, the dog stands still and neither barks nor changes
			// state.
			if (doggy.IsWaitingForPlayer2())
			{
				doggy.SetSpeed(0);
				
				return;
			}

			// Bark
			if (barkCountdown == 0)
			{
				doggy.Bark(Doggy.BarkType.Ruff);
				barkCountdown = barkInterval.Evaluate(Random.value);
			}
			else
			{
				barkCountdown = Mathf.Max(barkCountdown - Time.deltaTime, 0);
			}
			
			if (doggy.IsCarried())
			{
				doggy.SetSpeed(0);

				return;
			}

			// Check for new origin
			if (groundController.IsGrounded())
			{
				// The origin moves only when the dog is grounded and both offsets reach their
				// thresholds. From an origin of (0, 0), standing at (8, 1) keeps it, and standing
				// at (8, 4) resets it.
				if (Mathf.Abs(transform.position.x - origin.x) >= resetOriginThreshold.x)
				{
					if (Mathf.Abs(transform.position.y - origin.y) >= resetOriginThreshold.y)
					{
						origin = transform.position;
					}
				}
			}

			delayMachine.Update(Time.deltaTime);
			stateMachine.Update();

			if (changeMoveCountdown == 0)
			{
				// Off screen the dog is sent to Waiting. This branch and the excited branch leave
				// the countdown at zero, so the choice is redone every frame until a random pick
				// resets it.
				if (!new Rect(0, 0, 1, 1).Contains(Camera.main.WorldToViewportPoint(transform.position)))
				{
					stateMachine.ChangeState((int)State.Waiting);
				}
				else if (getExcitedAboutPlayer)
				{
					stateMachine.ChangeState((int)State.ExcitedAboutPlayer);
				}
				else
				{
					// Weighted pick: with the defaults, a value of 12.3 is above 10 but within 15,
					// so the dog switches to Running.
					float randomValue = Random.value * totalChance;

					if (randomValue <= waitChance)
					{
						stateMachine.ChangeState((int)State.Waiting);
					}
					else if (randomValue <= waitChance + runChance)
					{
						stateMachine.ChangeState((int)State.Running);
					}
					else
					{
						stateMachine.ChangeState((int)State.ChasingTail);
					}

					changeMoveCountdown = changeMoveInterval.Evaluate(Random.value);
				}
			}
			else
			{
				changeMoveCountdown = Mathf.Max(changeMoveCountdown - Time.deltaTime, 0);
			}
		}

		void OnTwiceEverySecond(int dummy)
		{
			player = singletonManager.GetSingleton<Player>(true);

			getExcitedAboutPlayer = player != null && (((Vector2)player.transform.position - (Vector2)transform.position).sqrMagnitude <= playerExcitedSqrDistance);
		}

		void EnterWaiting()
		{
			doggy.SetSpeed(0);
		}

		void EnterRunning()
		{
			// Runs toward the origin; RunningUpdate re-aims at random intervals, so the dog ranges
			// back and forth around it.
			doggy.SetSpeed(doggy.transform.position.x < origin.x ? 1 : -1);
			checkOriginCountdown = checkOriginInterval.Evaluate(Random.value);
			jumpCountdown = jumpInterval.Evaluate(Random.value);
		}

		void RunningUpdate()
		{
			// Evaluate origin direction
			if (checkOriginCountdown == 0)
			{
				doggy.SetSpeed(doggy.transform.position.x < origin.x ? 1 : -1);
				checkOriginCountdown = checkOriginInterval.Evaluate(Random.value);
			}
			else
			{
				checkOriginCountdown = Mathf.Max(checkOriginCountdown - Time.deltaTime, 0);
			}

			// Jump
			if (jumpCountdown == 0)
			{
				doggy.Jump();
				jumpCountdown = jumpInterval.Evaluate(Random.value);
			}
			else
			{
				jumpCountdown = Mathf.Max(jumpCountdown - Time.deltaTime, 0);
			}
		}

		void ChasingTailUpdate()
		{
			// Turns every chaseTailTurnFrequency seconds of zone time: with 0.25 it goes left for
			// 0.25 seconds, then right for 0.25 seconds, repeating.
			doggy.SetSpeed(doggy.zone.localTime % (chaseTailTurnFrequency * 2) >= chaseTailTurnFrequency ? 1 : -1);

			// Whine
			if (whineCountdown == 0)
			{
				// Whines every whineInterval, though Bark drops calls while its own cooldown runs.
				doggy.Bark(Doggy.BarkType.Whine);
				whineCountdown = whineInterval;
			}
			else
			{
				whineCountdown = Mathf.Max(whineCountdown - Time.deltaTime, 0);
			}
		}

		void EnterExcitedAboutPlayer()
		{
			doggy.SetSpeed(0);
		}

		void ExcitedAboutPlayerUpdate()
		{
			if (player == null)
			{
				return;
			}
			
			// Speed is already zero from EnterExcitedAboutPlayer, so only the facing is set,
			// directly in the configuration, toward the player.
			doggy.GetConfiguration(false).direction = transform.position.x < player.transform.position.x ? 1 : -1;

			// Wag tail
			if (wagTailCountdown == 0)
			{
				tailUp = !tailUp;
				doggy.SetTailStatus(tailUp);
				wagTailCountdown = wagTailInterval;
			}
			else
			{
				wagTailCountdown = Mathf.Max(wagTailCountdown - Time.deltaTime, 0);
			}
		}
	}
}
