/*
 * Generates one trigger per evaluated step by letting five parameter sets, A to E, compete to play
 * the next phrase. On every step each module's desire grows by its buildup, capped at 1. When no
 * phrase is playing, SelectModule draws a module with probability proportional to its desire and
 * lowers that module's desire by its relief. OnEvaluate then stores the module's parameters, waits
 * for its mod alignment and plays stepLength consecutive steps. On the phrase's last step the
 * module moves the shared indexOffset within the min/max bounds, and the next call draws again.
 * Update renders each module's desire as a bar in the visualizer texture.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Telravan {
	public class DesireTriggerMachine : TriggerMachineBase {
		[Header("Settings")]
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField volume;
		/// <summary>
		/// Shifts the step number fed to the hash in SelectModule. The draw therefore depends on
		/// step minus this offset rather than on a random generator, so different offsets give
		/// different module sequences over the same steps.
		/// </summary>
		[IntField(defaultValue = 0, from = -seedOffsetRange, to = seedOffsetRange)]
		public IntField seedOffset;
		/// <summary>
		/// minIndexOffset and maxIndexOffset bound the accumulated indexOffset and are read only
		/// when a phrase ends, as the clamp range passed to OffsetIndex.
		/// </summary>
		[FloatField(defaultValue = -10.0f, from = -48.0f, to = 48.0f)]
		public FloatField minIndexOffset;
		[FloatField(defaultValue = 10.0f, from = -48.0f, to = 48.0f)]
		public FloatField maxIndexOffset;

		/// <summary>
		/// Only A has a nonzero default buildup, so with default settings only A gains desire and
		/// every draw picks A. In each set, Mod and ModOffset gate the start of a phrase, and
		/// OffsetIndex and OffsetIsAbsolute act on indexOffset when it ends.
		/// </summary>
		[Header("A")]
		[FloatField(defaultValue = 0.01f, from = 0.0f, to = 1.0f)]
		public FloatField aBuildup;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField aRelief;
		[IntField(defaultValue = 4, from = 1, to = 512)]
		public IntField aMod;
		[IntField(defaultValue = 0, from = 0, to = 512)]
		public IntField aModOffset;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField aIndex;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField aAccent;
		[IntField(defaultValue = 1, from = 1, to = 512)]
		public IntField aStepLength;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField aDuration;
		[FloatField(defaultValue = 0.99f, from = 0.0f, to = 1.0f)]
		public FloatField aLastDuration;
		/// <summary>
		/// When 1, the phrase still occupies its stepLength steps but emits empty data, which gives
		/// a rest of that length.
		/// </summary>
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField aIsPause;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField aOffsetIndex;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField aOffsetIsAbsolute;

		[Header("B")]
		[FloatField(defaultValue = 0.00f, from = 0.0f, to = 1.0f)]
		public FloatField bBuildup;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField bRelief;
		[IntField(defaultValue = 4, from = 1, to = 512)]
		public IntField bMod;
		[IntField(defaultValue = 0, from = 0, to = 512)]
		public IntField bModOffset;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField bIndex;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField bAccent;
		[IntField(defaultValue = 1, from = 1, to = 512)]
		public IntField bStepLength;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField bDuration;
		[FloatField(defaultValue = 0.99f, from = 0.0f, to = 1.0f)]
		public FloatField bLastDuration;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField bIsPause;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField bOffsetIndex;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField bOffsetIsAbsolute;

		[Header("C")]
		[FloatField(defaultValue = 0.00f, from = 0.0f, to = 1.0f)]
		public FloatField cBuildup;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField cRelief;
		[IntField(defaultValue = 4, from = 1, to = 512)]
		public IntField cMod;
		[IntField(defaultValue = 0, from = 0, to = 512)]
		public IntField cModOffset;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField cIndex;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField cAccent;
		[IntField(defaultValue = 1, from = 1, to = 512)]
		public IntField cStepLength;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField cDuration;
		[FloatField(defaultValue = 0.99f, from = 0.0f, to = 1.0f)]
		public FloatField cLastDuration;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField cIsPause;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField cOffsetIndex;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField cOffsetIsAbsolute;

		[Header("D")]
		[FloatField(defaultValue = 0.00f, from = 0.0f, to = 1.0f)]
		public FloatField dBuildup;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField dRelief;
		[IntField(defaultValue = 4, from = 1, to = 512)]
		public IntField dMod;
		[IntField(defaultValue = 0, from = 0, to = 512)]
		public IntField dModOffset;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField dIndex;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField dAccent;
		[IntField(defaultValue = 1, from = 1, to = 512)]
		public IntField dStepLength;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField dDuration;
		[FloatField(defaultValue = 0.99f, from = 0.0f, to = 1.0f)]
		public FloatField dLastDuration;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField dIsPause;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField dOffsetIndex;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField dOffsetIsAbsolute;

		[Header("E")]
		[FloatField(defaultValue = 0.00f, from = 0.0f, to = 1.0f)]
		public FloatField eBuildup;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField eRelief;
		[IntField(defaultValue = 4, from = 1, to = 512)]
		public IntField eMod;
		[IntField(defaultValue = 0, from = 0, to = 512)]
		public IntField eModOffset;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField eIndex;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField eAccent;
		[IntField(defaultValue = 1, from = 1, to = 512)]
		public IntField eStepLength;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField eDuration;
		[FloatField(defaultValue = 0.99f, from = 0.0f, to = 1.0f)]
		public FloatField eLastDuration;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField eIsPause;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField eOffsetIndex;
		[IntField(defaultValue = 0, from = 0, to = 1)]
		public IntField eOffsetIsAbsolute;

		/// <summary>
		/// Pitch offset added to every emitted index. It is reset on a new pattern and replaced by
		/// the finishing module's OffsetIndex result, clamped to minIndexOffset and maxIndexOffset.
		/// </summary>
		private float indexOffset;

		/// <summary>
		/// State of the phrase in progress, evaluated once at the selection step so that modulation
		/// during playback cannot change a phrase midway.
		/// </summary>
		private bool selectedHasBegan;
		private int selectedRemainingSteps;
		private int selectedMod;
		private int selectedModOffset;
		private float selectedAccent;
		private float selectedDuration;
		private float selectedLastDuration;
		private float selectedIndex;
		private bool selectedIsPause;
		private float selectedVolume;

		/// <summary>
		/// Built on the first OnEvaluate call and kept afterwards, so desires carry over across
		/// patterns; Update draws nothing until it exists.
		/// </summary>
		private DesireModule[] desireModules;
		private DesireModule selectedModule;
		/// <summary>
		/// One colour per module row in Update, indexed by module position, so it needs at least as
		/// many entries as desireModules.
		/// </summary>
		private Color32[] visualizerColors = new Color32[] {
			new Color32(255, 100, 100, 255),
			new Color32(255, 255, 100, 255),
			new Color32(100, 255, 100, 255),
			new Color32(100, 255, 255, 255),
			new Color32(100, 140, 255, 255)
		};

		public override Color GetColor() {
			return new Color(1.000f, 0.600f, 0.600f);
		}

		public override string GetDescription() {
			return "Builds up a desire to trigger in various ways.";
		}

		protected override MonoData OnEvaluate(bool isNewPattern) {
			// A new pattern resets only the pitch offset; desires and any phrase in progress carry
			// over.
			if (isNewPattern) {
				indexOffset = 0.0f;
			}

			if (desireModules == null) {
				desireModules = new DesireModule[] {
					new DesireModule("A", aBuildup, aRelief, aMod, aModOffset, aIndex, aAccent, aStepLength, aDuration, aLastDuration, aIsPause, aOffsetIndex, aOffsetIsAbsolute),
					new DesireModule("B", bBuildup, bRelief, bMod, bModOffset, bIndex, bAccent, bStepLength, bDuration, bLastDuration, bIsPause, bOffsetIndex, bOffsetIsAbsolute),
					new DesireModule("C", cBuildup, cRelief, cMod, cModOffset, cIndex, cAccent, cStepLength, cDuration, cLastDuration, cIsPause, cOffsetIndex, cOffsetIsAbsolute),
					new DesireModule("D", dBuildup, dRelief, dMod, dModOffset, dIndex, dAccent, dStepLength, dDuration, dLastDuration, dIsPause, dOffsetIndex, dOffsetIsAbsolute),
					new DesireModule("E", eBuildup, eRelief, eMod, eModOffset, eIndex, eAccent, eStepLength, eDuration, eLastDuration, eIsPause, eOffsetIndex, eOffsetIsAbsolute)
				};
			}
			// Desire builds on every call, including while a phrase plays or waits, so modules
			// that are not selected keep gaining weight.
			float totalDesire = 0.0f;
			for (int i = 0; i < desireModules.Length; i++) {
				desireModules[i].BuildDesire(step);
				totalDesire += desireModules[i].desire;
			}

			// While totalDesire is zero no module can be drawn and the step is silent. As soon as
			// any module has desire, a draw happens on that same call.
			if (selectedModule == null) {
				if (!SelectModule(totalDesire)) {
					return new MonoData();
				}
				selectedHasBegan = false;
				// stepLength becomes the remaining-step counter; its field range keeps it at least
				// 1.
				selectedModule.Evaluate(step, out selectedMod, out selectedModOffset, out selectedIndex, out selectedAccent, out selectedRemainingSteps, out selectedDuration, out selectedLastDuration, out selectedIsPause);
				selectedVolume = volume.Evaluate(step);
			}

			// Once a step meets the selected mod and modOffset, selectedHasBegan stays true. The
			// rest of the phrase then plays on consecutive calls without checking alignment again.
			if (!selectedHasBegan) {
				selectedHasBegan = Toolbox.MathTools.Repeat(step - selectedModOffset, selectedMod) == 0;
			}
			if (!selectedHasBegan) {
				return new MonoData();
			}
			// Decrementing before use makes the final step read zero. With stepLength 3 the
			// counter reads 2, 1, 0, giving duration, duration, then lastDuration.
			selectedRemainingSteps--;
			var data = new MonoData();
			// A pause still uses up the step count but leaves data empty.
			if (!selectedIsPause) {
				data.duration = selectedRemainingSteps == 0 ? selectedLastDuration : selectedDuration;
				data.index = selectedIndex + indexOffset;
				data.accent = selectedAccent;
				data.volume = selectedVolume;
			}
			// The phrase ends here: its module moves indexOffset for the next phrase, and clearing
			// selectedModule makes the next call draw again.
			if (selectedRemainingSteps == 0) {
				indexOffset = selectedModule.OffsetIndex(step, indexOffset, minIndexOffset.Evaluate(step), maxIndexOffset.Evaluate(step));
				selectedModule = null;
			}
			return data;
		}

		/// <summary>
		/// Pairs one lettered parameter set with its current desire, which BuildDesire and Relieve
		/// keep within 0 to 1.
		/// </summary>
		private class DesireModule {
			private FloatField buildup;
			private FloatField relief;
			private IntField mod;
			private IntField modOffset;
			private FloatField index;
			private FloatField accent;
			private IntField stepLength;
			private FloatField duration;
			private FloatField lastDuration;
			private IntField isPause;
			private FloatField offsetIndex;
			private IntField offsetIsAbsolute;

			public DesireModule(string name, FloatField buildup, FloatField relief, IntField mod, IntField modOffset, FloatField index, FloatField accent, IntField stepLength, FloatField duration, FloatField lastDuration, IntField isPause, FloatField offsetIndex, IntField offsetIsAbsolute) {
				this.name = name;
				this.buildup = buildup;
				this.relief = relief;
				this.mod = mod;
				this.modOffset = modOffset;
				this.index = index;
				this.accent = accent;
				this.stepLength = stepLength;
				this.duration = duration;
				this.lastDuration = lastDuration;
				this.isPause = isPause;
				this.offsetIndex = offsetIndex;
				this.offsetIsAbsolute = offsetIsAbsolute;
			}

			public string name { get; private set; }
			public float desire { get; private set; }

			/// <summary>
			/// Adds the buildup evaluated at this step, capped at 1.
			/// </summary>
			public void BuildDesire(int step) {
				desire = Mathf.Min(desire + buildup.Evaluate(step), 1.0f);
			}

			/// <summary>
			/// Called only on the drawn module. A relief of 1.0 drops desire straight to 0, while
			/// smaller values leave some weight for repeated draws.
			/// </summary>
			public void Relieve(int step) {
				desire = Mathf.Max(desire - relief.Evaluate(step), 0.0f);
			}

			/// <summary>
			/// Evaluates every phrase parameter at the given step; IsPause counts as true only for
			/// the value 1.
			/// </summary>
			public void Evaluate(int step, out int mod, out int modOffset, out float index, out float accent, out int stepLength, out float duration, out float lastDuration, out bool isPause) {
				mod = this.mod.Evaluate(step);
				modOffset = this.modOffset.Evaluate(step);
				index = this.index.Evaluate(step);
				accent = this.accent.Evaluate(step);
				stepLength = this.stepLength.Evaluate(step);
				duration = this.duration.Evaluate(step);
				lastDuration = this.lastDuration.Evaluate(step);
				isPause = this.isPause.Evaluate(step) == 1;
			}

			/// <summary>
			/// Relative mode adds offsetIndex to the running offset, and absolute mode replaces it;
			/// either result is then clamped. Example: offset 8, offsetIndex 5 and bounds -10 to 10
			/// give 13, clamped to 10.
			/// </summary>
			public float OffsetIndex(int step, float offset, float clampFrom, float clampTo) {
				if (offsetIsAbsolute.Evaluate(step) == 0) {
					offset += offsetIndex.Evaluate(step);
				}
				else {
					offset = offsetIndex.Evaluate(step);
				}
				offset = Mathf.Clamp(offset, clampFrom, clampTo);
				return offset;
			}
		}

		/// <summary>
		/// Draws a module by walking cumulative desires. The hash of step minus seedOffset is
		/// mapped to 0 to 1 across the int range and scaled by totalDesire, and the first module
		/// whose running sum reaches that target wins. Example: desires A 0.3, B 0.1, others 0, and
		/// a ratio of 0.9 give a target of 0.36. That passes A's 0.3 and is reached at B's sum of
		/// 0.4, so B plays.
		/// </summary>
		private bool SelectModule(float totalDesire) {
			if (totalDesire == 0.0f) {
				return false;
			}
			var currentDesire = Mathf.InverseLerp(int.MinValue, int.MaxValue, HashTools.JenkinsHash(step - seedOffset.Evaluate(step))) * totalDesire;
			var sampleDesire = 0.0f;
			selectedModule = null;
			// The loop stops before the last module, which takes any target the earlier running
			// sums do not reach.
			for (int i = 0; i < desireModules.Length - 1; i++) {
				sampleDesire += desireModules[i].desire;
				if (currentDesire <= sampleDesire) {
					selectedModule = desireModules[i];
					break;
				}
			}
			if (selectedModule == null) {
				selectedModule = desireModules[desireModules.Length - 1];
			}
			// Returns false only when there is no desire; otherwise a module is set and relieved
			// before returning true.
			selectedModule.Relieve(step);
			return true;
		}

		/// <summary>
		/// Draws one 25-pixel row per module, lighting pixel j when desire exceeds j/25. A desire
		/// of 0.3 lights pixels 0 to 7, since 7/25 is 0.28 and 8/25 is 0.32; a desire of 0 lights
		/// none, and a desire of 1 lights all 25.
		/// </summary>
		public override void Update(bool uiChanged) {
			if (desireModules == null) {
				return;
			}
			var texture = musicManager.visualizer;
			if (texture.width != 25 || texture.height != desireModules.Length) {
				texture.Resize(25, desireModules.Length);
			}
			var pixels = texture.GetPixels32();
			var index = 0;
			for (int i = 0; i < desireModules.Length; i++) {
				for (int j = 0; j < 25; j++) {
					var ratio = j / 25f;
					pixels[index] = desireModules[i].desire > ratio ? visualizerColors[i] : new Color32(0, 0, 0, 0);
					index++;
				}
			}
			texture.SetPixels32(pixels);
			texture.Apply();
		}
	}
}
