/*
 * Base class for the inputs built in the machine panel, each one editing one field of a
 * MachineBase found through reflection. Create clones a prefab, attaches it to the machine panel,
 * gives it the machine and the FieldInfo, and then calls the subclass's OnCreate. OnCreate returns
 * the input's height so the caller can place the next input below it. Subclasses read their
 * field's attribute with GetAttribute.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using DravaVia;

namespace Telravan
{
    public abstract class MachineInputBase : MonoBehaviour
    {
        public Text label;

        protected MusicManager musicManager;
        protected RectTransform rectTransform;

        protected MachineBase machine;
        protected string field;
        protected FieldInfo fieldInfo;

        // Return height of input
        public static MachineInputBase Create(MachineBase machine, string label, FieldInfo fieldInfo, MachineInputBase prefab, Vector2 position, out float height)
        {
            MachineInputBase instance = Instantiate(prefab);
            instance.label.text = label;
            instance.rectTransform = instance.GetComponent<RectTransform>();
            instance.musicManager = Octopus.GetManager<MusicManager>();
            instance.transform.SetParent(instance.musicManager.machinePanel.transform, false);
            instance.rectTransform.anchoredPosition = position;

            instance.machine = machine;
            instance.fieldInfo = fieldInfo;

            height = instance.OnCreate();
            return instance;
        }

        public abstract float OnCreate();

        /// <summary>
        /// Matches the exact attribute type, so a subclass of T is not returned. Attributes
        /// inherited from base members are not searched. Returns null when the field has no such
        /// attribute.
        /// </summary>
        protected T GetAttribute<T>() where T : class
        {
            object[] attributes = fieldInfo.GetCustomAttributes(false);
            for (int i = 0; i < attributes.Length; i++)
            {
                if (typeof(T) == attributes[i].GetType())
                    return (T)attributes[i];
            }

            return null;
        }
    }
}
