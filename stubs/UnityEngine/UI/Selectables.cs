// Stand-in for the Unity engine: UI controls (Button, Toggle, Slider, Dropdown, InputField, ScrollRect)
// as plain value holders whose events fire as the engine's do.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        /// <summary>
        /// Unity's ColorBlock also has pressed, selected and disabled colors, a color multiplier
        /// and a fade duration; this stub holds only the normal and highlighted colors.
        /// </summary>
        Color normal;
        Color highlighted;

        public Color normalColor
        {
            get { return normal; }
            set { normal = value; }
        }

        public Color highlightedColor
        {
            get { return highlighted; }
            set { highlighted = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        bool isInteractable = true;
        ColorBlock colorBlock = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f)
        };

        public bool interactable
        {
            get { return isInteractable; }
            set { isInteractable = value; }
        }

        /// <summary>
        /// Setting colors here only stores them, whereas Unity tints the control's target graphic
        /// with them.
        /// </summary>
        public ColorBlock colors
        {
            get { return colorBlock; }
            set { colorBlock = value; }
        }

        // Whether a person could use the control now: interactable, enabled and in an active hierarchy.
        internal bool IsUsable()
        {
            return isInteractable && enabled && gameObject.activeInHierarchy;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        UnityEvent clickEvent = new UnityEvent();

        public UnityEvent onClick
        {
            get { return clickEvent; }
        }

        /// <summary>
        /// Unity's Button also raises onClick on a submit event; this stub reacts only to a left
        /// click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsUsable())
            {
                clickEvent.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        bool on;
        UnityEvent<bool> valueChangedEvent = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged
        {
            get { return valueChangedEvent; }
        }

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                valueChangedEvent.Invoke(on);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsUsable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        float min;
        float max = 1f;
        float current;
        UnityEvent<float> valueChangedEvent = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged
        {
            get { return valueChangedEvent; }
        }

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                this.value = current;
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                this.value = current;
            }
        }

        public float value
        {
            get { return current; }
            set
            {
                float clamped = Mathf.Clamp(value, Mathf.Min(min, max), Mathf.Max(min, max));
                if (current == clamped)
                {
                    return;
                }
                current = clamped;
                valueChangedEvent.Invoke(current);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            string optionText;

            public OptionData()
            {
            }

            public string text
            {
                get { return optionText; }
                set { optionText = value; }
            }
        }

        List<OptionData> optionList = new List<OptionData>();
        int chosen;
        Text caption;
        UnityEvent<int> valueChangedEvent = new UnityEvent<int>();

        public UnityEvent<int> onValueChanged
        {
            get { return valueChangedEvent; }
        }

        public List<OptionData> options
        {
            get { return optionList; }
        }

        // The Text that shows the chosen option.
        public Text captionText
        {
            get { return caption; }
            set
            {
                caption = value;
                RefreshShownValue();
            }
        }

        public int value
        {
            get { return chosen; }
            set
            {
                if (value == chosen || optionList.Count == 0)
                {
                    return;
                }
                chosen = Mathf.Clamp(value, 0, optionList.Count - 1);
                RefreshShownValue();
                valueChangedEvent.Invoke(chosen);
            }
        }

        public void RefreshShownValue()
        {
            if (caption != null)
            {
                caption.text = chosen >= 0 && chosen < optionList.Count ? optionList[chosen].text : "";
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                optionList.Add(new OptionData { text = option });
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            optionList.Clear();
            chosen = 0;
            RefreshShownValue();
        }
    }

    public class InputField : Selectable
    {
        string fieldText = "";
        int limit;
        UnityEvent<string> valueChangedEvent = new UnityEvent<string>();
        UnityEvent<string> endEditEvent = new UnityEvent<string>();

        public UnityEvent<string> onValueChanged
        {
            get { return valueChangedEvent; }
        }

        public UnityEvent<string> onEndEdit
        {
            // Nothing in this stub invokes onEndEdit, whereas Unity raises it when editing of the
            // field ends.
            get { return endEditEvent; }
        }

        // 0 means no limit; a longer text is cut to the limit when it is set.
        public int characterLimit
        {
            get { return limit; }
            set { limit = Mathf.Max(0, value); }
        }

        public string text
        {
            get { return fieldText; }
            set
            {
                string newText = value ?? "";
                if (limit > 0 && newText.Length > limit)
                {
                    newText = newText.Substring(0, limit);
                }
                if (newText == fieldText)
                {
                    return;
                }
                fieldText = newText;
                valueChangedEvent.Invoke(fieldText);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        // Dragging moves nothing here: the stand-in draws no content and has no drag gesture.
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
