/*
 * Plays one-shot bleeps on a fixed pool of BleepVoice objects and, with each play, may trigger
 * rumble, screen shake and a per-bleep compressor. AllocateAndPlay damps the bleep by its current
 * cooldown through cooldownToCompression, then adds to that cooldown. Update drains each cooldown
 * and drops it at zero. compressorCooldowns and compressorBleeps hold the same bleeps and must
 * change together.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    public class BleepManager : VoiceManagerBase
    {
        [Header("Compressor")]
        public AnimationCurve cooldownToCompression = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 0.3f);
        /// <summary>
        /// Cooldown units drained per second in Update; at 4, a cooldown of 0.6 clears in 0.15
        /// seconds.
        /// </summary>
        public float compressorCooldownSpeed = 4f;
        public float defaultAddedCooldown = 0.6f;
        private Dictionary<Bleep, float> compressorCooldowns = new Dictionary<Bleep, float>();
        private List<Bleep> compressorBleeps = new List<Bleep>();
        private BleepVoice[] bleepVoices;
        private float cooldownMaxTime;
        private MainCameraController mainCameraController;
        private CameraVolumeRolloff cameraVolumeRolloff;
        private HumanInputManagerBase humanInputManager;
        private DoggyInputManagerBase doggyInputManager;

        protected override void Initialize()
        {
            // The template must be a BleepVoice, or this cast throws.
            bleepVoices = voices.Select(v => (BleepVoice)v).ToArray();
            if(Camera.main != null)
            {
                mainCameraController = Camera.main.GetComponent<MainCameraController>();
                if(template.evaluateRolloff)
                {
                    cameraVolumeRolloff = Camera.main.GetComponent<CameraVolumeRolloff>();
                }
            }
            // Cooldowns are capped at the time of the curve's last key, which is 1 for the default
            // curve; the curve needs at least one key.
            cooldownMaxTime = cooldownToCompression.keys[cooldownToCompression.keys.Length - 1].time;
            
            if(DravaVia.Octopus.HasManager<HumanInputManagerBase>())
            {
                humanInputManager = DravaVia.Octopus.GetManager<HumanInputManagerBase>();
            }
            // The doggy manager is fetched only when registered, so it can be null even
            // when rumble goes ahead.
            if(DravaVia.Octopus.HasManager<DoggyInputManagerBase>())
            {
                doggyInputManager = DravaVia.Octopus.GetManager<DoggyInputManagerBase>();
            }
        }

        /// <summary>
        /// Picks a random clip index among the bleep's clips per base pitch; the integer
        /// Random.Range excludes its upper bound.
        /// </summary>
        public void AllocateAndPlay(Bleep bleep, Transform target, float pitch = 1, double dspTime = -1)
        {
            AllocateAndPlay(bleep, Random.Range(0, bleep.GetNumberOfClipsPerBasePitch()), target, pitch, dspTime);
        }
        /// <summary>
        /// Only the first free voice is used; when all are busy the bleep is dropped and no rumble,
        /// shake or compressor change happens. A dspTime of -1 plays immediately.
        /// </summary>
        public void AllocateAndPlay(Bleep bleep, int bleepIndex, Transform target, float pitch = 1, double dspTime = -1)
        {
            for(int i = 0; i < numberOfVoices; i++)
            {
                if(bleepVoices[i].IsFree())
                {
                    float volumeMultiplier = 1.0f;
                    if(bleep.compress && compressorBleeps.Contains(bleep))
                    {
                        // Only bleeps with a live cooldown are damped; with the default curve, a
                        // cooldown of 0.6 gives 1 - 0.7 × 0.6 = 0.58.
                        volumeMultiplier *= cooldownToCompression.Evaluate(compressorCooldowns[bleep]);
                    }
                    bleepVoices[i].AllocateAndPlay(target, bleep, bleepIndex, volumeMultiplier, pitch, dspTime);
                    if(bleep.rumble && humanInputManager != null)
                    {
                        // Without a target or rolloff component the strength stays at 1, so rumble
                        // fires whenever the threshold is at most 1.
                        bool hasTarget = target != null && cameraVolumeRolloff != null;
                        float humanRumbleStrength = hasTarget 
                            ? cameraVolumeRolloff.Evaluate(target.transform.position, bleep.rumbleStrength, bleep.rumbleUseCenterRolloff, true, false) 
                            : 1;
                        // Human and doggy strengths are evaluated separately with the last two
                        // flags swapped, and each must reach the threshold on its own.
                        if(humanRumbleStrength >= bleep.rumbleThreshold)
                        {
                            humanInputManager.Rumble(humanRumbleStrength * bleep.rumbleAmount, bleep.rumbleTime);
                        }
                        
                        float doggyRumbleStrength = hasTarget 
                            ? cameraVolumeRolloff.Evaluate(target.transform.position, bleep.rumbleStrength, bleep.rumbleUseCenterRolloff, false, true) 
                            : 1;
                        if(doggyRumbleStrength >= bleep.rumbleThreshold && doggyInputManager != null)
                        {
                            // doggyInputManager may be null when no doggy manager is registered.
                            doggyInputManager.Rumble(doggyRumbleStrength * bleep.rumbleAmount, bleep.rumbleTime);
                        }
                    }
                    if(bleep.screenShake)
                    {
                        // With no main camera controller, hasTarget is false and strength 1, and
                        // no shake is applied.
                        bool hasTarget = target != null && mainCameraController != null && cameraVolumeRolloff != null;
                        float screenShakeStrength = hasTarget 
                            ? cameraVolumeRolloff.Evaluate(target.transform.position, bleep.screenShakeStrength, bleep.screenShakeUseCenterRolloff) 
                            : 1;
                        if(screenShakeStrength >= bleep.screenShakeThreshold && mainCameraController != null)
                        {
                            mainCameraController.ScreenShake(screenShakeStrength * bleep.screenShakeAmount, bleep.screenShakeTime);
                        }
                    }
                    if(bleep.compress)
                    {
                        float addedCooldown = defaultAddedCooldown;
                        if(target != null && cameraVolumeRolloff != null)
                        {
                            addedCooldown = cameraVolumeRolloff.Evaluate(target.position, bleep.strength);
                        }
                        // The first play since a cooldown expired starts it fresh, and repeats add
                        // to it up to the cap: 0.6 plus another 0.6 gives min(1.2, 1) = 1, so a
                        // third quick play is at 0.3 volume.
                        if(!compressorCooldowns.ContainsKey(bleep))
                        {
                            compressorBleeps.Add(bleep);
                            compressorCooldowns.Add(bleep, addedCooldown);
                        }
                        else
                        {
                            compressorCooldowns[bleep] = Mathf.Min(compressorCooldowns[bleep] + addedCooldown, cooldownMaxTime);
                        }
                    }
                    break;
                }
            }
        }
        void Update()
        {
            for(int i = 0; i < compressorBleeps.Count; i++)
            {
                var key = compressorBleeps[i];
                // Time.deltaTime is scaled by Time.timeScale, so cooldowns stop draining while the
                // game is paused at a scale of 0.
                compressorCooldowns[key] -= Time.deltaTime * compressorCooldownSpeed;
                if(compressorCooldowns[key] <= 0)
                {
                    compressorCooldowns.Remove(key);
                    compressorBleeps.RemoveAt(i);
                    // Steps back after RemoveAt so the element shifted into slot i is not skipped.
                    i--;
                }
            }
        }
    }
}
