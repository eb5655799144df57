/*
 * Replaces each note with an earlier one from a 16-entry history when that delayed note is audible
 * and allowed to take its place. Every call pushes the incoming data into a rotary buffer and
 * reads the entry at the chosen offset. It applies the volume, accent, duration and index
 * modifiers to that copy, then checks the copy against the current note. PlaySetup must run before
 * evaluation because it creates the buffer.
 */
using UnityEngine;
using Toolbox;
using ElviVo;

namespace Telravan
{
    public class DelayMachine : MonoManipulatorBase
    {
        /// <summary>
        /// The offset field's range is derived from this size, so reads stay within the buffer.
        /// </summary>
        private const int rotaryBufferSize = 16;
        private RotaryBuffer<MonoData> rotaryBuffer;
        
        [Header("Delay")]
        [IntField(defaultValue = 0, from = 0, to = rotaryBufferSize - 1)]
        public IntField offset;
        
        [Header("Allow Steal If")]
        [IntField(defaultValue = 1, from = 0, to = 1)]
        public IntField lowerAccent;
        [IntField(defaultValue = 1, from = 0, to = 1)]
        public IntField lowerVolume;
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField lowerDuration;
        
        [Header("Modifications")]
        [FloatField(defaultValue = 1f, from = 0f, to = 1f)]
        public FloatField volume;
        [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0f, clampTo = 1f)]
        public CombinerField volumeMode;
        [FloatField(defaultValue = 1f, from = 0f, to = 1f)]
        public FloatField accent;
        [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0f, clampTo = 1f)]
        public CombinerField accentMode;
        [FloatField(defaultValue = 1f, from = 0f, to = 1f)]
        public FloatField duration;
        [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0f, clampTo = 1f)]
        public CombinerField durationMode;
        [FloatField(defaultValue = 1f, from = -48f, to = 48f)]
        public FloatField index;
        [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = -48f, clampTo = 48f)]
        public CombinerField indexMode;
        
        public override void PlaySetup()
        {
            base.PlaySetup();
            
            rotaryBuffer = new RotaryBuffer<MonoData>(rotaryBufferSize);
        }

        public override Color GetColor() 
        {
            return new Color(0.4f, 1f, 0.5f);
        }

        public override string GetDescription()
        {
            return "Creates a delayed copy of the played data. It may behave a bit weird with sustained data.";
        }

        protected override MonoData OnEvaluate(MonoData data, bool isNewPattern) 
        {
            if (isNewPattern)
            {
                // Pushes 15 empty entries; together with the Add below, a pattern's first step
                // writes 16 entries, the whole buffer size.
                for (int i = 0; i < rotaryBufferSize - 1; i++)
                {
                    rotaryBuffer.Add(default(MonoData));
                }
            }

            rotaryBuffer.Add(data);
            
            MonoData returnData = rotaryBuffer[offset.Evaluate(step)];
            
            // Modifiers are applied before the checks, so the comparisons use the modified values;
            // each field defaults to Multiply with 1.
            returnData.volume = volumeMode.Evaluate(returnData.volume, volume.Evaluate(step));
            returnData.accent = accentMode.Evaluate(returnData.accent, accent.Evaluate(step));
            returnData.duration = durationMode.Evaluate(returnData.duration, duration.Evaluate(step));
            returnData.index = indexMode.Evaluate(returnData.index, index.Evaluate(step));
            
            // A silent delayed note never takes over, and the current data passes through
            // unchanged.
            if ((returnData.duration == 0f) || (returnData.volume == 0f))
            {
                return data;
            }
            
            // A field set to 0 forbids stealing with a lower value. For example, with current
            // accent 0.8 and delayed accent 0.5, the current note is kept.
            if (lowerAccent.Evaluate(step) == 0)
            {
                if (returnData.accent < data.accent)
                {
                    return data;
                }
            }
            
            if (lowerVolume.Evaluate(step) == 0)
            {
                if (returnData.volume < data.volume)
                {
                    return data;
                }
            }
            
            if (lowerDuration.Evaluate(step) == 0)
            {
                if (returnData.duration < data.duration)
                {
                    return data;
                }
            }
            
            // Reached only when every forbidden lowering was avoided; the current note is dropped
            // in favour of the delayed copy.
            return returnData;
        }
    }
}
