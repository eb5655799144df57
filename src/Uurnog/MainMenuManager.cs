/*
 * Runs the main menu's backgrounds and layered music on the audio DSP clock. Start shows the
 * background that matches the victory mode and schedules the first loops of either the victory
 * track or the melody, rhythm and support layers. Each Update re-schedules every loop when its
 * next start falls inside the look-ahead window. It also fades the selected character's melody in,
 * sweeps a mixer lowpass by menu state, and fades all alternators as loading progresses. Once
 * volume reaches zero and the noise source has stopped, it resets the victory mode and destroys
 * its parent. StartNoise, SetNoiseProgress and StopNoise drive a separate noise source's pitch.
 */
using DravaVia;
using UnityEngine;
using UnityEngine.Audio;

namespace Uurnog
{
    public class MainMenuManager : OctopusManagerBase
    {
        /// <summary>
        /// Makes Start run its setup only once.
        /// </summary>
        private bool initialized = false;

        #region References
        [Header("References")]
        public MainMenu mainMenu;

        public GameObject regularBackground;
        public GameObject victoryBackground;
        public GameObject superVictoryBackground;
        public AudioMixer audioMixer;

        public HumanVariations humanVariations;

        private InitializationManager initializationManager;
        private AudioSourceAlternator[] allAlternators;
        #endregion

        #region Victory
        [Header("Victory")]
        public AudioSourceAlternator victoryMusic;

        public AudioSourceAlternator superVictoryMusic;

        /// <summary>
        /// Length of one victory loop in seconds, added to the last scheduled start to get the next
        /// one.
        /// </summary>
        public double victoryMusicSeconds;
        public double superVictoryMusicSeconds;
        /// <summary>
        /// DSP time at which the current victory loop was scheduled to start.
        /// </summary>
        private double lastVictoryScheduleTime = 0;
        #endregion

        #region Character Melody
        [Header("Character Melody")]
        public int characterMelodyLength = 16;

        /// <summary>
        /// Melody loop length in seconds, derived from beats and bpm in Start. For example, 16
        /// beats at 135 bpm gives 16 / 2.25 ≈ 7.11 s.
        /// </summary>
        private double characterMelodySeconds;
        public AudioSourceAlternator[] characterMelodies;
        private double lastMelodyScheduleTime = 0;
        public float characterFadeSpeed = 2;
        #endregion

        #region Rhythm
        [Header("Rhythm")]
        public int rhythmLength = 24;

        private double rhythmSeconds;
        public AudioSourceAlternator[] rhythmLayers;
        private double lastRhythmScheduleTime = 0;
        /// <summary>
        /// The support layer pair is re-rolled after this many support loops.
        /// </summary>
        public int shuffleInterval = 5;
        /// <summary>
        /// Counts support loops modulo shuffleInterval. When it wraps to 0, shuffleA and shuffleB
        /// are picked again. They can be equal, in which case only one support layer plays.
        /// </summary>
        private int shuffleIndex = 0;
        private int shuffleA = 0;
        private int shuffleB = 0;
        #endregion

        #region Support
        [Header("Support")]
        public int supportLength = 12;

        private double supportSeconds;
        public AudioSourceAlternator[] supportLayers;
        private double lastSupportScheduleTime = 0;
        #endregion

        #region Audio Settings
        [Header("Audio Settings")]
        public double bpm = 135;

        /// <summary>
        /// Maps loading progress to the minimum allowed volume. With the default, progress 0 keeps
        /// full volume and progress 1 allows silence.
        /// </summary>
        public AnimationCurve loadProgressToVolume = AnimationCurve.Linear(0, 1, 1, 0);
        /// <summary>
        /// Maximum volume drop per second. From 1 at the default 0.3, silence takes about 3.3 s.
        /// </summary>
        public float volumeDecayMaxSpeed = 0.3f;
        private float volumeMultiplier = 1;
        /// <summary>
        /// A loop is scheduled once DSP time is within this many seconds of its start time.
        /// </summary>
        public double maxScheduleAheadTime = 1;
        /// <summary>
        /// If less than this is left before the start, that loop is skipped rather than scheduled
        /// late. The timeline still advances.
        /// </summary>
        public double minScheduleAheadTime = 0.2;
        #endregion

