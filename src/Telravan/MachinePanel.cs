/*
 * Builds an editing panel for one machine by reflecting over the machine's public instance fields
 * and stacking widgets down the panel from cursorOrigin. A type selector comes first when the
 * machine asks for one. A sub-header is placed for each Header attribute, and then one input for
 * each field whose type name has an entry in inputPrefabsByType. Each OpenMachine call destroys
 * the widgets from the previous call before building new ones, and sizes the panel to the height
 * used. Initialize must run before OpenMachine. Update then passes the uiChanged flag to the open
 * machine each frame and clears it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
	public class MachinePanel : MonoBehaviour
	{
		[Header("References")]
		public Text machineLabel;
		public Text machineDescription;
		public RawImage visualizer;
		private RectTransform rectTransform;
		/// <summary>
		/// Anchored position for the next element placed; its y only decreases while elements stack
		/// downward, and its final value sets the panel height.
		/// </summary>
		private Vector2 cursor;

		[Header("Prefabs")]
		public Text subHeaderPrefab;
		public MachineTypeSelector typeSelectorPrefab;
		/// <summary>
		/// Entries are matched on FieldType.Name, the short type name without namespace, and each
		/// type string must appear at most once because both lookups use Single or SingleOrDefault.
		/// </summary>
		public InputPrefabByType[] inputPrefabsByType;
		/// <summary>
		/// Set by UIChanged and OpenMachine, then consumed and cleared by Update, so the machine
		/// sees true on the next frame only.
		/// </summary>
		private bool uiChanged = false;
		public MachineBase openMachine { get; private set; }

		[Header("Cursor & margins")]
		public Vector2 cursorOrigin = new Vector2(10, -50);
		public float margin = 10;

		private List<MachineInputBase> createdInputs = new List<MachineInputBase>();
		private List<Text> createdHeaders = new List<Text>();

		public void UIChanged()
		{
			uiChanged = true;
		}

		/// <summary>
		/// Must run before the first OpenMachine, which resizes rectTransform at the end.
		/// </summary>
		public void Initialize()
		{
			rectTransform = GetComponent<RectTransform>();
			visualizer.texture = Octopus.GetManager<MusicManager>().visualizer;
		}

		/// <summary>
		/// Rebuilds the widgets for the current machine and keeps its label, so it needs an earlier
		/// OpenMachine call.
		/// </summary>
		public void ReopenMachine()
		{
			OpenMachine(openMachine, machineLabel.text);
		}

		public void OpenMachine(MachineBase machine, string label)
		{
			machineLabel.text = label;
			openMachine = machine;
			machineDescription.text = openMachine.GetDescription();
			cursor = cursorOrigin;

			// Destroy inputs
			for (int i = 0; i < createdInputs.Count; i++)
			{
				Destroy(createdInputs[i].gameObject);
			}
			createdInputs.Clear();

			// Destroy headers
			for (int i = 0; i < createdHeaders.Count; i++)
			{
				Destroy(createdHeaders[i].gameObject);
			}
			createdHeaders.Clear();

			// Destroy blocker if exists
			Canvas canvas = base.transform.GetComponentInParentIncludingInactive<Canvas>(true);
			Transform existingBlocker = canvas.transform.Find("Blocker");
			if (existingBlocker != null)
			{
				Destroy(existingBlocker.gameObject);
			}

			if (openMachine.ShowTypeField())
			{
				// A null FieldInfo makes CreateInput use typeSelectorPrefab instead of a per-type
				// prefab.
				CreateInput("Type", null);
			}

			// Find all fields
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			FieldInfo[] fieldInfos = openMachine.GetType().GetFields(flags);

			// Create input for each field
			for (int i = 0; i < fieldInfos.Length; i++)
			{
				object[] attributes = fieldInfos[i].GetCustomAttributes(false);

				// Create any subheaders
				for (int a = 0; a < attributes.Length; a++)
				{
					// The type is compared exactly, so only a plain HeaderAttribute adds a header;
					// an extra margin goes above it as well as below.
					if (attributes[a].GetType() == typeof(HeaderAttribute))
					{
						cursor.y -= margin;
						HeaderAttribute attribute = (HeaderAttribute)attributes[a];
						CreateSubHeader(attribute.header);
					}
				}

				InputPrefabByType inputPrefab = inputPrefabsByType.SingleOrDefault(p => p.type == fieldInfos[i].FieldType.Name);

				// A field with no prefab is skipped here, because the Single lookup in CreateInput
				// would throw for it.
				if (inputPrefab == null)
				{
					Debug.LogWarning("No input prefab defined for type " + fieldInfos[i].FieldType.Name);
					continue;
				}

				CreateInput(fieldInfos[i].Name.SplitCamelCase().CapitalizeFirstLetter(), fieldInfos[i]);
			}

			// Update rect transform
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, -cursor.y);

			uiChanged = true;
		}

		private MachineInputBase CreateInput(string label, FieldInfo fieldInfo)
		{
			MachineInputBase prefab = null;
			if (fieldInfo != null)
			{
				prefab = inputPrefabsByType.Single(f => f.type == fieldInfo.FieldType.Name).prefab;
			}
			else
			{
				prefab = typeSelectorPrefab;
			}

			float height;
			// Create positions the widget at the cursor and reports its height through the out
			// parameter, which moves the cursor down for the next widget.
			MachineInputBase input = MachineInputBase.Create(openMachine, label, fieldInfo, prefab, cursor, out height);
			createdInputs.Add(input);

			cursor.y -= height;
			cursor.y -= margin;

			return input;
		}

		private void CreateSubHeader(string header)
		{
			Text instance = Instantiate(subHeaderPrefab);
			createdHeaders.Add(instance);
			instance.text = header;
			RectTransform rTransform = instance.GetComponent<RectTransform>();
			// Passing false for worldPositionStays makes anchoredPosition apply in this panel's
			// own space.
			rTransform.SetParent(transform, false);
			rTransform.anchoredPosition = cursor;
			cursor.y -= rTransform.rect.height;
			cursor.y -= margin;
		}

		private void Update()
		{
			// Nothing to update until a machine has been opened.
			if (openMachine == null)
			{
				return;
			}
			openMachine.Update(uiChanged);
			uiChanged = false;
		}

		public void TogglePlaymodeVisualizer()
		{
		}

		/// <summary>
		/// Serialized so prefabs can be mapped to type names in the inspector.
		/// </summary>
		[System.Serializable]
		public class InputPrefabByType
		{
			public string type;
			public MachineInputBase prefab;
		}
	}
}
