/*
 * Gives a rolloff factor for a world position from where it lands on screen, taking the larger of
 * an edge-based part and a part based on nearness to the player or the leashed doggy. Update must
 * run each frame before Evaluate: it converts each strength's margins from screen fractions to
 * pixels and caches the player.
 */
using UnityEngine;

namespace Uurnog
{
    public class CameraVolumeRolloff : MonoBehaviour
    {
        /// <summary>
        /// Values index centerRolloffs in the order Awake builds it, so Minimal reads
        /// minimalCenterRolloff and Strong reads strongCenterRolloff; both orders must stay in
        /// step.
        /// </summary>
        public enum Strength
        {
            Minimal, Weak, Medium, Strong
        }

        private new Camera camera;
        private Player player;
        private SingletonManager singletonManager;

        [Header("Center Rolloff")]
        public CenterRolloff minimalCenterRolloff;
        public CenterRolloff weakCenterRolloff;
        public CenterRolloff mediumCenterRolloff;
        public CenterRolloff strongCenterRolloff;
        private CenterRolloff[] centerRolloffs;

        [Header("Player Rolloff")]
        public float playerRolloffMultiplier = 1f;
        public float playerRolloffDistance = 0.3f;
        public AnimationCurve playerRolloffShape = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        /// <summary>
        /// Kept across frames so the player part still has a position while the player singleton is
        /// missing.
        /// </summary>
        private Vector2 lastKnownPlayerPosition;

        [System.Serializable]
        public class CenterRolloff
        {
            [System.NonSerialized]
            public float rolloffPixelDistance;
            [System.NonSerialized]
            public float rolloffPixelPadding;
            public float rolloffMultiplier = 1f;
            public float rolloffDistance = 0.5f;
            public float rolloffPadding = 0.3f;
            public AnimationCurve rolloffShape = AnimationCurve.Linear(0, 0, 1, 1);
            /// <summary>
            /// Scratch array for the four edge factors, overwritten by every Evaluate call.
            /// </summary>
            [System.NonSerialized]
            public float[] ts = new float[4];

            public void UpdateRolloffMargins(Camera camera)
            {
                // Both margins scale with pixelHeight, also for the left and right edges, so each
                // edge gets the same pixel margins.
                rolloffPixelPadding = camera.pixelHeight * this.rolloffPadding;
                rolloffPixelDistance = camera.pixelHeight * this.rolloffDistance;
            }

            public float Evaluate(Camera camera, Vector2 position)
            {
                // Each factor is 0 at or beyond the outer line and 1 at or inside the padding.
                // With pixelHeight 1000, distance 0.5 and padding 0.3, the bottom range runs from
                // -200 to 300 px, so y = 50 gives 0.5. The top and right ranges are mirrored from
                // pixelHeight and pixelWidth.
                ts[0] = Mathf.InverseLerp(rolloffPixelPadding - rolloffPixelDistance, rolloffPixelPadding, position.y);
                ts[1] = Mathf.InverseLerp(camera.pixelHeight - (rolloffPixelPadding - rolloffPixelDistance), camera.pixelHeight - rolloffPixelPadding, position.y);
                ts[2] = Mathf.InverseLerp(rolloffPixelPadding - rolloffPixelDistance, rolloffPixelPadding, position.x);
                ts[3] = Mathf.InverseLerp(camera.pixelWidth - (rolloffPixelPadding - rolloffPixelDistance), camera.pixelWidth - rolloffPixelPadding, position.x);

                // The minimum lets the nearest edge decide, so a point near a corner follows
                // whichever edge it is closer to.
                return rolloffShape.Evaluate(Mathf.Min(ts)) * rolloffMultiplier;
            }
        }

        void Awake()
        {
            camera = GetComponent<Camera>();
            singletonManager = DravaVia.Octopus.GetManager<SingletonManager>();

            centerRolloffs = new CenterRolloff[]{
                this.minimalCenterRolloff,
                this.weakCenterRolloff,
                this.mediumCenterRolloff,
                this.strongCenterRolloff
            };
        }

        void Update()
        {
            for(int i = 0; i < centerRolloffs.Length; i++)
            {
                centerRolloffs[i].UpdateRolloffMargins(camera);
            }

            player = singletonManager.GetSingleton<Player>(true);

            if(player != null)
            {
                lastKnownPlayerPosition = player.transform.position;
            }
        }

        /// <summary>
        /// position in world position.
        /// </summary>
        public float Evaluate(Vector2 position, Strength strength, bool useCenterRolloff = true, bool usePlayerRolloff = true, bool useDoggyRolloff = true)
        {
            // The world point becomes a pixel position with depth dropped, so both parts are
            // compared in screen space.
            position = camera.WorldToScreenPoint(position);

            float rolloffValue = 0f;

            if(useCenterRolloff)
            {
                CenterRolloff centerRolloff = centerRolloffs[(int)strength];
                rolloffValue = centerRolloff.Evaluate(camera, position);
            }

            float playerRolloffvalue = 0;

            if(usePlayerRolloff)
            {
                playerRolloffvalue = GetPlayerRolloffValue(position, lastKnownPlayerPosition);
            }

            // The doggy part needs the player found this frame and a leash with a doggy; it uses
            // the player curve, and the higher of the two values is kept.
            if(useDoggyRolloff && player != null)
            {
                Leash leash = player.GetAttachedLeash();

                if(leash != null)
                {
                    Doggy doggy = leash.doggy;

                    if(doggy != null)
                    {
                        playerRolloffvalue = Mathf.Max(playerRolloffvalue, GetPlayerRolloffValue(position, doggy.transform.position));
                    }
                }
            }

            return Mathf.Max(rolloffValue, playerRolloffvalue);
        }

        float GetPlayerRolloffValue(Vector2 position, Vector2 playerPosition)
        {
            Vector2 playerScreenPos = camera.WorldToScreenPoint(playerPosition);

            // Distance is measured in units of playerRolloffDistance times pixelHeight. At 1000 px
            // and 0.3, a point 150 px away gives 1 - 0.5 = 0.5, and 300 px or more gives 0.
            float ts = 1f - Mathf.Clamp01(Vector2.Distance(position, playerScreenPos) / playerRolloffDistance / camera.pixelHeight);

            return playerRolloffShape.Evaluate(ts) * playerRolloffMultiplier;

        }


    }
}
