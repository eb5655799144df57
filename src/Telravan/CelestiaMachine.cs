/*
 * Plays an arpeggio. On steps where the interval lines up, it either restarts at the base index or
 * moves the current index by shiftIndex, then holds that note over the following steps while its
 * duration lasts. A restart happens on a restartChance hit or after maxShifts moves, and a new
 * pattern resets everything.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class CelestiaMachine : TriggerMachineBase
    {
        #region Settings
        [Header("Settings")]
        [IntField(from = 1, to = 1024, defaultValue = 2)]
        public IntField interval;
        [IntField(from = 0, to = 1024, defaultValue = 0)]
        public IntField offset;
        [FloatField(from = 0f, to = Mathf.Infinity, defaultValue = 0.5f)]
        public FloatField duration;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField volume;
        [FloatField(from = 0f, to = 1f, defaultValue = 0.6f)]
        public FloatField accent;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField baseIndex;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField shiftIndex;
        [IntField(from = 1, to = 24, defaultValue = 6)]
        public IntField maxShifts;
        [ChanceField(defaultChance = 0.3f)]
        public ChanceField restartChance;
        #endregion

        #region Internal Data
        private bool started;
        private int shiftCount;
        private float currentIndex;
        private float currentDuration;
        #endregion


        public override Color GetColor()
        {
            return new Color(0.1f, 0.5f, 1f);
        }

        public override string GetDescription()
        {
            return "An arpeggiator with a chance of restarting.";
        }

        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            if (isNewPattern)
            {
                started = false;
                shiftCount = 0;
                currentIndex = 0f;
            }

            if (MathTools.Repeat(step - offset.Evaluate(step), interval.Evaluate(step)) == 0)
            {
                // It's time to do something
                currentDuration = duration.Evaluate(step);
                // The first trigger after a reset only sets started, so it sounds at baseIndex.
                // Example with shiftIndex 2, maxShifts 6 and no chance restarts: the offsets run
                // 0, 2, 4 up to 12, and once the count reaches 6 the next trigger returns to 0.
                if (restartChance.Evaluate(step) || shiftCount >= maxShifts.Evaluate(step))
                {
                    currentIndex = 0f;
                    shiftCount = 0;
                }
                else if (started)
                {
                    currentIndex += shiftIndex.Evaluate(step);
                    shiftCount++;
                }
                started = true;
            }

            // A note held over several steps keeps sounding on the steps between triggers until
            // its remaining duration reaches 0.
            if (!started || currentDuration == 0f)
            {
                return default(MonoData);
            }
            MonoData data = new MonoData();
            data.index = baseIndex.Evaluate(step) + currentIndex;
            data.volume = volume.Evaluate(step);
            data.accent = accent.Evaluate(step);
            // The duration is spent one step at a time. Example: 2.5 gives 1, 1 and 0.5 on three
            // steps, then silence until the next trigger. A new trigger overwrites any duration
            // still left.
            data.duration = Mathf.Min(currentDuration, 1f);
            currentDuration = Mathf.Max(currentDuration - 1f, 0f);

            return data;
        }
    }
}
