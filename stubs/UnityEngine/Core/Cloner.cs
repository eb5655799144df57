// Stand-in for the Unity engine: what the serializer does to fields (defaults on creation, deep copy on Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        const int DepthLimit = 10;
        static readonly Dictionary<Type, FieldInfo[]> s_AllFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object)
                || t == typeof(ValueType);
        }

        /// <summary>Instance fields of the type and its bases, without the core's own bookkeeping fields.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            if (!s_AllFields.TryGetValue(type, out fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields = list.ToArray();
                s_AllFields[type] = fields;
            }
            return fields;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        static bool IsSystemType(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.")));

        /// <summary>A plain class the serializer treats as data: [Serializable] project classes and the engine's data classes.</summary>
        internal static bool IsDataClass(Type t)
        {
            if (!t.IsClass || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)
                || typeof(YieldInstruction).IsAssignableFrom(t) || t.IsArray || t == typeof(string) || IsSystemType(t))
            {
                return false;
            }
            return IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>A value type with no reference inside (copied as it is).</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            bool plain;
            if (!s_Plain.TryGetValue(t, out plain))
            {
                s_Plain[t] = true;
                plain = t.IsValueType && !t.IsByRefLike;
                if (plain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (!f.FieldType.IsPointer && !IsPlain(f.FieldType))
                        {
                            plain = false;
                            break;
                        }
                    }
                }
                s_Plain[t] = plain;
            }
            return plain;
        }

        static object NewInstance(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- defaults on creation ----

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        /// <summary>Fills null serialized fields the way the engine's serializer does when an object is created.</summary>
        internal static void FillDefaults(object target) => FillDefaults(target, 0);

        static void FillDefaults(object target, int depth)
        {
            if (depth > DepthLimit) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (IsEngineType(f.DeclaringType) || !IsSerializedField(f)) continue;
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (t == typeof(string))
                {
                    if (value == null)
                    {
                        f.SetValue(target, "");
                    }
                }
                else if (t.IsArray)
                {
                    if (value == null && t.GetArrayRank() == 1)
                    {
                        f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    }
                }
                else if (IsList(t))
                {
                    if (value == null)
                    {
                        f.SetValue(target, Activator.CreateInstance(t));
                    }
                }
                else if (IsDataClass(t) && !t.ContainsGenericParameters)
                {
                    if (value == null)
                    {
                        if (depth >= DepthLimit) continue;
                        value = NewInstance(t);
                        f.SetValue(target, value);
                    }
                    if (!IsEngineType(t))
                    {
                        FillDefaults(value, depth + 1);
                    }
                }
                else if (t.IsValueType && !IsPlain(t) && !IsSystemType(t) && !IsEngineType(t))
                {
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        // ---- deep copy on Instantiate ----

        internal sealed class CopyContext
        {
            internal readonly Dictionary<Object, Object> objects = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            internal readonly Dictionary<object, object> data = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        static readonly object Keep = new object();

        /// <summary>Copies every field of source into target (both of the same type).</summary>
        internal static void CopyFields(object source, object target, CopyContext context)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                // Every instance field not marked NonSerialized is copied, including private
                // fields without SerializeField and readonly fields. Unity's Instantiate carries
                // over only serialized fields and leaves the others as the clone's constructor and
                // initializers set them.
                if (f.IsDefined(typeof(NonSerializedAttribute), false) && !IsEngineType(f.DeclaringType)) continue;
                object value = Copy(f.GetValue(source), context, IsEngineType(f.DeclaringType));
                if (value != Keep)
                {
                    f.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// The copy of one value; Keep means "leave the new object's own value". Fields the engine's own classes
        /// declare also get their dictionaries and sets copied (engine state lives in instance fields).
        /// </summary>
        static object Copy(object value, CopyContext context, bool engine)
        {
            if (value == null) return null;
            Object obj = value as Object;
            if ((object)obj != null)
            {
                Object mapped;
                return context.objects.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsValueType)
            {
                if (IsPlain(t)) return value;
                // value is a fresh box: its fields can be replaced in place.
                foreach (FieldInfo f in Fields(t))
                {
                    object v = Copy(f.GetValue(value), context, engine);
                    if (v != Keep)
                    {
                        f.SetValue(value, v);
                    }
                }
                return value;
            }
            if (value is string) return value;
            object done;
            // A plain object reached twice maps to one copy, so shared references and cycles
            // survive cloning. Unity's default serializer, without SerializeReference, gives each
            // field its own separate copy.
            if (context.data.TryGetValue(value, out done)) return done;
            Delegate d = value as Delegate;
            // Delegates are carried into the clone, with targets remapped to the copied objects.
            // Unity does not serialize delegate fields, so its clone keeps whatever its
            // constructor set.
            if (d != null) return CopyDelegate(d, context);
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                context.data[value] = copy;
                if (array.Rank == 1 && !IsPlain(t.GetElementType()))
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        object v = Copy(array.GetValue(i), context, engine);
                        copy.SetValue(v == Keep ? array.GetValue(i) : v, i);
                    }
                }
                return copy;
            }
            if (IsList(t))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t, source.Count);
                context.data[value] = copy;
                foreach (object item in source)
                {
                    object v = Copy(item, context, engine);
                    copy.Add(v == Keep ? item : v);
                }
                return copy;
            }
            if (engine && t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                object copy = Activator.CreateInstance(t);
                context.data[value] = copy;
                IDictionary map = copy as IDictionary;
                if (map != null)
                {
                    foreach (DictionaryEntry e in (IDictionary)value)
                    {
                        map.Add(CopyOrSame(e.Key, context), CopyOrSame(e.Value, context));
                    }
                }
                else
                {
                    MethodInfo add = t.GetMethod("Add");
                    foreach (object item in (IEnumerable)value)
                    {
                        add.Invoke(copy, new[] { CopyOrSame(item, context) });
                    }
                }
                return copy;
            }
            if (IsDataClass(t))
            {
                object copy = NewInstance(t);
                context.data[value] = copy;
                CopyFields(value, copy, context);
                return copy;
            }
            return Keep;
        }

        static object CopyOrSame(object value, CopyContext context)
        {
            object v = Copy(value, context, true);
            return v == Keep ? value : v;
        }

        static Delegate CopyDelegate(Delegate d, CopyContext context)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Object target = single.Target as Object;
                Object mapped;
                Delegate part = single;
                if ((object)target != null && context.objects.TryGetValue(target, out mapped))
                {
                    part = Delegate.CreateDelegate(single.GetType(), mapped, single.Method);
                }
                result = Delegate.Combine(result, part);
            }
            return result;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool hasParent, bool worldPositionStays, Vector3 position, Quaternion rotation, bool placed = false)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                sourceGo = sourceComponent.m_GameObject;
            }
            Serializer.CopyContext context = new Serializer.CopyContext();
            if (sourceGo == null)
            {
                Object copy = original is ScriptableObject ? (Object)Activator.CreateInstance(original.GetType(), true) : original.CloneShallow();
                context.objects[original] = copy;
                Serializer.CopyFields(original, copy, context);
                copy.name = original.name + "(Clone)";
                ScriptableObject so = copy as ScriptableObject;
                if (so != null)
                {
                    Lifecycle.StartScriptableObject(so);
                }
                return copy;
            }

            // 1. the new objects and components, mapped from the originals
            List<GameObject> sources = new List<GameObject>();
            Lifecycle.CollectTree(sourceGo, sources);
            List<Component> pairsFrom = new List<Component>();
            List<Component> pairsTo = new List<Component>();
            foreach (GameObject src in sources)
            {
                GameObject dst = new GameObject(src.name, false);
                dst.m_ActiveSelf = src.m_ActiveSelf;
                dst.layer = src.layer;
                dst.tag = src.tag;
                dst.isStatic = src.isStatic;
                dst.hideFlags = src.hideFlags;
                context.objects[src] = dst;
                foreach (Component c in src.m_Components)
                {
                    if (c.m_Destroyed) continue;
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_GameObject = dst;
                    Behaviour b = c as Behaviour;
                    if (b != null)
                    {
                        ((Behaviour)copy).m_Enabled = b.m_Enabled;
                    }
                    dst.m_Components.Add(copy);
                    if (copy is Transform)
                    {
                        dst.m_Transform = (Transform)copy;
                    }
                    context.objects[c] = copy;
                    pairsFrom.Add(c);
                    pairsTo.Add(copy);
                }
            }

            // 2. the hierarchy and local placement
            foreach (GameObject src in sources)
            {
                Transform from = src.m_Transform;
                Transform to = ((GameObject)context.objects[src]).m_Transform;
                to.m_LocalPosition = from.m_LocalPosition;
                to.m_LocalRotation = from.m_LocalRotation;
                to.m_LocalScale = from.m_LocalScale;
                foreach (Transform child in from.m_Children)
                {
                    Transform childCopy = (Transform)context.objects[child];
                    childCopy.m_Parent = to;
                    to.m_Children.Add(childCopy);
                }
            }

            // 3. every field, with references into the copied hierarchy remapped
            for (int i = 0; i < pairsFrom.Count; i++)
            {
                Serializer.CopyFields(pairsFrom[i], pairsTo[i], context);
            }

            GameObject root = (GameObject)context.objects[sourceGo];
            root.name = sourceGo.name + "(Clone)";
            Transform rootTransform = root.m_Transform;
            if (hasParent && parent != null)
            {
                rootTransform.m_Parent = parent;
                parent.m_Children.Add(rootTransform);
                root.SetSceneRecursive(parent.gameObject.m_Scene);
            }
            if (placed)
            {
                rootTransform.position = position;
                rootTransform.rotation = rotation;
            }
            else if (!hasParent || parent == null || worldPositionStays)
            {
                rootTransform.position = sourceGo.m_Transform.position;
                rootTransform.rotation = sourceGo.m_Transform.rotation;
            }

            // 4. the new components join the frame loop, then Awake/OnEnable where active
            foreach (Component c in pairsTo)
            {
                Lifecycle.Register(c);
            }
            Lifecycle.Refresh(root);
            Object result;
            return context.objects.TryGetValue(original, out result) ? result : root;
        }
    }
}
