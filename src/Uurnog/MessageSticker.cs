/*
 * Shows a localized message that fades in while the player is inside a box around the sticker and
 * fades out otherwise. Attach stores the text, gives the text and gamepad renderers private
 * material copies, records the box, and subscribes to tutorial-instruction changes. LateUpdate
 * drives one cursor through the textFade gradient and applies the same colour to both materials.
 * During a cutscene the text colour is pinned to one end of the gradient instead. OnDestroy
 * unsubscribes and destroys both material copies.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class MessageSticker : StickerBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public Gradient textFade;

		public float textFadeSpeed = 3f;

		/// <summary>
		/// Fade position on textFade: 0 is fully shown and 1 is fully hidden. It starts hidden.
		/// </summary>
		private float cursor = 1f;

		public MeshRenderer gamepadRenderer;

		public MeshRenderer gamepadButtonRenderer;

		private Text text;
		private LocalizedText localizedText;
		private ModeManager modeManager;
		private TutorialManagerBase tutorialManager;
		private SingletonManager singletonManager;

		/// <summary>
		/// Half-widths of the visibility box, measured from the sticker position shifted by
		/// xOffset/yOffset.
		/// </summary>
		private float xDistance;
		private float yDistance;
		private float xOffset;
		private float yOffset;

		private Material textMaterial;
		private Material gamepadMaterial;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		public static MessageSticker Attach(SpawnableBase target, string text, float xDistance, float yDistance, float xOffset, float yOffset)
		{
			MessageSticker sticker = (MessageSticker) StickerBase.Attach(DravaVia.Octopus.GetManager<SpawnManager>().messageStickerPrefab, target);

			sticker.modeManager = DravaVia.Octopus.GetManager<ModeManager>();
			sticker.singletonManager = DravaVia.Octopus.GetManager<SingletonManager>();
			sticker.tutorialManager = DravaVia.Octopus.GetManager<TutorialManagerBase>();
			sticker.tutorialManager.onTutorialInstructionsChanged += sticker.RefreshText;

			sticker.localizedText = sticker.GetComponent<LocalizedText>();
			sticker.localizedText.text = text;
			sticker.text = sticker.GetComponent<Text>();
			// Copies, so that fading one sticker does not recolour others that share the assets.
			sticker.text.material = sticker.textMaterial = new Material(sticker.text.material);
			sticker.gamepadRenderer.sharedMaterial = sticker.gamepadMaterial = new Material(sticker.gamepadRenderer.sharedMaterial);
			sticker.textMaterial.name += " (Message Sticker)";
			sticker.xDistance = xDistance;
			sticker.yDistance = yDistance;
			sticker.xOffset = xOffset;
			sticker.yOffset = yOffset;
			sticker.RefreshText();

			return sticker;
		}

		private void RefreshText()
		{
			localizedText.Refresh();
		}

		private void OnDestroy()
		{
			tutorialManager.onTutorialInstructionsChanged -= RefreshText;
			Destroy(textMaterial);
			Destroy(gamepadMaterial);
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			if (!string.IsNullOrEmpty(modeManager.GetCutscene()))
			{
				// In a cutscene the text is shown (gradient 0), or hidden (1) while the mode is
				// changing or exiting. The gamepad colour is left unchanged.
				textMaterial.SetColor("_Color", textFade.Evaluate(modeManager.IsChangingModeOrExiting() ? 1 : 0));
			}

			if (string.IsNullOrEmpty(modeManager.GetCutscene()))
			{
				Player player = singletonManager.GetSingleton<Player>();
				bool visible = true;

				if (player == null)
				{
					visible = false;
				}
				else if (Mathf.Abs(player.transform.position.x - xOffset - transform.position.x) > xDistance)
				{
					visible = false;
				}
				else if (Mathf.Abs(player.transform.position.y - yOffset - transform.position.y) > yDistance)
				{
					visible = false;
				}

				if (visible)
				{
					// At textFadeSpeed 3 a full fade takes 1/3 second.
					cursor = Mathf.Max(cursor - Time.deltaTime * textFadeSpeed, 0f);
				}
				else
				{
					cursor = Mathf.Min(cursor + Time.deltaTime * textFadeSpeed, 1f);
				}

				Color color = textFade.Evaluate(cursor);
				textMaterial.SetColor("_Color", color);
				gamepadMaterial.SetColor("_Color", color);
				// The button renderer is turned off only when the message is fully hidden.
				gamepadButtonRenderer.enabled = !(cursor == 1f);
			}
		}
    }
}
