// Stand-in for the Unity engine (plain): Instantiate's deep copy of a hierarchy, copying serialized
// fields and pointing references inside the copied hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    internal static class Cloner {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot) {
            if (Object.IsNull(original)) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject;
            if (srcGo == null && original is Component) {
                srcGo = ((Component)original).gameObject;
            }
            if (srcGo == null) {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            root.m_activeSelf = false;
            foreach (KeyValuePair<Component, Component> p in pairs) {
                if (!(p.Key is Transform)) {
                    CopyFields(p.Key, p.Value, map);
                }
            }

            Transform rt = root.transform;
            Transform srcT = srcGo.transform;
            if (parent != null) {
                if (setPose || worldSpace) {
                    rt.SetParent(parent, false);
                    rt.position = setPose ? pos : srcT.position;
                    rt.rotation = setPose ? rot : srcT.rotation;
                } else {
                    rt.SetParent(parent, false);
                }
            } else {
                rt.position = setPose ? pos : srcT.position;
                rt.rotation = setPose ? rot : srcT.rotation;
            }

            foreach (KeyValuePair<Component, Component> p in pairs) {
                if (!(p.Value is Transform)) {
                    try {
                        p.Value.OnAttached();
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
            root.m_activeSelf = srcGo.m_activeSelf;
            Engine.RefreshActive(root);

            if (original is GameObject) {
                return root;
            }
            return map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
            GameObject go = new GameObject(src.name, src.transform is RectTransform, src.m_activeSelf);
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            Transform st = src.transform;
            Transform t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (st is RectTransform srt) {
                ((RectTransform)t).CopyRectFrom(srt);
            }
            map[st] = t;
            pairs.Add(new KeyValuePair<Component, Component>(st, t));
            foreach (Component c in src.m_components) {
                if (c is Transform || c.m_destroyed) {
                    continue;
                }
                Component nc = Engine.CreateComponent(go, c.GetType());
                if (c is Behaviour b) {
                    ((Behaviour)nc).m_enabled = b.m_enabled;
                }
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in st.m_children) {
                if (child.m_gameObject.m_destroyed) {
                    continue;
                }
                GameObject cgo = CopyTree(child.m_gameObject, map, pairs);
                cgo.transform.m_parent = t;
                t.m_children.Add(cgo.transform);
            }
            return go;
        }

        private static FieldInfo[] SerializedFields(Type type) {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result)) {
                return result;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) {
                        continue;
                    }
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) {
                        continue;
                    }
                    if (!IsSerializableType(f.FieldType)) {
                        continue;
                    }
                    list.Add(f);
                }
            }
            result = list.ToArray();
            s_fields[type] = result;
            return result;
        }

        private static bool IsSerializableType(Type t) {
            // Decimal fields are copied here, though Unity's serializer does not serialize
            // decimal.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t)) {
                return false;
            }
            // Any struct counts as serializable here, with or without [Serializable]; Unity
            // serializes only its built-in structs and those marked [Serializable], so its
            // Instantiate leaves other struct fields at their defaults.
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType) {
                return true;
            }
            if (t.IsArray) {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
            foreach (FieldInfo f in SerializedFields(src.GetType())) {
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth) {
            // A null field stays null in the copy here; Unity's serializer does not keep null in
            // fields of serializable classes and gives the copy a new default instance.
            if (value == null) {
                return null;
            }
            if (value is Object o) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type vt = value.GetType();
            // Structs are copied whole, non-serialized fields included, and Object references
            // inside them keep pointing at the originals; Unity copies only a struct's serialized
            // fields and remaps its references into the copied hierarchy.
            if (vt.IsPrimitive || vt.IsEnum || value is string || vt.IsValueType) {
                return value;
            }
            if (depth > 7) {
                return null;
            }
            if (value is Array arr) {
                Type et = vt.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) {
                    copy.SetValue(CopyValue(arr.GetValue(i), et, map, depth + 1), i);
                }
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
                Type et = vt.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value) {
                    list.Add(CopyValue(item, et, map, depth + 1));
                }
                return list;
            }
            object inst;
            try {
                inst = Activator.CreateInstance(vt, true);
            } catch (MissingMethodException) {
                inst = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            }
            foreach (FieldInfo f in SerializedFields(vt)) {
                f.SetValue(inst, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
            }
            return inst;
        }
    }
}
