/*
 * Shows or hides the mesh as Game.transitionT passes a threshold set by distance from the board
 * centre, so the board appears from the middle outward and disappears in reverse.
 */
using System;
using UnityEngine;

namespace DungeonDangerously {
    public class Thing : MonoBehaviour {
        private Game game;
        private MeshRenderer meshRenderer;
        public float maxCenterDistance = 28f;
        public float noiseAmount = .1f;
        private float showThreshold;
        private bool lastVisibleStatus;

        /// <summary>
        /// Must run before the first Update, which reads game and meshRenderer.
        /// </summary>
        public void Initialize (Game game) {
            this.game = game;
            meshRenderer = GetComponent<MeshRenderer>();
        }
            
        private void Start () {
            // E.g. a local distance of 14 gives 0.5 plus or minus 0.1. The clamp lets every object
            // appear before transitionT reaches 1 and vanish before it reaches 0.
            showThreshold = Mathf.Clamp(transform.localPosition.magnitude / 
                maxCenterDistance + UnityEngine.Random.Range(-noiseAmount, 
                noiseAmount), 0.01f, 0.99f);
        }

        /// <summary>
        /// Renderer state changes only when the threshold is crossed, which lastVisibleStatus
        /// tracks.
        /// </summary>
        private void Update () {
            if (!lastVisibleStatus && game.transitionT >= showThreshold) {
                meshRenderer.enabled = true;
                lastVisibleStatus = true;
            }
            if (lastVisibleStatus && game.transitionT < showThreshold) {
                meshRenderer.enabled = false;
                lastVisibleStatus = false;
            }
        }
    }
}
