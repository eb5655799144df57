/*
 * Like the mono sampler, but each of the three manipulators may be mono or poly, and five voice
 * slots are played. A mono stage keeps transforming data. A poly stage turns its input into
 * polyData. The loop then sends polyData.GetData(i) for each slot to SamplerStep, with its own
 * bank and panning fallbacks.
 */
using UnityEngine;
using Uurnog;

namespace Telravan
{
    public class PolySampler : SamplerBase 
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
            trigger = settings + 1;
            manipulator0 = settings + 2;
            manipulator1 = settings + 3;
            manipulator2 = settings + 4;

            SamplerSettingsMachineBase settingsMachine = (SamplerSettingsMachineBase)pattern.GetMachine(settings);
            TriggerMachineBase triggerMachine = (TriggerMachineBase)pattern.GetMachine(trigger);

            // Both values are initialized so they are assigned on every branch below.
            MachineBase.MonoData data = new MachineBase.MonoData();
            MachineBase.PolyData polyData = new MachineBase.PolyData();
            
            data = triggerMachine.Evaluate();

            MachineBase machine0 = pattern.GetMachine(manipulator0);
            // Anything that is not a MonoManipulatorBase is cast to PolyManipulatorBase, and
            // throws if it is neither.
            bool manipulator0IsMono = machine0 as MonoManipulatorBase != null;

            if (manipulator0IsMono)
                data = ((MonoManipulatorBase)machine0).Evaluate(data);
            else
                polyData = ((PolyManipulatorBase)machine0).Evaluate(data);

            MachineBase machine1 = pattern.GetMachine(manipulator1);
            bool manipulator1IsMono = machine1 as MonoManipulatorBase != null;

            // A poly stage gets the mono data when the stage before it was mono, and otherwise the
            // previous polyData. For example, with mono, poly, poly, machine1 gets data and
            // machine2 gets polyData.
            if (manipulator1IsMono)
                data = ((MonoManipulatorBase)machine1).Evaluate(data);
            else if (manipulator0IsMono)
                polyData = ((PolyManipulatorBase)machine1).Evaluate(data);
            else
                polyData = ((PolyManipulatorBase)machine1).Evaluate(polyData);

            MachineBase machine2 = pattern.GetMachine(manipulator2);
            bool manipulator2IsMono = machine2 as MonoManipulatorBase != null;

            if (manipulator2IsMono)
                data = ((MonoManipulatorBase)machine2).Evaluate(data);
            else if (manipulator1IsMono)
                polyData = ((PolyManipulatorBase)machine2).Evaluate(data);
            else
                polyData = ((PolyManipulatorBase)machine2).Evaluate(polyData);

            // Five iterations, matching the five voice slots held by SamplerBase.
            for (int i = 0; i < 5; i++)
            {
                string variationName;
                // Evaluated again on each iteration with the same step.
                int bankIndex = settingsMachine.bankIndex.Evaluate(step, true);
                // -1 falls back to the slot index, so slot 3 uses bank 3; panning below works the
                // same way.
                if (bankIndex == -1) bankIndex = i;
                SoundbankBase soundbank = settingsMachine.EvaluateSoundbank(bankIndex, out variationName);

                int panningIndex = settingsMachine.panningIndex.Evaluate(step, true);
                if (panningIndex == -1) panningIndex = i;
                float panning = settingsMachine.EvaluatePanning(panningIndex);

                SamplerStep( i, pattern, step, stepDuration, dspTime, soundbank, variationName, polyData.GetData(i), settingsMachine, masterVolume, panning);
            }
        }
    }
}
