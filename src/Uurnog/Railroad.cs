/*
 * Slides the object sideways at xSpeed units per second while in play mode. It keeps y at the
 * position saved on the first entry into play mode and passes x through MathTools.Repeat, with
 * bounds half a unit either side of the saved x. Entering build mode puts the object back at the
 * saved position. The force and torque fields are not used here; the damage area on a child object
 * reads them.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class Railroad : TilemapBuilder
    {
        Vector2 origin;
        bool hasEnteredPlayMode;
        bool runUpdate;
        public float xSpeed = -20f;
        public float randomForce = 8f;
        public float xForce = -1f;
        public float yForce = 2f;
        public float torque = -200f;

        public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
        {
            base.OnEnterPlayMode(isLoadingProgress, isPreviewMode, cutscene, cameraMode);

            // A second play-mode entry with no build-mode entry in between keeps the first saved
            // origin, so build mode still restores the starting position.
            if (hasEnteredPlayMode)
            {
                return;
            }

            origin = transform.position;
            hasEnteredPlayMode = true;
            runUpdate = true;
        }

        public override void OnEnterBuildMode()
        {
            base.OnEnterBuildMode();

            if (hasEnteredPlayMode)
            {
                transform.SetPositionXY(origin);
                hasEnteredPlayMode = false;
            }

            runUpdate = false;
        }

        protected override void Update()
        {
            base.Update();

            if (!runUpdate)
            {
                return;
            }

            if (xSpeed == 0)
            {
                return;
            }

            // For example, xSpeed -20 at a deltaTime of 0.01 moves x by -0.2 before the Repeat
            // bounds are applied.
            float x = transform.position.x + xSpeed * Time.deltaTime;
            x = MathTools.Repeat(x, origin.x - 0.5f, origin.x + 0.5f);
            transform.SetPositionXY(new Vector2(x, origin.y));
        }
    }
}