        #region Noise
        [Header("Noise")]
        public AudioSource noiseAudioSource;

        public AnimationCurve noisePitchCurve;
        #endregion

        #region Lowpass
        [Header("Lowpass")]
        public float filterResonance = 1;

        /// <summary>
        /// Lowpass cutoffs in Hz for each menu state. loadingFrequency also serves as the log base
        /// for the smoothed value.
        /// </summary>
        public float fileSelectorFrequency = 220;
        public float filePanelFrequency = 440;
        public float loadingFrequency = 22000;
        public float lowpassSmoothTime = 0.4f;
        private float lowpassVelocity;
        /// <summary>
        /// The cutoff stored as a log in base loadingFrequency. For example, 220 Hz is about 0.54,
        /// 440 Hz about 0.61 and 22000 Hz exactly 1.
        /// </summary>
        private float lowpassCurrent;
        #endregion

        public override void OnAwake()
        {
        }

        private void Start()
        {
            // Start can run only once, because initialized is set at its end.
            if (initialized)
                return;

            initializationManager = Octopus.GetManager<InitializationManager>();
            InitializationManager.VictoryMode victoryMode = initializationManager.victoryMode;

            allAlternators = GetComponentsInChildren<AudioSourceAlternator>();

            // Exactly one background is active, matching the victory mode.
            regularBackground.SetActive(victoryMode == InitializationManager.VictoryMode.Off);
            victoryBackground.SetActive(victoryMode == InitializationManager.VictoryMode.On);
            superVictoryBackground.SetActive(victoryMode == InitializationManager.VictoryMode.Super);

            audioMixer.SetFloat("Lowpass Frequency", fileSelectorFrequency);
            audioMixer.SetFloat("Lowpass Resonance", filterResonance);
            // Starts the smoothed value at the file selector cutoff, in the same log form that
            // Update uses.
            lowpassCurrent = Mathf.Log(fileSelectorFrequency, loadingFrequency);

            // Converts beat counts to seconds: beats divided by beats per second. For example,
            // rhythm is 24 / 2.25 ≈ 10.67 s and support 12 / 2.25 ≈ 5.33 s.
            characterMelodySeconds = characterMelodyLength / (bpm / 60f);
            rhythmSeconds = rhythmLength / (bpm / 60f);
            supportSeconds = supportLength / (bpm / 60d);

            // Every first loop starts maxScheduleAheadTime after now, so all layers begin on the
            // same DSP sample.
            double t = AudioSettings.dspTime + maxScheduleAheadTime;

            // In victory modes only the victory or super victory track plays. The menu layers are
            // never started.
            if (victoryMode != InitializationManager.VictoryMode.Off)
            {
                AudioSourceAlternator victory =
                    initializationManager.victoryMode == InitializationManager.VictoryMode.On ? victoryMusic : superVictoryMusic;
                victory.PlayScheduled(t);
                lastVictoryScheduleTime = t;
            }

            if (victoryMode == InitializationManager.VictoryMode.Off)
            {
                for (int i = 0; i < characterMelodies.Length; i++)
                {
                    // Melodies start at secondary volume 0. Update then fades in only the one for
                    // the selected character.
                    characterMelodies[i].SetSecondaryMultiplier(0);
                    characterMelodies[i].PlayScheduled(t);
                }

                for (int i = 0; i < rhythmLayers.Length; i++)
                    rhythmLayers[i].PlayScheduled(t);

                // Picks up to two support layers. If both indices are equal, the layer is
                // scheduled only once.
                shuffleA = Random.Range(0, supportLayers.Length);
                shuffleB = Random.Range(0, supportLayers.Length);

                supportLayers[shuffleA].PlayScheduled(t);
                if (shuffleA != shuffleB)
                    supportLayers[shuffleB].PlayScheduled(t);

                // All three menu timelines share the same start. Update advances each by its own
                // loop length from here.
                lastSupportScheduleTime = lastRhythmScheduleTime = lastMelodyScheduleTime = t;
            }

            initialized = true;
        }

