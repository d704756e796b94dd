using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The objective computers the game's scene holds in the evaluator, each answering for its own objective types, and
    /// the objectives --objective TYPE and --secondary TYPE give the mission: each type builds its objective (its type
    /// and values) and what it needs on the map.
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>
        /// Every computer joins the evaluator; the objective the options name replaces the mission's main or secondary
        /// one.
        /// </summary>
        private void BuildObjectives()
        {
            var kinds = new Dictionary<string, Func<MissionObjective>>();
            var computers = new List<ScriptableObject>();
            AddMinersComputers(computers);
            AddMapObjectives(kinds, computers);
            AddEscortComputers(computers);
            _mission.Evaluator.Set("_computers", _mission.Evaluator.Get<IEnumerable>("_computers").Cast<object>().Concat(computers).ToList());

            var sheet = Slot<MissionSheetReference>("mission").Object;
            foreach (var (option, slot) in new[] { ("--objective", "_objectives"), ("--secondary", "_secondaryObjectives") })
            {
                var type = Option(option);
                if (type == null)
                {
                    continue;
                }

                if (!kinds.TryGetValue(type, out var kind))
                {
                    throw new ArgumentException($"{option} {type}: the types are {string.Join(", ", kinds.Keys)}");
                }

                sheet.Set(slot, new List<MissionObjective> { kind() });
            }
        }

        /// <summary>An objective of the type, with its numbers keyed by their characteristics.</summary>
        private MissionObjective Objective(string name, string type, params (Characteristic characteristic, int value)[] values)
        {
            var valueType = typeof(MissionObjective).GetNestedType("Value", System.Reflection.BindingFlags.NonPublic);
            var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(valueType));
            foreach (var (characteristic, value) in values)
            {
                list.Add(System.Activator.CreateInstance(valueType, true).Set("characteristic", characteristic).Set("value", value));
            }

            return Scene.Asset<MissionObjective>(name).Set("_objectiveType", Slot<MissionObjectiveType>(type)).Set("_values", list);
        }
    }
}
