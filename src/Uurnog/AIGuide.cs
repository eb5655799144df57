/*
 * Keeps a one-texel ping texture on a copied material and lets callers add colour to it with Ping,
 * while Update fades every texel back toward zero each frame. Awake builds the texture and
 * material and hides the ping renderer. Both Ping and Update do nothing while that renderer is
 * disabled, and entering build mode disables it again.
 */
using UnityEngine;

namespace Uurnog
{
	public class AIGuide : TilemapBuilder
	{
		public MeshFilter pingMeshFilter;
		public MeshRenderer pingMeshRenderer;

		public string textureProperty = "_Texture";
		public float fadeSpeed = 3f;

		private Material pingMaterial;
		private Texture2D pingTexture;
		private Mesh pingMesh;


		public Tilemap groundTiles { get; private set; }
		public Tilemap specialTiles { get; private set; }
		public TilemapGenerator generator { get; private set; }


		private void Awake()
		{
			// Awake expects at least two Tilemap components on this object: the first is taken as
			// ground, the second as special.
			Tilemap[] tilesComponents = GetComponents<Tilemap>();
			groundTiles = tilesComponents[0];
			specialTiles = tilesComponents[1];
			generator = GetComponent<TilemapGenerator>();
			
			// Initialize ping data
			pingTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			pingTexture.name = "AI Guide Ping Texture";
			pingTexture.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
			pingTexture.wrapMode = TextureWrapMode.Clamp;
			pingTexture.filterMode = FilterMode.Point;

			// The renderer's material is copied so that setting the ping texture changes only this
			// object; OnDestroy destroys the copy and the texture.
			pingMaterial = new Material(pingMeshRenderer.sharedMaterial);
			pingMaterial.name += " (AI Guide)";
			pingMaterial.SetTexture(textureProperty, pingTexture);
			pingMeshRenderer.sharedMaterial = pingMaterial;
			pingMeshRenderer.enabled = false;
		}


		public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
		{
			base.OnEnterPlayMode(isLoadingProgress, isPreviewMode, cutscene, cameraMode);
		}


		public override void OnEnterBuildMode()
		{
			base.OnEnterBuildMode();

			pingMeshRenderer.enabled = false;
		}


		public void Ping(Gadgets.IntVector2 gridPosition, Color color)
		{
			// While the renderer is hidden, pings are dropped rather than stored, so nothing
			// builds up for later display.
			if (pingMeshRenderer.enabled == false)
			{
				return;
			}
			
			// Combine with existing pixel, as there might be multiple pings at once
			pingTexture.SetPixel(gridPosition.x, gridPosition.y, pingTexture.GetPixel(gridPosition.x, gridPosition.y) + color);
			// The sum goes into an ARGB32 texture, which stores each channel in 8 bits, so
			// overlapping pings saturate at 1; Apply uploads the change to the GPU.
			pingTexture.Apply();
		}


		protected override void Update()
		{
			base.Update();

			if (pingMeshRenderer.enabled == false)
			{
				return;
			}

			// Fade out pings when they're not being used anymore
			Color[] colors = pingTexture.GetPixels();

			for (int index = 0; index < colors.Length; index++)
			{
				// Each channel falls linearly by deltaTime * fadeSpeed. With fadeSpeed 3 at 0.02 s
				// per frame that is 0.06 per frame, so a full channel reaches zero in about a
				// third of a second; Max stops it going negative.
				float subtract = Time.deltaTime * fadeSpeed;
				float r = Mathf.Max(colors[index].r - subtract, 0f);
				float g = Mathf.Max(colors[index].g - subtract, 0f);
				float b = Mathf.Max(colors[index].b - subtract, 0f);
				float a = Mathf.Max(colors[index].a - subtract, 0f);
				colors[index] = new Color(r, g, b, a);
			}

			pingTexture.SetPixels(colors);
			pingTexture.Apply();
		}


		private void OnDestroy()
		{
			// Delete all instances we've created
			if (pingMaterial != null)
			{
				Destroy(pingMaterial);
			}

			if (pingTexture != null)
			{
				Destroy(pingTexture);
			}

			if (pingMesh != null)
			{
				Destroy(pingMesh);
			}
		}
	}
}
