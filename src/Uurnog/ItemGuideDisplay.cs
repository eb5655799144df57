/*
 * Shows a framed guide for whatever the player is carrying. The preview and detail meshes come
 * from the carried configuration's configurationCop and are updated every frame. The usage text is
 * rebuilt only when carrying starts or stops. The frame mesh and width follow the frame size
 * reported by the LocalizationManager.
 */
namespace Uurnog
{
	using DravaVia;
	using UnityEngine;
	using UnityEngine.UI;

	public class ItemGuideDisplay : MonoBehaviour
	{
		private SpawnManager spawnManager;
		private SingletonManager singletonManager;

		public MeshFilter previewFilter;
		public MeshFilter previewDetailFilter;
		private Vector3 previewDetailFilterScale;
		
		public RectTransform frameArea;
		public MeshFilter frameFilter;
		public Mesh[] frameMeshes;
		public MeshRenderer frameRenderer;
		private Material frameMaterial;
		public Color inactiveColor;
		public Color activeColor;

		public LocalizedText usageText;
		public float frameMinWidth = 152;
		public float frameMaxWidth = 488;
		
		public ParticleSystem incrementSpark;
		public ParticleSystem decrementSpark;
		public ParticleSystem failedUseSpark;
		
		private bool lastCarryStatus;
		private LocalizationManager localizationManager;

		private void Awake()
		{
			spawnManager = Octopus.GetManager<SpawnManager>();
			singletonManager = Octopus.GetManager<SingletonManager>();
			localizationManager = Octopus.GetManager<LocalizationManager>();
			
			// Works on a copy of the frame material, so colour changes stay local; the copy is
			// destroyed in OnDestroy.
			frameRenderer.sharedMaterial = frameMaterial = new Material(frameRenderer.sharedMaterial);
			frameMaterial.SetColor("_Color", inactiveColor);
			
			previewFilter.gameObject.SetActive(false);
			usageText.gameObject.SetActive(false);
			
			previewDetailFilterScale = previewDetailFilter.transform.localScale;
			
			RefreshFrameSize();
		}

		private void Update()
		{
			// Called every frame, so a frame size that changes while running is picked up.
			RefreshFrameSize();
			
			var player = singletonManager.GetSingleton<Player>();
			var carriedPickupable = player == null ? null : player.carriedPickupable;
			var carryConfiguration = carriedPickupable == null ? null : carriedPickupable.GetConfiguration(false);

			var carryStatus = carriedPickupable != null;

			// Text and visibility change only at pick-up or drop, not while the same state holds.
			if (lastCarryStatus != carryStatus)
			{
				RefreshUseText(carryStatus, carryConfiguration);
				lastCarryStatus = carryStatus;
			}

			if (carriedPickupable != null)
			{
				// The frame shows activeColor only while the carried object reports it is usable
				// by the player.
				frameMaterial.SetColor("_Color", carriedPickupable.IsUsableByPlayer() ? activeColor : inactiveColor);
				bool absoluteDirection;

				var configurationCop = carryConfiguration.spawnableInfo.configurationCop;
				
				previewFilter.sharedMesh = configurationCop.GetPreviewMesh(carryConfiguration, out absoluteDirection);

				Vector3 detailScale;
				bool detailAbsoluteDirection;
				Configuration detailConfiguration;
				previewDetailFilter.sharedMesh = configurationCop.GetDetailMesh(carryConfiguration, out detailScale, out detailAbsoluteDirection, out detailConfiguration);

				// The detail scale is set only when a detail mesh exists; unlike the preview, it
				// is not mirrored by direction.
				if (previewDetailFilter.sharedMesh != null)
					previewDetailFilter.transform.localScale = Vector3.Scale(previewDetailFilterScale, detailScale);
			}
		}

		/// <summary>
		/// With nothing carried, it hides the preview, detail and text and resets the frame colour;
		/// otherwise it fills the text with the configuration's localization value before showing
		/// them.
		/// </summary>
		public void RefreshUseText(bool carryStatus, Configuration configuration)
		{
			if (carryStatus == false)
			{
				frameMaterial.SetColor("_Color", inactiveColor);
				previewFilter.gameObject.SetActive(false);
				previewDetailFilter.gameObject.SetActive(false);
				usageText.gameObject.SetActive(false);
			}
			else
			{
				// The configurationCop is found through the prefab ID in SpawnManager here, while
				// Update reads it from configuration.spawnableInfo.
				var configurationCop = spawnManager.GetSpawnableInfoByPrefabID(configuration.prefabID).configurationCop;
				usageText.text = configurationCop.GetUseText(configuration);
				usageText.stringValues[0] = configurationCop.GetLocalizationValue(configuration);
				usageText.Refresh();
				previewFilter.gameObject.SetActive(true);
				previewDetailFilter.gameObject.SetActive(true);
				usageText.gameObject.SetActive(true);
			}
		}

		public void TriggerFailedUseSpark() { failedUseSpark.Play(); }

		private void OnDestroy()
		{
			if (frameMaterial != null) Destroy(frameMaterial);
		}

		/// <summary>
		/// Does nothing until localization is initialised. Example: with 3 frame meshes and size 1,
		/// t is 0.5 and the width becomes 320.
		/// </summary>
		private void RefreshFrameSize()
		{
			if (localizationManager.initialized)
			{
				var currentFrameSize = localizationManager.GetFrameSize();
				frameFilter.sharedMesh = frameMeshes[currentFrameSize];
				var frameSizeT = currentFrameSize / (frameMeshes.Length - 1.0f);
				frameArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(frameMinWidth, frameMaxWidth, frameSizeT));
			}
		}
	}
}
