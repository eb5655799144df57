/*
 * Exposes twenty-one player-driven parameters: velocities, carry, grounded, hearts and coin count,
 * action triggers, and the player's local position and separator cell within the zone. Other code
 * reports actions through OnPlayerAction, which sets a flag that stays set until OnPlay or the
 * next OnEndStep clears all flags. OnBeginStep caches position and separator indexes, but only in
 * Play mode, not while changing mode or exiting, and only when the player is in the current zone.
 * Otherwise those four parameters keep their last values. Evaluate fetches the player singleton on
 * every call and hands it, with modeManager, to the chosen Parameter.
 */
using UnityEngine;
using System;
using DravaVia;

namespace Uurnog {
	public class PlayerModulationSource : ModulationSourceBase {
		public enum PlayerAction {
			Jump,
			EnterDoor,
			ExitDoor,
			EnterPatternDoor,
			ExitPatternDoor,
			Throw,
			DoubleJump,
			GroundedJump,
			OnGetHeart,
			OnGetCoins,
			OnPurchase
		}
		
		/// <summary>
		/// Holds one parameter's name, clamp range and delegate. When built with a fallback value,
		/// it returns that value for a null player or during a mode change, so those delegates
		/// never run with a null player.
		/// </summary>
		private class Parameter {
			public delegate float OnEvaluate (Player player);

			public string name;
			public float from;
			public float to;
			private bool useNoPlayerValue;
			private float noPlayerValue;
			private OnEvaluate onEvaluate;

			public Parameter (string name, float from, float to, OnEvaluate onEvaluate, float noPlayerValue) {
				this.name = name;
				this.from = from;
				this.to = to;
				this.noPlayerValue = noPlayerValue;
				this.onEvaluate = onEvaluate;
				this.useNoPlayerValue = true;
			}
			/// <summary>
			/// Parameters built this way always call their delegate, even with a null player. Their
			/// delegates read cached fields or coinDisplay, never player.
			/// </summary>
			public Parameter (string name, float from, float to, OnEvaluate onEvaluate) {
				this.name = name;
				this.from = from;
				this.to = to;
				this.onEvaluate = onEvaluate;
				this.useNoPlayerValue = false;
			}

			public float Evaluate (Player player, ModeManager modeManager) {
				if (useNoPlayerValue && (player == null || modeManager.IsChangingModeOrExiting ())) {
					return noPlayerValue;
				}
				
				// Results are clamped to the parameter's range, e.g. an X velocity of 9 reads as
				// 7.
				return Mathf.Clamp (onEvaluate (player), from, to);
			}
		}

		public CoinDisplay coinDisplay;

		private ModeManager modeManager;
		private SingletonManager singletonManager;
		
		private bool[] actionArray;
		private float xLocalPosition;
		private float yLocalPosition;
		private int xSeparatorIndex;
		private int ySeparatorIndex;
		
		private Parameter[] _parameters;

		public PlayerModulationSource () : base () {

		}
		
		private void Awake () {
			this.modeManager = Octopus.GetManager<ModeManager> ();
			
			this.singletonManager = Octopus.GetManager<SingletonManager> ();

			// One flag per PlayerAction member, so casting an enum value to int indexes the array
			// directly.
			actionArray = new bool [Enum.GetNames (typeof (PlayerAction)).Length];
		}

		public override int GetParameterCount () {
			return parameters.Length;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return parameters [parameterIndex].name;
		}
		
		public override float Evaluate (int parameterIndex) {
			Player player = singletonManager.GetSingleton<Player> (true);

			return parameters [parameterIndex].Evaluate (player, modeManager);
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			Parameter parameter = parameters [parameterIndex];
			from = parameter.from;
			to = parameter.to;
		}
		
		private Parameter[] parameters {
			get {
				if (this._parameters == null) {
					// Array order fixes parameter indexes. The X separator range starts at -1
					// while Y starts at 0, and local positions are clamped to ±65535.
					this._parameters = new Parameter[] {
						new Parameter ("X Velocity", -7.0f, 7.0f, EvaluateXVelocity, 0.0f),
						new Parameter ("Y Velocity", -10.0f, 10.0f, EvaluateYVelocity, 0.0f),
						new Parameter ("Carry Status", 0.0f, 1.0f, EvaluateCarryStatus, 0.0f),
						new Parameter ("On Jump", 0.0f, 1.0f, EvaluateOnJump, 0.0f),
						new Parameter ("On Enter Door", 0.0f, 1.0f, EvaluateOnEnterRegularDoor, 0.0f),
						new Parameter ("On Exit Door", 0.0f, 1.0f, EvaluateOnExitRegularDoor, 0.0f),
						new Parameter ("On Enter Pattern Door", 0.0f, 1.0f, EvaluateOnEnterPatternDoor, 0.0f),
						new Parameter ("On Exit Pattern Door", 0.0f, 1.0f, EvaluateOnExitPatternDoor, 0.0f),
						new Parameter ("X Separator Index", -1.0f, 99.0f, EvaluateSeparatorIndexX),
						new Parameter ("Y Separator Index", 0.0f, 99.0f, EvaluateSeparatorIndexY),
						new Parameter ("Local X Position", -65535f, 65535f, EvaluateLocalPositionX),
						new Parameter ("Local Y Position", -65535f, 65535f, EvaluateLocalPositionY),
						new Parameter ("Is Grounded", 0.0f, 1.0f, EvaluateIsGrounded, 0.0f),
						new Parameter ("On Throw", 0.0f, 1.0f, EvaluateOnThrow, 0.0f),
						new Parameter ("On Double Jump", 0.0f, 1.0f, EvaluateOnDoubleJump, 0.0f),
						new Parameter ("On Grounded Jump", 0.0f, 1.0f, EvaluateOnGroundedJump, 0.0f),
						new Parameter ("Player Hearts", 0.0f, 2.0f, EvaluatePlayerHearts, 0.0f),
						new Parameter ("Player Coins", 0.0f, 99.0f, EvaluatePlayerCoins),
						new Parameter ("On Get Heart", 0.0f, 1.0f, EvaluateOnGetHeart, 0.0f),
						new Parameter ("On Get Coins", 0.0f, 1.0f, EvaluateOnGetCoins, 0.0f),
						new Parameter ("On Purchase", 0.0f, 1.0f, EvaluateOnPurchase, 0.0f)
					};
				}
				
				return this._parameters;
			}
		}

