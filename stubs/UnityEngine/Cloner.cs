// Object.Instantiate's engine part: clones a hierarchy or an asset. A clone gets the fields the engine serializes (public or
// [SerializeField], not [NonSerialized]); references to objects inside the cloned hierarchy point at their clones,
// [Serializable] plain objects, arrays and lists are copied, everything else is shared. FillDefaults gives a new object's
// serialized fields what the engine's serializer gives them: never a null string, list, array or [Serializable] object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original is null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is not GameObject && original is not Component)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = asset;
                CopyFields(original, asset, map, 0);
                asset.name = original.name + "(Clone)";
                EngineLoop.Register(asset);
                if (asset is ScriptableObject scriptable)
                {
                    EngineLoop.Awake(scriptable);
                }
                return asset;
            }

            var source = original as GameObject ?? ((Component)original).gameObject;
            var root = CopyHierarchy(source, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component component)
                {
                    CopyFields(component, pair.Value, map, 0);
                }
            }
            root.name = source.name + "(Clone)";
            var transform = root.transform;
            transform.SetParent(parent, false);
            if (position.HasValue)
            {
                transform.position = position.Value;
                transform.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent is null || worldSpace)
            {
                transform.position = source.transform.position;
                transform.rotation = source.transform.rotation;
            }
            Resume(root);
            EngineLoop.RefreshActiveState(root);
            return (Object)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { Suspended = true };
            copy.SetActiveRaw(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.Components)
            {
                if (component is Transform || component.Destroyed)
                {
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.Children)
            {
                CopyHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void Resume(GameObject gameObject)
        {
            gameObject.Suspended = false;
            foreach (var child in gameObject.transform.Children)
            {
                Resume(child.gameObject);
            }
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (var type = source.GetType(); type is not null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
                    }
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        /// <summary>
        /// Fills the null serialized fields of a new object as the engine does: "" for strings, empty lists and arrays, and a
        /// new instance (filled in turn) for [Serializable] classes; [SerializeReference] fields stay null.
        /// </summary>
        internal static void FillDefaults(object target, int depth)
        {
            if (depth >= MaxDepth)
            {
                return;
            }
            for (var type = target.GetType(); type is not null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field) || field.IsDefined(typeof(SerializeReference), false) || field.GetValue(target) is not null)
                    {
                        continue;
                    }
                    var fieldType = field.FieldType;
                    if (fieldType == typeof(string))
                    {
                        field.SetValue(target, "");
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(target, Activator.CreateInstance(fieldType));
                    }
                    else if (fieldType.IsClass && !fieldType.IsAbstract && !fieldType.ContainsGenericParameters
                             && !typeof(Object).IsAssignableFrom(fieldType) && !typeof(Delegate).IsAssignableFrom(fieldType)
                             && fieldType.IsDefined(typeof(SerializableAttribute), false) && !IsFrameworkOrEngineValue(fieldType))
                    {
                        // As the serializer does, a class without a parameterless constructor is made without running one.
                        var value = fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null
                            ? Activator.CreateInstance(fieldType, true)
                            : RuntimeHelpers.GetUninitializedObject(fieldType);
                        FillDefaults(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && (field.Attributes & FieldAttributes.NotSerialized) == 0 && !field.IsLiteral
            && (field.IsPublic || field.IsDefined(typeof(SerializeField), false) || field.IsDefined(typeof(SerializeReference), false));

        /// <summary>The framework's own collections and the engine's value types are not copied field by field.</summary>
        private static bool IsFrameworkOrEngineValue(Type type) =>
            type.Assembly == typeof(object).Assembly || type.Namespace?.StartsWith("System") == true
            || type.IsValueType && type.Assembly == typeof(Object).Assembly;

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value is null)
            {
                return null;
            }
            if (value is Object unityObject)
            {
                return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
            }
            var type = value.GetType();
            // Past the depth limit, arrays, lists and [Serializable] objects are handed to the
            // clone as the original instances, so the two share them. The engine also stops
            // serializing at a depth of 10, but it never shares such data between an original and
            // its clone.
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || depth >= MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            // Each [SerializeReference] value is copied afresh wherever it is met. Two such fields
            // that point at one object therefore get two separate copies here, whereas the engine
            // keeps references of that kind shared within the object it copies.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !IsFrameworkOrEngineValue(type))
            {
                var copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            // An object of any other class, such as a Dictionary or a class without
            // [Serializable], is handed to the clone as the same instance. The engine does not
            // serialize such fields, so its clone keeps whatever its own constructor put there.
            return value;
        }
    }
}
