/*
 * Moves an orthographic camera according to the camera mode reported by ModeManager. Each frame
 * Update builds a target, pointA: in Play it is the player position with velocity and facing
 * look-ahead, and in Cutscene it is the cutscene controller. The target may be pulled halfway
 * toward a leashed doggy, is smoothed into pointB, gets a smoothed shake offset added, and the
 * result is written to the transform. ClampPoint keeps points inside the current zone's borders,
 * widened by nearby CameraExtenders, and leaves room for the view's half size and the maximum
 * shake. In Free mode the right mouse button drags the view and the scroll wheel zooms between
 * minSize and maxSize.
 */
using DravaVia;
using System;
using System.Collections.Generic;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class MainCameraController : MonoBehaviour
	{
		private Camera camera;

		private ModeManager modeManager;

		private SingletonManager singletonManager;

		private CutsceneManager cutsceneManager;

		private FunctionInputManager functionInputManager;

		[Header("Debug")]
		public bool drawDebugInfo;

		public Mesh debugMesh;

		public float debugZ = -45f;

		public Color backgroundCheckColor = Color.red;

		[Header("Size")]
		public float playSmoothTimeSize = 0.4f;

		public float freeSmoothTime = 0.1f;

		public float minSize = 3f;

		public float maxSize = 30f;

		/// <summary>
		/// Evaluated at the normalised target size (0 at minSize, 1 at maxSize). By default one
		/// scroll step changes the size by 0.8 fully zoomed in and 1.4 fully zoomed out, times
		/// scrollSpeed.
		/// </summary>
		public AnimationCurve sizeToDeltaMultiplier = AnimationCurve.Linear(0f, 0.8f, 1f, 1.4f);

		public float scrollSpeed = 1f;

		/// <summary>
		/// Smooth time from the last Free or Play frame, reused while a mode change or exit is in
		/// progress.
		/// </summary>
		private float lastSmoothTimeSize;

		/// <summary>
		/// Captured in Awake. Play mode and both jump methods return the zoom to it.
		/// </summary>
		private float originalSize;
		private float sizeVelocity;
		private float targetSize;

		[Header("Point A")]
		public AnimationCurve velocityToLookAheadX;

		public AnimationCurve velocityToLookAheadY;

		public float lookDistance = 3f;

		public float turnDistance = 1f;

		public float fallThreshold = 1f;

		public float fallLookAheadDistance = 3.5f;

		public Material debugMaterialA;

		/// <summary>
		/// Becomes -1 or 1 after a turn. It starts at 0, which the turn check treats like facing
		/// right, but it adds no look-ahead until the first turn to the left.
		/// </summary>
		private int lookDirection;

		/// <summary>
		/// Furthest x reached in the current look direction, used as the reference for detecting a
		/// turn.
		/// </summary>
		private float sampledX;

		private Vector2 pointA;

		/// <summary>
		/// While false, pointA.y follows the player only when grounded, so an ordinary jump leaves
		/// the camera height alone.
		/// </summary>
		private bool trackInAir;

		private bool fallLookAhead;

		[Header("Camera Extender")]
		public AnimationCurve extendCurve = AnimationCurve.EaseInOut(-2.5f, 1f, 4f, 0f);

		public Vector2 extendCameraSize = new Vector2(15f, 10f);

		/// <summary>
		/// Time of the last extendCurve key. Extenders farther out than this are ignored.
		/// </summary>
		private float extendCurveMaxValue;

		[Header("Point B")]
		public float smoothTimePointB = 0.4f;

		public Material debugMaterialB;

		private Vector2 smoothVelocity;
		private Vector2 pointB;

		private bool impactShake;

		private float shakeTime;
		private float shakeDuration;
		private float shakeAmount;

		public float shakeMaxDistance = 0.5f;

		/// <summary>
		/// Seconds between random impact offsets.
		/// </summary>
		public float shakeVectorInterval = 0.1f;

		private Vector2 shakeVector;
		public float shakeSmoothTime = 0.1f;
		public AnimationCurve shakeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

		private Vector2 shakeSmoothVector;
		private Vector2 shakeSmoothVelocity;
		private float shakeVectorCountdown;

		/// <summary>
		/// These curves are evaluated at the zone's localTime and scaled by its cameraShake. By
		/// default they are flat zero.
		/// </summary>
		public AnimationCurve zoneShakeX = AnimationCurve.Linear(0f, 0f, 20f, 0f);

		public AnimationCurve zoneShakeY0 = AnimationCurve.Linear(0f, 0f, 20f, 0f);

		public AnimationCurve zoneShakeY1 = AnimationCurve.Linear(0f, 0f, 20f, 0f);

		private bool mouseDrag;

		private Vector3 lastMousePosition;

		private void Awake()
		{
			this.camera = base.GetComponent<Camera>();
			this.targetSize = (this.originalSize = this.camera.orthographicSize);
			this.modeManager = Octopus.GetManager<ModeManager>();
			this.singletonManager = Octopus.GetManager<SingletonManager>();
			this.cutsceneManager = Octopus.GetManager<CutsceneManager>();
			this.functionInputManager = Octopus.GetManager<FunctionInputManager>();
			this.pointA = base.transform.position;
			this.pointB = base.transform.position;
			// Requires extendCurve to have at least one key.
			this.extendCurveMaxValue = this.extendCurve.keys[this.extendCurve.keys.Length - 1].time;
		}

		/// <summary>
		/// Resets the zoom to originalSize, clears both smoothing velocities, then aims pointA at
		/// the player's clamped position shifted by the current look direction. With softJump,
		/// pointB and the transform stay put, so Update glides to the new target; otherwise the
		/// camera moves there at once. Stops after the reset when no player exists.
		/// </summary>
		public void JumpToPlayer(bool softJump = false)
		{
			this.camera.orthographicSize = (this.targetSize = this.originalSize);
			this.sizeVelocity = 0f;
			this.smoothVelocity = Vector2.zero;
			Player singleton = this.singletonManager.GetSingleton<Player>(true);
			if (singleton == null)
			{
				return;
			}
			Rigidbody2D rigidbody2D = singleton.rigidbody2D;
			Vector2 target = rigidbody2D.position;
			// Resets the turn reference so turn detection starts from the player's current x.
			this.sampledX = rigidbody2D.position.x;
			target.x += this.lookDistance * this.lookDirection;
			this.ClampPoint(ref target, target);
			this.pointA = target;
			if (!softJump)
			{
				this.pointB = target;
				base.transform.SetPositionXY(target);
			}
		}

		/// <summary>
		/// Always a hard jump: pointA, pointB and the transform all move to the clamped controller
		/// position.
		/// </summary>
		public void JumpToCutsceneController()
		{
			this.camera.orthographicSize = (this.targetSize = this.originalSize);
			this.sizeVelocity = 0f;
			this.smoothVelocity = Vector2.zero;
			CutsceneController currentCutsceneController = this.cutsceneManager.GetCurrentCutsceneController();
			if (currentCutsceneController == null)
			{
				return;
			}
			Vector2 target = currentCutsceneController.transform.position;
			this.ClampPoint(ref target, target);
			this.pointA = target;
			this.pointB = target;
			base.transform.SetPositionXY(target);
		}

		public void EnableTrackInAir()
		{
			this.trackInAir = true;
		}

		private void Update()
		{
			// Holding the background-check input swaps in backgroundCheckColor, and releasing it
			// restores the zone's color. Both need a current zone.
			if (this.modeManager.currentZone)
			{
				if (this.functionInputManager.PressedBackgroundCheck())
				{
					this.camera.backgroundColor = this.backgroundCheckColor;
				}
				if (this.functionInputManager.ReleasedBackgroundCheck())
				{
					this.camera.backgroundColor = this.modeManager.currentZone.backgroundColor;
				}
			}
			// While the play menu is open the camera does not move, and the background check above
			// still works.
			if (this.modeManager.playMenuRoot.IsActive())
			{
				return;
			}
			Player singleton = this.singletonManager.GetSingleton<Player>(true);
			Rigidbody2D rigidbody2D = null;
			if (singleton != null)
			{
				rigidbody2D = singleton.rigidbody2D;
			}
			if (!this.modeManager.IsChangingModeOrExiting() && this.modeManager.GetCameraMode() == ModeManager.CameraMode.Play)
			{
				if (singleton != null && singleton.gameObject.activeInHierarchy)
				{
					// Horizontal look-ahead grows with speed through the curve. Mathf.Sign returns
					// 1 for 0, so a resting player gets the curve value at 0 added to the right.
					this.pointA.x = rigidbody2D.position.x + Mathf.Sign(rigidbody2D.velocity.x) * this.velocityToLookAheadX.Evaluate(Mathf.Abs(rigidbody2D.velocity.x));
					bool isGrounded = singleton.groundController.IsGrounded();
					if (isGrounded)
					{
						this.trackInAir = false;
						this.fallLookAhead = false;
					}
					// The fall look-ahead stays on only while the player is moving down.
					if (rigidbody2D.velocity.y >= 0f)
					{
						this.fallLookAhead = false;
					}
					// Dropping more than fallThreshold below pointA switches on air tracking and
					// fall look-ahead. Example: pointA.y 10, threshold 1, player at 8.5 gives
					// pointA.y 8.5 and then 5 after the 3.5 look-ahead.
					if (rigidbody2D.position.y < this.pointA.y - this.fallThreshold)
					{
						this.trackInAir = true;
						this.fallLookAhead = true;
					}
					if (isGrounded || this.trackInAir)
					{
						this.pointA.y = rigidbody2D.position.y;
					}
					if (this.fallLookAhead)
					{
						this.pointA.y = this.pointA.y - this.fallLookAheadDistance;
					}
					// Turn hysteresis: sampledX tracks the extreme x in the current direction, and
					// the direction flips only after the player backs off more than turnDistance
					// from it. Example: facing right with sampledX 10 and turnDistance 1, reaching
					// x 8.9 flips to -1 and resets sampledX to 8.9.
					if (this.lookDirection == -1)
					{
						this.sampledX = Mathf.Min(rigidbody2D.position.x, this.sampledX);
						if (rigidbody2D.position.x > this.sampledX + this.turnDistance)
						{
							this.lookDirection = 1;
							this.sampledX = rigidbody2D.position.x;
						}
					}
					else
					{
						this.sampledX = Mathf.Max(rigidbody2D.position.x, this.sampledX);
						if (rigidbody2D.position.x < this.sampledX - this.turnDistance)
						{
							this.lookDirection = -1;
							this.sampledX = rigidbody2D.position.x;
						}
					}
					this.pointA.x = this.pointA.x + this.lookDistance * this.lookDirection;
				}
				// Clamped even without an active player, so a zone change still pulls the old
				// target inside the borders.
				this.ClampPoint(ref this.pointA, this.pointA);
			}
			if (!this.modeManager.IsChangingModeOrExiting() && this.modeManager.GetCameraMode() == ModeManager.CameraMode.Cutscene)
			{
				CutsceneController currentCutsceneController = this.cutsceneManager.GetCurrentCutsceneController();
				if (currentCutsceneController != null)
				{
					this.pointA = currentCutsceneController.transform.position;
					this.ClampPoint(ref this.pointA, this.pointA);
				}
			}
			Vector2 point = this.pointA;
			if (!this.modeManager.IsChangingModeOrExiting() && this.modeManager.GetCameraMode() == ModeManager.CameraMode.Play && singleton != null)
			{
				Leash attachedLeash = singleton.GetAttachedLeash();
				if (attachedLeash != null && attachedLeash.doggy != null)
				{
					// Only this frame's point is pulled toward the doggy; pointA keeps tracking
					// the player alone.
					point = Vector2.Lerp(point, attachedLeash.doggy.transform.position, 0.5f);
					this.ClampPoint(ref point, point);
				}
			}
			this.pointB = Vector2.SmoothDamp(this.pointB, point, ref this.smoothVelocity, this.smoothTimePointB, float.MaxValue);
			// Rebuilt from zero every frame. Outside Play it stays zero, so the smoothed shake
			// eases back to rest.
			this.shakeVector = Vector2.zero;
			if (this.modeManager.GetCameraMode() == ModeManager.CameraMode.Play)
			{
				// Without a current zone there is no zone shake, as with the check at the top of
				// Update.
				float cameraShake = (!this.modeManager.currentZone) ? 0f : this.modeManager.currentZone.cameraShake;
				if (cameraShake != 0f)
				{
					float shakeX = this.zoneShakeX.Evaluate(this.modeManager.currentZone.localTime);
					float shakeY0 = this.zoneShakeY0.Evaluate(this.modeManager.currentZone.localTime);
					float shakeY1 = this.zoneShakeY1.Evaluate(this.modeManager.currentZone.localTime);
					this.shakeVector.x = this.shakeVector.x + shakeX * this.shakeMaxDistance * cameraShake;
					this.shakeVector.y = this.shakeVector.y + (shakeY0 + shakeY1) * this.shakeMaxDistance * cameraShake;
				}
				if (this.impactShake)
				{
					// A random kick is drawn only when the countdown runs out and then the
					// interval is added back. On the frames between draws shakeVector holds only
					// the zone part, and shakeSmoothVector eases toward it.
					if (this.shakeVectorCountdown <= 0f)
					{
						// Runs from 0 to just past 1 over the shake's duration. The default
						// shakeCurve fades the kick from full to zero.
						float shakeProgress = this.shakeTime / this.shakeDuration;
						this.shakeVector += UnityEngine.Random.insideUnitCircle * this.shakeAmount * this.shakeMaxDistance * this.shakeCurve.Evaluate(shakeProgress);
						this.shakeVectorCountdown += this.shakeVectorInterval;
					}
					this.shakeVectorCountdown -= Time.deltaTime;
					this.shakeTime += Time.deltaTime;
					if (this.shakeTime > this.shakeDuration)
					{
						this.impactShake = false;
					}
				}
				// Caps the shake at shakeMaxDistance on each axis, which is the margin ClampPoint
				// reserves at every border.
				this.shakeVector.x = Mathf.Clamp(this.shakeVector.x, -this.shakeMaxDistance, this.shakeMaxDistance);
				this.shakeVector.y = Mathf.Clamp(this.shakeVector.y, -this.shakeMaxDistance, this.shakeMaxDistance);
			}
			this.shakeSmoothVector = Vector2.SmoothDamp(this.shakeSmoothVector, this.shakeVector, ref this.shakeSmoothVelocity, this.shakeSmoothTime, float.MaxValue);
			if (!this.modeManager.IsChangingModeOrExiting() && this.modeManager.GetCameraMode() == ModeManager.CameraMode.Free)
			{
				// Orthographic size is half the view height, so this converts mouse pixels to
				// world units. Example: size 5 on 1080 pixels gives about 0.00926 units per pixel.
				float worldUnitsPerPixel = this.camera.orthographicSize * 2f / this.camera.pixelHeight;
				if (Input.GetMouseButtonDown(1))
				{
					this.lastMousePosition = Input.mousePosition;
					this.mouseDrag = true;
				}
				if (this.mouseDrag)
				{
					// Last minus current position, so the view follows the cursor. All points
					// shift by the same amount so smoothing adds no lag, and dragged points are
					// not clamped.
					Vector2 dragDelta = (this.lastMousePosition - Input.mousePosition) * worldUnitsPerPixel;
					this.pointA += dragDelta;
					point += dragDelta;
					this.pointB += dragDelta;
					this.lastMousePosition = Input.mousePosition;
					if (Input.GetMouseButtonUp(1))
					{
						this.mouseDrag = false;
					}
				}
			}
			else
			{
				this.mouseDrag = false;
			}
			// During a mode change the zoom keeps easing toward whichever targetSize was last set,
			// at the last smooth time.
			if (this.modeManager.IsChangingModeOrExiting())
			{
				this.camera.orthographicSize = Mathf.SmoothDamp(this.camera.orthographicSize, this.targetSize, ref this.sizeVelocity, this.lastSmoothTimeSize);
			}
			else if (this.modeManager.GetCameraMode() == ModeManager.CameraMode.Free)
			{
				// Scrolling up gives a negative delta and so zooms in.
				float sizeDelta = -Input.mouseScrollDelta.y * this.scrollSpeed;
				sizeDelta *= this.sizeToDeltaMultiplier.Evaluate(this.GetCameraTargetSizeNormalized());
				this.targetSize = Mathf.Clamp(this.targetSize + sizeDelta, this.minSize, this.maxSize);
				this.camera.orthographicSize = Mathf.SmoothDamp(this.camera.orthographicSize, this.targetSize, ref this.sizeVelocity, this.freeSmoothTime);
				this.lastSmoothTimeSize = this.freeSmoothTime;
			}
			else if (this.modeManager.GetCameraMode() == ModeManager.CameraMode.Play)
			{
				this.targetSize = this.originalSize;
				this.camera.orthographicSize = Mathf.SmoothDamp(this.camera.orthographicSize, this.targetSize, ref this.sizeVelocity, this.playSmoothTimeSize);
				this.lastSmoothTimeSize = this.playSmoothTimeSize;
			}
			base.transform.SetPositionXY(this.pointB + this.shakeSmoothVector);
			if (this.drawDebugInfo)
			{
				Graphics.DrawMesh(this.debugMesh, new Vector3(this.pointA.x, this.pointA.y, this.debugZ), Quaternion.identity, this.debugMaterialA, 0);
				Graphics.DrawMesh(this.debugMesh, new Vector3(this.pointB.x, this.pointB.y, this.debugZ), Quaternion.identity, this.debugMaterialB, 0);
			}
		}

		/// <summary>
		/// Both normalised sizes are clamped to 0 through 1 by InverseLerp.
		/// </summary>
		public float GetCameraTargetSizeNormalized()
		{
			return Mathf.InverseLerp(this.minSize, this.maxSize, this.targetSize);
		}

		public float GetCameraSizeNormalized()
		{
			return Mathf.InverseLerp(this.minSize, this.maxSize, this.camera.orthographicSize);
		}

		/// <summary>
		/// First clamps a copy of the search center to the plain zone borders using
		/// extendCameraSize. Then it clamps the point with the camera's real half extents, letting
		/// extenders near that center widen the borders.
		/// </summary>
		private void ClampPoint(ref Vector2 point, Vector2 extendSearchCenter)
		{
			this.ClampPoint(ref extendSearchCenter, this.extendCameraSize, false, default(Vector2));
			this.ClampPoint(ref point, new Vector2(this.camera.orthographicSize * this.camera.aspect, this.camera.orthographicSize), true, extendSearchCenter);
		}

		/// <summary>
		/// Does nothing without a current zone. A missing border becomes float.MinValue or
		/// MaxValue, leaving that side unbounded.
		/// </summary>
		private void ClampPoint(ref Vector2 point, Vector2 viewSize, bool extendSearch, Vector2 extendSearchCenter = default(Vector2))
		{
			Zone currentZone = this.modeManager.currentZone;
			if (currentZone == null)
			{
				return;
			}
			float bottom = (!currentZone.bottomBorder) ? float.MinValue : currentZone.bottomBorder.transform.position.y;
			float top = (!currentZone.topBorder) ? float.MaxValue : currentZone.topBorder.transform.position.y;
			float left = (!currentZone.leftBorder) ? float.MinValue : currentZone.leftBorder.transform.position.x;
			float right = (!currentZone.rightBorder) ? float.MaxValue : currentZone.rightBorder.transform.position.x;
			if (extendSearch)
			{
				List<SpawnableBase> spawnablesByType = currentZone.GetSpawnablesByType(typeof(CameraExtender));
				for (int i = 0; i < spawnablesByType.Count; i++)
				{
					CameraExtender cameraExtender = (CameraExtender)spawnablesByType[i];
					switch (cameraExtender.GetSide())
					{
					case CameraExtender.Side.Right:
						this.ApplyCameraExtender(cameraExtender, ref right, extendSearchCenter, this.extendCameraSize);
						break;
					case CameraExtender.Side.Top:
						this.ApplyCameraExtender(cameraExtender, ref top, extendSearchCenter, this.extendCameraSize);
						break;
					case CameraExtender.Side.Left:
						this.ApplyCameraExtender(cameraExtender, ref left, extendSearchCenter, this.extendCameraSize);
						break;
					case CameraExtender.Side.Bottom:
						this.ApplyCameraExtender(cameraExtender, ref bottom, extendSearchCenter, this.extendCameraSize);
						break;
					}
				}
			}
			// Pulls each border in by the shake margin and the view's half size, so the view plus
			// any shake stays inside the zone. Example: left border 0, half width 8.9, shake 0.5
			// gives a minimum center x of 9.4.
			bottom += this.shakeMaxDistance;
			bottom += viewSize.y;
			top -= this.shakeMaxDistance;
			top -= viewSize.y;
			left += this.shakeMaxDistance;
			left += viewSize.x;
			right -= this.shakeMaxDistance;
			right -= viewSize.x;
			// When the zone is smaller than the view, the borders cross and the point is centred
			// between them.
			if (bottom < top)
			{
				point.y = Mathf.Max(point.y, bottom);
				point.y = Mathf.Min(point.y, top);
			}
			else
			{
				point.y = (top + bottom) / 2f;
			}
			if (left < right)
			{
				point.x = Mathf.Max(point.x, left);
				point.x = Mathf.Min(point.x, right);
			}
			else
			{
				point.x = (left + right) / 2f;
			}
		}

		/// <summary>
		/// offset is how far the extender lies outside a band of viewSize on each side of the
		/// search center, measured across its axis, and it is negative while the extender is
		/// inside. Example: viewSize.y 10 and an extender 12 above gives min(22, -2), so offset 2.
		/// The border then blends toward Extend(value) by the curve weight at that offset.
		/// </summary>
		private void ApplyCameraExtender(CameraExtender cameraExtender, ref float value, Vector2 extendSearchCenter, Vector2 viewSize)
		{
			Vector2 a = extendSearchCenter - (Vector2)cameraExtender.transform.position;
			float offset;
			if (cameraExtender.IsHorizontal())
			{
				offset = -Mathf.Min(viewSize.y - a.y, viewSize.y + a.y);
			}
			else
			{
				offset = -Mathf.Min(viewSize.x - a.x, viewSize.x + a.x);
			}
			if (offset > this.extendCurveMaxValue)
			{
				return;
			}
			value = Mathf.Lerp(value, cameraExtender.Extend(value), this.extendCurve.Evaluate(offset));
		}

		/// <summary>
		/// An amount above 1 only logs an error and is still applied. While a shake runs, a new one
		/// replaces it only if stronger: after 0.5, a 0.3 is ignored and a 0.8 restarts with its
		/// own duration.
		/// </summary>
		public void ScreenShake(float amount, float duration)
		{
			if (amount > 1f)
			{
				Debug.LogError("Screen shake amount must be 1 or lower.");
			}
			if (this.impactShake && amount <= this.shakeAmount)
			{
				return;
			}
			this.shakeAmount = amount;
			this.shakeDuration = duration;
			this.shakeTime = 0f;
			this.impactShake = true;
		}
	}
}
