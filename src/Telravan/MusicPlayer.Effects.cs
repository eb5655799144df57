/*
 * Effect handlers that, at each music step, evaluate a settings machine's parameters for that step
 * and write the results into named AudioMixer parameters. MusicPlayer calls Step with the machine
 * chosen by its EffectHandlerSettings, and each handler casts that machine to its own settings
 * type, so pairing a handler with the wrong machine throws InvalidCastException. The lowpass
 * handler also glides its frequency smoothly across frames in log space, and the reverb handler
 * converts several linear levels with LinearToMb before writing them.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Telravan
{
    public abstract class EffectHandlerBase : MonoBehaviour
    {
        public AudioMixer audioMixer;

        /// <summary>
        /// Called once per sequencer step, with the step index at which the machine's parameters
        /// are evaluated.
        /// </summary>
        public abstract void Step(int step, MachineBase machineBase);
    }

    public class ChorusEffectHandler : EffectHandlerBase
    {
        public override void Step(int step, MachineBase machine)
        {
            ChorusSettingsMachine chorusMachine = (ChorusSettingsMachine)machine;
            audioMixer.SetFloat("Chorus Dry Level", chorusMachine.dryLevel.Evaluate(step));
            audioMixer.SetFloat("Chorus Tap 1 Wet", chorusMachine.wetTap1.Evaluate(step));
            audioMixer.SetFloat("Chorus Tap 2 Wet", chorusMachine.wetTap2.Evaluate(step));
            audioMixer.SetFloat("Chorus Tap 3 Wet", chorusMachine.wetTap3.Evaluate(step));
            audioMixer.SetFloat("Chorus Delay", chorusMachine.delay.Evaluate(step));
            audioMixer.SetFloat("Chorus Rate", chorusMachine.rate.Evaluate(step));
            audioMixer.SetFloat("Chorus Depth", chorusMachine.depth.Evaluate(step));
        }
    }

    public class DistortionEffectHandler : EffectHandlerBase
    {
        public override void Step(int step, MachineBase machine)
        {
            DistortionSettingsMachine distortionMachine = (DistortionSettingsMachine)machine;
            audioMixer.SetFloat("Distortion Level", distortionMachine.level.Evaluate(step));
            audioMixer.SetFloat("Distortion Output", distortionMachine.output.Evaluate(step));
        }
    }

    public class EchoEffectHandler : EffectHandlerBase
    {
        public override void Step(int step, MachineBase machine)
        {
            EchoSettingsMachine echoMachine = (EchoSettingsMachine)machine;
            audioMixer.SetFloat("Echo Delay", echoMachine.delay.Evaluate(step));
            audioMixer.SetFloat("Echo Decay", echoMachine.decay.Evaluate(step));
            audioMixer.SetFloat("Echo Dry Level", echoMachine.dryLevel.Evaluate(step));
            audioMixer.SetFloat("Echo Wet Level", echoMachine.wetLevel.Evaluate(step));
        }
    }

    public class LowpassEffectHandler : EffectHandlerBase
    {
        /// <summary>
        /// Frequencies in Hz; maxFrequency is also the base of the logarithm used for smoothing.
        /// </summary>
        public const float defaultFrequency = 11000f;
        public const float minFrequency = 10f;
        public const float maxFrequency = 22000f;

        /// <summary>
        /// target and current are exponents of maxFrequency, not Hz: 11000 Hz gives log₂₂₀₀₀(11000)
        /// ≈ 0.93, 22000 Hz gives 1 and 10 Hz gives about 0.23.
        /// </summary>
        private float target;
        private float current;
        private float smoothTime;
        private float smoothVelocity;

        private void Awake()
        {
            // Starting both values at the default means there is no glide when the handler first
            // updates.
            current = target = Mathf.Log(defaultFrequency, maxFrequency);
        }

        public override void Step(int step, MachineBase machine)
        {
            LowpassSettingsMachine lowpassMachine = (LowpassSettingsMachine)machine;
            // Step only sets the goal and glide time; the frequency reaches the mixer through
            // Update.
            target = Mathf.Log(lowpassMachine.frequency.Evaluate(step), maxFrequency);
            smoothTime = lowpassMachine.smoothTime.Evaluate(step);
            audioMixer.SetFloat("Lowpass Resonance", lowpassMachine.resonance.Evaluate(step));
        }

        private void Update()
        {
            // Smoothing runs every frame on the exponent rather than on Hz; Mathf.SmoothDamp
            // raises a smoothTime of 0 to a tiny minimum, which makes the change near-instant.
            current = Mathf.SmoothDamp(current, target, ref smoothVelocity, smoothTime);
            // Converts back to Hz, e.g. a current of 1 gives 22000.
            audioMixer.SetFloat("Lowpass Frequency", Mathf.Pow(maxFrequency, current));
        }
    }

    public class ReverbEffectHandler : EffectHandlerBase
    {
        public override void Step(int step, MachineBase machine)
        {
            ReverbSettingsMachine reverbMachine = (ReverbSettingsMachine)machine;
            audioMixer.SetFloat("Reverb Dry Level", LinearToMb(reverbMachine.dryLevel.Evaluate(step)));
            audioMixer.SetFloat("Reverb Room", LinearToMb(reverbMachine.room.Evaluate(step)));
            audioMixer.SetFloat("Reverb Room HF", LinearToMb(reverbMachine.roomHF.Evaluate(step)));
            audioMixer.SetFloat("Reverb Decay Time", reverbMachine.decayTime.Evaluate(step));
            audioMixer.SetFloat("Reverb Ratio HF", reverbMachine.decayRatioHF.Evaluate(step));
            audioMixer.SetFloat("Reverb Reflections", LinearToMb(reverbMachine.reflections.Evaluate(step)));
            audioMixer.SetFloat("Reverb Reflect Delay", reverbMachine.reflectDelay.Evaluate(step));
            audioMixer.SetFloat("Reverb Reverb", LinearToMb(reverbMachine.reverb.Evaluate(step)));
            audioMixer.SetFloat("Reverb Delay", reverbMachine.reverbDelay.Evaluate(step));
            audioMixer.SetFloat("Reverb Diffusion", reverbMachine.diffusion.Evaluate(step));
            audioMixer.SetFloat("Reverb Density", reverbMachine.density.Evaluate(step));
            audioMixer.SetFloat("Reverb Reference HF", reverbMachine.referenceHF.Evaluate(step));
            audioMixer.SetFloat("Reverb Room LF", LinearToMb(reverbMachine.roomLF.Evaluate(step)));
            audioMixer.SetFloat("Reverb Reference LF", reverbMachine.referenceLF.Evaluate(step));
        }

        /// <summary>
        /// Scales the natural log by 1000: 1 maps to 0 and 0.5 maps to about -693.
        /// </summary>
        private float LinearToMb(float value)
        {
            value = 1000 * Mathf.Log(value);
            // A value of 0 yields negative infinity, which is replaced with the most negative
            // finite float before it reaches the mixer.
            if(value==float.NegativeInfinity)
            {
                value = float.MinValue;
            }
            return value;
        }
    }
}
