// Stand-in for the Unity engine: the host's UI commands (`click`, `choose`, `type`) and the UI part of `show`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// `click NAME [Mouse0|Mouse1|Mouse2]`: a click with that button (left by default) on the named object. The click goes to the first object, from the
        /// named one up through its parents, that has an active and enabled IPointerClickHandler, and to
        /// every such handler on it (a Button fires onClick, a Toggle flips isOn, a script's
        /// OnPointerClick runs). `choose NAME N`: picks option N of the named Dropdown. `type NAME TEXT`:
        /// sets the named InputField's text, then ends the edit (onEndEdit). NAME is the name of an active
        /// object; the first in `show` order is used, or the Kth when NAME ends in `#K`. Listeners run as inside a frame, so a scene load
        /// they ask for happens at the end of the next frame.
        /// </summary>
        static partial void ExecuteUICommand(string verb, string rest, ref bool handled)
        {
            if (verb != "click" && verb != "choose" && verb != "type")
            {
                return;
            }
            handled = true;
            bool wasInFrame = s_InFrame;
            s_InFrame = true;
            try
            {
                if (verb == "click")
                {
                    UIClick(rest);
                }
                else if (verb == "choose")
                {
                    UIChoose(rest);
                }
                else
                {
                    UITypeText(rest);
                }
            }
            catch (Exception e)
            {
                Debug.LogExceptionInternal(e);
            }
            finally
            {
                s_InFrame = wasInFrame;
            }
        }

        static void UIClick(string name)
        {
            PointerEventData.InputButton button = PointerEventData.InputButton.Left;
            int space = name.LastIndexOf(' ');
            string last = name.Substring(space + 1);
            if (space > 0 && last.Length == 6 && last.StartsWith("Mouse") && last[5] >= '0' && last[5] <= '2')
            {
                button = (PointerEventData.InputButton)(last[5] - '0');
                name = name.Substring(0, space).TrimEnd();
            }
            GameObject go = UIFindActiveObject(name);
            if (go == null)
            {
                Console.Out.WriteLine("error: no active object named '" + name + "'");
                return;
            }
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.button = button;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                List<IPointerClickHandler> handlers = new List<IPointerClickHandler>();
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    IPointerClickHandler handler = c as IPointerClickHandler;
                    if (handler != null && UIIsActiveAndEnabled(c))
                    {
                        handlers.Add(handler);
                    }
                }
                if (handlers.Count == 0)
                {
                    continue;
                }
                foreach (IPointerClickHandler handler in handlers)
                {
                    try
                    {
                        handler.OnPointerClick(eventData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogExceptionInternal(e);
                    }
                }
                return;
            }
        }

        static void UIChoose(string rest)
        {
            int space = rest.LastIndexOf(' ');
            int index;
            if (space < 0 || !int.TryParse(rest.Substring(space + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                Console.Out.WriteLine("error: choose needs an object name and an option number: choose " + rest);
                return;
            }
            string name = rest.Substring(0, space).Trim();
            GameObject go = UIFindActiveObject(name);
            if (go == null)
            {
                Console.Out.WriteLine("error: no active object named '" + name + "'");
                return;
            }
            Dropdown dropdown = go.GetComponent<Dropdown>();
            if (dropdown == null)
            {
                Console.Out.WriteLine("error: '" + name + "' has no Dropdown");
            }
            else if (!dropdown.IsUsable())
            {
                Console.Out.WriteLine("error: the Dropdown '" + name + "' is not interactable");
            }
            else if (index < 0 || index >= dropdown.options.Count)
            {
                Console.Out.WriteLine("error: the Dropdown '" + name + "' has no option " + index + " (it has " + dropdown.options.Count + ")");
            }
            else
            {
                dropdown.value = index;
            }
        }

        // The longest leading run of words that names an active object with an InputField is NAME;
        // the remainder (possibly empty) is TEXT.
        static void UITypeText(string rest)
        {
            GameObject named = null;
            string namedName = null;
            for (int end = rest.Length; end > 0; end = rest.LastIndexOf(' ', end - 1))
            {
                string name = rest.Substring(0, end).TrimEnd();
                GameObject go = UIFindActiveObject(name);
                if (go == null)
                {
                    continue;
                }
                if (named == null)
                {
                    named = go;
                    namedName = name;
                }
                InputField field = go.GetComponent<InputField>();
                if (field != null)
                {
                    if (!field.IsUsable())
                    {
                        Console.Out.WriteLine("error: the InputField '" + name + "' is not interactable");
                        return;
                    }
                    string text = end < rest.Length ? rest.Substring(end + 1) : "";
                    field.text = text;
                    field.onEndEdit.Invoke(field.text);
                    return;
                }
            }
            if (named != null)
            {
                Console.Out.WriteLine("error: '" + namedName + "' has no InputField");
            }
            else
            {
                Console.Out.WriteLine("error: type needs the name of an active object with an InputField: type " + rest);
            }
        }

        static bool UIIsActiveAndEnabled(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.m_Destroyed && c.gameObject.activeInHierarchy && (b == null || b.enabled);
        }

        /// <summary>
        /// The first active object of that name, roots in creation order, each tree depth first (the order
        /// of `show`); with NAME#K, the Kth of them, counted from 1.
        /// </summary>
        static GameObject UIFindActiveObject(string name)
        {
            int count = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out count) && count > 0)
            {
                name = name.Substring(0, hash);
            }
            else
            {
                count = 1;
            }
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_ActiveSelf)
                {
                    GameObject found = UIFindActiveObject(go, name, ref count);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        static GameObject UIFindActiveObject(GameObject go, string name, ref int count)
        {
            if (go.name == name && --count == 0)
            {
                return go;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (child.m_GameObject.m_ActiveSelf && !child.m_GameObject.m_Destroyed)
                {
                    GameObject found = UIFindActiveObject(child.m_GameObject, name, ref count);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Appends, for each enabled UI component of the object, ` "VALUE"`: a Text's or an InputField's
        /// text, a Dropdown's chosen option, a Toggle's "on"/"off", a Slider's value. Line breaks are
        /// written as \n.
        /// </summary>
        static partial void DescribeUI(GameObject go, StringBuilder line)
        {
            foreach (Component c in go.m_Components)
            {
                Behaviour b = c as Behaviour;
                if (c.m_Destroyed || b == null || !b.enabled)
                {
                    continue;
                }
                string value = null;
                if (c is Text)
                {
                    value = ((Text)c).text;
                }
                else if (c is InputField)
                {
                    value = ((InputField)c).text;
                }
                else if (c is Dropdown)
                {
                    Dropdown dropdown = (Dropdown)c;
                    int i = dropdown.value;
                    value = i >= 0 && i < dropdown.options.Count ? dropdown.options[i].text : "";
                }
                else if (c is Toggle)
                {
                    value = ((Toggle)c).isOn ? "on" : "off";
                }
                else if (c is Slider)
                {
                    value = ((Slider)c).value.ToString(CultureInfo.InvariantCulture);
                }
                if (value != null)
                {
                    line.Append(" \"").Append(value.Replace("\r", "\\r").Replace("\n", "\\n")).Append('"');
                }
            }
        }
    }
}
