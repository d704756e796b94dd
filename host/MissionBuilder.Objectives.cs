using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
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
            BuildTurnObjectives(kinds, computers);
            BuildKillObjectives(kinds, computers);
            BuildDamageObjectives(kinds, computers);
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

        /// <summary>The turns a turn-limited objective allows (win, survive, kill all the enemies, kill the targets).</summary>
        public const int ObjectiveTurns = 2;

        /// <summary>The enemies to kill (in all, in one turn), those the named unit kills, the targets it kills.</summary>
        public const int EnemiesToKill = 2;
        public const int EnemiesToKillWithUnit = 1;
        public const int TargetsToKillWithUnit = 2;

        /// <summary>The damage the squad, or the named unit, may take at most.</summary>
        public const int MaximumDamage = 6;
        public const int MaximumDamageWithUnit = 3;

        /// <summary>The yard's Grunt marked as the target to kill, and the one to kill last (by their spawn points).</summary>
        public static readonly Vector2Int TargetCell = EnemySpawnCells[0];
        public static readonly Vector2Int LastTargetCell = EnemySpawnCells[1];

        private const string Texts = "Objectives";

        /// <summary>
        /// The objectives of turns and of the squad's lives: win within turns, survive (one unit, the whole squad for some
        /// turns, the whole squad), reach the exit (within turns, or everyone with no loss), each computer with its
        /// types, characteristics and texts.
        /// </summary>
        private void BuildTurnObjectives(Dictionary<string, Func<MissionObjective>> kinds, List<ScriptableObject> computers)
        {
            var turns = Slot<Characteristic>("turnsCount");
            Slot("LocalizeVariableDescription", "turnsDescription").Set("_smartKey", "turns");
            Slot("LocalizeVariableDescription", "turnsLeftDescription").Set("_smartKey", "turnsLeft");
            Slot("LocalizeVariableDescription", "countDescription").Set("_smartKey", "count");

            computers.Add(Scene.Asset("WinInXTurnsComputer", "WinInXTurnsComputer")
                .Set("_localizedDescription", Line(Texts, "WinInXTurns", "Win within {turns} turn(s)"))
                .Set("_localizedDetails", Line(Texts, "WinInXTurnsDetails", "{turnsLeft} of {turns} turn(s) left")));
            kinds["winInXTurns"] = () => Objective("Win in turns", "winInXTurns", (turns, ObjectiveTurns));

            computers.Add(Scene.Asset("SurviveObjectiveComputer", "SurviveObjectiveComputer")
                .Set("_localizedDescriptionOneSurvivorXTurn", Line(Texts, "SurviveOne", "Keep a unit alive for {turns} turn(s)"))
                .Set("_localizedDescriptionWholeTeamXTurn", Line(Texts, "SurviveTeamXTurns", "Keep the whole squad alive for {turns} turn(s)"))
                .Set("_localizedDescriptionWholeTeam", Line(Texts, "SurviveTeam", "Lose no unit"))
                .Set("_localizedDetailsXTurn", Line(Texts, "SurviveDetails", "{turnsLeft} turn(s) left")));
            kinds["surviveOneSurvivorXTurn"] = () => Objective("Survive with one unit", "surviveOneSurvivorXTurn", (turns, ObjectiveTurns));
            kinds["surviveWholeTeamXTurn"] = () => Objective("Survive with the squad", "surviveWholeTeamXTurn", (turns, ObjectiveTurns));
            kinds["surviveWholeTeam"] = () => Objective("Lose no unit", "surviveWholeTeam");

            computers.Add(Scene.Asset("ReachExitZoneObjectiveComputer", "ReachExitZoneObjectiveComputer")
                .Set("_localizedDescriptionXTurn", Line(Texts, "ReachExitXTurns", "Bring {count} unit(s) to the exit within {turns} turns"))
                .Set("_localizedDetailsXTurn", Line(Texts, "ReachExitXTurnsDetails", "{turnsLeft} turn(s) left"))
                .Set("_localizedDescriptionNoLoss", Line(Texts, "ReachExitNoLoss", "Bring the whole squad to the exit without a loss")));
            kinds["reachExitZoneNoUnitLoss"] = () =>
            {
                if (!Has("--exit"))
                {
                    BuildExitSquares();
                }

                return Objective("Reach the exit with no loss", "reachExitZoneNoUnitLoss");
            };
        }

        /// <summary>
        /// The objectives of kills: all the enemies within turns, the boss, some enemies (in all, in one turn, by a unit
        /// the text names), the targets (within turns, some by the named unit) and the target to kill last; the kills
        /// are read from the tracked data, which records each attack's kills and damage.
        /// </summary>
        private void BuildKillObjectives(Dictionary<string, Func<MissionObjective>> kinds, List<ScriptableObject> computers)
        {
            var turns = Slot<Characteristic>("turnsCount");
            var count = Slot<Characteristic>("enemiesToKillCount");
            Slot("LocalizeVariableDescription", "remainingDescription").Set("_smartKey", "remaining");
            Slot("LocalizeVariableDescription", "targetsRemainingDescription").Set("_smartKey", "remaining");
            Slot("LocalizeVariableDescription", "targetsCountDescription").Set("_smartKey", "count");
            Slot("LocalizeVariableDescription", "character").Set("_smartKey", "unit");
            RecordTrackedData();

            _mission.Evaluator.Get<IEnumerable>("_computers").Cast<ScriptableObject>().Single(c => c.name == "KillAllEnemiesObjectiveComputer")
                .Set("_localizedDescriptionXTurn", Line(Texts, "KillAllEnemiesXTurns", "Kill all the enemies within {turns} turn(s)"))
                .Set("_localizedDetailsXTurn", Line(Texts, "KillAllEnemiesXTurnsDetails", "{turnsLeft} of {turns} turn(s) left"));
            kinds["killAllEnemiesInXTurn"] = () => Objective("Kill all enemies in turns", "killAllEnemiesInXTurn", (turns, ObjectiveTurns));

            Slot("LocalizeVariableDescription", "powsRemainingDescription").Set("_smartKey", "remaining");
            _mission.Evaluator.Get<IEnumerable>("_computers").Cast<ScriptableObject>().Single(c => c.name == "FreePrisonersObjectiveComputer")
                .Set("_localizedDetails", Line(Texts, "FreePrisonersDetails", "{remaining} of {count} left"));

            computers.Add(Scene.Asset("KillBossObjectiveComputer", "KillBossObjectiveComputer")
                .Set("_localizedDescription", Line(Texts, "KillBoss", "Kill Aeshi Nero")));

            computers.Add(Scene.Asset("KillXEnemiesObjectiveComputer", "KillXEnemiesObjectiveComputer")
                .Set("_localizedDescription", Line(Texts, "KillXEnemies", "Kill {count} enemies"))
                .Set("_localizedDetails", Line(Texts, "KillXEnemiesDetails", "{remaining} of {count} left")));
            kinds["killXEnemies"] = () => Objective("Kill enemies", "killXEnemies", (count, EnemiesToKill));

            computers.Add(Scene.Asset("KillXEnemiesIn1TurnObjectiveComputer", "KillXEnemiesIn1TurnObjectiveComputer")
                .Set("_objectiveType", Slot<MissionObjectiveType>("killXEnemiesIn1Turn"))
                .Set("_localizedDescription", Line(Texts, "KillXEnemiesIn1Turn", "Kill {count} enemies in one turn"))
                .Set("_localizedDetails", Line(Texts, "KillXEnemiesIn1TurnDetails", "{remaining} of {count} left this turn")));
            kinds["killXEnemiesIn1Turn"] = () => Objective("Kill enemies in one turn", "killXEnemiesIn1Turn", (count, EnemiesToKill));

            computers.Add(Scene.Asset("KillXEnemiesWithYObjectiveComputer", "KillXEnemiesWithYObjectiveComputer")
                .Set("_objectiveType", Slot<MissionObjectiveType>("killXEnemiesWithY"))
                .Set("_localizedDescription", Line(Texts, "KillXEnemiesWithY", "Kill {count} enemies with the {unit}"))
                .Set("_localizedDetails", Line(Texts, "KillXEnemiesWithYDetails", "{unit}: {remaining} of {count} left")));
            kinds["killXEnemiesWithY"] = () => NamingUnits(Objective("Kill enemies with a unit", "killXEnemiesWithY", (count, EnemiesToKillWithUnit)));

            var targetsWithUnit = Scene.Asset("KillXTargetsWithYObjectiveComputer", "KillXTargetsWithYObjectiveComputer")
                .Set("_objectiveType", Slot<MissionObjectiveType>("killXTargetsWithY"))
                .Set("_localizedDescription", Line(Texts, "KillXTargetsWithY", "Kill {count} targets with the {unit}"))
                .Set("_localizedDetails", Line(Texts, "KillXTargetsWithYDetails", "{unit}: {remaining} of {count} left"))
                .Set("_localizedFeedback", Line(Texts, "Target", "Target"));
            computers.Add(targetsWithUnit);
            kinds["killXTargetsWithY"] = () => NamingUnits(Objective("Kill targets with a unit", "killXTargetsWithY", (count, TargetsToKillWithUnit)));

            computers.Add(Scene.Asset("KillTargetsObjectiveComputer", "KillTargetsObjectiveComputer")
                .Set("_localizedFeedback", Line(Texts, "Target", "Target"))
                .Set("_localizedDescription", Line(Texts, "KillTargets", "Kill the targets"))
                .Set("_localizedDescriptionXTurn", Line(Texts, "KillTargetsXTurns", "Kill the targets within {turns} turn(s)"))
                .Set("_localizedDetails", Line(Texts, "KillTargetsDetails", "{remaining} of {count} target(s) left"))
                .Set("_localizedDetailsXTurns", Line(Texts, "KillTargetsXTurnsDetails", "{remaining} of {count} target(s) left, {turnsLeft} turn(s) left")));
            kinds["killTargets"] = () => Targeting(Objective("Kill the targets", "killTargets"), TargetCell, EEnemySpawnPointTag.Ambush);
            kinds["killTargetsInXTurn"] = () => Targeting(Objective("Kill the targets in turns", "killTargetsInXTurn", (turns, ObjectiveTurns)), TargetCell, EEnemySpawnPointTag.Ambush);

            computers.Add(Scene.Asset("KillTargetLastObjectiveComputer", "KillTargetLastObjectiveComputer")
                .Set("_killTargetLast", Slot<MissionObjectiveType>("killTargetLast"))
                .Set("_localizedFeedback", Line(Texts, "LastTarget", "Last"))
                .Set("_localizedDescription", Line(Texts, "KillTargetLast", "Kill the marked enemy last")));
            kinds["killTargetLast"] = () => Targeting(Objective("Kill the target last", "killTargetLast"), LastTargetCell, EEnemySpawnPointTag.Sleeping);

            // The unit factory marks the targets of the objectives that ask for them: on their spawn points, or picked at
            // random by the targets-with-a-unit computer. It marks them anew on a restore, so their saved status stays
            // out.
            var target = Slot<Status>("target");
            target.name = "Target";
            Slot<Rentetor.ValleLia.TacticMap.Statuses.StatusList>("unrestorableStatuses").Set(new List<Status> { target });
            One<CharacterInstanceFactory>()
                .Set("_killTargets", new List<MissionObjectiveType> { Slot<MissionObjectiveType>("killTargets"), Slot<MissionObjectiveType>("killTargetsInXTurn"), Slot<MissionObjectiveType>("killXTargetsWithY") })
                .Set("_killLastTarget", new List<MissionObjectiveType> { Slot<MissionObjectiveType>("killTargetLast") })
                .Set("_killTargetsWithUnit", targetsWithUnit)
                .Set("_targetStatus", target);
        }

        /// <summary>The objectives of the damage the squad, or a unit the text names, takes.</summary>
        private void BuildDamageObjectives(Dictionary<string, Func<MissionObjective>> kinds, List<ScriptableObject> computers)
        {
            var maximum = Slot<Characteristic>("maximumDamage");
            computers.Add(Scene.Asset("TakeXDamageOrLessObjectiveComputer", "TakeXDamageOrLessObjectiveComputer")
                .Set("_objectiveType", Slot<MissionObjectiveType>("takeXDamageOrLess"))
                .Set("_localizedDescription", Line(Texts, "TakeXDamageOrLess", "Take {count} damage or less"))
                .Set("_localizedDetails", Line(Texts, "TakeXDamageOrLessDetails", "{remaining} of {count} taken")));
            kinds["takeXDamageOrLess"] = () => Objective("Take little damage", "takeXDamageOrLess", (maximum, MaximumDamage));

            computers.Add(Scene.Asset("TakeXDamageOrLessWithYObjectiveComputer", "TakeXDamageOrLessWithYObjectiveComputer")
                .Set("_objectiveType", Slot<MissionObjectiveType>("takeXDamageOrLessWithY"))
                .Set("_localizedDescription", Line(Texts, "TakeXDamageOrLessWithY", "The {unit} takes {count} damage or less"))
                .Set("_localizedDetails", Line(Texts, "TakeXDamageOrLessWithYDetails", "{unit}: {remaining} of {count} taken")));
            kinds["takeXDamageOrLessWithY"] = () => NamingUnits(Objective("A unit takes little damage", "takeXDamageOrLessWithY", (maximum, MaximumDamageWithUnit)));
        }

        /// <summary>
        /// The tracked data records each attack (its kills, the targets killed, the damage dealt), the enemies' too.
        /// </summary>
        private void RecordTrackedData() => BeforeAfterAttack(One("RecordFragsAttackPostProcessor"));

        /// <summary>The squad's names, which the text of an objective that names one of its units reads.</summary>
        private MissionObjective NamingUnits(MissionObjective objective)
        {
            foreach (var sheet in new[] { _ranger, _gunner })
            {
                sheet.Set("_displayName", Line("Characters", sheet.name, sheet.name));
            }

            return objective;
        }

        /// <summary>The yard's Grunt on the cell is marked by its spawn point's tag (the factory reads its tags so).</summary>
        private MissionObjective Targeting(MissionObjective objective, Vector2Int cell, EEnemySpawnPointTag tag)
        {
            var spawn = _mission.RoomPrefab.GetComponentsInChildren<EnemySpawnPoint>(true).Single(s => s.name == $"EnemySpawn {cell.x},{cell.y}");
            spawn.tags.Add(tag);
            return objective;
        }
}
}
