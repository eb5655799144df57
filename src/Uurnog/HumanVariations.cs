/*
 * An editor-created asset of per-character tuning data. Each Variation bundles a damage color,
 * meshes for the normal and carrying poses, sounds, movement numbers and AI parameters. Player
 * sets configuration.variation from the selected character and, on entering a door, shows the
 * standing mesh of the matching AnimationState.
 */
using System;

using UnityEngine;

namespace Uurnog {
	[CreateAssetMenu(fileName = "Human Variations", menuName = "Game Specific/Human Variations")]
	public class HumanVariations : ScriptableObject {
		public int[] selectableCharacters;

		public Variation[] variations;

		[Serializable]
		public class Variation {
			public string name;

			[Header("Damage")]
			public Color damageEffectColor;

			[Header("Animation")]
			public AnimationState normalState;
			public AnimationState carryingState;

			[Header("Sound")]
			public Bleep footstepSFX;
			public Bleep jumpSFX;
			public Bleep pickUpSFX;
			public Bleep putDownSFX;
			public Bleep throwSFX;

			[Header("Speed")]
			public float walkSpeed = 5f;
			public float runSpeed = 8f;
			public float maxSpeed = 10f;
			public float jumpStrength = 14f;
			public Vector2 throwVector = new Vector2(4f, 11f);

			[Header("AI")]
			public NonsenseCharacterData nonsenseCharacterData = new NonsenseCharacterData();

			[Serializable]
			public class NonsenseCharacterData {
				public float minJumpInterval = 0.5f;
				public float maxJumpInterval = 4f;
				public float holeJumpChance = 0.5f;
				public float minMoveInterval = 0.5f;
				public float maxMoveInterval = 1.1f;
				public float standMoveBalance = 0.7f;
				public float stopAbovePickupableChance = 0.2f;
				public float mimicChance = 0.5f;
				public MimicDirectionMode mimicDirectioniMode;
				public enum MimicDirectionMode { Same, Opposite, Toward, Away };
				public float mimicSqrRadius = 16f;
				public bool mimicWalk = true;
				public bool mimicJump = true;
				public float turnChance = 0.33f;
				public float maxPushWallTime = 0.5f;
				public float maxFaceWallTime = 1f;
				public float faceWallTurnJumpBalance = 0.5f;

				public float minCarryTime = 0.5f;
				public float maxCarryTime = 4f;
				public float tryPickupInterval = 0.2f;
				public float disturbSqrRadius = 0.36f;
				public float disturbTime = 5f;
				public float throwAfterEndDisturbedTime = 1f;
				/// <summary>
				/// Eases from 0 at input 0.2 to 1 at input 0.8; outside that span the curve holds
				/// its end key values.
				/// </summary>
				public AnimationCurve throwUseBalance = AnimationCurve.EaseInOut(0.2f, 0f, 0.8f, 1f);

				/// <summary>
				/// Overwrites most AI fields with fresh random values. mimicSqrRadius, mimicWalk,
				/// mimicJump, maxPushWallTime, disturbSqrRadius and throwUseBalance keep their
				/// current values.
				/// </summary>
				public void RandomizeParameters() {
					minJumpInterval = UnityEngine.Random.Range(0.5f, 2.5f);
					maxJumpInterval = UnityEngine.Random.Range(4f, 6f);
					holeJumpChance = UnityEngine.Random.Range(0.4f, 0.95f);
					minMoveInterval = UnityEngine.Random.Range(0.3f, 1f);
					maxMoveInterval = UnityEngine.Random.Range(1.5f, 3f);
					standMoveBalance = UnityEngine.Random.Range(0.3f, 0.9f);
					stopAbovePickupableChance = UnityEngine.Random.Range(0f, 0.7f);
					mimicChance = UnityEngine.Random.Range(0f, 0.7f);
					// The int overload of Random.Range excludes its maximum, so with four names
					// this yields 0 to 3 and any of the four modes can be picked.
					mimicDirectioniMode = (MimicDirectionMode)UnityEngine.Random.Range(0, Enum.GetNames(typeof(MimicDirectionMode)).Length);
					turnChance = UnityEngine.Random.Range(0.2f, 0.5f);
					maxFaceWallTime = UnityEngine.Random.Range(0.5f, 3f);
					faceWallTurnJumpBalance = UnityEngine.Random.Range(0.2f, 0.8f);
					minCarryTime = UnityEngine.Random.Range(0.5f, 1f);
					// Integer arguments select the int overload, so maxCarryTime becomes exactly
					// 2, 3 or 4, never a fraction.
					maxCarryTime = UnityEngine.Random.Range(2, 5);
					tryPickupInterval = UnityEngine.Random.Range(0.15f, 0.3f);
					disturbTime = UnityEngine.Random.Range(2f, 6f);
					throwAfterEndDisturbedTime = UnityEngine.Random.Range(0.2f, 3f);
				}
			}
		}

		[Serializable]
		public class AnimationState {
			public Mesh standing;
			public Mesh eyesClosed;
			public Mesh jumping;
			public Mesh[] walkCycle;
		}
	}
}
