/*
 * Shows the StackRelayManager's length as text, playing an increment or decrement spark each time
 * it changes.
 */
namespace Uurnog
{
    using DravaVia;
    using UnityEngine;
    using UnityEngine.UI;

    public class StackDisplay : MonoBehaviour
    {
        private StackRelayManager stackRelayManager;
        
        public Text displayText;
        
        public ParticleSystem decrementSpark;
        public ParticleSystem incrementSpark;
        public ParticleSystem failedUseSpark;
        
        private int lastStackSize;

        private void Awake()
        {
            stackRelayManager = Octopus.GetManager<StackRelayManager>();
        }

        /// <summary>
        /// Syncs the count silently on enable, so reappearing never sparks for changes made while
        /// disabled.
        /// </summary>
        private void OnEnable()
        {
            var stackSize = stackRelayManager.GetLength();
            displayText.text = stackSize.ToString();
            lastStackSize = stackSize;
        }

        private void Update()
        {
            var stackSize = stackRelayManager.GetLength();

            // Any change sparks just once per frame, however large the jump is.
            if (lastStackSize == stackSize) return;
            
            if (lastStackSize < stackSize) incrementSpark.Play();
            else decrementSpark.Play();
            
            displayText.text = stackSize.ToString();
            lastStackSize = stackSize;
        }

        private void OnDisable()
        {
            decrementSpark.Stop();
            incrementSpark.Stop();
        }

        public void TriggerFailedUseSpark() { failedUseSpark.Play(); }
    }
}
