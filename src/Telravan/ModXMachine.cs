/*
 * Triggers a note on steps that fall on a modular grid, optionally after wrapping the step into a
 * shorter loop, and only if a chance roll passes. OnEvaluate returns empty data when the trigger
 * fails or when volume or duration evaluates to zero; otherwise it fills all four note values.
 * Update previews steps 0 to 127 with modulators turned off.
 */
using UnityEngine;

namespace Telravan {
	public class ModXMachine : TriggerMachineBase {
		[Header("Settings")]
		[FloatField(defaultValue = 0.5f, from = 0.0f, to = 1.0f)]
		public FloatField duration;
		[FloatField(defaultValue = 0.6f, from = 0.0f, to = 1.0f)]
		public FloatField accent;
		[FloatField(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]
		public FloatField volume;
		[FloatField(defaultValue = 0.0f, from = -48.0f, to = 48.0f)]
		public FloatField index;

		[Header("X")]
		[IntField(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]
		public IntField xInputMod;

		[IntField(defaultValue = 16, from = 1, to = 1024)]
		public IntField xMod;

		[IntField(defaultValue = 0, from = 0, to = 1024)]
		public IntField xOffset;

		[ChanceField(defaultChance = 1.0f)]
		public ChanceField xChance;

		public override Color GetColor() {
			return new Color(0.900f, 0.500f, 0.150f);
		}

		public override string GetDescription() {
			return "Triggers on a given interval.";
		}

		protected override MonoData OnEvaluate(bool isNewPattern) {
			var data = new MonoData();
			var triggered = GetTriggerStatus(step, true);
			if (!triggered) {
				return data;
			}

			// A zero volume or zero duration suppresses the note, and index and accent are then
			// never read.
			data.volume = volume.Evaluate(step);
			if (data.volume == 0.0f) {
				return new MonoData();
			}
			data.duration = duration.Evaluate(step);
			if (data.duration == 0.0f) {
				return new MonoData();
			}
			data.index = index.Evaluate(step);
			data.accent = accent.Evaluate(step);
			return data;
		}

		private bool GetTriggerStatus(int step, bool useModulators) {
			var inputMod = xInputMod.Evaluate(step, useModulators);
			// An inputMod of 0 leaves the step unchanged; otherwise the grid restarts every
			// inputMod steps, so with inputMod 12, step 13 is tested as step 1.
			var inputStep = inputMod == 0 ? step : step % inputMod;
			var triggered = Toolbox.MathTools.Repeat(inputStep - xOffset.Evaluate(step, useModulators), xMod.Evaluate(step, useModulators)) == 0;
			// The chance field is evaluated only on steps that pass the grid test.
			if (triggered) {
				triggered &= xChance.Evaluate(step, useModulators);
			}
			return triggered;
		}

		public override void Update(bool uiChanged) {
			var vis = musicManager.visualizer;
			if (vis.width != 32 || vis.height != 4) {
				vis.Resize(32, 4);
			}

			// The texture is resized on every call but repainted only when the UI changed. Pixel i
			// shows step i; every eighth pixel gets alpha 160 and the remaining multiples of four
			// get 140 to mark groups, and triggered steps are white.
			if (uiChanged) {
				var pixels = vis.GetPixels32();
				for (int i = 0; i < pixels.Length; i++) {
					var alpha = (byte)120;
					if (i % 8 == 0) {
						alpha = (byte)160;
					}
					else if (i % 4 == 0) {
						alpha = (byte)140;
					}
					pixels[i] = GetTriggerStatus(i, false) ? new Color32(255, 255, 255, alpha) : new Color32(0, 100, 200, alpha);
				}
				vis.SetPixels32(pixels);
				vis.Apply();
			}
		}
	}
}
