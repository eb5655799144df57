/*
 * A clickable widget for one machine slot in the pattern panel's grid. Create makes a copy of the
 * prefab, places it and caches its components and display suffix; AssignMachine then binds a
 * machine to it and tints it. Each frame Update marks the widget if it holds the inspected machine
 * and refreshes its caption. It also runs a modulator reference count when C is pressed while the
 * pattern panel is highlighted. A click inspects the machine, or swaps it with the inspected
 * machine when S is held.
 */
using DravaVia;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
	/// <summary>
	/// Shows what machine is on what page number in the pattern machine index. Opens the machine when clicked.
	/// </summary>
	public class MachineWidget : MonoBehaviour
	{
		private MachineBase machine;
		public Sprite inspectedSprite;
		public Sprite noninspectedSprite;
		private Image image;
		private Text text;
		private MusicManager musicManager;
		private PatternPanel patternPanel;
		private RectTransform rectTransform;
		private string label;
		private string suffix;

		public static MachineWidget Create(PatternPanel patternPanel, MachineWidget machineWidget, string label, string suffix, Vector2 position)
		{
			MachineWidget instance = Instantiate(machineWidget);
			instance.transform.SetParent(patternPanel.transform, false);
			instance.rectTransform = instance.GetComponent<RectTransform>();
			instance.rectTransform.anchoredPosition = position;
			instance.musicManager = Octopus.GetManager<MusicManager>();
			instance.patternPanel = instance.musicManager.patternPanel;
			instance.image = instance.GetComponent<Image>();
			// Inactive children count: the editor is hidden outside Music mode, also while the layout is opened.
			instance.text = instance.GetComponentsInChildren<Text>(true)[0];
			instance.label = label;
			// A suffix "A" becomes " (A)"; a null suffix adds nothing.
			instance.suffix = suffix == null ? string.Empty : " (" + suffix + ")";
			return instance;
		}

		public void AssignMachine(MachineBase machine)
		{
			this.machine = machine;

			Image image = this.image;
			Color color = machine.GetColor();
			// Text and background share the machine's color.
			text.color = color;
			image.color = color;
		}

		private void Update()
		{
			// Only the widget whose machine is the inspected one reacts to C, so one press logs
			// one count.
			if (musicManager.hilightedPanel == MusicManager.Panel.Pattern && patternPanel.GetInspectedMachine() == machine && Input.GetKeyDown(KeyCode.C))
			{
				patternPanel.CountModulator(patternPanel.GetInspectedMachine());
				Debug.Log("Count complete!");
			}

			image.sprite = (machine == patternPanel.GetInspectedMachine()) ? inspectedSprite : noninspectedSprite;

			if (machine != null)
			{
				string customName = machine.customName.Evaluate();
				// A custom name replaces the default label but keeps the suffix: with label "Kick"
				// and suffix " (A)", an empty custom name shows "Kick (A)" and the custom name
				// "Boom" shows "Boom (A)".
				text.text = string.IsNullOrEmpty(customName) ? label + suffix : customName + suffix;
			}
		}

		public void OnButtonClicked()
		{
			if (Input.GetKey(KeyCode.S))
			{
				// The inspected machine is passed as the machine to open afterwards, so the
				// inspection follows it into its new slot.
				patternPanel.SwapMachine(patternPanel.GetInspectedMachine(), machine, patternPanel.GetInspectedMachine());
			}
			else
			{
				patternPanel.InspectMachine(machine);
			}
		}
	}
}
