/*
 * Defines an 80-slot machine rack for a pattern node. The static constructor runs once per type
 * and fills parallel tables of slot names, suffixes, five-slot group headers and default machine
 * types, and each instance builds its machines from those types. Reset makes a fresh rack,
 * OnDeserialize repairs a loaded one to exactly 80 slots, and GetCopy clones the timing fields and
 * each machine. The accessors index the rack by enum values, which double as slot numbers.
 */
using System;
using UnityEngine;

namespace Telravan
{
    /// <summary>
    /// A layout node holding a rack of machines, one per MachineEnum slot, and its timing settings.
    /// Slots 0-49 are modulators; the samplers read their five slots from settings onwards.
    /// </summary>
    public class Pattern : NodeBase
    {
        /// <summary>
        /// Members are slot indices, not a dense list: 0-49 modulators, 50 Iterator, 51-54 scales,
        /// 55-59 effects, then four five-slot sampler groups at 60, 65, 70 and 75, ending at
        /// slotCount.
        /// </summary>
        public enum MachineEnum
        {
            Modulator0 = 0,
            Iterator = 50,
            Scale0,
            Scale1,
            Scale2,
            Scale3,
            Chorus,
            Distortion,
            Echo,
            Lowpass,
            Reverb,
            MonoA = 60,
            MonoB = 65,
            PolyA = 70,
            PolyB = 75
        }

        const int modulatorCount = 50;
        const int scaleCount = 4;
        const int slotCount = 80;

        public static readonly string[] machineNames = new string[slotCount];
        public static readonly string[] suffixes = new string[slotCount];
        /// <summary>
        /// One header per five-slot group, indexed by slot / 5, giving 16 entries. For example,
        /// slot 57 (Echo) falls in group 11, headed Effects.
        /// </summary>
        public static readonly string[] groupHeaders = new string[slotCount / 5];
        static readonly Type[] defaultTypes = new Type[slotCount];

        public string name;
        public int minimumSearchTime;
        public int minimumPlayTime;
        public int enterQuantize = 16;
        public int exitMod = 16;
        public int exitModOffset;
        public MachineBase[] machines;

        static Pattern()
        {
            for (int i = 0; i < modulatorCount; i++)
            {
                // Suffixes stay null here; only the sampler manipulator slots get one.
                SetSlot(i, "Modulator " + i, null, typeof(NullModulatorMachine));
                groupHeaders[i / 5] = "Modulators";
            }

            SetSlot((int)MachineEnum.Iterator, "Iterator", null, typeof(StandardIteratorMachine));
            for (int i = 0; i < scaleCount; i++)
                SetSlot((int)MachineEnum.Scale0 + i, "Scale " + i, null, typeof(ScaleRepeaterMachine));
            // Slot 50 / 5 gives group 10, which also covers the scale slots 51-54.
            groupHeaders[(int)MachineEnum.Iterator / 5] = "Iterator & Scales";

            SetSlot((int)MachineEnum.Chorus, "Chorus", null, typeof(ChorusSettingsMachine));
            SetSlot((int)MachineEnum.Distortion, "Distortion", null, typeof(DistortionSettingsMachine));
            SetSlot((int)MachineEnum.Echo, "Echo", null, typeof(EchoSettingsMachine));
            SetSlot((int)MachineEnum.Lowpass, "Lowpass", null, typeof(LowpassSettingsMachine));
            SetSlot((int)MachineEnum.Reverb, "Reverb", null, typeof(ReverbSettingsMachine));
            groupHeaders[(int)MachineEnum.Chorus / 5] = "Effects";

            SetSamplerGroup(MachineEnum.MonoA, "Mono A", "mono", typeof(NullManipulatorMachine));
            SetSamplerGroup(MachineEnum.MonoB, "Mono B", "mono", typeof(NullManipulatorMachine));
            SetSamplerGroup(MachineEnum.PolyA, "Poly A", "poly", typeof(NullPolyManipulatorMachine));
            SetSamplerGroup(MachineEnum.PolyB, "Poly B", "poly", typeof(NullPolyManipulatorMachine));
        }

