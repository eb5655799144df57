/*
 * Defines the base for machines whose user settings are public field objects (bank, brain, chance,
 * combiner, float, int, array, modulation-source, operator, string and tag fields), each paired
 * with an attribute that carries its defaults and limits. MachineBase never names its settings:
 * GetCopy, Reset, OnDeserialize, SwapModulators and CountModulator reflect over every public
 * instance field and call a method of the same name on each field object, logging an error when
 * one is missing. CreateDefault builds a field from its attributes, and AssignAttribute
 * re-attaches the attribute after XML loading because `settings` is not serialized. During
 * playback StepSetup records the step and pattern, and PrepareEvaluation hands out the change
 * flags once. Field Evaluate methods look up managers lazily and may pass values through a
 * modulator machine of the playing pattern, clamping the result to the attribute's range. Random
 * choices are seeded by step minus a per-field seed offset.
 */
using UnityEngine;
using Uurnog;
using NeuralSequence;
using System;
using System.Linq;
using DravaVia;
using Toolbox;
using System.Reflection;
using System.Xml.Serialization;

namespace Telravan {
	/// <summary>
	/// Subclasses declare their settings as public instance fields of the nested field types below.
	/// Every such field takes part in the reflection loops, so each needs GetCopy, AssignAttribute,
	/// SwapModulators, CountModulator and a static CreateDefault(object[]).
	/// </summary>
	public abstract class MachineBase {
		
		[Header("Machine")]
		[StringField(characterLimit = 17)]
		public StringField customName;

		/// <summary>
		/// Set only by StepSetup. These fields are not public, so GetCopy leaves a copy's step at 0
		/// and its pattern null.
		/// </summary>
		protected int step;
		protected Pattern pattern;
		private bool stepChangedBeforeEvaluation;
		private bool patternChangedBeforeEvaluation;
		private bool playStatusChangedBeforeEvaluation;

		/// <summary>
		/// Seed offsets come from Random.Next(-seedOffsetRange, seedOffsetRange), which excludes
		/// the upper bound, so they lie in [-1000000, 999999].
		/// </summary>
		public const int seedOffsetRange = 1000000;

		public abstract Color GetColor();
		public abstract string GetDescription();

		//Allow the machine to show a custom in text in the widget behind on the UI when the machine is not selected
		public virtual string GetWidgetAppendix(int machineIndex) {
			// An empty string means no extra widget text.
			return string.Empty;
		}

		//Child classes should call base.Update(uiChanged) FIRST (even if it doesn't have any children itself and only defines its own settings)
		public virtual void Update(bool uiChanged) {
			// Nothing happens on frames where the UI did not change, so the visualizer keeps
			// whatever the subclass last drew.
			if(!uiChanged) {
				return;
			}
			
			//Reset visualizer
			if(musicManager.visualizer.width != 1 || musicManager.visualizer.height != 1) {
				musicManager.visualizer.Resize(1, 1);
				musicManager.visualizer.SetPixel(0, 0, Color.clear);
				musicManager.visualizer.Apply();
			}
		}

		//Called on machines after all other fields has been set. You can guarantee that all machines is in a correct state here,
		//and makes it possible to set fields on them
		public virtual void PlaySetup() {
			
		}

		public void StepSetup(int step, Pattern pattern, bool patternChanged) {
			this.step = step;
			this.pattern = pattern;
			// The step flag is raised on every call, while the pattern flag follows the caller.
			// Both stay raised until PrepareEvaluation consumes them.
			this.stepChangedBeforeEvaluation = true;
			this.patternChangedBeforeEvaluation = patternChanged;
		}

		/// <summary>
		/// Returns the flags raised by the last StepSetup and clears them. Only the first call
		/// after a StepSetup sees true. Later calls return false, false until StepSetup runs again.
		/// </summary>
		protected void PrepareEvaluation(out bool isNewStep, out bool isNewPattern) {
			isNewStep = stepChangedBeforeEvaluation;
			isNewPattern = patternChangedBeforeEvaluation;
			stepChangedBeforeEvaluation = false;
			patternChangedBeforeEvaluation = false;
		}

		protected MusicManager musicManager {
			get {
				// The manager is fetched on first use and cached. A null result is not cached, so
				// the lookup repeats on the next access.
				if(_musicManager == null) {
					_musicManager = Octopus.GetManager<MusicManager>();
				}
				return _musicManager;
			}
		}
		private MusicManager _musicManager;

		protected MusicPlayer musicPlayer {
			get {
				if(_musicPlayer == null) {
					_musicPlayer = Octopus.GetManager<MusicPlayer>();
				}
				return _musicPlayer;
			}
		}
		private MusicPlayer _musicPlayer;

		public virtual bool ShowTypeField() {
			// By default the type field is hidden.
			return false;
		}

		

		// REFLECTION

