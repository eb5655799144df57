/*
 * Manages up to five voice slots for samplers. A slot starts a note when it is idle and the step's
 * duration is nonzero. It takes a ToneVoice from toneManager and schedules playback at dspTime
 * from a MultiAccentBank or a BleepBank. Any duration other than exactly 1 schedules a release
 * within the step. A duration of 1 keeps the note sounding into later steps. OnStop releases every
 * held voice at once.
 */
using UnityEngine;
using Uurnog;

namespace Telravan
{
    public abstract class SamplerBase : InstrumentBase
    {
        /// <summary>
        /// Both arrays are indexed by polyDataIndex, which must be 0 to 4.
        /// </summary>
        private ToneVoice[] toneVoices = new ToneVoice[5];
        private bool[] hasStarted = new bool[5];

        protected void SamplerStep(int polyDataIndex, Pattern pattern, int step, float stepDuration, double dspTime, SoundbankBase soundbank, string variationName, MachineBase.MonoData monoData, SamplerSettingsMachineBase settingsMachine, float masterVolume, float panning)
        {
            // A zero duration never starts a note.
            if (!hasStarted[polyDataIndex] && !Mathf.Approximately(monoData.duration, 0f))
            {
                // Set before the volume and voice checks, so the release branch below still runs
                // and clears the slot even when nothing played.
                hasStarted[polyDataIndex] = true;

                if (!Mathf.Approximately(monoData.volume, 0f))
                {
                    SamplerSettingsMachineBase.SamplerSettings settings = settingsMachine.EvaluateSettings();
                    float volume = settings.volume * masterVolume;

                    if (!Mathf.Approximately(volume, 0f))
                    {
                        toneVoices[polyDataIndex] = toneManager.GetFreeVoiceOrNull();

                        // The step is skipped silently except for the log; the slot still counts
                        // as started.
                        if (toneVoices[polyDataIndex] == null)
                        {
                            Debug.Log("Voice count exceeded!");
                        }
                        else
                        {
                            var toneVoice = toneVoices[polyDataIndex];
                            var scaleMachine = pattern.GetScaleMachine(settings.scale);
                            // The note index is mapped to a pitch by the scale machine the
                            // settings select.
                            float pitch = scaleMachine.Evaluate(monoData.index);

                            if (soundbank as MultiAccentBank != null)
                            {
                                MultiAccentBank multiAccentBank = (MultiAccentBank)soundbank;
                                MultiAccentBank.Variation variation = multiAccentBank.GetVariationByName(variationName);
                                AudioClip clip = variation.GetClip(monoData.accent);

                                // Clamped to the bank's range before scheduling.
                                pitch = Mathf.Clamp(pitch, multiAccentBank.minPitch, multiAccentBank.maxPitch);

                                toneVoice.Take();
                                toneVoice.SchedulePlay(clip, settings.mixerGroup, dspTime, variation.loop, volume * monoData.volume, panning, pitch, settings.attack, settings.phase,
                                    settings.stereoSeparation, settings.balance, settings.stereoOffset, settings.unison, settings.decay);
                            }

                            // A soundbank of any other type leaves the acquired voice without a
                            // scheduled clip.
                            if (soundbank as BleepBank != null)
                            {
                                BleepBank bleepBank = (BleepBank)soundbank;
                                Bleep bleep = bleepBank.GetVariationByName(variationName);
                                int numberOfClipsPerBasePitch = bleep.GetNumberOfClipsPerBasePitch();
                                // Accent picks the clip. For example, accent 0.5 with 5 clips per
                                // base pitch gives round(0.5 * 4) = 2.
                                BleepInfo info = bleep.GetBleepInfo(pitch, false, Mathf.RoundToInt(monoData.accent * (numberOfClipsPerBasePitch - 1)));

                                pitch = Mathf.Clamp(pitch, bleepBank.minPitch, bleepBank.maxPitch);

                                toneVoice.Take();
                                toneVoice.SchedulePlay(info.clip, settings.mixerGroup, dspTime, bleep.loop, info.volume * volume * monoData.volume, panning, info.pitch, settings.attack, settings.phase,
                                    settings.stereoSeparation, settings.balance, settings.stereoOffset, settings.unison, settings.decay);
                            }
                        }
                    }
                }
            }

            // Example: duration 0.5 with stepDuration 0.25 releases at dspTime + 0.125. Exactly 1
            // skips this and holds the note.
            if (hasStarted[polyDataIndex] && monoData.duration != 1f)
            {
                double releaseTime = dspTime + (monoData.duration * stepDuration);

                if (toneVoices[polyDataIndex] != null)
                {
                    toneVoices[polyDataIndex].ReleaseAndDecay(releaseTime);
                    toneVoices[polyDataIndex] = null;
                }

                // Frees the slot so the next nonzero step can start a new note.
                hasStarted[polyDataIndex] = false;
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            for (int i = 0; i < toneVoices.Length; i++)
            {
                // Held notes are released at the current DSP time rather than at a scheduled
                // point.
                if (hasStarted[i])
                {
                    if (toneVoices[i] != null)
                        toneVoices[i].ReleaseAndDecay(AudioSettings.dspTime);

                    toneVoices[i] = null;
                    hasStarted[i] = false;
                }
            }
        }
    }
}
