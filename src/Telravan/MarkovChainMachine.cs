/*
 * Plays a sequence of building blocks whose order comes from a randomly generated Markov chain of
 * size-by-size weights. OnEvaluate rebuilds the chain on a new pattern, on a size change, or when
 * generateChain reads 1, and resets the column, duration and offset when it does. Each block loads
 * its values from the arrays at its column, waits for its start mod, then emits one note per step
 * until its duration is used up. The chain then supplies the next column. Update redraws the chain
 * into the visualizer only when flagged.
 */
using System;
using UnityEngine;

namespace Telravan {
	public class MarkovChainMachine : TriggerMachineBase {
		[Header("Settings")]
		[FloatField(defaultValue = -10.0f, from = -48.0f, to = 48.0f)]
		public FloatField minIndexOffset;
		[FloatField(defaultValue = 10.0f, from = -48.0f, to = 48.0f)]
		public FloatField maxIndexOffset;

		/// <summary>
		/// generateChain is evaluated on every step, so a modulator holding it at 1 regenerates the
		/// chain on each of those steps.
		/// </summary>
		[Header("Generate")]
		[IntField(from = 0, to = 1, specialCase = 0)]
		public IntField generateChain;
		[IntField(defaultValue = 2, from = 2, to = 64)]
		public IntField size;
		[IntField(defaultValue = 0, from = 0, to = 63)]
		public IntField startColumn;
		/// <summary>
		/// Shapes the random chain weights through RandomFunction.
		/// </summary>
		[FloatField(defaultValue = 1.0f, from = 0.01f, to = 9.99f)]
		public FloatField gamma;

		/// <summary>
		/// Each array is indexed by column modulo its own length, so shorter arrays wrap: column 5
		/// reads entry 2 of a three-entry array.
		/// </summary>
		[Header("Building Blocks")]
		[FloatArrayField(defaultValue = 1.0f, from = 0.0f, to = 512.0f, defaultLength = 1, minLength = 1, maxLength = 64)]
		public FloatArrayField volumes;
		[FloatArrayField(defaultValue = 0.5f, from = 0.01f, to = 512.0f, defaultLength = 1, minLength = 1, maxLength = 64)]
		public FloatArrayField durations;
		[FloatArrayField(defaultValue = 0, from = -48.0f, to = 48.0f, defaultLength = 1, minLength = 1, maxLength = 64)]
		public FloatArrayField indexes;
		[FloatArrayField(defaultValue = 0, from = -48.0f, to = 48.0f, defaultLength = 1, minLength = 1, maxLength = 64)]
		public FloatArrayField offsetIndexes;
		[FloatArrayField(defaultValue = 0.8f, from = 0.0f, to = 1.0f, defaultLength = 1, minLength = 1, maxLength = 64)]
		public FloatArrayField accents;
		/// <summary>
		/// Chance that a block is followed by itself instead of a step along the chain.
		/// </summary>
		[FloatArrayField(defaultValue = 0.0f, from = 0.0f, to = 1.0f, defaultLength = 1, minLength = 1, maxLength = 64)]
		public FloatArrayField playAgainChances;
		[IntArrayField(defaultValue = 4, from = 1, to = 512, defaultLength = 1, minLength = 1, maxLength = 64)]
		public IntArrayField startMods;
		[IntArrayField(defaultValue = 0, from = 0, to = 512, defaultLength = 1, minLength = 1, maxLength = 64)]
		public IntArrayField startModOffsets;

		private float[,] chain;
		private float currentOffset;
		private int currentColumn;
		private int nextColumn;


		private bool selectedHasBegan;
		private float selectedVolume;
		private float selectedIndex;
		private float selectedOffsetIndex;
		private float selectedAccent;
		/// <summary>
		/// Note length left in the current block, counted in steps; while it is above 1, each step
		/// plays a full-length note.
		/// </summary>
		private float remainingDuration;
		private int selectedMod;
		private int selectedModOffset;

		private float oneBySelectedGamma;

		public override Color GetColor() {
			return new Color(0.100f, 0.600f, 1.000f);
		}

		public override string GetDescription() {
			return "Creates a Markov Chain and uses it to determine the order of things to play.";
		}

		/// <summary>
		/// Clearing the chain forces the first evaluation to rebuild it.
		/// </summary>
		public override void PlaySetup() {
			base.PlaySetup();
			chain = null;
		}

