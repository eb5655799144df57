/*
 * Shows the player's coin count on a UI Text with particle feedback. While a player exists, the
 * display follows player.numberOfCoins, choosing a spark for rises and drops. When the player
 * disappears, the shown count rolls down to zero after rollDelay, in steps timed and sized by
 * curves keyed on the current shown count, with shaking and pitched bleeps.
 */
namespace Uurnog
{
    using DravaVia;
    using UnityEngine;
    using UnityEngine.UI;

    public class CoinDisplay : MonoBehaviour
    {
        private BleepManager bleepManager;
        private SingletonManager singletonManager;

        public RectTransform shakeRoot;
        public Text displayText;

        public ParticleSystem decrementSpark;
        public ParticleSystem fastDecrementSpark;

        public ParticleSystem incrementSpark;
        public ParticleSystem fastIncrementSpark;
        private float fastIncrementCountdown;
        public float fastIncrementSparkMaxInterval = 0.3f;

        public ParticleSystem failedUseSpark;

        /// <summary>
        /// All roll curves take the currently shown coin count as input; with the defaults, a step
        /// removes about 1 coin at 1 and 5 at 99, and the wait between steps falls from 0.4 s to
        /// 0.01 s.
        /// </summary>
        public AnimationCurve rollInterval = AnimationCurve.Linear(1, 0.4f, 99, 0.01f);
        public AnimationCurve rollCount = AnimationCurve.Linear(1, 1, 99, 5);
        public AnimationCurve rollPitch = AnimationCurve.Linear(0, 0, 99, 12);
        public AnimationCurve rollShakeAmount = AnimationCurve.Linear(1, 4, 99, 10);
        public AnimationCurve rollShakeMaxAngle = AnimationCurve.Linear(1, 5, 99, 20);
        public float rollDelay = 0.7f;
        public Bleep rollBleep;
        
        private Player player;
        private float rollCountdown;
        private int shownCoins;
        private int lastShownCoins = -1;
        private bool lastPlayerStatus;
        /// <summary>
        /// Makes the first step of a roll-down use decrementSpark; later steps use
        /// fastDecrementSpark.
        /// </summary>
        private bool firstCoinDecrement;

        private bool shakeFlipFlop;
        
        private void Awake()
        {
            bleepManager = Octopus.GetManager<BleepManager>();
            singletonManager = Octopus.GetManager<SingletonManager>();
        }

        private void Update()
        {
            // The player is cached and only looked up again once the cached reference reads as
            // null.
            if (player == null) player = singletonManager.GetSingleton<Player>();
            
            if (player == null) // On null, player must have died, so start rolling down
            {
                // On the frame the player vanishes, only the countdown is armed; counting down
                // starts on later frames.
                if (lastPlayerStatus)
                {
                    rollCountdown = rollDelay;
                    firstCoinDecrement = true;
                }
                else if (shownCoins != 0)
                {
                    var isFirstRollDown = false;
                    
                    // Catches up on every step whose time has passed, so a long frame can remove
                    // several steps at once.
                    while (rollCountdown <= 0)
                    {
                        // Example with default curves: at 99 coins, rollCount gives 5, so the
                        // count becomes 94 and the next wait is about 0.03 s.
                        shownCoins = Mathf.Max(shownCoins - Mathf.RoundToInt(rollCount.Evaluate(shownCoins)), 0);
                        
                        if (shownCoins > 0)
                        {
                            shakeRoot.anchoredPosition = Random.insideUnitCircle * rollShakeAmount.Evaluate(shownCoins);
                            shakeRoot.localEulerAngles = new Vector3(0, 0, Random.value * rollShakeMaxAngle.Evaluate(shownCoins) * (shakeFlipFlop ? -1 : 1));
                            shakeFlipFlop = !shakeFlipFlop;
                        }
                        else
                        {
                            shakeRoot.anchoredPosition = Vector2.zero;
                            shakeRoot.localRotation = Quaternion.identity;
                        }
                        
                        rollCountdown += rollInterval.Evaluate(shownCoins);
                        
                        // Spark and bleep play only for the first step taken in a frame, so
                        // catch-up steps stay silent.
                        if (!isFirstRollDown)
                        {
                            (firstCoinDecrement ? decrementSpark : fastDecrementSpark).Play();
                            bleepManager.AllocateAndPlay(rollBleep, Camera.main.transform, rollPitch.Evaluate(shownCoins));
                        }
                        
                        isFirstRollDown = true;
                        firstCoinDecrement = false;
                    }
                    
                    rollCountdown -= Time.deltaTime;
                }
            }
            else
            {
                if (lastPlayerStatus == false) // A player has just appeared, so take over its coin count
                {
                    shownCoins = player.numberOfCoins;
                    shakeRoot.anchoredPosition = Vector2.zero;
                    shakeRoot.localRotation = Quaternion.identity;
                }
                else
                {
                    // Counts down to 0; a rise that arrives before it reaches 0 uses
                    // fastIncrementSpark and restarts the window.
                    fastIncrementCountdown = Mathf.Max(fastIncrementCountdown - Time.deltaTime, 0);
                
                    if (player.numberOfCoins != shownCoins)
                    {
                        if (shownCoins < player.numberOfCoins)
                        {
                            (fastIncrementCountdown == 0 ? incrementSpark : fastIncrementSpark).Play();
                            fastIncrementCountdown = fastIncrementSparkMaxInterval;
                        }
                        else if (shownCoins > player.numberOfCoins)
                        {
                            decrementSpark.Play();
                        }
                    }
                }

            // The display always snaps to the real count while a player exists; the sparks above
            // only mark the change.
            shownCoins = player.numberOfCoins;
            }
            
            lastPlayerStatus = player != null;
            
            // The text is rewritten only when the shown number changes.
            if (lastShownCoins != shownCoins)
            {
                displayText.text = shownCoins.ToString();
                lastShownCoins = shownCoins;
            }
        }

        /// <summary>
        /// Resets to a blank state of 0 with no player seen, so re-enabling takes over the player's
        /// count without sparks.
        /// </summary>
        private void OnDisable()
        {
            decrementSpark.Stop();
            incrementSpark.Stop();
            failedUseSpark.Stop();
            lastPlayerStatus = false;
            shownCoins = 0;
            shakeRoot.anchoredPosition = Vector2.zero;
            shakeRoot.localRotation = Quaternion.identity;
            displayText.text = shownCoins.ToString();
            lastShownCoins = shownCoins;
        }

        public void TriggerFailedUseSpark() { failedUseSpark.Play(); }

        public int GetShownCoinCount()
        {
            return shownCoins;
        }
    }
}
