/*
 * Answers outcome and query questions about a party's units on the tactic map. It counts lost,
 * killed, alive, in-zone or selectable units, finds units by sheet, ability, status or node, and
 * fills caller lists. Most checks skip assist units via party.IsAssist. Each method walks either
 * party.Instances or party.AllInstances, so two similar filters can give different counts
 * depending on the collection used. Methods named Pool... return a PoolableList that owns the
 * output list; callers wrap it in using, as the Count... methods and Closest do here, and must not
 * keep the list after disposal.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public static class CharacterPartyExtensions
    {
		/// <summary>
		/// Returns true as soon as one non-assist unit is dead and cannot be revived; with no
		/// canReviveComputer, every dead unit counts as lost. Example: assist A is dead, B is dead
		/// but revivable and C is alive, so the result is false; passing null instead makes B lost
		/// and gives true. A null party gives false.
		/// </summary>
		public static bool HasLostAnyUnit(
			this CharacterParty party, CanReviveComputer canReviveComputer = null)
		{
			if (party.IsNull()) return false;
			foreach (CharacterInstance unit in party.AllInstances)
			{
				if (party.IsAssist(unit)) continue;
				if (unit.Alive) continue;
				if (canReviveComputer.IsNull() || !canReviveComputer.CanRevive(unit)) return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns false at the first non-assist unit that is alive or revivable, so it is true
		/// only when none remain; a party with no non-assist units gives true. canReviveComputer
		/// has no null check and is called for every dead non-assist unit, so it must be non-null
		/// whenever one is dead.
		/// </summary>
		public static bool HasLostAllUnits(
			this CharacterParty party, CanReviveComputer canReviveComputer)
		{
			if (party.IsNull()) return false;
			foreach (CharacterInstance unit in party.AllInstances)
			{
				if (party.IsAssist(unit)) continue;
				if (unit.Alive || canReviveComputer.CanRevive(unit)) return false;
			}
			return true;
		}
		
		/// <summary>
		/// Counts dead units that the map flags as targets, walking AllInstances; assists are not
		/// skipped here. A null party or map gives 0.
		/// </summary>
		public static int GetKilledTargets(this CharacterParty party, TacticMapGraph tacticMap)
		{
			if (party.IsNull() || tacticMap == null) return 0;
			int count = 0;
			foreach (CharacterInstance unit in party.AllInstances)
			{
				if (!tacticMap.IsTarget(unit)) continue;
				if (unit.Alive) continue;
				count++;
			}
			return count;
		}
		
		/// <summary>
		/// The same count with the arguments swapped, so it can be called from the map side.
		/// </summary>
		public static int GetKilledTargets(this TacticMapGraph tacticMap, CharacterParty party) => 
			party.GetKilledTargets(tacticMap);

		/// <summary>
		/// True when every non-assist unit's CurrentNode is in zone; an empty party gives true.
		/// zone.Contains is a linear search for each unit.
		/// </summary>
		public static bool EveryoneIsInZone(this CharacterParty party, List<Node> zone)
		{
			foreach (CharacterInstance unit in party.Instances)
			{
				if (party.IsAssist(unit)) continue;
				if (!zone.Contains(unit.CurrentNode)) return false;
			}
			return true;
		}
		
		/// <summary>
		/// Counts every match instead of stopping early, so partial occupancy can be reported;
		/// assists are excluded.
		/// </summary>
		public static int UnitsInZoneCount(this CharacterParty party, List<Node> zone)
		{
			int count = 0;
			foreach (CharacterInstance unit in party.Instances)
			{
				if (party.IsAssist(unit)) continue;
				if (zone.Contains(unit.CurrentNode)) count++;
			}
			return count;
		}

		/// <summary>
		/// Walks AllInstances and counts each non-assist unit, whatever its Alive flag.
		/// </summary>
		public static int UnitsCount(this CharacterParty party)
		{
			int count = 0;
			foreach (var unit in party.AllInstances)
			{
				if (party.IsAssist(unit)) continue;
				count++;
			}
			return count;
		}
		/// <summary>
		/// The same non-assist count as UnitsCount, but over party.Instances instead of
		/// AllInstances.
		/// </summary>
		public static int UnitsAliveCount(this CharacterParty party)
		{
			int count = 0;
			foreach (var unit in party.Instances)
			{
				if (party.IsAssist(unit)) continue;
				count++;
			}
			return count;
		}
		
		/// <summary>
		/// Counts non-assist units that are alive or that canReviveComputer says can be revived;
		/// the computer is only asked about dead units.
		/// </summary>
		public static int UnitsAliveOrReviveableCount(this CharacterParty party, CanReviveComputer canReviveComputer)
		{
			int count = 0;
			foreach (var unit in party.AllInstances)
			{
				if (party.IsAssist(unit)) continue;
				if (unit.Alive || canReviveComputer.CanRevive(unit))
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Takes a pooled list, fills it with the nodes of the units in Instances, and returns its
		/// owner; dispose the owner to give the list back.
		/// </summary>
		public static PoolableList<Node> PoolNodes(this CharacterParty party, out List<Node> nodes)
		{
			PoolableList<Node> list = PoolableList<Node>.Pool(out nodes);
			party.FillNodes(nodes);
			return list;
		}
		
		public static void FillNodes(this CharacterParty party, List<Node> nodes)
		{
			party.Instances.FillNodes(nodes);
		}

		/// <summary>
		/// Returns the first unit in Instances whose CurrentNode is node; unitOnNode is null on a
		/// miss.
		/// </summary>
		public static bool ContainsNode(this CharacterParty party, Node node, out CharacterInstance unitOnNode)
		{
			foreach (CharacterInstance unit in party.Instances)
			{
				if (unit.CurrentNode != node) continue;
				unitOnNode = unit;
				return true;
			}
			unitOnNode = null;
			return false;
		}
		
		/// <summary>
		/// Picks the node nearest to node among the party's nodes, then maps it back to the unit
		/// standing there through ContainsNode. Returns null when no unit is found on the chosen
		/// node. The node list is used only inside the using block.
		/// </summary>
		public static CharacterInstance Closest(this CharacterParty party, Node node)
		{
			using (party.PoolNodes(out List<Node> nodes))
			{
				Node closestNode = nodes.GetClosestInRange(node);
				if (party.ContainsNode(closestNode, out var unit)) return unit;
				return null;
			}
		}
		
		/// <summary>
		/// TryGetUnit searches AllInstances and TryGetUnitAlive searches Instances; each returns
		/// its match in unit.
		/// </summary>
		public static bool TryGetUnit(this CharacterParty party, CharacterSheet sheet, 
			out CharacterInstance unit) => party.AllInstances.TryGetUnitBySheet(sheet, false, out unit);
		
		public static bool TryGetUnit(this CharacterParty party, List<CharacterSheet> sheets,
			out CharacterInstance unit) => party.AllInstances.TryGetUnitBySheet(sheets, out unit);
		
		public static bool TryGetUnitAlive(this CharacterParty party, CharacterSheet sheet, 
			out CharacterInstance unit) => party.Instances.TryGetUnitBySheet(sheet, out unit);
		
		public static bool TryGetUnitAlive(this CharacterParty party, List<CharacterSheet> sheets,
			out CharacterInstance unit) => party.Instances.TryGetUnitBySheet(sheets, out unit);
		
		public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheet(this CharacterParty party, 
			CharacterSheet sheet, out List<CharacterInstance> unitsWithSheet) => party.Instances.PoolUnitsWithSheet(sheet, out unitsWithSheet);
		
		public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheets(this CharacterParty party, 
			List<CharacterSheet> sheets, out List<CharacterInstance> unitsWithSheet) => party.Instances.PoolUnitsWithSheets(sheets, out unitsWithSheet);
		
		public static PoolableList<CharacterInstance> PoolUnitsExcludingSheets(this CharacterParty party, 
			List<CharacterSheet> forbidden, out List<CharacterInstance> units) => party.AllInstances.PoolUnitsExcludingSheets(forbidden, out units);
		
		public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheet(this CharacterParty party, 
			EnemySheet sheet, out List<CharacterInstance> unitsWithSheet) => party.Instances.PoolUnitsWithSheet(sheet, out unitsWithSheet);
		
		public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheets(this CharacterParty party, 
			List<EnemySheet> sheets, out List<CharacterInstance> unitsWithSheet) => party.Instances.PoolUnitsWithSheets(sheets, out unitsWithSheet);
		
		/// <summary>
		/// Counts through PoolUnitsAliveWithSheet, so only units in Instances with that sheet are
		/// counted.
		/// </summary>
		public static int CountUnitsWithSheet(this CharacterParty party, CharacterSheet sheet)
		{
			using (party.PoolUnitsAliveWithSheet(sheet, out List<CharacterInstance> unitsWithSheet))
				return unitsWithSheet.Count;
		}

		/// <summary>
		/// Looks the sheet up in AllInstances, then requires the match to be dead. When the unit is
		/// found but alive, this returns false with unit still set.
		/// </summary>
		public static bool TryGetUnitDead(this CharacterParty party, CharacterSheet sheet, out CharacterInstance unit) => 
			party.AllInstances.TryGetUnitBySheet(sheet, false, out unit) && !unit.Alive;

		public static bool TryGetUnitDead(this CharacterParty party, List<CharacterSheet> sheets, out CharacterInstance unit) => 
			party.AllInstances.TryGetUnitBySheet(sheets, out unit) && !unit.Alive;
		
		/// <summary>
		/// Appends to units without clearing it, skipping nulls and duplicates. Returns true if any
		/// unit in Instances has the ability, even when that unit was already in the list.
		/// </summary>
		public static bool TryFillUnitsWithAbility(this CharacterParty party, Ability ability, List<CharacterInstance> units)
		{
			bool found = false;
			foreach (var unit in party.Instances)
			{
				if (!unit.HasAbility(ability)) continue;
				units.AddNotNullNoDuplicate(unit);
				found = true;
			}
			return found;
		}
		
		public static PoolableList<CharacterInstance> PoolUnitsWithAbility(this CharacterParty party, Ability ability, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			party.TryFillUnitsWithAbility(ability, units);
			return poolable;
		}
		
		public static bool AnyHasAbility(this CharacterParty party, Ability ability)
		{
			foreach (var instance in party.Instances)
				if (instance.HasAbility(ability)) return true;
			return false;
		}
		public static int CountUnitsWithAbility(this CharacterParty party, Ability ability)
		{
			using (party.PoolUnitsWithAbility(ability, out List<CharacterInstance> units))
				return units.Count;
		}
		
		public static PoolableList<CharacterInstance> PoolUnitsWithStatus(this CharacterParty party, Status status, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			party.Instances.FillUnitsWithStatus(status, units);
			return poolable;
		}
		
		/// <summary>
		/// Keeps only units that are players, not assists, and alive.
		/// </summary>
		public static PoolableList<CharacterInstance> PoolActualPlayerUnitsAlive(this CharacterParty party, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			foreach (var unit in party.Instances)
			{
				if (!unit.IsPlayer()) continue;
				if (party.IsAssist(unit)) continue;
				if (!unit.Alive) continue;
				units.AddNotNullNoDuplicate(unit);
			}
			return poolable;
		}
		
		/// <summary>
		/// The same player and non-assist filter over AllInstances without the Alive check, so dead
		/// player units are included.
		/// </summary>
		public static PoolableList<CharacterInstance> PoolActualPlayerUnits(this CharacterParty party, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			foreach (var unit in party.AllInstances)
			{
				if (!unit.IsPlayer()) continue;
				if (party.IsAssist(unit)) continue;
				units.AddNotNullNoDuplicate(unit);
			}
			return poolable;
		}
		
		public static int CountActualPlayerUnitsAlive(this CharacterParty party)
		{
			using (party.PoolActualPlayerUnitsAlive(out List<CharacterInstance> units))
				return units.Count;
		}
		
		public static void KillAllImmediate(this CharacterParty party)
		{
			if (party.IsNotNull())
				party.Instances.KillAllImmediate(true);
		}

		public static PoolableList<CharacterInstance> PoolSelectablePlayerUnits(this CharacterParty party, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			party.FillSelectablePlayerUnits(units);
			return poolable;
		}

		/// <summary>
		/// Returns an empty pooled list when party or UnselectableSheets is null. Unlike
		/// FillSelectablePlayerUnits, it walks AllInstances and keeps dead units that still have a
		/// CurrentNode; only units that are both dead and off the map are dropped.
		/// </summary>
		public static PoolableList<CharacterInstance> PoolAllSelectablePlayerUnits(this CharacterParty party, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			if (units == null || party.IsNull() || party.UnselectableSheets.IsNull()) return poolable;
			foreach (var c in party.AllInstances)
			{
				if (c.Alive == false && c.CurrentNode == null) continue;
				if (party.UnselectableSheets.Contains(c.Sheet)) continue;
				units.AddNotNullNoDuplicate(c);
			}
			return poolable;
		}

		/// <summary>
		/// Appends alive units from Instances whose sheet is not in UnselectableSheets; nothing is
		/// added when party or UnselectableSheets is null.
		/// </summary>
		public static void FillSelectablePlayerUnits(this CharacterParty party, List<CharacterInstance> units)
		{
			if (units == null || party.IsNull() || party.UnselectableSheets.IsNull()) return;
			foreach (var unit in party.Instances)
			{
				if (!unit.Alive) continue;
				if (party.UnselectableSheets.Contains(unit.Sheet)) continue;
				units.AddNotNullNoDuplicate(unit);
			}
		}

		/// <summary>
		/// When selectableOnly is true, units are filtered by UnselectableSheets; when false, every
		/// alive unit is taken, including assists and unselectable ones.
		/// </summary>
		public static PoolableList<CharacterInstance> PoolUnits(this CharacterParty party, bool selectableOnly, out List<CharacterInstance> units)
		{
			if (selectableOnly) return party.PoolSelectablePlayerUnits(out units);
			return party.PoolUnitsAlive(out units);
		}
		
		public static PoolableList<CharacterInstance> PoolUnitsAlive(this CharacterParty party, out List<CharacterInstance> units)
		{
			PoolableList<CharacterInstance> poolable = PoolableList<CharacterInstance>.Pool(out units);
			if (party.IsNotNull())
			{
				foreach (var unit in party.Instances)
				{
					if (!unit.Alive) continue;
					units.AddNotNullNoDuplicate(unit);
				}
			}

			return poolable;
		}

		/// <summary>
		/// A null UnselectableSheets makes every unit selectable here, while the fill and pool
		/// methods above return nothing in that case.
		/// </summary>
		public static bool IsSelectable(this CharacterParty party, CharacterInstance unit)
		{
			if (party.IsNull() || unit.IsNull()) return false;
			if (party.UnselectableSheets.IsNull()) return true;
			return !party.UnselectableSheets.Contains(unit.Sheet);
		}

		public static void CountEnemyLevels(this CharacterParty party, out int lv1, out int lv2, out int lv3)
		{
			party.Instances.CountEnemyLevels(out lv1, out lv2, out lv3);
		}
    }
}