        private void Update()
        {
            // Scheduling and filtering only run while a menu reference exists. The volume fade
            // below runs either way.
            if (mainMenu != null)
            {
                // Victory
                if (initializationManager.victoryMode != InitializationManager.VictoryMode.Off)
                {
                    double seconds = initializationManager.victoryMode == InitializationManager.VictoryMode.On
                        ? victoryMusicSeconds
                        : superVictoryMusicSeconds;
                    double musicScheduleTime = lastVictoryScheduleTime +
                                               seconds;

                    // Enters once the next loop's start is within the look-ahead window.
                    // lastVictoryScheduleTime then advances, so each loop boundary is handled
                    // once.
                    if (AudioSettings.dspTime >= musicScheduleTime - maxScheduleAheadTime)
                    {
                        // Schedules only if at least minScheduleAheadTime remains. After a long
                        // frame the loop is dropped, but the timeline stays on the beat grid.
                        if (AudioSettings.dspTime <= musicScheduleTime - minScheduleAheadTime)
                        {
                            AudioSourceAlternator victory =
                                initializationManager.victoryMode == InitializationManager.VictoryMode.On ? victoryMusic : superVictoryMusic;
                            victory.PlayScheduled(musicScheduleTime);
                        }

                        lastVictoryScheduleTime = musicScheduleTime;
                    }
                }

                if (initializationManager.victoryMode == InitializationManager.VictoryMode.Off)
                {
                    float targetLowpass;

                    if (mainMenu.IsLoading())
                        targetLowpass = loadingFrequency;
                    else if (mainMenu.GetState() == MainMenu.StateEnum.SelectFile)
                        targetLowpass = fileSelectorFrequency;
                    else if (mainMenu.GetState() == MainMenu.StateEnum.FilePanel)
                        targetLowpass = filePanelFrequency;
                    else
                        throw new System.NotImplementedException("This state doesn't exist!");

                    // Moves the target into the same log space as lowpassCurrent. Smoothing then
                    // changes the cutoff by ratio, not by linear Hz, and Pow below converts it
                    // back to Hz.
                    targetLowpass = Mathf.Log(targetLowpass, loadingFrequency);

                    lowpassCurrent = Mathf.SmoothDamp(lowpassCurrent, targetLowpass, ref lowpassVelocity,
                        lowpassSmoothTime);
                    audioMixer.SetFloat("Lowpass Frequency", Mathf.Pow(loadingFrequency, lowpassCurrent));

                    int characterIndex = mainMenu.GetCharacterIndex();
                    // Turns the menu's character index into a position in selectableCharacters. If
                    // the character is not listed, the result is -1 and every melody fades out.
                    characterIndex = System.Array.IndexOf(humanVariations.selectableCharacters, characterIndex);

                    for (int i = 0; i < characterMelodies.Length; i++)
                    {
                        AudioSourceAlternator melody = characterMelodies[i];

                        // The selected melody rises and the others fall at characterFadeSpeed per
                        // second, each clamped to 0–1. At speed 2 a full crossfade takes 0.5 s.
                        if (i == characterIndex)
                        {
                            melody.SetSecondaryMultiplier(Mathf.Min(
                                melody.GetSecondaryMultiplier() + Time.deltaTime * characterFadeSpeed, 1));
                        }
                        else
                        {
                            melody.SetSecondaryMultiplier(Mathf.Max(
                                melody.GetSecondaryMultiplier() - Time.deltaTime * characterFadeSpeed, 0));
                        }
                    }

                    double melodyScheduleTime = lastMelodyScheduleTime + characterMelodySeconds;

                    // Same window logic as the victory track. All melody layers are re-scheduled
                    // together, so they stay in sync, and only their secondary multipliers differ.
                    if (AudioSettings.dspTime > melodyScheduleTime - maxScheduleAheadTime)
                    {
                        if (AudioSettings.dspTime <= melodyScheduleTime - minScheduleAheadTime)
                        {
                            for (int i = 0; i < characterMelodies.Length; i++)
                                characterMelodies[i].PlayScheduled(melodyScheduleTime);
                        }

                        lastMelodyScheduleTime = melodyScheduleTime;
                    }

                    // While loading, rhythm and support are not re-scheduled, so they stop after
                    // their current loop. Melodies keep looping.
                    if (!mainMenu.IsLoading())
                    {
                        // Rhythm
                        double rhythmScheduleTime = lastRhythmScheduleTime + rhythmSeconds;
                        if (AudioSettings.dspTime > rhythmScheduleTime - maxScheduleAheadTime)
                        {
                            if (AudioSettings.dspTime <= rhythmScheduleTime - minScheduleAheadTime)
                            {
                                // Two random indices, possibly equal. Each rhythm layer is
                                // scheduled with a flag that is true only for those indices.
                                int a = Random.Range(0, rhythmLayers.Length);
                                int b = Random.Range(0, rhythmLayers.Length);
                                for (int i = 0; i < rhythmLayers.Length; i++)
                                    rhythmLayers[i].PlayScheduled(rhythmScheduleTime, i == a || i == b);
                            }

                            lastRhythmScheduleTime = rhythmScheduleTime;
                        }

                        // Support
                        double supportScheduleTime = lastSupportScheduleTime + supportSeconds;

                        if (AudioSettings.dspTime > supportScheduleTime - maxScheduleAheadTime)
                        {
                            if (AudioSettings.dspTime <= supportScheduleTime - minScheduleAheadTime)
                            {
                                supportLayers[shuffleA].PlayScheduled(supportScheduleTime);
                                if (shuffleA != shuffleB)
                                    supportLayers[shuffleB].PlayScheduled(supportScheduleTime);
                            }

                            // The pair re-roll happens even when the loop itself was skipped for
                            // being too late. It counts loop boundaries, not loops played.
                            shuffleIndex++;
                            shuffleIndex %= shuffleInterval;
                            if (shuffleIndex == 0)
                            {
                                shuffleA = Random.Range(0, supportLayers.Length);
                                shuffleB = Random.Range(0, supportLayers.Length);
                            }

                            lastSupportScheduleTime = supportScheduleTime;
                        }
                    }
                }
            }

            // Volume falls at up to volumeDecayMaxSpeed per second.
            volumeMultiplier = Mathf.Max(volumeMultiplier - Time.deltaTime * volumeDecayMaxSpeed, 0);

            // Volume never drops below the curve's value at the current loading progress, so the
            // fade follows loading rather than only time.
            if (mainMenu != null)
                volumeMultiplier = Mathf.Max(volumeMultiplier,
                    loadProgressToVolume.Evaluate(mainMenu.GetLoadingProgress()));

            for (int i = 0; i < allAlternators.Length; i++)
            {
                allAlternators[i].SetMultiplier(volumeMultiplier);
            }

            // Teardown happens only once all music is silent and the noise source has finished.
            // The victory mode is reset so the next menu starts normally.
            if (volumeMultiplier == 0 && noiseAudioSource.isPlaying == false)
            {
                initializationManager.victoryMode = InitializationManager.VictoryMode.Off;
                Destroy(transform.parent.gameObject);
            }
        }

        public void StartNoise()
        {
            noiseAudioSource.pitch = noisePitchCurve.Evaluate(0);
            noiseAudioSource.Play();
        }

        /// <summary>
        /// The integer is passed straight to the curve as its time. The curve's keys must therefore
        /// span the range of values callers pass.
        /// </summary>
        public void SetNoiseProgress(int percentage)
        {
            noiseAudioSource.pitch = noisePitchCurve.Evaluate(percentage);
        }

        public void StopNoise()
        {
            noiseAudioSource.Stop();
        }
    }
}
