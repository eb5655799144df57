/*
 * Fades a copied material's blend parameter by how close the main camera is to the mesh bounds, in
 * play mode only. LateUpdate eases the value each frame, AfterZoneActivated snaps it, and build
 * mode forces it to 1.
 */
using UnityEngine;

namespace Uurnog
{
	public class MetalCover : TilemapBuilder
	{
		[Header("Fading")]
		public float fadeOutDistance = 2f;
		public float fadeInDistance = 3f;
		public float blendSpeed = 1f;
		public string blendParameter = "_Blend";
		
		private bool fadeEnabled;
		private Material material;

		private float cursor;
		private float currentBlendSpeed;
		public float blendMinOpacity;


		private void Awake()
		{
			meshRenderer.sharedMaterial = material = new Material(meshRenderer.sharedMaterial);
		}


		public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
		{
			base.OnEnterPlayMode(isLoadingProgress, isPreviewMode, cutscene, cameraMode);

			fadeEnabled = true;
		}


		public override void OnEnterBuildMode()
		{
			base.OnEnterBuildMode();

			material.SetFloat(blendParameter, 1f);
			fadeEnabled = false;
		}


		public override void AfterZoneActivated()
		{
			base.AfterZoneActivated();

			if (fadeEnabled)
			{
				RefreshTransparency(true);
			}
		}


		private void LateUpdate()
		{
			if (fadeEnabled)
			{
				RefreshTransparency(false);
			}
		}
		

		private void RefreshTransparency(bool instant)
		{
			// Calculate alpha value
			Vector2 cameraPosition = Camera.main.transform.position;
			// The camera is moved into local space, clamped to the mesh bounds and moved back,
			// which gives the nearest bounds point in world space; only x and y are compared.
			Vector2 closestClosestPoint = transform.TransformPoint(meshFilter.sharedMesh.bounds.ClosestPoint(transform.InverseTransformPoint(cameraPosition)));
			float distance = Vector2.Distance(cameraPosition, closestClosestPoint);
			
			// Between fadeOutDistance and fadeInDistance neither branch runs, so the previous
			// direction holds and the value doesn't flicker around one threshold.
			if (distance < fadeOutDistance)
			{
				currentBlendSpeed = -blendSpeed;
			}
				
			if (distance > fadeInDistance)
			{
				currentBlendSpeed = blendSpeed;
			}

			// Change value
			if (instant == false)
			{
				cursor = Mathf.Clamp01(cursor + currentBlendSpeed * Time.deltaTime);
			}
			else
			{
				// An instant refresh snaps to either end; if no direction has been set yet,
				// currentBlendSpeed is 0 and the cursor snaps to 0.
				cursor = currentBlendSpeed > 0 ? 1 : 0;
			}
			
			// A cursor of 0 gives blendMinOpacity and 1 gives full 1; at blendSpeed 1 a full fade
			// takes one second.
			material.SetFloat(blendParameter, Mathf.Lerp(blendMinOpacity, 1f, cursor));
		}


		private void OnDestroy()
		{
			// Delete all instances we've created
			if (material != null)
			{
				Destroy(material);
			}
		}
	}
}
