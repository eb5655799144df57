/*
 * Shows the image's starting color only while this panel is the manager's hilightedPanel, and
 * clears it otherwise. A press of any mouse button inside the rect, tested in screen space with
 * uiCamera, makes this panel the highlighted one.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Telravan
{
	/// <summary>
	/// Hilights a panel when clicked on.
	/// </summary>
	public class PanelHilighter : MonoBehaviour
	{
		public MusicManager.Panel panel;
		private Color hilightedColor;
		private MusicManager musicManager;
		private RectTransform rectTransform;
		private Image image;

		private void Awake()
		{
			musicManager = Octopus.GetManager<MusicManager>();
			rectTransform = GetComponent<RectTransform>();
			image = GetComponent<Image>();
			hilightedColor = image.color;
		}

		private void Update()
		{
			image.color = (panel == musicManager.hilightedPanel) ? hilightedColor : Color.clear;

			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
			{
				if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, musicManager.uiCamera))
				{
					musicManager.hilightedPanel = panel;
				}
			}
		}
	}
}