		bool redrawTexture;
		protected override MonoData OnEvaluate(bool isNewPattern) {
			var size = this.size.Evaluate(step);
			var recalculateChain = false;
			if (isNewPattern) {
				recalculateChain = true;
			}
			if (chain == null || chain.GetLength(0) != size) {
				chain = new float[size, size];
				recalculateChain = true;
			}
			else if (!recalculateChain) {
				recalculateChain = generateChain.Evaluate(step) == 1;
			}

			if (recalculateChain) {
				oneBySelectedGamma = 1.0f / gamma.Evaluate(step);
				Toolbox.MalkovTools.GenerateChain(chain, RandomFunction);
				nextColumn = startColumn.Evaluate(step) % size;
				remainingDuration = 0.0f;
				currentOffset = 0.0f;
				redrawTexture = true;
			}

			// A new block starts only when the previous one is used up, and it takes the column
			// chosen when that previous block began.
			if (remainingDuration == 0.0f) {
				currentColumn = nextColumn;
				selectedHasBegan = false;
				selectedVolume = volumes.Evaluate(currentColumn % volumes.GetLength());
				selectedIndex = indexes.Evaluate(currentColumn % indexes.GetLength());
				selectedOffsetIndex = offsetIndexes.Evaluate(currentColumn % offsetIndexes.GetLength());
				selectedAccent = accents.Evaluate(currentColumn % accents.GetLength());
				remainingDuration = durations.Evaluate(currentColumn % durations.GetLength());
				selectedMod = startMods.Evaluate(currentColumn % startMods.GetLength());
				selectedModOffset = startModOffsets.Evaluate(currentColumn % startModOffsets.GetLength());
				// Advances unless the play-again chance exceeds the roll. Chance 0 always
				// advances, and chance 1 advances only when Random.value is exactly 1.
				if (playAgainChances.Evaluate(currentColumn % playAgainChances.GetLength()) <= UnityEngine.Random.value) {
					nextColumn = Toolbox.MalkovTools.Next(chain, nextColumn);
					redrawTexture = true;
				}
			}

			// Duration counts down only after the start alignment, so waiting steps do not shorten
			// the block.
			if (!selectedHasBegan) {
				selectedHasBegan = Toolbox.MathTools.Repeat(step - selectedModOffset, selectedMod) == 0;
			}
			if (!selectedHasBegan) {
				return new MonoData();
			}
			var data = new MonoData();
			data.volume = selectedVolume;
			// Whole steps play at full length and a fractional remainder plays last: a duration of
			// 2.5 yields 1, 1, then 0.5 over three steps.
			data.duration = Mathf.Min(remainingDuration, 1.0f);
			// The offset accumulates on every emitted step, not once per block, and is clamped
			// each time.
			currentOffset += selectedOffsetIndex;
			currentOffset = Mathf.Clamp(currentOffset, minIndexOffset.Evaluate(step), maxIndexOffset.Evaluate(step));
			data.index = selectedIndex + currentOffset;
			data.accent = selectedAccent;
			remainingDuration = Mathf.Max(remainingDuration - 1.0f, 0.0f);
			return data;
		}

		public override void Update(bool uiChanged) {
			if (!redrawTexture) {
				return;
			}
			redrawTexture = false;
			var texture = musicManager.visualizer;
			if (chain == null) {
				texture.Resize(1, 1);
				texture.SetPixel(0, 0, Color.clear);
				texture.Apply();
				return;
			}
			var size = chain.GetLength(0);
			if (texture.width != size || texture.height != size) {
				texture.Resize(size, size);
			}
			var colors = new Color[size * size];
			for (int i = 0; i < size; i++) {
				for (int j = 0; j < size; j++) {
					// Texture x is the chain's first index and y its second. Brightness follows
					// the weight and the current column is tinted red; alpha is reset to 1 because
					// multiplying the colour also scales alpha.
					var col = ((j == currentColumn) ? Color.red : Color.white) * chain[j, i];
					col.a = 1.0f;
					colors[j + i * size] = col;
				}
			}
			texture.SetPixels(colors);
			texture.Apply();
		}

		/// <summary>
		/// Raises a uniform value to the power 1/gamma. Gamma 2 turns 0.25 into 0.5, pushing
		/// weights up, while a gamma below 1 pushes them toward 0.
		/// </summary>
		private float RandomFunction() {
			return Mathf.Pow(UnityEngine.Random.value, oneBySelectedGamma);
		}
	}
}
