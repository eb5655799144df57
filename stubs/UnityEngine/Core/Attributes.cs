// Stand-in for the Unity engine: inspector attributes and placeholder types of namespaces the code only imports.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class MultilineAttribute : PropertyAttribute
    {
        public readonly int lines;

        /// <summary>
        /// Only the line-count constructor exists here. Unity also has a parameterless one that
        /// defaults to three lines.
        /// </summary>
        public MultilineAttribute(int lines)
        {
            this.lines = lines;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        /// <summary>
        /// Unity's attribute also has an int order property, which this stub lacks.
        /// </summary>
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        internal readonly Type m_Type1;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        /// <summary>
        /// Unity also offers a constructor that takes three required types, but this stub stops at
        /// two.
        /// </summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AddComponentMenu : Attribute
    {
        public readonly string componentMenu;

        /// <summary>
        /// Unity also has a constructor that takes a menu order as its second argument, and exposes
        /// it as componentOrder.
        /// </summary>
        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        readonly string m_OldName;

        public FormerlySerializedAsAttribute(string oldName)
        {
            m_OldName = oldName;
        }

        public string oldName => m_OldName;
    }
}

// The code imports these namespaces without using anything from them; a namespace exists in an assembly
// only through a type, so each holds one empty placeholder.
namespace UnityEngine.Rendering
{
    public static class RenderingNamespacePlaceholder
    {
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public static class PostProcessingNamespacePlaceholder
    {
    }
}

namespace UnityEngine.Playables
{
    public static class PlayablesNamespacePlaceholder
    {
    }
}

namespace UnityEngine.Tilemaps
{
    public static class TilemapsNamespacePlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    public static class AssertionsNamespacePlaceholder
    {
    }
}