        static void SetSlot(int slot, string machineName, string suffix, Type defaultType)
        {
            machineNames[slot] = machineName;
            suffixes[slot] = suffix;
            defaultTypes[slot] = defaultType;
        }

        /// <summary>
        /// Lays out one sampler group in consecutive slots as Settings, Trigger and three
        /// manipulators. For MonoB (65) that is 65, 66 and 67-69, under header group 13.
        /// </summary>
        static void SetSamplerGroup(MachineEnum settings, string header, string suffix, Type manipulatorType)
        {
            int slot = (int)settings;
            SetSlot(slot, "Settings", null, typeof(SamplerSettingsMachine));
            SetSlot(slot + 1, "Trigger", null, typeof(NullTriggerMachine));
            for (int i = 0; i < 3; i++)
                SetSlot(slot + 2 + i, "Manipulator " + i, suffix, manipulatorType);
            groupHeaders[slot / 5] = header;
        }

        /// <summary>
        /// The slot's default type needs a public parameterless constructor. The new machine is
        /// Reset so it starts from its own defaults.
        /// </summary>
        static MachineBase CreateDefaultMachine(int slot)
        {
            MachineBase machine = (MachineBase)Activator.CreateInstance(defaultTypes[slot]);
            machine.Reset();
            return machine;
        }

        /// <summary>
        /// Fresh defaults: a new pattern plays silence.
        /// </summary>
        public void Reset()
        {
            minimumSearchTime = 0;
            minimumPlayTime = 0;
            enterQuantize = 16;
            exitMod = 16;
            exitModOffset = 0;
            // Replaces the whole array, dropping any machines held before; name is left as it is.
            machines = new MachineBase[slotCount];
            for (int i = 0; i < slotCount; i++)
                machines[i] = CreateDefaultMachine(i);
        }

        /// <summary>
        /// Runs on the loader thread: brings the rack to the slot count (filling the slots that a file lacks),
        /// then lets each machine restore its fields.
        /// </summary>
        public void OnDeserialize()
        {
            if (machines == null)
                machines = new MachineBase[0];
            // Array.Resize keeps entries up to the new length, pads with null and drops any beyond
            // slot 79. For example, a 60-slot file keeps 0-59, and slots 60-79 become default
            // sampler machines below.
            if (machines.Length != slotCount)
                Array.Resize(ref machines, slotCount);

            for (int i = 0; i < machines.Length; i++)
            {
                if (machines[i] == null)
                    machines[i] = CreateDefaultMachine(i);
                // Every slot gets OnDeserialize, including slots that were just defaulted.
                machines[i].OnDeserialize();
            }
        }

        public Pattern GetCopy()
        {
            Pattern copy = new Pattern();
            copy.name = name;
            copy.position = position;
            copy.minimumSearchTime = minimumSearchTime;
            copy.minimumPlayTime = minimumPlayTime;
            copy.enterQuantize = enterQuantize;
            copy.exitMod = exitMod;
            copy.exitModOffset = exitModOffset;
            // Expects machines to be set and free of nulls, as Reset or OnDeserialize leave it.
            // Each machine is copied through its own GetCopy.
            copy.machines = new MachineBase[machines.Length];
            for (int i = 0; i < machines.Length; i++)
                copy.machines[i] = machines[i].GetCopy();
            return copy;
        }

        public MachineBase GetMachine(MachineEnum machine)
        {
            return machines[(int)machine];
        }

        public ModulatorMachineBase GetModulatorMachine(int modulator)
        {
            // Valid for modulator numbers 0-49. The cast throws InvalidCastException if the slot
            // holds something other than a ModulatorMachineBase.
            return (ModulatorMachineBase)machines[modulator];
        }

        public ScaleMachineBase GetScaleMachine(int scale)
        {
            // Scales 0-3 map to slots 51-54; scale 2, for example, reads slot 53.
            return (ScaleMachineBase)machines[(int)MachineEnum.Scale0 + scale];
        }
    }
}
