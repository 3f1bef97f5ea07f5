// Stand-in for the Unity engine: Instantiate's copy of a hierarchy, with references inside it pointing at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal interface ICloneRemap
    {
        object CloneWith(Func<object, object> map);
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                Object copy = (Object)CopyPlain(original, new Dictionary<object, object>());
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject result = null;
            Engine.Build(() =>
            {
                result = CopyTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                if (parent != null) result.transform.SetParent(parent, false);
                result.name = source.name + "(Clone)";
                result.transform.localPosition = source.transform.localPosition;
                result.transform.localRotation = source.transform.localRotation;
                result.transform.localScale = source.transform.localScale;
            });
            return original is GameObject ? (Object)result : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeSelfValue = source.activeSelfValue;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            Transform st = source.transform;
            Transform ct = st is RectTransform ? Engine.ToRectTransform(copy) : copy.transform;
            map[st] = ct;
            if (st is RectTransform sr)
            {
                RectTransform cr = (RectTransform)ct;
                cr.anchoredPosition = sr.anchoredPosition; cr.sizeDelta = sr.sizeDelta; cr.anchorMin = sr.anchorMin;
                cr.anchorMax = sr.anchorMax; cr.pivot = sr.pivot;
            }
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = copy.AddComponentInternal(c.GetType(), false);
                map[c] = cc;
                Engine.Added(cc);
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.parentRef = ct;
                ct.children.Add(cg.transform);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.Name.EndsWith("gameObjectRef") && f.Name != "destroyed" && f.Name != "awoken" && f.Name != "started" && f.Name != "coroutines")
                        yield return f;
        }

        /// <summary>
        /// Copies every instance field, private ones and those of types Unity cannot serialize
        /// included, except the few names Fields filters out; Unity's Instantiate copies only
        /// serialized fields and leaves the rest as the new object's initializers set them.
        /// </summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                if (f.IsInitOnly && f.FieldType.IsValueType) continue;
                object value = f.GetValue(from);
                // Readonly lists and dictionaries get mapped copies in this stub, while Unity
                // never serializes readonly fields and leaves them as the new object's
                // initializers made them.
                if (f.IsInitOnly) { if (value is IList || value is IDictionary) f.SetValue(to, Map(value, map)); continue; }
                f.SetValue(to, Map(value, map));
            }
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;
            // Unity leaves delegate fields of a copy empty; this stub keeps the delegate,
            // rebinding each part whose target was copied to that target's copy.
            if (value is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                    result = Delegate.Combine(result, part.Target != null && map.TryGetValue(part.Target, out object t)
                        ? Delegate.CreateDelegate(part.GetType(), t, part.Method) : part);
                return result;
            }
            if (value is ICloneRemap r) return r.CloneWith(v => Map(v, map));
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array a = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IDictionary dict && type.IsGenericType)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy.Add(Map(e.Key, map), Map(e.Value, map));
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object o in list) copy.Add(Map(o, map));
                return copy;
            }
            if (type.IsValueType) return value;
            if (type.GetCustomAttribute<SerializableAttribute>() != null)
            {
                if (type.Namespace != null && type.Namespace.StartsWith("System")) return value;
                object copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        static object CopyPlain(Object original, Dictionary<object, object> map)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, map);
            copy.destroyed = false;
            return copy;
        }
    }
}