		public MachineBase GetCopy() {
			// The copy is built through the runtime type's parameterless constructor. Because
			// `this` and `ret` have the same type, both GetFields calls return matching arrays and
			// index i names the same field in each.
			MachineBase ret = (MachineBase)Activator.CreateInstance(this.GetType());
			FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public);
			FieldInfo[] fieldsInList = ret.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public);
			for(int i = 0; i < fields.Length; i++) {
				object fieldData = fields[i].GetValue(this);
				// A null field value makes GetType throw here, so all public fields must already
				// be filled by Reset or OnDeserialize. A field type without a public GetCopy keeps
				// whatever value the constructor gave it in the copy.
				MethodInfo method = fieldData.GetType().GetMethod("GetCopy", BindingFlags.Instance|BindingFlags.Public);
				if(method == null) {
					Debug.LogError("Public field " + fieldData.GetType().Name + " is not implementing GetCopy() in " + this.GetType().Name);
					continue;
				}
				object copyOfFieldData = method.Invoke(fieldData, null);
				fieldsInList[i].SetValue(ret, copyOfFieldData);
			}
			return ret;
		}

		public void Reset() {
			// Every public field is replaced by a fresh default built from its own attributes, so
			// all user values are discarded.
			FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public);
			for(int i = 0; i < fields.Length; i++) {
				ResetField(fields[i]);
			}
		}

		/// <summary>
		/// Runs after XML loading. Fields marked XmlIgnore come back null, so each field's
		/// attribute is re-attached through AssignAttribute.
		/// </summary>
		public void OnDeserialize() {
			FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public);
			for(int i = 0; i < fields.Length; i++) {
				object fieldData = fields[i].GetValue(this);
				
				//We need to check for null to not break compatability with old api that didn't have that many fields
				if(fieldData == null) {
					fieldData = Activator.CreateInstance(fields[i].FieldType);
					fields[i].SetValue(this, fieldData);
					ResetField(fields[i]);
				}
				
				// Only attributes declared directly on this field are returned; the false argument
				// skips inherited ones.
				object[] attributes = fields[i].GetCustomAttributes(false);

				MethodInfo method = fieldData.GetType().GetMethod("AssignAttribute", BindingFlags.Instance | BindingFlags.Public);
				if(method == null) {
					Debug.LogError("Public field " + fieldData.GetType().Name + " is not implementing AssignAttribute() in " + this.GetType().Name);
					continue;
				}
				method.Invoke(fieldData, new object[] { attributes });
			}
		}

		/// <summary>
		/// Matches on the exact attribute type, so a subclass of T does not match. The first match
		/// wins even when several are present, and null is returned when there is none. Most
		/// CreateDefault methods read `settings` right away, so a field lacking its matching
		/// attribute throws a NullReferenceException there.
		/// </summary>
		private static T GetAttribute<T>(object[] attributes) where T : class {
			for(int i = 0; i < attributes.Length; i++) {
				if(typeof(T) == attributes[i].GetType()) {
					return attributes[i] as T;
				}
			}
			return null;
		}

		private void ResetField(FieldInfo fieldInfo) {
			object[] attributes = fieldInfo.GetCustomAttributes(false);
			// CreateDefault is looked up on the declared field type, not on the runtime type of
			// the current value. The attribute array is passed as its single argument.
			MethodInfo method = fieldInfo.FieldType.GetMethod("CreateDefault", BindingFlags.Static | BindingFlags.Public);
			if(method == null) {
				Debug.LogError("Public field " + fieldInfo.FieldType.Name + " is not implementing CreateDefault() in " + this.GetType().Name);
				return;
			}
			object newFieldData = method.Invoke(null, new object[] { attributes });
			fieldInfo.SetValue(this, newFieldData);
		}

		/// <summary>
		/// Renumbers modulator references in every field: references to a become b, references to b
		/// become a, and all others are left as they are.
		/// </summary>
		public void SwapModulators(int a, int b) {
			FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public);
			for(int i = 0; i < fields.Length; i++) {
				object fieldData = fields[i].GetValue(this);
				MethodInfo method = fieldData.GetType().GetMethod("SwapModulators", BindingFlags.Instance | BindingFlags.Public);
				if(method == null) {
					Debug.LogError("Public field " + fieldData.GetType().Name + " is not implementing SwapModulators() in " + this.GetType().Name);
					continue;
				}
				method.Invoke(fieldData, new object[] { a, b });
			}
		}

		/// <summary>
		/// Sums the references to modulator m across all fields. For example, a FloatField with
		/// useTo set and both of its modulators equal to m adds 2.
		/// </summary>
		public int CountModulator(int m) {
			FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public);
			int ret = 0;
			for(int i = 0; i < fields.Length; i++) {
				object fieldData = fields[i].GetValue(this);
				MethodInfo method = fieldData.GetType().GetMethod("CountModulator", BindingFlags.Instance | BindingFlags.Public);
				if(method == null) {
					Debug.LogError("Public field " + fieldData.GetType().Name + " is not implementing CountModulator() in " + this.GetType().Name);
					continue;
				}
				ret += (int)method.Invoke(fieldData, new object[] { m });
			}
			return ret;
		}




		//Settings classes

		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class BankFieldAttribute : Attribute {
			/// <summary>
			/// CreateDefault picks a soundbank only if its exact runtime type appears in this list.
			/// </summary>
			public Type[] supportedTypes;
			public BankFieldAttribute(params Type[] supportedTypes) {
				this.supportedTypes = supportedTypes;
			}
		}

		/// <summary>
		/// Stores its selection as a bank name and a variation name, and resolves the bank by name
		/// on each Evaluate.
		/// </summary>
		public class BankField {

			public string bankName;
			public string variationName;

			/// <summary>
			/// Private, so XmlSerializer does not save it. Evaluate fetches it again when it is
			/// null after loading.
			/// </summary>
			private ToneManager toneManager;

			[XmlIgnore] public BankFieldAttribute settings;

			public BankField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<BankFieldAttribute>(attributes);
			}

			public static BankField CreateDefault(object[] attributes) {
				BankField ret = new BankField();
				ret.AssignAttribute(attributes);

				ret.toneManager = Octopus.GetManager<ToneManager>();
				SoundbankBase[] soundbanks = ret.toneManager.soundbanks;
				// Soundbanks are scanned in the order ToneManager lists them. The first one whose
				// exact type is supported is chosen, with its variation at index 0.
				for(int i = 0; i < soundbanks.Length; i++) {
					if(ret.settings.supportedTypes.Contains(soundbanks[i].GetType())) {
						ret.bankName = soundbanks[i].name;
						ret.variationName = soundbanks[i].GetVariationName(0);
						break;
					}
				}

				// bankName stays null only when no soundbank matched, and then no usable default
				// exists.
				if(ret.bankName == null) {
					throw new InvalidOperationException("No supported bank was found!");
				}
				return ret;
			}

			public BankField GetCopy() {
				// A shallow clone is enough because the only state is strings and manager or
				// attribute references. The attribute object is shared with the original.
				return (BankField)MemberwiseClone();
			}

			public SoundbankBase Evaluate(out string variation) {
				if(toneManager == null) {
					toneManager = Octopus.GetManager<ToneManager>();
				}
				// The variation is returned by name through the out parameter. The bank comes from
				// a name lookup in ToneManager.
				variation = variationName;
				return toneManager.GetSoundbankByName(bankName);
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}
		
		
		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class BrainFieldAttribute : Attribute {
			public BrainFieldAttribute() {
				
			}
		}

		public class BrainField {

			private MusicManager musicManager;

			public string brainName;
			private Brain lastRetrievedBrain;

			[XmlIgnore] public BrainFieldAttribute settings;

			public BrainField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<BrainFieldAttribute>(attributes);
			}

			/// <summary>
			/// The default is the first brain in MusicManager.brainJars. An empty jar list throws.
			/// </summary>
			public static BrainField CreateDefault(object[] attributes) {
				BrainField ret = new BrainField();

				ret.musicManager = Octopus.GetManager<MusicManager>();

				string[] names = ret.musicManager.brainJars.Select(b => b.brain.name).ToArray();
				if(names.Length == 0) {
					throw new InvalidOperationException("No brains found!");
				}
				
				ret.brainName = names[0];

				ret.AssignAttribute(attributes);

				return ret;
			}

			public BrainField GetCopy() {
				return (BrainField)MemberwiseClone();
			}

			public Brain Evaluate() {
				if(musicManager == null) {
					musicManager = Octopus.GetManager<MusicManager>();
				}
				// The cached brain is reused while its name still equals brainName. Changing
				// brainName forces a new lookup, and First throws InvalidOperationException when
				// no jar holds a brain with that name.
				if(lastRetrievedBrain == null || lastRetrievedBrain.name != brainName) {
					lastRetrievedBrain = musicManager.brainJars.First(b => b.brain.name == brainName).brain;
				}
				return lastRetrievedBrain;
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class ChanceFieldAttribute : Attribute {
			/// <summary>
			/// Used as the chance when the field is created by CreateDefault.
			/// </summary>
			public float defaultChance = 0.5f;
		}

		public class ChanceField {
			private MusicPlayer musicPlayer;

			public float chance;
			/// <summary>
			/// -1 means no modulator. Any other value indexes a modulator machine of the playing
			/// pattern.
			/// </summary>
			public int modulator = -1;
			/// <summary>
			/// Shifts the hash input, so two fields with the same chance still decide differently
			/// on the same step.
			/// </summary>
			public int seedOffset;
			
			[XmlIgnore] public ChanceFieldAttribute settings;

			/// <summary>
			/// Shared by all ChanceFields and locked on use because System.Random is not
			/// thread-safe.
			/// </summary>
			private static System.Random random = new System.Random();

			public ChanceField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<ChanceFieldAttribute>(attributes);
			}

			public static ChanceField CreateDefault(object[] attributes) {
				ChanceField ret = new ChanceField();
				ret.AssignAttribute(attributes);
				ret.chance = ret.settings.defaultChance;
				lock(random) {
					ret.seedOffset = random.Next(-seedOffsetRange, seedOffsetRange);
				}
				return ret;
			}

			public ChanceField GetCopy() {
				return (ChanceField)MemberwiseClone();
			}

			public bool Evaluate(int step, bool useModulator = true) {
				float chanceToUse = this.chance;
				// Only a modulated chance is clamped to [0, 1]. An unmodulated chance is used as
				// stored.
				if(useModulator && modulator != -1) {
					if(musicPlayer == null) {
						musicPlayer = Octopus.GetManager<MusicPlayer>();
					}
					ModulatorMachineBase modulatorMachine = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.modulator);
					chanceToUse = modulatorMachine.Evaluate(chanceToUse);
					chanceToUse = Mathf.Clamp(chanceToUse, 0.0f, 1.0f);
				}

				// Exact 1 and 0 return without hashing, so they are always and never true.
				if(chanceToUse == 1.0f) return true;
				if(chanceToUse == 0.0f) return false;
				// The hash of (step - seedOffset) is mapped from the int range onto [0, 1], and
				// the result is true when the chance exceeds it. With chance 0.25, roughly a
				// quarter of the steps pass, and the same step and seed always give the same
				// answer.
				return chanceToUse > Mathf.InverseLerp(int.MinValue, int.MaxValue, HashTools.JenkinsHash(step - seedOffset));
			}

			public void SwapModulators(int a, int b) {
				if(modulator == a) {
					modulator = b;
				} else if(modulator == b) {
					modulator = a;
				}
			}

			public int CountModulator(int m) {
				return modulator == m ? 1 : 0;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class CombinerFieldAttribute : Attribute {
			/// <summary>
			/// clampFrom and clampTo both default to 0, so an attribute that sets neither clamps
			/// every result to 0.
			/// </summary>
			public CombinerField.Mode defaultMode = CombinerField.Mode.First;
			public float clampFrom;
			public float clampTo;
		}

		public class CombinerField {
			public enum Mode {
				First,
				Second,
				Add,
				Subtract,
				Multiply,
				Min,
				Max,
				Average,
				Pow2x,
				Pow2y
			}

			/// <summary>
			/// Display names in the same order as Mode, so modeNames[(int)mode] labels a mode. New
			/// modes must be added to both in step.
			/// </summary>
			public static readonly string[] modeNames = new string[] { "First", "Second", "Add", "Subtract", "Multiply", "Min", "Max", "Average", "x*Pow(2,y)", "y*Pow(2,x)" };

			public Mode mode;

			[XmlIgnore] public CombinerFieldAttribute settings;

			public CombinerField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<CombinerFieldAttribute>(attributes);
			}

			public static CombinerField CreateDefault(object[] attributes) {
				CombinerField ret = new CombinerField();
				ret.AssignAttribute(attributes);
				ret.mode = ret.settings.defaultMode;
				return ret;
			}

			public CombinerField GetCopy() {
				return (CombinerField)MemberwiseClone();
			}

			/// <summary>
			/// Combines the two inputs by mode, then clamps to the attribute range. Example with
			/// Pow2x, first 3 and second 2: 3 * 2^2 = 12, and a range of [0, 10] returns 10.
			/// </summary>
			public float Evaluate(float first, float second) {
				float rawValue = 0.0f;
				switch(mode) {
					case Mode.First:	rawValue = first; break;
					case Mode.Second:	rawValue = second; break;
					case Mode.Add:		rawValue = first + second; break;
					case Mode.Subtract:	rawValue = first - second; break;
					case Mode.Multiply:	rawValue = first * second; break;
					case Mode.Min:		rawValue = Mathf.Min(first, second); break;
					case Mode.Max:		rawValue = Mathf.Max(first, second); break;
					case Mode.Average:	rawValue = (first + second) / 2.0f; break;
					case Mode.Pow2x:	rawValue = first * Mathf.Pow(2, second); break;
					case Mode.Pow2y:	rawValue = second * Mathf.Pow(2, first); break;
				}
				return Mathf.Clamp(rawValue, this.settings.clampFrom, this.settings.clampTo);
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class FloatArrayFieldAttribute : Attribute {
			public int defaultLength;
			public float defaultValue;
			
			public int minLength;
			public int maxLength;

			public float from;
			public float to;

			public int specialCase = int.MinValue;
		}

		public class FloatArrayField {

			private MusicPlayer musicPlayer;
			
			public float[] rawValues;
			public int[] modulators;

			[XmlIgnore] public FloatArrayFieldAttribute settings;

			public FloatArrayField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<FloatArrayFieldAttribute>(attributes);
			}

			/// <summary>
			/// Both arrays start with defaultLength entries: the values all equal defaultValue and
			/// the modulators all equal -1. Evaluate indexes both arrays with the same index, so
			/// their lengths must stay equal.
			/// </summary>
			public static FloatArrayField CreateDefault(object[] attributes) {
				FloatArrayField ret = new FloatArrayField();
				
				ret.AssignAttribute(attributes);

				ret.rawValues = Enumerable.Repeat(ret.settings.defaultValue, ret.settings.defaultLength).ToArray();
				ret.modulators = Enumerable.Repeat(-1, ret.settings.defaultLength).ToArray();

				return ret;
			}

			public FloatArrayField GetCopy() {
				// The arrays are cloned so that edits to the copy do not reach the original. A
				// MemberwiseClone alone would share them.
				FloatArrayField ret = (FloatArrayField)MemberwiseClone();
				ret.rawValues = (float[])rawValues.Clone();
				ret.modulators = (int[])modulators.Clone();
				return ret;
			}

			public int GetLength() {
				return rawValues.Length;
			}

			public float Evaluate(int arrayIndex, bool useModulators = true) {
				// An unmodulated entry is returned raw without clamping. Only a modulated result
				// is clamped to [from, to].
				if(!useModulators || modulators[arrayIndex] == -1) {
					return rawValues[arrayIndex];
				}
				if(musicPlayer == null) {
					musicPlayer = Octopus.GetManager<MusicPlayer>();
				}
				ModulatorMachineBase modulatorMachine = musicPlayer.GetPlayingPattern().GetModulatorMachine(modulators[arrayIndex]);
				float ret = modulatorMachine.Evaluate(rawValues[arrayIndex]);
				ret = Mathf.Clamp(ret, this.settings.from, this.settings.to);
				return ret;
			}

			/// <summary>
			/// Each entry is swapped on its own, so an array may hold references to several
			/// different modulators.
			/// </summary>
			public void SwapModulators(int a, int b) {
				for(int i = 0; i < this.modulators.Length; i++) {
					if(this.modulators[i] == a) {
						this.modulators[i] = b;
					} else if(this.modulators[i] == b) {
						this.modulators[i] = a;
					}
				}
			}

			public int CountModulator(int m) {
				int ret = 0;
				for(int i = 0; i < this.modulators.Length; i++) {
					if(this.modulators[i] == m) {
						ret++;
					}
				}
				return ret;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class FloatFieldAttribute : Attribute {
			public float defaultValue;
			
			public float from;
			public float to;

			public float specialCase = float.MinValue;
		}

		/// <summary>
		/// Yields one value, or, when useTo is set, a seeded random value between a "from" and a
		/// "to" bound, each of which may have its own modulator.
		/// </summary>
		public class FloatField {

			private MusicPlayer musicPlayer;
			
			public float rawValue;
			public int modulator = -1;
			public float rawToValue;
			public int toModulator = -1;
			public bool useTo;
			public float minDifference;
			public bool generateInteger;
			public int seedOffset;

			/// <summary>
			/// Range history: lastEvaluateRangeStep is the step for which lastEvaluateRangeResult
			/// was snapshotted, and evaluateRangeResult is the most recent result.
			/// </summary>
			private int lastEvaluateRangeStep = int.MinValue;
			private float evaluateRangeResult;
			private float lastEvaluateRangeResult;

			[XmlIgnore] public FloatFieldAttribute settings;

			private static System.Random random = new System.Random();

			public FloatField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<FloatFieldAttribute>(attributes);
			}

			public static FloatField CreateDefault(object[] attributes) {
				FloatField ret = new FloatField();
				
				ret.AssignAttribute(attributes);
				
				// from and to start equal, so turning on useTo first yields defaultValue until the
				// bounds are edited.
				ret.rawValue = ret.rawToValue = ret.settings.defaultValue;
				lock(random) {
					ret.seedOffset = random.Next(-seedOffsetRange, seedOffsetRange);
				}
				ret.minDifference = 0.0f;
				
				return ret;
			}

			public FloatField GetCopy() {
				return (FloatField)MemberwiseClone();
			}

			public float Evaluate(int step, bool useModulator = true) {
				if(musicPlayer == null) {
					musicPlayer = Octopus.GetManager<MusicPlayer>();
				}

				if(!this.useTo) {
					return EvaluateSingle(step, useModulator);
				} else {
					return EvaluateRange(step, useModulator);
				}
			}

			/// <summary>
			/// The step argument is not used in this path; the value depends only on rawValue and
			/// the modulator.
			/// </summary>
			private float EvaluateSingle(int step, bool useModulator) {
				if(useModulator && modulator != -1) {
					ModulatorMachineBase modulatorMachine = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.modulator);
					float ret = modulatorMachine.Evaluate(rawValue);
					ret = Mathf.Clamp(ret, this.settings.from, this.settings.to);
					return ret;
				} else {
					return rawValue;
				}
			}

			private float EvaluateRange(int step, bool useModulator) {
				// On the first call for a new step, the previous step's result is moved into the
				// snapshot. Repeated calls within one step therefore compare against the same
				// earlier result rather than against each other.
				if(lastEvaluateRangeStep != step) {
					lastEvaluateRangeResult = evaluateRangeResult;
					lastEvaluateRangeStep = step;
				}

				float first = this.rawValue;
				if(useModulator && modulator != -1) {
					ModulatorMachineBase modulatorMachineFirst = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.modulator);
					first = modulatorMachineFirst.Evaluate(first);
					first = Mathf.Clamp(first, this.settings.from, this.settings.to);
				}

				float second = this.rawToValue;
				if(useModulator && toModulator != -1) {
					ModulatorMachineBase modulatorMachineSecond = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.toModulator);
					second = modulatorMachineSecond.Evaluate(second);
					second = Mathf.Clamp(second, this.settings.from, this.settings.to);
				}

				// Seeds the random draws, so the same step and seedOffset reproduce the same
				// value.
				int localSeed = step - seedOffset;

				// In this branch the result is a whole number stored as a float, and minDifference
				// is rounded the same way as the bounds.
				if(this.generateInteger) {
					int from = Mathf.RoundToInt(first);
					int to = Mathf.RoundToInt(second);
					if(from == to) {
						return evaluateRangeResult = from;
					}
					int minDifference = Mathf.RoundToInt(this.minDifference);
					if(minDifference == 0) {
						return evaluateRangeResult = RandomTools.RandomInRange(from, to, localSeed);
					}
					int lastResult = Mathf.RoundToInt(lastEvaluateRangeResult);
					// These are the bounds of the band around the last result that is passed to
					// RandomInTwoRanges. Example with from 0, to 10, last 5 and minDifference 3:
					// start = clamp(3, 0, 11) = 3 and end = clamp(7, -1, 10) = 7. If last is 20,
					// start = 11 and end = 10, which is an empty band.
					int notInRangeStart = Mathf.Clamp(lastResult - minDifference + 1, from, to + 1);
					int notInRangeEnd = Mathf.Clamp(lastResult + minDifference - 1, from - 1, to);
					// A second seed derived from localSeed by a fixed offset, so the band draw
					// differs from the main draw.
					int notInRangeSeed = localSeed + 1299827;
					// favorLeft is true when the last result lies closer to from. On a tie, such
					// as last 5 between 0 and 10, it is false.
					bool favorLeft = Mathf.Abs(lastResult - from) < Mathf.Abs(lastResult - to);
					return evaluateRangeResult = RandomTools.RandomInTwoRanges(from, notInRangeStart, notInRangeEnd, to, localSeed, notInRangeSeed, favorLeft);
				} else {
					// This tests the float minDifference field; the integer local above applies
					// only in the other branch. With no minimum gap, the draw is a plain seeded
					// value between first and second.
					if(Mathf.Approximately(minDifference, 0.0f)) {
						return evaluateRangeResult = RandomTools.RandomInRange(first, second, localSeed);
					}
					// The float band is clamped inside [first, second] with no ±1 adjustment,
					// since there are no whole-number steps to exclude.
					float notInRangeStart = Mathf.Clamp(lastEvaluateRangeResult - minDifference, first, second);
					float notInRangeEnd = Mathf.Clamp(lastEvaluateRangeResult + minDifference, first, second);
					int notInRangeSeed = localSeed + 1299827;
					bool favorLeft = Mathf.Abs(lastEvaluateRangeResult - first) < Mathf.Abs(lastEvaluateRangeResult - second);
					return evaluateRangeResult = RandomTools.RandomInTwoRanges(first, notInRangeStart, notInRangeEnd, second, localSeed, notInRangeSeed, favorLeft);
				}
			}

			/// <summary>
			/// Both modulator slots are renumbered whether or not useTo is set.
			/// </summary>
			public void SwapModulators(int a, int b) {
				if(modulator == a) {
					modulator = b;
				} else if(modulator == b) {
					modulator = a;
				}
				if(toModulator == a) {
					toModulator = b;
				} else if(toModulator == b) {
					toModulator = a;
				}
			}

			public int CountModulator(int m) {
				int ret = 0;
				if(modulator == m) {
					ret++;
				}
				// toModulator is counted only while useTo is set, because that slot is read only
				// in range mode.
				if(useTo && toModulator == m) {
					ret++;
				}
				return ret;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class IntArrayFieldAttribute : Attribute {
			public int defaultLength;
			public int defaultValue;
			
			public int minLength;
			public int maxLength;

			public int from;
			public int to;
			
			public int specialCase = int.MinValue;
		}

		/// <summary>
		/// Integer twin of FloatArrayField. Modulated values are rounded to the nearest int before
		/// the clamp.
		/// </summary>
		public class IntArrayField {

			private MusicPlayer musicPlayer;
			
			public int[] rawValues;
			public int[] modulators;

			[XmlIgnore] public IntArrayFieldAttribute settings;

			public IntArrayField() {
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<IntArrayFieldAttribute>(attributes);
			}

			public static IntArrayField CreateDefault(object[] attributes) {
				IntArrayField ret = new IntArrayField();
				
				ret.AssignAttribute(attributes);

				ret.rawValues = Enumerable.Repeat(ret.settings.defaultValue, ret.settings.defaultLength).ToArray();
				ret.modulators = Enumerable.Repeat(-1, ret.settings.defaultLength).ToArray();

				return ret;
			}

			public IntArrayField GetCopy() {
				IntArrayField ret = (IntArrayField)MemberwiseClone();
				ret.rawValues = (int[])rawValues.Clone();
				ret.modulators = (int[])modulators.Clone();
				return ret;
			}

			public int GetLength() {
				return rawValues.Length;
			}

			public int Evaluate(int arrayIndex, bool useModulators = true) {
				if(!useModulators || modulators[arrayIndex] == -1) {
					return rawValues[arrayIndex];
				}
				if(musicPlayer == null) {
					musicPlayer = Octopus.GetManager<MusicPlayer>();
				}
				ModulatorMachineBase modulatorMachine = musicPlayer.GetPlayingPattern().GetModulatorMachine(modulators[arrayIndex]);
				// The modulator works in floats, so the result is rounded and then clamped to
				// [from, to].
				int ret = Mathf.RoundToInt(modulatorMachine.Evaluate(rawValues[arrayIndex]));
				ret = Mathf.Clamp(ret, this.settings.from, this.settings.to);
				return ret;
			}

			public void SwapModulators(int a, int b) {
				for(int i = 0; i < this.modulators.Length; i++) {
					if(this.modulators[i] == a) {
						this.modulators[i] = b;
					} else if(this.modulators[i] == b) {
						this.modulators[i] = a;
					}
				}
			}

			public int CountModulator(int m) {
				int ret = 0;
				for(int i = 0; i < this.modulators.Length; i++) {
					if(this.modulators[i] == m) {
						ret++;
					}
				}
				return ret;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class IntFieldAttribute : Attribute {
			public int defaultValue;
			
			public int from;
			public int to;

			public int specialCase = int.MinValue;
		}

		/// <summary>
		/// Integer twin of FloatField. Bounds and minDifference are already whole numbers, so no
		/// generateInteger switch is needed.
		/// </summary>
		public class IntField {

			private MusicPlayer musicPlayer;
			
			public int rawValue;
			public int modulator = -1;
			public int rawToValue;
			public int toModulator = -1;
			public bool useTo;
			public int minDifference;
			public int seedOffset;

			private int lastEvaluateRangeStep = int.MinValue;
			private int evaluateRangeResult;
			private int lastEvaluateRangeResult;

			[XmlIgnore] public IntFieldAttribute settings;

			private static System.Random random = new System.Random();

			public IntField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<IntFieldAttribute>(attributes);
			}

			public static IntField CreateDefault(object[] attributes) {
				IntField ret = new IntField();
				
				ret.AssignAttribute(attributes);
				
				ret.rawValue = ret.rawToValue = ret.settings.defaultValue;
				ret.minDifference = 0;
				lock(random) {
					ret.seedOffset = random.Next(-seedOffsetRange, seedOffsetRange);
				}
				
				return ret;
			}

			public IntField GetCopy() {
				return (IntField)MemberwiseClone();
			}

			public int Evaluate(int step, bool useModulator = true) {
				if(musicPlayer == null) {
					musicPlayer = Octopus.GetManager<MusicPlayer>();
				}

				if(!this.useTo) {
					return EvaluateSingle(step, useModulator);
				} else {
					return EvaluateRange(step, useModulator);
				}
			}

			private int EvaluateSingle(int step, bool useModulator) {
				if(useModulator && modulator != -1) {
					ModulatorMachineBase modulatorMachine = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.modulator);
					int ret = Mathf.RoundToInt(modulatorMachine.Evaluate(rawValue));
					ret = Mathf.Clamp(ret, this.settings.from, this.settings.to);
					return ret;
				} else {
					return rawValue;
				}
			}

			/// <summary>
			/// Same history handling as FloatField.EvaluateRange. Modulated bounds are rounded
			/// before clamping.
			/// </summary>
			private int EvaluateRange(int step, bool useModulator) {
				if(lastEvaluateRangeStep != step) {
					lastEvaluateRangeResult = evaluateRangeResult;
					lastEvaluateRangeStep = step;
				}

				int first = this.rawValue;
				if(useModulator && modulator != -1) {
					ModulatorMachineBase modulatorMachineFirst = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.modulator);
					first = Mathf.RoundToInt(modulatorMachineFirst.Evaluate(first));
					first = Mathf.Clamp(first, this.settings.from, this.settings.to);
				}

				int second = this.rawToValue;
				if(useModulator && toModulator != -1) {
					ModulatorMachineBase modulatorMachineSecond = musicPlayer.GetPlayingPattern().GetModulatorMachine(this.toModulator);
					second = Mathf.RoundToInt(modulatorMachineSecond.Evaluate(second));
					second = Mathf.Clamp(second, this.settings.from, this.settings.to);
				}

				//If we've got "same range" we don't need any complex logic
				if(first == second) {
					return evaluateRangeResult = first;
				}

				int localSeed = step - seedOffset;

				int minDifference = this.minDifference;
				if(minDifference == 0) {
					return evaluateRangeResult = RandomTools.RandomInRange(first, second, localSeed);
				}

				// Example with first 2, second 8, last result 4 and minDifference 2: start =
				// clamp(3, 2, 9) = 3 and end = clamp(5, 1, 8) = 5. That band around the last
				// result is passed along with both seeds.
				int notInRangeStart = Mathf.Clamp(lastEvaluateRangeResult - minDifference + 1, first, second + 1);
				int notInRangeEnd = Mathf.Clamp(lastEvaluateRangeResult + minDifference - 1, first - 1, second);
				int notInRangeSeed = localSeed + 1299827;
				bool favorLeft = Mathf.Abs(lastEvaluateRangeResult - first) < Mathf.Abs(lastEvaluateRangeResult - second);
				return evaluateRangeResult = RandomTools.RandomInTwoRanges(first, notInRangeStart, notInRangeEnd, second, localSeed, notInRangeSeed, favorLeft);
			}

			public void SwapModulators(int a, int b) {
				if(modulator == a) {
					modulator = b;
				} else if(modulator == b) {
					modulator = a;
				}
				if(toModulator == a) {
					toModulator = b;
				} else if(toModulator == b) {
					toModulator = a;
				}
			}

			public int CountModulator(int m) {
				int ret = 0;
				if(modulator == m) {
					ret++;
				}
				if(useTo && toModulator == m) {
					ret++;
				}
				return ret;
			}
		}



		/// <summary>
		/// One voice of note data. The implicit conversion to PolyData fills all five slots with
		/// copies of it.
		/// </summary>
		public struct MonoData {
			public float duration;
			public float accent;
			public float volume;
			public float index;

			public static implicit operator PolyData(MonoData m) {
				PolyData p = new PolyData();
				for(int i = 0; i < PolyData.size; i++) {
					p.SetData(i, m);
				}
				return p;
			}
		}

		/// <summary>
		/// A fixed set of five MonoData slots held as separate fields, so it stays a plain value
		/// type. As a struct it is copied on assignment, so SetData on a copy leaves the original
		/// unchanged.
		/// </summary>
		public struct PolyData {

			public const int size = 5;

			private MonoData a;
			private MonoData b;
			private MonoData c;
			private MonoData d;
			private MonoData e;

			public PolyData(MonoData a, MonoData b, MonoData c, MonoData d, MonoData e) {
				this.a = a;
				this.b = b;
				this.c = c;
				this.d = d;
				this.e = e;
			}

			public void SetData(int index, MonoData monoData) {
				// Valid indexes are 0 to 4; anything else throws before any slot is written.
				if(index < 0 || index >= size) {
					throw new IndexOutOfRangeException("Index out of range!");
				}
				if(index == 0) a = monoData;
				if(index == 1) b = monoData;
				if(index == 2) c = monoData;
				if(index == 3) d = monoData;
				if(index == 4) e = monoData;
			}

			public MonoData GetData(int index) {
				if(index == 0) return a;
				if(index == 1) return b;
				if(index == 2) return c;
				if(index == 3) return d;
				if(index == 4) return e;
				throw new IndexOutOfRangeException("Index out of range!");
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class ModulationSourceFieldAttribute : Attribute {
			public ModulationSourceFieldAttribute() {
				
			}
		}

		/// <summary>
		/// Names a modulation source by identifier plus a parameter index, and reads it live only
		/// while playing or switching modes.
		/// </summary>
		public class ModulationSourceField {
			
			private ModulationManager modulationManager;
			private ModeManager modeManager;

			public string modulationSource;
			public int parameterIndex;

			/// <summary>
			/// The value Evaluate returns outside play mode, while the live source is not
			/// consulted.
			/// </summary>
			public float builderReturnValue;

			[XmlIgnore] public ModulationSourceFieldAttribute settings;

			public ModulationSourceField() {
				
			}

			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<ModulationSourceFieldAttribute>(attributes);
			}

			public static ModulationSourceField CreateDefault(object[] attributes) {
				ModulationSourceField ret = new ModulationSourceField();

				ret.AssignAttribute(attributes);

				ModulationManager modulationManager = Octopus.GetManager<ModulationManager>();
				ret.modulationManager = modulationManager;
				// The default is the first identifier that ModulationManager reports.
				ret.modulationSource = modulationManager.GetModulationSourceIdentifiers()[0];

				return ret;
			}

			public ModulationSourceField GetCopy() {
				return (ModulationSourceField)MemberwiseClone();
			}

			public float Evaluate() {
				if(modulationManager == null) {
					modulationManager = Octopus.GetManager<ModulationManager>();
				}
				if(modeManager == null) {
					modeManager = Octopus.GetManager<ModeManager>();
				}

				// When no mode change or exit is in progress and the mode is not Play, the stored
				// builderReturnValue is returned. Otherwise the source is looked up by identifier
				// and evaluated at parameterIndex.
				if(!modeManager.IsChangingModeOrExiting() && modeManager.GetMode() != ModeManager.Mode.Play) {
					return this.builderReturnValue;
				} else {
					return modulationManager.GetSourceByID(modulationSource).Evaluate(parameterIndex);
				}
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class OperatorFieldAttribute : Attribute {

			public OperatorField.Operation defaultOperation;

		}

		public class OperatorField {
			public enum Operation {
				False,
				First,
				Second,
				And,
				Or,
				FirstIsGreater,
				SecondIsGreater,
				Xor,
				True,
				NotFirst,
				NotSecond,
				Nand,
				Nor,
				FirstNotGreater,
				SecondNotGreater,
				Xnor,
			}

			/// <summary>
			/// Rows follow the Operation enum order. Columns are indexed by first + 2 * second:
			/// none true, first only, second only, then both. Rows 8 to 15 are the negations of
			/// rows 0 to 7 in the same order, so a new operation needs a row at the matching
			/// position.
			/// </summary>
			private static bool[,] truthTable = new bool[,] {
				{false, false, false, false},
				{false, true, false, true},
				{false, false, true, true},
				{false, false, false, true},
				{false, true, true, true},
				{false, true, false, false},
				{false, false, true, false},
				{false, true, true, false},
				{true, true, true, true},
				{true, false, true, false},
				{true, true, false, false},
				{true, true, true, false},
				{true, false, false, false},
				{true, false, true, true},
				{true, true, false, true},
				{true, false, false, true}
			};

			public Operation operation;

			[XmlIgnore] public OperatorFieldAttribute settings;
			
			public OperatorField() {
			}
			
			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<OperatorFieldAttribute>(attributes);
			}
			
			public static OperatorField CreateDefault(object[] attributes) {
				OperatorField ret = new OperatorField();

				ret.AssignAttribute(attributes);

				ret.operation = ret.settings.defaultOperation;

				return ret;
			}
			
			public OperatorField GetCopy() {
				return (OperatorField)MemberwiseClone();
			}
			
			public bool Evaluate(bool first, bool second) {
				// Example: first true and second false give column 1. And is row 3, {false, false,
				// false, true}, so the result is false, while Or, row 4, gives true.
				int row = (first ? 1 : 0) + (second ? 2 : 0);
				return truthTable[(int)operation, row];
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class StringFieldAttribute : Attribute {
			public string defaultValue = string.Empty;
			/// <summary>
			/// With the default of int.MaxValue the length is effectively unlimited; customName
			/// above narrows it to 17.
			/// </summary>
			public int characterLimit = int.MaxValue;
			public string specialCase = string.Empty;
		}

		public class StringField {

			public string rawString;

			[XmlIgnore] public StringFieldAttribute settings;

			public StringField() {
				
			}
			
			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<StringFieldAttribute>(attributes);
			}

			public static StringField CreateDefault(object[] attributes) {
				StringField ret = new StringField();

				ret.AssignAttribute(attributes);

				ret.rawString = ret.settings.defaultValue;

				return ret;
			}

			public StringField GetCopy() {
				return (StringField)MemberwiseClone();
			}

			/// <summary>
			/// Returns the stored string as it is.
			/// </summary>
			public string Evaluate() {
				return rawString;
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}



		[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
		public class TagFieldAttribute : Attribute {
			public string defaultValue = string.Empty;
		}

		/// <summary>
		/// Holds a tag name and checks it against ModulationManager's zones on each Evaluate.
		/// </summary>
		public class TagField {

			private ModulationManager modulationManager;
			
			public string rawTag;

			[XmlIgnore] public TagFieldAttribute settings;

			public TagField() {
				
			}
			
			public void AssignAttribute(object[] attributes) {
				settings = MachineBase.GetAttribute<TagFieldAttribute>(attributes);
			}

			public static TagField CreateDefault(object[] attributes) {
				TagField ret = new TagField();

				ret.AssignAttribute(attributes);

				ret.rawTag = ret.settings.defaultValue;

				return ret;
			}

			public TagField GetCopy() {
				return (TagField)MemberwiseClone();
			}

			public bool Evaluate(bool allowPatternMismatch) {
				if(modulationManager == null) {
					modulationManager = Octopus.GetManager<ModulationManager>();
				}
				// allowPatternMismatch is passed through unchanged to
				// ModulationManager.ZoneHasTag.
				return modulationManager.ZoneHasTag(rawTag, allowPatternMismatch);
			}

			public void SwapModulators(int a, int b) {
				//Do nothing
			}

			public int CountModulator(int m) {
				return 0;
			}
		}

	}
}
