using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.Tools.References;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TacticMap.Host
{
    /// <summary>
    /// Fills the asset slots the mission leaves empty, as a project holds one asset for each of them: a shared value,
    /// reference or list (Value, Reference) is one asset per slot name, so every component naming its slot the same
    /// way points at the same asset (_selectedWeapon everywhere is one reference); any other asset type (a rule, a
    /// table, a factory) is one asset per type. Scene objects (components, game objects) and engine assets (sprites,
    /// materials) are never made up: those the scene needs are wired by the builder.
    /// </summary>
    public class DefaultAssets
    {
        private readonly Dictionary<string, ScriptableObject> _assets;
        private readonly HashSet<object> _visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly Queue<object> _pending = new Queue<object>();

        /// <summary>Slot names that hold the same asset under another name.</summary>
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { "selectedCharacterInstance", "selectedCharacter" },
            { "selectedUnit", "selectedCharacter" },
            { "selectedSpecialAction", "selectedAction" },
            { "playerTeam", "playerParty" },
            { "enemyTeam", "enemyParty" },
            { "hoveredNodeReference", "hoveredNode" },
            { "objectivesContext", "objectives" },
            { "saContext", "context" },
            { "zoomValue", "zoomFactor" },
            { "bossReference", "boss" },
            { "currentAttack", "attack" },
            { "characterParty", "playerParty" },
            { "enemyReinforcementsContext", "enemyReinforcements" },
        };

        public DefaultAssets(Dictionary<string, ScriptableObject> assets)
        {
            _assets = assets;
        }

        /// <summary>The assets made, by key, for the host's report.</summary>
        public List<string> Made { get; } = new List<string>();

        public void Fill(IEnumerable<Transform> roots)
        {
            foreach (var asset in new List<ScriptableObject>(_assets.Values))
            {
                _pending.Enqueue(asset);
            }

            foreach (var root in roots)
            {
                foreach (var component in root.GetComponentsInChildren<Component>(true))
                {
                    _pending.Enqueue(component);
                }
            }

            while (_pending.Count > 0)
            {
                var target = _pending.Dequeue();
                if (target != null && _visited.Add(target))
                {
                    FillFields(target, 0);
                }
            }
        }

        private void FillFields(object target, int depth)
        {
            if (depth > 6)
            {
                return;
            }

            for (var type = target.GetType(); type != null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                if (type.Assembly == typeof(Object).Assembly && !(target is ScriptableObject))
                {
                    continue;
                }

                // A value reference without its asset holds its constant: its slot stays empty.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Values.ValueReference<,>))
                {
                    continue;
                }

                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Scene.IsSerialized(field))
                    {
                        continue;
                    }

                    var value = field.GetValue(target);
                    var fieldType = field.FieldType;
                    if (value is Object unityObject)
                    {
                        if (unityObject is ScriptableObject)
                        {
                            _pending.Enqueue(unityObject);
                        }

                        continue;
                    }

                    if (value == null && IsFillable(fieldType))
                    {
                        field.SetValue(target, GetAsset(fieldType, field.Name));
                        _pending.Enqueue(field.GetValue(target));
                    }
                    else if (value is IList list && !(value is string))
                    {
                        foreach (var item in list)
                        {
                            if (item is ScriptableObject asset)
                            {
                                _pending.Enqueue(asset);
                            }
                            else if (item != null && IsSerializableClass(item.GetType()))
                            {
                                FillFields(item, depth + 1);
                            }
                        }
                    }
                    else if (value != null && IsSerializableClass(value.GetType()))
                    {
                        FillFields(value, depth + 1);
                    }
                    else if (value != null && IsSerializableStruct(value.GetType()))
                    {
                        // A struct is filled as a boxed copy, then written back.
                        FillFields(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private ScriptableObject GetAsset(Type type, string fieldName)
        {
            var key = Key(type, fieldName);
            if (!_assets.TryGetValue(key, out var asset))
            {
                asset = ScriptableObject.CreateInstance(type);
                asset.name = Name(type, fieldName);
                _assets[key] = asset;
                Made.Add(key);
            }

            return asset;
        }

        /// <summary>
        /// The key of the asset a slot holds: the type alone for the project's single assets (the flow manager, the
        /// factories, the rules...), else the type (with its type arguments) and the slot's name.
        /// </summary>
        public static string Key(Type type, string slotName)
        {
            return IsSingle(type) ? type.FullName : (type.IsGenericType ? type.ToString() : type.Name) + " " + SlotName(slotName);
        }

        /// <summary>
        /// The asset's name: the type's for a single asset, else the type and the slot's name.
        /// </summary>
        public static string Name(Type type, string slotName) => IsSingle(type) ? type.Name : Key(type, slotName);

        /// <summary>
        /// Types the project holds one asset of, whatever the slot is called.
        /// </summary>
        private static bool IsSingle(Type type)
        {
            if (typeof(Reference).IsAssignableFrom(type) || IsValue(type))
            {
                return false;
            }

            for (var t = type; t != null; t = t.BaseType)
            {
                if (SingleBaseTypes.Contains(t.Name))
                {
                    return true;
                }
            }

            return false;
        }

        private static readonly HashSet<string> SingleBaseTypes = new HashSet<string>
        {
            "TacticMapFlowManager", "TacticMapFactory", "CharacterInstanceFactory", "UnitsRangeCache", "UnitsTrackedData",
            "MissionObjectiveEvaluator", "AttackManager", "ApplyDamage", "EquipWeapon", "ApplyStatus", "CanReviveComputer",
            "AttackDamagePreview", "ApplyAdrenaline", "HealManager", "WeaponSlotsConstraints", "PropModuleConfigTable",
            "AttackComputer", "GraphComputer", "PathComputer", "AttackPostProcessor", "PathPostProcessor", "FlowPostProcessor",
            "DamageComputer", "StatusComputer", "SpecialActionPostProcessor", "CanReviveBaseComputer",
            "ReinforcementTacticMapContext", "WeaponFxTable", "AbstractAiTable", "AbstractBossTable", "DepthSorting",
            "AlertLevelContext", "PrisonerFactory", "MinerFactory", "VehicleInstanceFactory", "BossInstanceFactory",
            "AbilitySpecialActionsTable", "AbilitiesTable", "AbilityModifiersTable", "AbilityWeaponModifiersTable",
            "StatusesTable", "WeaponsTable", "EnemySheetsTable",
        };

        private static string SlotName(string fieldName)
        {
            var name = fieldName.TrimStart('_');
            if (name.Length > 0)
            {
                name = char.ToLowerInvariant(name[0]) + name.Substring(1);
            }

            return Aliases.TryGetValue(name, out var alias) ? alias : name;
        }

        private static bool IsValue(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Values.Value<>))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>A slot to fill; a reinforcements config stays empty, as a room or mission without one has none.</summary>
        private static bool IsFillable(Type type) =>
            typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
            && type.Assembly != typeof(Object).Assembly && type != typeof(Rentetor.ValleLia.LevelBuilding.EnemyReinforcementsConfig);

        private static bool IsSerializableClass(Type type) =>
            type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly == typeof(Rentetor.ValleLia.TacticMap.TilemapGraph).Assembly;

        private static bool IsSerializableStruct(Type type) =>
            type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.IsDefined(typeof(SerializableAttribute), false)
            && type.Assembly == typeof(Rentetor.ValleLia.TacticMap.TilemapGraph).Assembly;

    }
}
