/*
 * Shows the player's health as a single heart mesh. Two hearts show full, one empty, zero dead.
 * With no player, the heart shows dead during the death sequence and is hidden otherwise. Sparks
 * mark changes between real counts.
 */
namespace Uurnog
{
    using DravaVia;
    using UnityEngine;

    public class HeartsDisplay : MonoBehaviour
    {
        public MeshFilter heartMeshFilter;

        public ParticleSystem decrementSpark;
        public ParticleSystem incrementSpark;
        public ParticleSystem failedUseSpark;

        public Mesh fullHeart;
        public Mesh emptyHeart;
        public Mesh deadHeart;

        private ModeManager modeManager;
        private SingletonManager singletonManager;
        
        /// <summary>
        /// -2 never matches a real input, so the first Update after enabling always applies a mesh;
        /// -1 means hidden.
        /// </summary>
        private int lastnumberOfHearts = -2;
        private Player player;

        private void Awake()
        {
            modeManager = Octopus.GetManager<ModeManager>();
            singletonManager = Octopus.GetManager<SingletonManager>();
        }

        private void Update()
        {
            if (player == null) player = singletonManager.GetSingleton<Player>();
            
            // A missing player reads as 0 during the death sequence, otherwise as -1 to hide the
            // heart.
            if (player == null) UpdateHeartCount(modeManager.IsDeathSequencePlaying() ? 0 : -1);
            else UpdateHeartCount(player.numberOfHearts);
        }

        private void UpdateHeartCount(int numberOfHearts)
        {
            if (lastnumberOfHearts == numberOfHearts) return;
            
            // No spark when coming from or going to the hidden or initial state.
            if (lastnumberOfHearts >= 0 && numberOfHearts >= 0)
            {
                if (lastnumberOfHearts < numberOfHearts) incrementSpark.Play();
                if (lastnumberOfHearts > numberOfHearts) decrementSpark.Play();
            }
            
            // Counts other than 0, 1 or 2 keep the mesh already assigned.
            if (numberOfHearts == 2) heartMeshFilter.sharedMesh = fullHeart;
            else if (numberOfHearts == 1) heartMeshFilter.sharedMesh = emptyHeart;
            else if (numberOfHearts == 0) heartMeshFilter.sharedMesh = deadHeart;

            heartMeshFilter.gameObject.SetActive(numberOfHearts >= 0);
            lastnumberOfHearts = numberOfHearts;
        }

        private void OnDisable()
        {
            decrementSpark.Stop();
            incrementSpark.Stop();
            lastnumberOfHearts = -2;
        }

        public void TriggerFailedUseSpark() { failedUseSpark.Play(); }
    }
}