		private float EvaluateXVelocity (Player player) {
			return player.rigidbody2D.velocity.x;
		}
		private float EvaluateYVelocity (Player player) {
			return player.rigidbody2D.velocity.y;
		}
		private float EvaluateCarryStatus (Player player) {
			return player.carriedPickupable == null ? 0.0f : 1.0f;
		}
		
		private float EvaluateOnJump (Player player) {
			return this.actionArray[(int) PlayerAction.Jump] ? 1.0f : 0.0f;
		}
		private float EvaluateOnEnterRegularDoor (Player player) {
			return this.actionArray[(int) PlayerAction.EnterDoor] ? 1.0f : 0.0f;
		}
		private float EvaluateOnExitRegularDoor (Player player) {
			return this.actionArray[(int) PlayerAction.ExitDoor] ? 1.0f : 0.0f;
		}
		private float EvaluateOnEnterPatternDoor (Player player) {
			return this.actionArray[(int) PlayerAction.EnterPatternDoor] ? 1.0f : 0.0f;
		}
		private float EvaluateOnExitPatternDoor (Player player) {
			return this.actionArray[(int) PlayerAction.ExitPatternDoor] ? 1.0f : 0.0f;
		}
		private float EvaluateSeparatorIndexX (Player player) {
			return this.xSeparatorIndex;
		}
		private float EvaluateSeparatorIndexY (Player player) {
			return this.ySeparatorIndex;
		}
		private float EvaluateLocalPositionX (Player player) {
			return this.xLocalPosition;
		}
		private float EvaluateLocalPositionY (Player player) {
			return this.yLocalPosition;
		}
		private float EvaluateIsGrounded (Player player) {
			return player.IsGrounded (HumanBase.GroundTestMode.Generous) ? 1.0f : 0.0f;
		}
		private float EvaluateOnThrow (Player player) {
			return this.actionArray[(int) PlayerAction.Throw] ? 1.0f : 0.0f;
		}
		private float EvaluateOnDoubleJump (Player player) {
			return this.actionArray[(int) PlayerAction.DoubleJump] ? 1.0f : 0.0f;
		}
		private float EvaluateOnGroundedJump (Player player) {
			return this.actionArray[(int) PlayerAction.GroundedJump] ? 1.0f : 0.0f;
		}
		private float EvaluatePlayerHearts (Player player) {
			return player.numberOfHearts;
		}
		private float EvaluatePlayerCoins (Player player) {
			// Reads the count that coinDisplay currently shows rather than a player field; this is
			// one of the parameters evaluated without a player check.
			return coinDisplay.GetShownCoinCount ();
		}
		private float EvaluateOnGetHeart (Player player) {
			return this.actionArray[(int) PlayerAction.OnGetHeart] ? 1.0f : 0.0f;
		}
		private float EvaluateOnGetCoins (Player player) {
			return this.actionArray[(int) PlayerAction.OnGetCoins] ? 1.0f : 0.0f;
		}
		private float EvaluateOnPurchase (Player player) {
			return this.actionArray[(int) PlayerAction.OnPurchase] ? 1.0f : 0.0f;
		}

		public override void OnBeginStep (int step) {
			base.OnBeginStep (step);
			
			if (modeManager.IsChangingModeOrExiting () || modeManager.GetMode () != ModeManager.Mode.Play) {
				return;
			}
			
			Player player = singletonManager.GetSingleton<Player> (true);
			
			// Values are refreshed only when the player belongs to ModeManager's current zone;
			// otherwise values from an earlier step remain.
			if (player != null && player.zone == modeManager.currentZone) {
				// Local position is relative to the player's parent transform, while the separator
				// tests below compare world positions.
				this.xLocalPosition = player.transform.localPosition.x;
				this.yLocalPosition = player.transform.localPosition.y;
				// Each index counts the borders at or before the player, e.g. x borders at 0, 10
				// and 20 with the player at x = 15 give index 2.
				this.xSeparatorIndex = 0;
				this.ySeparatorIndex = 0;
				
				for (int i = 0; i < player.zone.xSeparatorBorders.Count; i++) {
					if (player.transform.position.x >= player.zone.xSeparatorBorders [i].transform.position.x) {
						this.xSeparatorIndex++;
					}
				}
				for (int i = 0; i < player.zone.ySeparatorBorders.Count; i++) {
					if (player.transform.position.y >= player.zone.ySeparatorBorders [i].transform.position.y) {
						this.ySeparatorIndex++;
					}
				}
			}
		}

		/// <summary>
		/// Setting an already-set flag changes nothing; flags are cleared only by OnPlay and
		/// OnEndStep.
		/// </summary>
		public void OnPlayerAction (PlayerAction playerAction) {
			this.actionArray [(int) playerAction] = true;
		}
		
		public override void OnPlay () {
			ClearActionArray ();
		}
		
		public override void OnEndStep (int step) {
			ClearActionArray ();
		}
		
		private void ClearActionArray () {
			for (int i = 0; i < this.actionArray.Length; i++) {
				this.actionArray [i] = false;
			}
		}
	}
}
