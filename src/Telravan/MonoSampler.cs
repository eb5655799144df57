/*
 * Plays a single voice each step. It reads five consecutive machines of the pattern, starting at
 * settings. The trigger's output passes through three mono manipulators in order. The settings
 * machine then picks a soundbank and a panning, and everything goes to SamplerStep on voice slot
 * 0.
 */
using UnityEngine;
using Uurnog;

namespace Telravan
{
    public class MonoSampler : SamplerBase 
    {
        public Pattern.MachineEnum settings;
        Pattern.MachineEnum trigger;
        Pattern.MachineEnum manipulator0;
        Pattern.MachineEnum manipulator1;
        Pattern.MachineEnum manipulator2;

        public override void OnNewPattern()
        {
        }

        public override void Step(Pattern pattern, int step, float stepDuration, double dspTime, float masterVolume)
        {
            // Assumes the four enum values after settings are the trigger and the three
            // manipulators. If they are a different machine kind, the casts below throw
            // InvalidCastException.
            trigger = settings + 1;
            manipulator0 = settings + 2;
            manipulator1 = settings + 3;
            manipulator2 = settings + 4;

            SamplerSettingsMachineBase settingsMachine = (SamplerSettingsMachineBase)pattern.GetMachine(settings);
            TriggerMachineBase triggerMachine = (TriggerMachineBase)pattern.GetMachine(trigger);
            MonoManipulatorBase manipulatorMachine0 = (MonoManipulatorBase)pattern.GetMachine(manipulator0);
            MonoManipulatorBase manipulatorMachine1 = (MonoManipulatorBase)pattern.GetMachine(manipulator1);
            MonoManipulatorBase manipulatorMachine2 = (MonoManipulatorBase)pattern.GetMachine(manipulator2);

            MachineBase.MonoData data = triggerMachine.Evaluate();
            data = manipulatorMachine0.Evaluate(data);
            data = manipulatorMachine1.Evaluate(data);
            data = manipulatorMachine2.Evaluate(data);
            
            string variationName;
            int bankIndex = settingsMachine.bankIndex.Evaluate(step, true);
            // -1 falls back to the first bank.
            if (bankIndex == -1) bankIndex = 0;
            SoundbankBase soundbank = settingsMachine.EvaluateSoundbank(bankIndex, out variationName);

            int panningIndex = settingsMachine.panningIndex.Evaluate(step, true);
            // Same fallback: -1 becomes panning index 0.
            if (panningIndex == -1) panningIndex = 0;
            float panning = settingsMachine.EvaluatePanning(panningIndex);

            // Always slot 0, so a new note can only start once the previous one has been released.
            SamplerStep( 0, pattern, step, stepDuration, dspTime, soundbank, variationName, data, settingsMachine, masterVolume, panning);
        }
    }
}
