/*
 * Moves the object in a loop from a fixed origin, placing it each frame at origin plus speed times
 * zone.localTime, wrapped inside the zone's wrap borders. The origin and speeds are captured on
 * the first play-mode entry. Returning to build mode puts the object back at the origin and clears
 * the flag, so the next entry captures them again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class Clouds : TilemapBuilder
	{
		private Vector2 origin;
		private bool hasEnteredPlayMode;

		public float xSpeed;
		public float ySpeed;

		public float previewMultiplierX = 16f;
		public float previewMultiplierY = 16f;
		
		private float activeSpeedX;
		private float activeSpeedY;
		private bool runUpdate;


		public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
		{
			base.OnEnterPlayMode(isLoadingProgress, isPreviewMode, cutscene, cameraMode);
			
			if (hasEnteredPlayMode == true)
			{
				return; // Do not override origin when we've already entered play mode before
			}

			origin = transform.position;
			// In Free camera mode the speed is scaled by the preview multiplier, 16 by default, so
			// the movement shows faster.
			activeSpeedX = xSpeed *(cameraMode == ModeManager.CameraMode.Free ? previewMultiplierX : 1f);
			activeSpeedY = ySpeed *(cameraMode == ModeManager.CameraMode.Free ? previewMultiplierY : 1f);
			
			hasEnteredPlayMode = true;
			runUpdate = true;
		}


		public override void OnEnterBuildMode()
		{
			base.OnEnterBuildMode();
			
			if (hasEnteredPlayMode == true)
			{
				// Reset to origin (actually change this in the editor)
				Toolbox.TransformTools.SetPositionXY(transform, origin);
				hasEnteredPlayMode = false;
			}
			
			runUpdate = false;
		}


		protected override void Update()
		{
			base.Update();
			
			if (runUpdate == false)
			{
				return;
			}
			
			// Only the configured speeds are checked here, so zero speeds leave the object
			// wherever it is.
			if (xSpeed == 0f && ySpeed == 0f)
			{
				return; // Model must not move
			}

			// Wrap the model around the borders of the zone
			float x = origin.x;
			float y = origin.y;
			
			// Mathf.Repeat wraps into [0, width). With borders at 0 and 10, origin.x 8, speed 1
			// and localTime 5, Repeat(13, 10) gives 3, so x is 3. An axis that lacks either border
			// stays at its origin value.
			if (zone.leftWrapBorder != null && zone.rightWrapBorder != null)
			{
				float leftBorder = zone.leftWrapBorder.transform.position.x;
				float rightBorder = zone.rightWrapBorder.transform.position.x;
				x = leftBorder + Mathf.Repeat(origin.x - leftBorder + activeSpeedX * zone.localTime, rightBorder - leftBorder);
			}
			
			if (zone.bottomWrapBorder != null && zone.topWrapBorder != null)
			{
				float bottomBorder = zone.bottomWrapBorder.transform.position.y;
				float topBorder = zone.topWrapBorder.transform.position.y;
				y = bottomBorder + Mathf.Repeat(origin.y - bottomBorder + activeSpeedY * zone.localTime, topBorder - bottomBorder);
			}

			Toolbox.TransformTools.SetPositionXY(transform, new Vector2(x, y));
		}
	}
}
