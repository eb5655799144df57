/*
 * Lays out one MachineWidget per named machine slot in columns of five, each column with a group
 * header. Index i in a pattern's machines array matches Pattern.machineNames[i] and
 * machineWidgets[i]. OpenPattern binds a pattern's machines to the widgets. inspectedMachineIndex
 * chooses which machine is sent to the machine panel. Replacing, swapping and reference counting
 * all work on the open pattern and then refresh the same views, so Initialize and OpenPattern must
 * run before any of them.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;
using Uurnog;

namespace Telravan
{
	/// <summary>
	/// Main panel controlling the pattern edit and group machines.
	/// </summary>
	public class PatternPanel : MonoBehaviour
	{
		public const int machinesPerColumn = 5;
		private MusicManager musicManager;
		private DebugFeedManager debugFeedManager;
		private Pattern openPattern;
		private int inspectedMachineIndex;

		public Text headerPrefab;
		public MachineWidget machineWidgetPrefab;
		private MachineWidget[] machineWidgets;
		public int margin = 10;
		public int ySeparation = 5;
		public int headerHeight = 20;
		public Vector2 widgetSize = new Vector2(160, 25);

		public void Initialize()
		{
			musicManager = Octopus.GetManager<MusicManager>();
			debugFeedManager = Octopus.GetManager<DebugFeedManager>();
			machineWidgets = new MachineWidget[Pattern.machineNames.Length];
			// One column per group header: with margin 10, widget width 160 and three groups, the
			// width is 10 + 3 * 170 = 520.
			float width = margin + Pattern.groupHeaders.Length * (widgetSize.x + margin);
			GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

			for (int i = 0; i < Pattern.machineNames.Length; i++)
			{
				// For i = 7 the column is 1, so x = 10 + 170 = 180; the row is 2, so y = 10 + 20 +
				// 5 + 2 * 30 = 95, negated to -95 below because y grows downward.
				float x = margin + ((i / machinesPerColumn) * (widgetSize.x + margin));
				float y = margin + headerHeight + ySeparation + (i % machinesPerColumn) * (widgetSize.y + ySeparation);
				y = -y;

				// The first slot of each column also places that column's header at the top.
				if ((i % machinesPerColumn) == 0)
				{
					Text headerInstance = Instantiate(headerPrefab);
					headerInstance.transform.SetParent(this.transform, false);
					var rTransform = headerInstance.GetComponent<RectTransform>();
					rTransform.anchoredPosition = new Vector2(x, -margin);
					headerInstance.text = Pattern.groupHeaders[i / machinesPerColumn];
				}

				// Slots with an empty name get no widget and stay null in machineWidgets.
				if (!string.IsNullOrEmpty(Pattern.machineNames[i]))
				{
					machineWidgets[i] = MachineWidget.Create(this, machineWidgetPrefab, Pattern.machineNames[i], Pattern.suffixes[i], new Vector2(x, y));
				}
			}
		}

		public void OpenPattern(Pattern pattern)
		{
			openPattern = pattern;

			for (int i = 0; i < openPattern.machines.Length; i++)
			{
				if (openPattern.machines[i] != null)
				{
					machineWidgets[i].AssignMachine(openPattern.machines[i]);
				}
			}

			// inspectedMachineIndex is kept between patterns, so the same slot stays inspected.
			OpenMachine();
		}

		private void OpenMachine()
		{
			// For index 7 the label reads "[7] ", then groupHeaders[1], then ": " and
			// machineNames[7].
			string label = $"[{inspectedMachineIndex}] {Pattern.groupHeaders[inspectedMachineIndex / machinesPerColumn]}: {Pattern.machineNames[inspectedMachineIndex]}";
			musicManager.machinePanel.OpenMachine(openPattern.machines[inspectedMachineIndex], label);
		}

		public void InspectMachine(MachineBase machine)
		{
			// Matches by reference; a machine not in the open pattern throws KeyNotFoundException.
			for (int i = 0; i < openPattern.machines.Length; i++)
			{
				if (openPattern.machines[i] == machine)
				{
					inspectedMachineIndex = i;
					OpenMachine();
					return;
				}
			}

			throw new System.Collections.Generic.KeyNotFoundException("Machine not found!");
		}

		public MachineBase GetInspectedMachine()
		{
			return openPattern.machines[inspectedMachineIndex];
		}

		public void ReplaceInspectedMachine(System.Type newType)
		{
			// The new type must have a parameterless constructor.
			MachineBase machine = (MachineBase)System.Activator.CreateInstance(newType);
			machine.Reset();

			MusicPlayer musicPlayer = Octopus.GetManager<MusicPlayer>();
			if(musicPlayer.IsPlaying())
			{
				// A machine added during playback gets PlaySetup at once.
				machine.PlaySetup();
			}

			openPattern.machines[inspectedMachineIndex] = machine;
			OpenPattern(openPattern);
			OpenMachine();
		}

		public void SwapMachine(MachineBase a, MachineBase b, MachineBase openMachineAfter)
		{
			// Only machines whose direct base types are the same can trade slots.
			if (a.GetType().BaseType != b.GetType().BaseType)
			{
				Debug.LogWarning("Swap not possible!");
				return;
			}

			int aIndex = System.Array.FindIndex(openPattern.machines, m => m == a);
			int bIndex = System.Array.FindIndex(openPattern.machines, m => m == b);

			// Every machine is told about the index exchange through SwapModulators before the
			// array entries change.
			for (int i = 0; i < openPattern.machines.Length; i++)
			{
				if (openPattern.machines[i] != null) openPattern.machines[i].SwapModulators(aIndex, bIndex);
			}

			openPattern.machines[bIndex] = a;
			openPattern.machines[aIndex] = b;
			// The inspected index is looked up again, so it follows openMachineAfter to wherever
			// that machine now sits.
			inspectedMachineIndex = System.Array.FindIndex(openPattern.machines, m => m == openMachineAfter);
			OpenPattern(openPattern);
		}

		public void CountModulator(MachineBase machine)
		{
			// Only machines whose direct base type is ModulatorMachineBase are counted.
			if(machine.GetType().BaseType != typeof(ModulatorMachineBase))
			{
				Debug.LogWarning("Not a modulator.");
				return;
			}

			int index = System.Array.FindIndex(openPattern.machines, m => m == machine);
			for (int i = 0; i < openPattern.machines.Length; i++)
			{
				if (openPattern.machines[i] == null) continue;
				// Each machine reports how often it refers to the modulator's index; machines with
				// no references are left out of the log.
				int count = openPattern.machines[i].CountModulator(index);
				if (count == 0) continue;

				MachineBase logMachine = openPattern.machines[i];
				debugFeedManager.LogSpecial("Machine \"" + logMachine.customName.Evaluate() + "\" type (" + logMachine.GetType().ToString() + ") Index " + i + ": " + count + " references.");
			}
		}
	}
}
