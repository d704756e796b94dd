/*
 * Extension methods over CharacterInstance, lists of units, VehicleInstance and TacticMapGraph
 * that answer turn questions (whether a unit or side still has something to do), query and equip
 * weapons, read characteristics under temporary modifiers, filter parties by sheet, status,
 * ability or damage, kill units, and drive animations, shadows and effects on the unit's view.
 * Filtering helpers come in two shapes: Fill methods append into a list the caller owns, while
 * Pool methods rent a PoolableList, fill it through an out parameter and return the handle, which
 * callers in this file dispose with a using block to hand the list back. Reads that take Modifiers
 * apply them just before the read and withdraw them just after, going through the vehicle when the
 * unit rides one. Animation helpers return IEnumerator routines, or null when there is nothing to
 * play, so they can be chained with yield return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Sirenix.Utilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Stateless helpers; every method reads or acts on the objects passed in and keeps nothing
    /// between calls.
    /// </summary>
    public static class CharacterInstanceExtensions
    {
        /// <summary>
        /// Side-level check: returns true as soon as one agent still has something to do, false for
        /// an empty list. The per-unit rules live in the CharacterInstance overload below.
        /// </summary>
        public static bool HasAvailableActions(this TacticMapGraph graph, List<CharacterInstance> agents)
        {
            foreach (CharacterInstance character in agents)
            {
                if (character.HasAvailableActions(graph))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks run from cheapest to most situational and stop at the first hit. Null or dead
        /// units never count. A unit riding a vehicle is judged only on the vehicle's move and
        /// attack, so its own abilities, nearby interactibles and prisoners are not considered in
        /// that case. Otherwise the unit's move, attack, self move, self attack and special action
        /// come first, then an interactible or an unrescued prisoner within range 1 of its node.
        /// </summary>
        public static bool HasAvailableActions(this CharacterInstance unit, TacticMapGraph tacticMap)
        {
            if (unit == null || !unit.Alive)
            {
                return false;
            }
            
            // A unit in a vehicle acts through the vehicle
            if (unit.IsInVehicle() && unit.Vehicle.IsNotNull())
            {
                return unit.Vehicle.CanMove() || unit.Vehicle.CanAttack();
            }

            // Any one of the unit's own action checks is enough; the neighbourhood scans below
            // only run when all of them fail.
            if (unit.CanMove() || unit.CanAttack() || unit.CanMoveSelf() || unit.CanAttackSelf() || unit.CanUseSpecialAction())
            {
                return true;
            }

            // If there's an interactible nearby, and we can interact with one once per turn
            Interactible interactible = tacticMap.GetInteractibleInRange(unit.CurrentNode, 1);
            // All three conditions must hold: an interactible in range, one that can still be
            // activated, and a unit still allowed to interact.
            if (interactible != null && interactible.CanBeActivated && unit.CanInteract())
            {
                return true;
            }

            // Is there a prisoner nearby that we can still rescue? If so, return true ; we can still rescue a prisoner during our last action
            PrisonerInstance prisonerInstance = tacticMap.GetPrisonerInRange(unit.CurrentNode, 1);
            // Unlike the interactible case, no check on the unit itself is made here; an unrescued
            // prisoner in range is enough to keep the unit available.
            if (prisonerInstance != null && !prisonerInstance.Rescued)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs both the unit's attack permission and the equipped weapon's own ability to fire;
        /// either one failing returns false.
        /// </summary>
        public static bool CanAttackWithEquippedWeapon(this CharacterInstance unit)
        {
            return unit.CanAttack() && unit.EquippedWeapon.CanFire();
        }

        /// <summary>
        /// Decides whether attacksCount attacks can follow one another with the equipped weapon.
        /// Fails at once if even a single attack is not possible.
        /// </summary>
        public static bool CanChainAttacksWithEquippedWeapon(this CharacterInstance unit, int attacksCount)
        {
            if (!unit.CanAttackWithEquippedWeapon())
            {
                return false;
            }

            int currentAmmo = unit.EquippedWeapon.CurrentAmmo;
            int ammoPerAttack = unit.EquippedWeapon.AmmoPerAttack;

            // Weapons that spend no ammo per attack can chain without limit.
            if (ammoPerAttack <= 0)
            {
                return true;
            }

            // The threshold is the ammo used by the attacks after the first, and current ammo must
            // be strictly above it. Example: AmmoPerAttack 1 and attacksCount 3 give a threshold
            // of 2, so 3 rounds pass and 2 fail. With attacksCount 1 the threshold is 0 and any
            // positive ammo passes.
            int maxAmmoRequiredForNextAttacks = ammoPerAttack * (attacksCount - 1);
            return currentAmmo > maxAmmoRequiredForNextAttacks;
        }

        /// <summary>
        /// Equips the weapon at the given index among all of the unit's weapons. The pooled list is
        /// disposed when the using block ends, on both return paths.
        /// </summary>
        public static bool EquipWeapon(this CharacterInstance agent, int index = 0)
        {
            using (var weaponRef = PoolableList<WeaponInstance>.Pool())
            {
                agent.FillWeapons(weaponRef.List, EWeaponInstanceFilter.All);
                WeaponInstance weapon = weaponRef.List.SafeGetWithDefault(index);
                // Only a non-null weapon that can fire is equipped; otherwise the method returns
                // false and SetWeapon is not called, so the current weapon stays.
                if (weapon.IsNotNull() && weapon.CanFire())
                {
                    agent.SetWeapon(weapon);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Looks only among weapons returned by the Equipped filter and equips the first whose
        /// sheet matches by reference; returns false when none match.
        /// </summary>
        public static bool EquipWeapon(this CharacterInstance unit, WeaponSheet sheet)
        {
            using (unit.PoolWeapons(EWeaponInstanceFilter.Equipped, out List<WeaponInstance> weapons))
            {
                foreach (WeaponInstance weapon in weapons)
                {
                    if (weapon.Sheet == sheet)
                    {
                        unit.SetWeapon(weapon);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Takes the first weapon that exists and has not been removed. Unlike the index overload
        /// it does not check CanFire, so the chosen weapon may be out of ammo.
        /// </summary>
        public static bool EquipFirstValidWeapon(this CharacterInstance agent)
        {
            using (var weaponRef = PoolableList<WeaponInstance>.Pool())
            {
                agent.FillWeapons(weaponRef.List, EWeaponInstanceFilter.All);
                foreach (WeaponInstance weapon in weaponRef.List)
                {
                    // List order decides which weapon wins when several are valid.
                    if (weapon.IsNotNull() && !weapon.WasRemoved)
                    {
                        agent.SetWeapon(weapon);
                        return true;
                    }
                }

                return false;
            }
        }

        public static int GetCharacteristicValue(this CharacterInstance unit, Characteristic characteristic)
        {
            return unit.GetCharacteristicValue(characteristic, null);
        }
        /// <summary>
        /// Reads a characteristic with optional extra modifiers. A unit without a vehicle is read
        /// from itself; a unit in a vehicle is read from the vehicle instead, so passengers report
        /// the vehicle's values. A null modifiers argument skips both the add and the remove steps.
        /// </summary>
        public static int GetCharacteristicValue(this CharacterInstance unit, Characteristic characteristic, Modifiers modifiers)
        {
            var vehicle = unit.Vehicle;
            
            // Modifiers are added with true right before the read and with false right after, so
            // they only affect this one read. Keep the pair balanced if the read changes.
            if (vehicle == null)
            {
                if (modifiers != null)
                {
                    unit.AddModifiers(modifiers, true);
                }

                int result = unit.GetCharacterValue(characteristic);

                if (modifiers != null)
                {
                    unit.AddModifiers(modifiers, false);
                }
                
                return result; 
            }

            // Vehicle branch: the same add, read, remove bracket, applied to the vehicle rather
            // than to the unit.
            if (modifiers != null)
            {
                vehicle.AddModifiers(modifiers, true);
            }

            int vehicleResult = vehicle.GetValue(characteristic);
            
            if (modifiers != null)
            {
                vehicle.AddModifiers(modifiers, false);
            }
            
            return vehicleResult;
        }
        
        public static int GetWeaponCharacteristicValue(this CharacterInstance unit, Characteristic characteristic)
        {
            return unit.GetWeaponCharacteristicValue(characteristic, null);
        }
        /// <summary>
        /// Same idea for weapon characteristics. The value always comes from the unit's
        /// GetWeaponValue, but in a vehicle the modifiers are bracketed on the vehicle, while
        /// outside one an AddModifiersScope applies them to the unit and releases them when
        /// disposed.
        /// </summary>
        public static int GetWeaponCharacteristicValue(this CharacterInstance unit, Characteristic characteristic, Modifiers modifiers)
        {
            if (unit.IsInVehicle())
            {
                unit.Vehicle.AddModifiers(modifiers, true);
                int modifiedValue = unit.GetWeaponValue(characteristic);
                unit.Vehicle.AddModifiers(modifiers, false);
                return modifiedValue;
            }
            else
            {
                using (AddModifiersScope.Pool(unit, modifiers, false))
                {
                    return unit.GetWeaponValue(characteristic);
                }
            }
        }
        
        
        
        /// <summary>
        /// Turns on or off, according to toggle, every modifier the table associates with the
        /// unit's own abilities, then the equipped weapon's bonuses, then the abilities themselves.
        /// Call it with the same table and EquipWeapon for both directions so the removals match
        /// the additions.
        /// </summary>
        public static void ToggleAbilitiesModifiers(this CharacterInstance unit, AbilityModifiersTable abilityModifiersTable, 
            EquipWeapon equipWeapon, bool toggle)
        {
            ModifiersScopedCache abilityModifiers = default(ModifiersScopedCache);
            
            using (var abilitiesRef = PoolableList<Ability>.Pool())
            {
                unit.FillAbilitiesSelf(abilitiesRef.List);

                foreach (Ability ability in abilitiesRef.List)
                {
                    // Abilities with no entry in the table contribute no modifiers and are
                    // skipped.
                    if (abilityModifiersTable.TryGetValue(ability, out abilityModifiers))
                    {
                        unit.AddModifiers(abilityModifiers, toggle);
                    }
                }
            }
            // Weapon bonuses and the abilities' own toggle are applied after the table modifiers,
            // for both directions.
            equipWeapon.SetBonuses(unit, toggle);
            unit.ToggleAbilities(toggle);
        }

        /// <summary>
        /// A unit counts as an enemy exactly when it has an EnemySheet. The overloads below add a
        /// match on a list of sheets or on one sheet.
        /// </summary>
        public static bool IsEnemy(this CharacterInstance unit)
        {
            return unit.IsNotNull() && unit.EnemySheet.IsNotNull();
        }

        public static bool IsEnemy(this CharacterInstance unit, List<EnemySheet> sheets)
        {
            return unit.IsEnemy() && sheets.Contains(unit.EnemySheet);
        }

        public static bool IsEnemy(this CharacterInstance unit, EnemySheet sheet)
        {
            return unit.IsEnemy() && sheet == unit.EnemySheet;
        }

        /// <summary>
        /// The opposite of IsEnemy for non-null units: any unit without an EnemySheet counts as a
        /// player, whatever its other data.
        /// </summary>
        public static bool IsPlayer(this CharacterInstance unit)
        {
            return unit.IsNotNull() && unit.EnemySheet.IsNull();
        }

        public static bool IsPlayer(this CharacterInstance unit, List<CharacterSheet> sheets)
        {
            return unit.IsNotNull() && unit.EnemySheet.IsNull() && sheets.Contains(unit.Sheet);
        }

        /// <summary>
        /// Counts only enemies whose EnemySheet is in the list; player units are never counted.
        /// </summary>
        public static int CountEnemiesMatchingSheet(this List<CharacterInstance> units, List<EnemySheet> enemySheets)
        {
            int result = 0;
            foreach (CharacterInstance unit in units)
            {
                if (unit.IsEnemy(enemySheets))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Collects enemies whose EnemySheet matches, alive or dead. The out list belongs to the
        /// returned handle; dispose the handle and stop using the list when done, as the using
        /// blocks in this file do.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsWithSheet(this List<CharacterInstance> party, EnemySheet sheet,
            out List<CharacterInstance> unitsWithSheet)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithSheet);

            foreach (var unit in party)
            {
                if (unit.IsEnemy(sheet))
                {
                    unitsWithSheet.Add(unit);
                }
            }

            return pooledList;
        }

        public static PoolableList<CharacterInstance> PoolUnitsWithSheets(this List<CharacterInstance> party, List<EnemySheet> sheets,
            out List<CharacterInstance> unitsWithSheet)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithSheet);

            foreach (var unit in party)
            {
                if (unit.IsEnemy(sheets))
                {
                    unitsWithSheet.Add(unit);
                }
            }

            return pooledList;
        }

        public static PoolableList<CharacterInstance> PoolPlayers(this List<CharacterInstance> units,
            out List<CharacterInstance> players)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out players);

            foreach (var unit in units)
            {
                if (unit.IsPlayer())
                {
                    players.Add(unit);
                }
            }

            return pooledList;
        }

        public static PoolableList<CharacterInstance> PoolPlayersWithSheets(this List<CharacterInstance> party, List<CharacterSheet> sheets, out List<CharacterInstance> unitsWithSheet)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithSheet);

            foreach (var unit in party)
            {
                if (unit.IsPlayer(sheets))
                {
                    unitsWithSheet.Add(unit);
                }
            }

            return pooledList;
        }
        
        public static PoolableList<CharacterInstance> PoolEnemies(this List<CharacterInstance> units,
            out List<CharacterInstance> enemies)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out enemies);

            foreach (var unit in units)
            {
                if (unit.IsEnemy())
                {
                    enemies.Add(unit);
                }
            }

            return pooledList;
        }

        /// <summary>
        /// Tallies enemies by EnemyLevel into three counters. All counters are zeroed first, so a
        /// null or empty list yields 0, 0, 0. Players are skipped, and enemies with a level other
        /// than 1, 2 or 3 are silently ignored.
        /// </summary>
        public static void CountEnemyLevels(this List<CharacterInstance> units, out int lv1, out int lv2, out int lv3)
        {
            lv1 = 0;
            lv2 = 0;
            lv3 = 0;

            if (units.IsNullOrEmpty())
            {
                return;
            }

            foreach (var unit in units)
            {
                if (unit.IsEnemy())
                {
                    switch (unit.EnemyLevel)
                    {
                        case 1:
                            lv1++;
                            break;

                        case 2:
                            lv2++;
                            break;

                        case 3:
                            lv3++;
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Default overload: only living members can match.
        /// </summary>
        public static bool TryGetUnitBySheet(this List<CharacterInstance> party, CharacterSheet sheet, out CharacterInstance unit)
        {
            return party.TryGetUnitBySheet(sheet, true, out unit);
        }
        
        /// <summary>
        /// Returns the first member, in list order, whose Sheet matches. With requiresAlive set,
        /// dead members are passed over even if they match. On failure unit is set to null.
        /// </summary>
        public static bool TryGetUnitBySheet(this List<CharacterInstance> party, CharacterSheet sheet, bool requiresAlive, out CharacterInstance unit)
        {
            foreach (var member in party)
            {
                if (requiresAlive && !member.Alive)
                {
                    continue;
                }
                
                if (sheet == member.Sheet)
                {
                    unit = member;
                    return true;
                }
            }

            unit = null;
            return false;
        }

        /// <summary>
        /// Matches any sheet in the list and, unlike the single-sheet overload, does not skip dead
        /// members.
        /// </summary>
        public static bool TryGetUnitBySheet(this List<CharacterInstance> party, List<CharacterSheet> sheets, out CharacterInstance unit)
        {
            foreach (var member in party)
            {
                if (sheets.Contains(member.Sheet))
                {
                    unit = member;
                    return true;
                }
            }

            unit = null;
            return false;
        }
        
        public static PoolableList<CharacterInstance> PoolUnitsWithSheet(this List<CharacterInstance> party, CharacterSheet sheet,
            out List<CharacterInstance> unitsWithSheet)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithSheet);

            foreach (var unit in party)
            {
                if (unit.Sheet == sheet)
                {
                    unitsWithSheet.Add(unit);
                }
            }

            return pooledList;
        }

        public static PoolableList<CharacterInstance> PoolUnitsWithSheets(this List<CharacterInstance> party, List<CharacterSheet> sheets,
            out List<CharacterInstance> unitsWithSheet)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithSheet);

            foreach (var unit in party)
            {
                if (sheets.Contains(unit.Sheet))
                {
                    unitsWithSheet.Add(unit);
                }
            }

            return pooledList;
        }
        
        /// <summary>
        /// Keeps every member whose Sheet is not forbidden. A null or empty forbidden list keeps
        /// the whole party, and the IsNullOrEmpty check also stops Contains from being called on
        /// null.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsExcludingSheets(this List<CharacterInstance> party, List<CharacterSheet> forbidden,
            out List<CharacterInstance> units)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out units);

            foreach (var unit in party)
            {
                if (forbidden.IsNullOrEmpty() || !forbidden.Contains(unit.Sheet))
                {
                    units.Add(unit);
                }
            }

            return pooledList;
        }

        /// <summary>
        /// Enemy lookup: the member must be alive, be an enemy and carry this exact EnemySheet; the
        /// first such member in list order is returned.
        /// </summary>
        public static bool TryGetUnitBySheet(this List<CharacterInstance> party, EnemySheet sheet, out CharacterInstance unit)
        {
            foreach (var member in party)
            {
                if (member.Alive && member.IsEnemy() && sheet == member.EnemySheet)
                {
                    unit = member;
                    return true;
                }
            }

            unit = null;
            return false;
        }
        
        /// <summary>
        /// A corpse is a dead non-enemy still placed on a node whose view has finished playing its
        /// animation; dead enemies never count, nor do units taken off the map.
        /// </summary>
        public static bool IsCorpse(this CharacterInstance instance) 
            => instance != null && !instance.Alive && !instance.IsEnemy() && instance.CurrentNode != null && instance.View.PlayingAnim == false;

        /// <summary>
        /// Returns -1 when either unit or its node is missing, so callers must treat negative
        /// values as unknown rather than as a distance.
        /// </summary>
        public static int Distance(this CharacterInstance unit, CharacterInstance other)
        {
            if (unit?.CurrentNode == null || other?.CurrentNode == null)
            {
                return -1;
            }

            return unit.CurrentNode.Distance(other.CurrentNode);
        }

        /// <summary>
        /// World-space centre of the units' nodes. Each node is counted once and null nodes are
        /// dropped, so two units sharing a node weigh as one.
        /// </summary>
        public static Vector3 Barycentre(this List<CharacterInstance> units)
        {
            using (var nodesRef = PoolableList<Node>.Pool())
            {
                foreach (var unit in units)
                {
                    // AddNotNullNoDuplicate keeps this list free of nulls and repeated nodes.
                    nodesRef.List.AddNotNullNoDuplicate(unit.CurrentNode);
                }
                
                return nodesRef.List.Barycentre();
            }
        }
        
        /// <summary>
        /// Graph version: the graph picks a Node for the centre of the party's distinct nodes.
        /// Returns null for a null or empty list or a missing graph.
        /// </summary>
        public static Node Barycentre(this List<CharacterInstance> units, TacticMapGraph graph)
        {
            if (units.IsNullOrEmpty() || graph == null)
            {
                return null;
            }
            using (units.PoolNodes(out List<Node> nodes))
            {
                return graph.Barycentre(nodes);
            }
        }

        /// <summary>
        /// Null or dead units, or a missing flow manager, always answer false; otherwise the flow
        /// manager decides from the unit's current node.
        /// </summary>
        public static bool IsInRoomAboutToDrop(this CharacterInstance unit, TacticMapFlowManager flow)
        {
            if (unit.IsNull() || !unit.Alive || flow.IsNull())
            {
                return false;
            }

            return flow.IsInRoomAboutToDrop(unit.CurrentNode);
        }
        
        public static void CallUpdateCallback(this List<CharacterInstance> units)
        {
            foreach (var unit in units)
            {
                if (unit.IsNotNull())
                {
                    unit.CallUpdateCallback();
                }
            }
        }

        public static int LostHP(this CharacterInstance unit, Characteristic health)
        {
            return unit.InflictedDamage(health);
        }

        /// <summary>
        /// Damage taken so far, computed as the value of the given health characteristic minus
        /// current HP. Example: a health value of 10 with HP at 7 gives 3. Returns 0 when the unit
        /// or characteristic is null.
        /// </summary>
        public static int InflictedDamage(this CharacterInstance unit, Characteristic health)
        {
            if (unit.IsNull() || health.IsNull())
            {
                return 0;
            }

            return unit.GetCharacterValue(health) - unit.HP;
        }

        /// <summary>
        /// Keeps only units whose InflictedDamage is above zero, so unharmed units and null entries
        /// are left out.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsWithDamage(this List<CharacterInstance> units, Characteristic health,
            out List<CharacterInstance> unitsWithDamage)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithDamage);

            foreach (var unit in units)
            {
                if (unit.InflictedDamage(health) > 0)
                {
                    unitsWithDamage.Add(unit);
                }
            }

            return pooledList;
        }
        
        /// <summary>
        /// Deals damage equal to current HP, then optionally takes the unit off its node, then
        /// fires the update callback so observers see the final state.
        /// </summary>
        public static void Kill(this CharacterInstance unit, bool clearNode = true)
        {
            unit.TakeDamage(unit.HP);
            if (clearNode)
            {
                unit.SetNode(null);
            }

            unit.CallUpdateCallback();
        }
        
        public static void Kill(this VehicleInstance unit)
        {
            unit.TakeDamage(unit.CurrentArmor);
            unit.SetNode(null);
            unit.CallUpdateCallback();
        }

        /// <summary>
        /// Hides the view first, then kills, then deactivates the GameObject through SafeSetActive.
        /// </summary>
        public static void KillImmediate(this CharacterInstance unit, bool clearNode = true)
        {
            unit.Hide();
            unit.Kill(clearNode);
            unit.gameObject.SafeSetActive(false);
        }
        
        /// <summary>
        /// The vehicle version kills before hiding; the GameObject is deactivated last in both
        /// versions.
        /// </summary>
        public static void KillImmediate(this VehicleInstance unit)
        {
            unit.Kill();
            unit.Hide();
            unit.gameObject.SafeSetActive(false);
        }

        public static void KillAllImmediate(this List<CharacterInstance> units, bool clearNode = true)
        {
            if (!units.IsNullOrEmpty())
            {
                foreach (CharacterInstance unit in units)
                {
                    unit.KillImmediate(clearNode);
                }
            }
        }

        /// <summary>
        /// Checks membership among the unit's special actions, filled with self set to false, using
        /// a pooled list released when the block ends.
        /// </summary>
        public static bool HasSpecialAction(this CharacterInstance unit, SpecialActionProxy specialAction)
        {
            using (var specialActions = PoolableList<SpecialActionProxy>.Pool())
            {
                unit.FillSpecialActions(specialActions.List, false);
                return specialActions.List.Contains(specialAction);
            }
        }
        
        /// <summary>
        /// Pool-style access to special actions; self is passed straight to FillSpecialActions to
        /// choose which set is gathered.
        /// </summary>
        public static PoolableList<SpecialActionProxy> PoolSpecialActions(this CharacterInstance unit, bool self,
            out List<SpecialActionProxy> specialActions)
        {
            var pooledList = PoolableList<SpecialActionProxy>.Pool(out specialActions);

            unit.FillSpecialActions(specialActions, self);
            
            return pooledList;
        }
        

        #region Abilities

        /// <summary>
        /// Checks if a unit is in an armored car or in a slug
        /// </summary>
        public static bool IsInVehicle(this CharacterInstance unit)
        {
            return !unit.SafeIsUnityNull() && !unit.Vehicle.SafeIsUnityNull();
        }
        
        /// <summary>
        /// Checks if the vehicle has any of the searched abilities
        /// </summary>
        public static bool HasAnyAbility(this VehicleInstance unit, List<Ability> abilities)
        {
            // Returns true on the first ability the vehicle has; a null vehicle or a null or empty
            // list gives false.
            if (unit == null || abilities.IsNullOrEmpty())
            {
                return false;
            }
            foreach (Ability ability in abilities)
            {
                if (unit.HasAbility(ability)) { return true; }
            }

            return false;
        }
        
        /// <summary>
        /// Same any-match rule for a character.
        /// </summary>
        public static bool HasAnyAbility(this CharacterInstance unit, List<Ability> abilities)
        {
            if (unit == null || abilities.IsNullOrEmpty())
            {
                return false;
            }
            foreach (Ability ability in abilities)
            {
                if (unit.HasAbility(ability))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gathers the unit's own abilities and then those of its equipped weapon into the caller's
        /// list, without clearing it first. With a List, an ability found on both ends up twice;
        /// the HashSet overload below keeps one copy.
        /// </summary>
        public static void FillUnitAndWeaponAbilities(this CharacterInstance unit, List<Ability> abilities)
        {
            unit.FillAbilitiesSelf(abilities);
            unit.EquippedWeapon.FillAbilities(abilities);
        }
        
        public static void FillUnitAndWeaponAbilities(this CharacterInstance unit, HashSet<Ability> abilities)
        {
            unit.FillAbilitiesSelf(abilities);
            unit.EquippedWeapon.FillAbilities(abilities);
        }
        
        /// <summary>
        /// Lazy filter: nothing is checked until the result is enumerated, and the source list must
        /// not be changed during that enumeration.
        /// </summary>
        public static IEnumerable<CharacterInstance> EnumerateUnitsWithAbility(this List<CharacterInstance> units, Ability ability)
        {
            foreach (CharacterInstance unit in units)
            {
                if (unit.HasAbility(ability))
                {
                    yield return unit;
                }
            }
        }

        /// <summary>
        /// A null unit gives an empty pooled list instead of failing.
        /// </summary>
        public static PoolableList<Ability> PoolAbilities(this CharacterInstance unit, out List<Ability> abilities)
        {
            var pooledList = PoolableList<Ability>.Pool(out abilities);

            if (unit.IsNotNull())
            {
                unit.FillAbilitiesSelf(abilities);
            }
            
            return pooledList;
        }
        
        /// <summary>
        /// Guards against a null or empty source and a null ability, in which case the returned
        /// list is empty; duplicates and null units are kept out by AddNotNullNoDuplicate.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsWithAbility(this List<CharacterInstance> units, Ability ability, out List<CharacterInstance> unitsWithAbility)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithAbility);

            if (!units.IsNullOrEmpty() && ability != null && unitsWithAbility != null)
            {
                foreach (CharacterInstance unit in units)
                {
                    if (unit.HasAbility(ability))
                    {
                        unitsWithAbility.AddNotNullNoDuplicate(unit);
                    }
                }
            }

            return pooledList;
        }
        
        public static PoolableList<CharacterInstance> PoolUnitsWithAbility(this TacticMapGraph graph, Ability ability, out List<CharacterInstance> unitsWithAbility)
        {
            return graph.Agents.PoolUnitsWithAbility(ability, out unitsWithAbility);
        }
        
        /// <summary>
        /// Starts from all graph agents with the ability and then drops the dead ones from the same
        /// pooled list.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsAliveWithAbility(this TacticMapGraph graph, Ability ability, out List<CharacterInstance> unitsWithAbility)
        {
            var pooledList = graph.PoolUnitsWithAbility(ability, out unitsWithAbility);
            
            // Walking backwards keeps indices valid while RemoveAt shifts later entries down.
            for (int i = unitsWithAbility.Count - 1; i >= 0; i--)
            {
                if (!unitsWithAbility[i].Alive)
                {
                    unitsWithAbility.RemoveAt(i);
                }
            }
            
            return pooledList;
        }

        public static bool AnyHasAbility(this List<CharacterInstance> units, Ability ability)
        {
            if (units.IsNullOrEmpty() || ability.IsNull())
            {
                return false;
            }

            foreach (var unit in units)
            {
                if (unit.HasAbility(ability))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds or removes, according to toggle, each ability in the list. With unicity on,
        /// abilities the unit already has are not added again; removals always go through.
        /// </summary>
        public static void AddAbilities(this CharacterInstance unit, List<Ability> abilities, bool toggle, bool unicity = false)
        {
            if (unit.IsNull() || abilities.IsNullOrEmpty())
            {
                return;
            }
            foreach (Ability ability in abilities)
            {
                // The single & evaluates both bools without short-circuit, but the result is the
                // same: skip only when adding with unicity and the ability is already present.
                if (toggle & unicity && unit.HasAbility(ability))
                {
                    continue;
                }

                unit.AddAbility(ability, toggle);
            }
        }
        
        public static void AddAbilities(this CharacterInstance unit, AbilitiesSheet abilitiesSheet, bool toggle,
            bool unicity)
        {
            if (abilitiesSheet.IsNotNull())
            {
                unit.AddAbilities(abilitiesSheet.GetAbilities, toggle, unicity);
            }
        }
        /// <summary>
        /// Expands the Abilities object into a pooled list and forwards it to the list overload;
        /// the list goes back to the pool when the block ends.
        /// </summary>
        public static void AddAbilities(this CharacterInstance unit, Rentetor.ValleLia.Abilities.Abilities abilitiesSheet, bool toggle,
            bool unicity)
        {
            if (unit.IsNull() || abilitiesSheet == null)
            {
                return;
            }

            using (abilitiesSheet.Pool(out List<Ability> abilities))
            {
                unit.AddAbilities(abilities, toggle, unicity);
            }
        }
        #endregion

        #region Weapon Equip

        /// <summary>
        /// Looks for a played's weapon on a given slot. Returns false if slot is null or if the unit doesn't have a weapon equipped as defined by their weaponsheet's <see cref="ISlotId"/>. 
        /// </summary>
        public static bool TryGetWeaponOnSlot(this CharacterInstance unit, string slotId, out WeaponInstance weapon)
        {
            // A null unit or an empty or whitespace slot id returns false without asking the unit.
            if (unit.IsNull() || slotId.IsNullOrWhitespace())
            {
                weapon = null;
                return false;
            }

            weapon = unit.GetWeaponOnSlot(slotId);

            return weapon.IsNotNull();
        }

        /// <summary>
        /// Compares the equipped weapon sheet's System by equality; a missing sheet makes the
        /// comparison against a null system false here because system is checked non-null above.
        /// </summary>
        public static bool EquippedWeaponMatchesSystem(this CharacterInstance unit, WeaponSystem system)
        {
            if (unit.IsNotNull() && unit.EquippedWeapon.IsNotNull() && system.IsNotNull())
            {
                return unit.EquippedWeapon.Sheet?.System == system;
            }
            
            return false;
        }

        public static bool EquippedWeaponMatchesSystem(this CharacterInstance unit, List<WeaponSystem> systems)
        {
            if (systems.IsNullOrEmpty())
            {
                return false;
            }

            foreach (WeaponSystem system in systems)
            {
                if (unit.EquippedWeaponMatchesSystem(system))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Searches weapons chosen by filter for the first whose sheet UniqueId equals uniqueId;
        /// weapons without a sheet are skipped. Returns false for a null unit or blank id.
        /// </summary>
        public static bool TryGetWeaponById(this CharacterInstance unit, string uniqueId, EWeaponInstanceFilter filter, out WeaponInstance weapon)
        {
            if (unit.IsNull() || uniqueId.IsNullOrWhitespace())
            {
                weapon = null;
                return false;
            }

            using (PoolableList<WeaponInstance>.Pool(out List<WeaponInstance> weapons))
            {
                unit.FillWeapons(weapons, filter);

                foreach (WeaponInstance candidate in weapons)
                {
                    if (candidate.Sheet.IsNotNull() && candidate.Sheet.UniqueId == uniqueId)
                    {
                        weapon = candidate;
                        return true;
                    }
                }
            }

            weapon = null;
            return false;
        }

        /// <summary>
        /// Central pooled weapon query that the other weapon helpers build on; a null unit gives an
        /// empty list.
        /// </summary>
        public static PoolableList<WeaponInstance> PoolWeapons(this CharacterInstance unit, EWeaponInstanceFilter filter,
            out List<WeaponInstance> weapons)
        {
            var pooledList = PoolableList<WeaponInstance>.Pool(out weapons);

            if (unit.IsNotNull())
            {
                unit.FillWeapons(weapons, filter);
            }
            
            return pooledList;
        }
        
    
        /// <summary>
        /// Starts from the unit's own equipped weapons (EquippedSelf) and keeps only those that can
        /// fire now.
        /// </summary>
        public static PoolableList<WeaponInstance> PoolUnitUseableWeapons(this CharacterInstance unit,
            out List<WeaponInstance> weapons)
        {
            var pooledList = unit.PoolWeapons(EWeaponInstanceFilter.EquippedSelf, out weapons);

            // Backward loop so removing an entry does not skip the next one.
            for (int i = weapons.Count - 1; i >= 0; i--)
            {
                if (!weapons[i].CanFire())
                {
                    weapons.RemoveAt(i);
                }
            }

            return pooledList;
        }

        /// <summary>
        /// First usable weapon whose system is in the list. Weapons without a sheet or system are
        /// excluded from both this and the NotOfType search, so neither may find them.
        /// </summary>
        public static bool TryGetUseableWeaponOfType(this CharacterInstance unit, List<WeaponSystem> systems,
            out WeaponInstance useableWeaponOfType)
        {
            using (unit.PoolUnitUseableWeapons(out List<WeaponInstance> weapons))
            {
                foreach (var weaponInstance in weapons)
                {
                    if (weaponInstance.Sheet.IsNotNull() && weaponInstance.Sheet.System.IsNotNull() &&
                        systems.Contains(weaponInstance.Sheet.System))
                    {
                        useableWeaponOfType = weaponInstance;
                        return true;
                    }
                }
                
                useableWeaponOfType = null;
                return false;
            }
        }
        
        /// <summary>
        /// First usable weapon whose system is known and not in the list.
        /// </summary>
        public static bool TryGetUseableWeaponNotOfType(this CharacterInstance unit, List<WeaponSystem> systems,
            out WeaponInstance useableWeaponNotOfType)
        {
            using (unit.PoolUnitUseableWeapons(out List<WeaponInstance> weapons))
            {
                foreach (var weaponInstance in weapons)
                {
                    if (weaponInstance.Sheet.IsNotNull() && weaponInstance.Sheet.System.IsNotNull() &&
                        !systems.Contains(weaponInstance.Sheet.System))
                    {
                        useableWeaponNotOfType = weaponInstance;
                        return true;
                    }
                }
                
                useableWeaponNotOfType = null;
                return false;
            }
        }
        
        /// <summary>
        /// activate true gathers weapons in the Removed state and reactivates them; false gathers
        /// all of the unit's own weapons and removes each one.
        /// </summary>
        public static void ActivateAllWeapons(this CharacterInstance unit, bool activate = true)
        {
            if (unit.IsNull())
            {
                return;
            }
            // The filter must match the direction: reactivating draws only from removed weapons,
            // removing from every own weapon.
            var filter = activate ? EWeaponInstanceFilter.Removed : EWeaponInstanceFilter.AllSelf;
            using (unit.PoolWeapons(filter, out List<WeaponInstance> weapons))
            {
                foreach (var weaponInstance in weapons)
                {
                    if (activate)
                    {
                        weaponInstance.Reactivate();
                    }
                    else
                    {
                        weaponInstance.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Try find a weapon in a passenger's combat slots corresponding to system
        /// </summary>
        public static bool TryGetWeaponOfSystem(this CharacterInstance unit, WeaponSystem system, out WeaponInstance instance)
        {
            // Searches all of the unit's own weapons, including ones not equipped, and returns the
            // first whose sheet's System equals system.
            using (var passengerWeapons = unit.PoolWeapons(EWeaponInstanceFilter.AllSelf, out List<WeaponInstance> weapons))
            {
                foreach (WeaponInstance weapon in weapons)
                {
                    if (weapon.Sheet.System == system)
                    {
                        instance = weapon;
                        return true;
                    }
                }

                instance = null;
                return false;
            }
        }
        #endregion

        #region Configurable stuff
        #region Status
        /// <summary>
        /// Pooled list of the unit's statuses, filled through FillStatuses, which leaves it empty
        /// for a null unit.
        /// </summary>
        public static PoolableList<Status> PoolStatuses(this CharacterInstance unit, out List<Status> statuses)
        {
            var pooledList = PoolableList<Status>.Pool(out statuses);

            unit.FillStatuses(statuses);
            
            return pooledList;
        }
        /// <summary>
        /// Count is read inside the using block, before the list returns to the pool.
        /// </summary>
        public static int CountStatuses(this CharacterInstance unit)
        {
            using(unit.PoolStatuses(out List<Status> statuses))
            {
                return statuses.Count;
            }
        }

        public static void FillStatuses(this CharacterInstance unit, List<Status> statuses)
        {
            if (unit.IsNull() || statuses == null)
            {
                return;
            }

            unit.Statuses.FillStatuses(statuses);
        }
        
        /// <summary>
        /// Appends units that have the status into the caller's list without clearing it; units
        /// already there are not added twice. Null inputs leave the list untouched.
        /// </summary>
        public static void FillUnitsWithStatus(this List<CharacterInstance> units, Status requestedStatus,
            List<CharacterInstance> unitsWithRequestedStatus)
        {
            if (units.IsNullOrEmpty() || requestedStatus == null || unitsWithRequestedStatus == null)
            {
                return;
            }

            foreach (var unit in units)
            {
                if (unit.HasStatus(requestedStatus))
                {
                    unitsWithRequestedStatus.AddNotNullNoDuplicate(unit);
                }
            }
        }
        
        /// <summary>
        /// Mirror of the above for units lacking the status, with the same append and no-duplicate
        /// rules.
        /// </summary>
        public static void FillUnitsWithoutStatus(this List<CharacterInstance> units, Status requestedStatus,
            List<CharacterInstance> unitsWithoutRequestedStatus)
        {
            if (units.IsNullOrEmpty() || requestedStatus == null || unitsWithoutRequestedStatus == null)
            {
                return;
            }

            foreach (var unit in units)
            {
                if (!unit.HasStatus(requestedStatus))
                {
                    unitsWithoutRequestedStatus.AddNotNullNoDuplicate(unit);
                }
            }
        }

        /// <summary>
        /// Pooled wrappers over the Fill methods; the fresh list from the pool is filled in place
        /// and its handle returned.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsWithStatus(this List<CharacterInstance> units, Status requestedStatus, out List<CharacterInstance> unitsWithRequestedStatus)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithRequestedStatus);

            units.FillUnitsWithStatus(requestedStatus, unitsWithRequestedStatus);

            return pooledList;
        }
        
        public static PoolableList<CharacterInstance> PoolUnitsWithoutStatus(this List<CharacterInstance> units, Status requestedStatus, out List<CharacterInstance> unitsWithoutRequestedStatus)
        {
            var pooledList = PoolableList<CharacterInstance>.Pool(out unitsWithoutRequestedStatus);

            units.FillUnitsWithoutStatus(requestedStatus, unitsWithoutRequestedStatus);

            return pooledList;
        }

        public static bool HasAnyStatus(this CharacterInstance unit, List<Status> statuses)
        {
            if (unit == null || statuses.IsNullOrEmpty())
            {
                return false;
            }
            foreach (Status status in statuses)
            {
                if (unit.HasStatus(status)) { return true; }
            }

            return false;
        }
        /// <summary>
        /// True when the unit's status collection holds at least one entry of any kind.
        /// </summary>
        public static bool HasAnyStatus(this CharacterInstance unit)
        {
            return unit.IsNotNull() && unit.Statuses.AllStatuses.Count > 0;
        }

        public static void AddStatuses(this CharacterInstance unit, List<Status> statuses, bool toggle)
        {
            foreach (Status status in statuses)
            {
                unit.AddStatus(status, toggle);
            }
        }
        #endregion
        #endregion
        #region Boosts
        
        /// <summary>
        /// True when the unit may still move although it has no movement action points left.
        /// </summary>
        public static bool IsBonusMove(this CharacterInstance unit)
        {
            return unit.CanMove() && unit.MovementActionPoints <= 0;
        }

        public static bool HasMove(this CharacterInstance unit)
        {
            return unit.MovementActionPoints > 0;
        }

        public static bool HasMoveBonus(this CharacterInstance unit)
        {
            return unit.HasBonusMovement;
        }

        /// <summary>
        /// Outside a vehicle, attack permission alone means an action remains. In a vehicle, at
        /// least one equipped weapon must also be able to fire.
        /// </summary>
        public static bool HasAction(this CharacterInstance unit)
        {
            if (unit.CanAttack() == false)
            {
                return false;
            }

            // Units on foot return here; only passengers reach the weapon scan.
            if (!unit.IsInVehicle())
            {
                return true;
            }

            // Uses the Equipped filter, not EquippedSelf, so the scan covers whatever that filter
            // includes for a passenger.
            using (PoolableList<WeaponInstance>.Pool(out List<WeaponInstance> weapons))
            {
                unit.FillWeapons(weapons, EWeaponInstanceFilter.Equipped);

                foreach (WeaponInstance weapon in weapons)
                {
                    if (weapon.CanFire())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// When the unit can attack, a bonus action means a positive BonusAttackPoint; when it
        /// cannot, only a usable special action counts.
        /// </summary>
        public static bool HasActionBonus(this CharacterInstance unit)
        {
            if (unit.CanAttack())
            {
                return unit.BonusAttackPoint > 0;
            }

            return unit.CanUseSpecialAction();
        }
        #endregion

        #region Others
        /// <summary>
        /// Appends each member's node once, skipping null nodes, into the caller's list.
        /// </summary>
        public static void FillNodes(this List<CharacterInstance> party, List<Node> nodes)
        {
            foreach (var member in party)
            {
                nodes.AddNotNullNoDuplicate(member.CurrentNode);
            }
        }
        public static PoolableList<Node> PoolNodes(this List<CharacterInstance> party, out List<Node> nodes)
        {
            var pooledList = PoolableList<Node>.Pool(out nodes);

            party.FillNodes(nodes);
            
            return pooledList;
        }
        
        public static bool AnyIsOnNode(this List<CharacterInstance> party, Node node)
        {
            return party.TryFindUnitOnNode(node, out _);
        }
        /// <summary>
        /// Returns the first living member standing on node; dead members on that node are ignored.
        /// A null node or empty party gives false with a null result.
        /// </summary>
        public static bool TryFindUnitOnNode(this List<CharacterInstance> party, Node node, out CharacterInstance unitOnNode)
        {
            if (node != null && !party.IsNullOrEmpty())
            {
                foreach(var member in party)
                {
                    // Node comparison is by reference.
                    if (member.Alive && member.CurrentNode == node)
                    {
                        unitOnNode = member;
                        return true;
                    }
                }
            }

            unitOnNode = null;
            return false;
        }
        #endregion

        #region Modifiers
        public static PoolableList<CharacteristicModifier> PoolModifiers(this CharacterInstance unit, out List<CharacteristicModifier> modifiers)
        {
            var pooledList = PoolableList<CharacteristicModifier>.Pool(out modifiers);

            if (unit.IsNotNull())
            {
                unit.FillModifiers(modifiers);
            }
            
            return pooledList;
        }

        /// <summary>
        /// Wraps a loose list of CharacteristicModifier in a pooled Modifiers object for the call
        /// and releases it afterwards.
        /// </summary>
        public static void AddModifiers(this CharacterInstance unit, List<CharacteristicModifier> modifiers, bool toggle)
        {
            using (Modifiers modifierRef = ModifiersExtentions.Pool(modifiers))
            {
                unit.AddModifiers(modifierRef, toggle);
            }
        }
        #endregion

        #region Fakes
        public static PathContext PoolTeleportPath(this CharacterInstance teleportedUnit, TacticMapGraph graph, Node target)
        {
            return graph.PoolTeleportPath(teleportedUnit, target);
        }
        
        /// <summary>
        /// Builds a two-node path straight from the unit's node to target, with no pathfinding in
        /// between. The context comes from a static pool, so the caller is responsible for
        /// returning it.
        /// </summary>
        public static PathContext PoolTeleportPath(this TacticMapGraph graph, CharacterInstance teleportedUnit, Node target)
        {
            // Owner and graph are set even when the checks below fail, in which case no nodes or
            // line are added.
            var context = StaticPooler<PathContext>.Get();
            context.SetOwner(teleportedUnit);
            context.SetGraph(graph);
            
            // A null target, null unit or dead unit adds nothing to the path.
            if (target != null && teleportedUnit.IsNotNull() && teleportedUnit.Alive)
            {
                Node origin = teleportedUnit.CurrentNode;
                
                context.path.Nodes.Add(origin);
                context.path.Nodes.Add(target);
                // One line joins node 0 to node 1, facing the direction from origin to target.
                context.AddLine(0, 1, origin.DirectionToNotAligned(target));
            }
            
            return context;
        }
        #endregion

        #region Graphics
        /// <summary>
        /// Returns the view's animation routine, or null when there is no unit, view or animation
        /// name; yielding that null in a coroutine just waits one frame. EDirection.Error means
        /// keep the unit's current facing.
        /// </summary>
        public static IEnumerator PlayAnim(this CharacterInstance unit, string anim, EDirection direction = EDirection.Error,
            string attackerWeapon = null, bool cancelLoop = false)
        {
            if (unit.IsNull() || unit.View.IsNull() || anim.IsNullOrEmpty())
            {
                return null;
            }

            if (direction == EDirection.Error)
            {
                direction = unit.CurrentDirection;
            }

            // An empty string stands in for a missing weapon name before it reaches the view.
            attackerWeapon ??= string.Empty;
            return unit.View.PlayAnimRoutine(anim, direction, attackerWeapon, cancelLoop);
        }
        
        public static IEnumerator PlayAnimTowards(this CharacterInstance unit, string anim, Node target,
            string attackerWeapon = null, bool cancelLoop = false)
        {
            if (unit.IsNull())
            {
                return null;
            }

            // When either node is missing the direction stays Error, which PlayAnim turns into the
            // current facing.
            var direction = unit.CurrentNode is { } && target is { } ? unit.CurrentNode.DirectionToNotAligned(target) : EDirection.Error;
            return unit.PlayAnim(anim, direction, attackerWeapon, cancelLoop);
        }
        
        /// <summary>
        /// A null target gives null; otherwise the target's current node decides the facing.
        /// </summary>
        public static IEnumerator PlayAnimTowards(this CharacterInstance unit, string anim, IEntity target, string attackerWeapon = null, bool cancelLoop = false)
        {
            return target == null ? null : unit.PlayAnimTowards(anim, target.CurrentNode, attackerWeapon, cancelLoop);
        }

        public static void PlayIdle(this CharacterInstance unit)
        {
            if (unit.IsNotNull() && unit.View.IsNotNull())
            {
                unit.View.ResetDirection(unit.CurrentDirection);
            }
        }

        public static void PlayIdle(this CharacterInstance unit, EDirection direction)
        {
            if (unit.IsNotNull() && unit.View.IsNotNull())
            {
                unit.View.ResetDirection(direction);
            }
        }

        public static void LoopAnim(this CharacterInstance unit, string loop, EDirection direction = EDirection.Error)
        {
            if (unit.IsNotNull() && unit.View.IsNotNull())
            {
                if (direction == EDirection.Error)
                {
                    direction = unit.CurrentDirection;
                }

                unit.View.PlayLoop(loop, direction);
            }
        }

        /// <summary>
        /// cancelLoop is passed as true so the one-shot animation ends before the loop starts.
        /// </summary>
        public static IEnumerator PlayAnimThenLoop(this CharacterInstance unit, string anim, string loop,
            EDirection direction = EDirection.Error)
        {
            // Waiting on the routine makes the loop start only after the animation finishes.
            yield return unit.PlayAnim(anim, direction, null, true);
            unit.LoopAnim(loop, direction);
        }

        public static IEnumerator PlayAnimThenIdle(this CharacterInstance unit, string anim,
            EDirection direction = EDirection.Error)
        {
            yield return unit.PlayAnim(anim, direction, null, true);
            unit.PlayIdle();
        }

        /// <summary>
        /// Shows the unit at once, plays the animation, then hides it again, each step waiting on
        /// the previous.
        /// </summary>
        public static IEnumerator PlayAnimThenHide(this CharacterInstance unit, string anim,
            EDirection direction = EDirection.Error)
        {
            yield return unit.Show(0f, true);
            yield return unit.PlayAnim(anim, direction, null, true);
            yield return unit.Show(0f, false);
        }

        /// <summary>
        /// Same as PlayAnimThenHide without the final hide, so the unit stays visible.
        /// </summary>
        public static IEnumerator PlayAnimAndShow(this CharacterInstance unit, string anim,
            EDirection direction = EDirection.Error)
        {
            yield return unit.Show(0f, true);
            yield return unit.PlayAnim(anim, direction, null, true);
        }

        /// <summary>
        /// Load new anims from a CharacterProperties SO to replace unit's current animcar
        /// </summary>
        /// <param name="unit"> Unit to set up visuals on</param>
        /// <param name="prefix">The prefix of the CharacterProperties so</param>
        public static IEnumerator LoadAnims(this CharacterInstance unit, string prefix)
        {
            // Returns the view's SetSnake routine for this prefix, or null when there is no unit,
            // view or prefix.
            if (unit.IsNotNull() && unit.View.IsNotNull() && !prefix.IsNullOrEmpty())
            {
                return unit.View.SetSnake(prefix);
            }
            return null;
        }

        /// <summary>
        /// Both units need a view; if either is missing the call does nothing.
        /// </summary>
        public static void CopyAnims(this CharacterInstance unit, CharacterInstance toCopy)
        {
            if (unit.IsNull() || unit.View.IsNull() || toCopy.IsNull() || toCopy.View.IsNull())
            {
                return;
            }

            unit.View.CopyAnims(toCopy.View);
        }
        
        public static void SkipFrames(this CharacterInstance unit, int frames)
        {
            unit.View.SkipFrames(frames);
        }

        /// <summary>
        /// Returns the view's show or hide routine over duration seconds, or null when there is no
        /// view to act on.
        /// </summary>
        public static IEnumerator Show(this CharacterInstance unit, float duration, bool show)
        {
            if (unit.IsNull() || unit.View.IsNull())
            {
                return null;
            }

            return unit.View.Show(duration, show);
        }

        /// <summary>
        /// Returns a scope that hides the shadow now and shows it again on Dispose; use it in a
        /// using block so the shadow comes back. Being a struct returned as IDisposable, it is
        /// boxed.
        /// </summary>
        public static IDisposable HideShadowScope(this CharacterInstance unit, bool async)
        {
            return new SHideShadowScope(unit, async);
        }

        /// <summary>
        /// async picks HideShadow with the inverted flag, otherwise ShowShadow with the flag as
        /// given; SHideShadowScope makes the same choice.
        /// </summary>
        public static void ShowShadow(this CharacterInstance unit, bool show, bool async)
        {
            if (async)
            {
                unit.View.HideShadow(!show);
            }
            else
            {
                unit.View.ShowShadow(show);
            }
        }

        // Put the FX handle in the "game" layer just above the unit
        public static void FxOverlay(this CharacterInstance unit, FxHandle handle)
        {
            unit.Fx(handle, new Vector3(0f, -0.01f, 0f));
        }
        
        // Put the FX handle in the "game" layer just beneath the unit
        public static void FxUnderlay(this CharacterInstance unit, FxHandle handle)
        {
            unit.Fx(handle, new Vector3(0f, 0.01f, 0f));
        }
        
        /// <summary>
        /// Spawns an effect at the unit's position plus offset, using the view's sorting layer and
        /// order and a flip taken from the unit's facing, then plays it as a coroutine.
        /// </summary>
        public static void Fx(this CharacterInstance unit, FxHandle handle, Vector3 offset)
        {
            // Does nothing outside play mode or without a unit view, since the sorting data and
            // the coroutine runner both need a running scene.
            if (!Application.isPlaying || unit.IsNull() || unit.View.IsNull())
            {
                return;
            }

            // Reusing the unit's sorting layer and order lets the small y offset decide whether
            // the effect draws above or below it.
            unit.View.GetSorting(out string layer, out int order);

            // The flip follows the unit's current facing so the effect faces the same way as the
            // sprite.
            var flip = CharacterInstanceView.GetFlip(unit.CurrentDirection);
            var fxInstance = handle.Get(unit.transform.position + offset, flip, order, layer);
            CoroutineHelper.StartCoroutine(FxPlayer.Play(fxInstance));
        }

        /// <summary>
        /// Holds the unit and mode chosen at creation so Dispose undoes exactly what the
        /// constructor did.
        /// </summary>
        private struct SHideShadowScope : IDisposable
        {
            private CharacterInstance _unit;
            private bool _async;

            public SHideShadowScope(CharacterInstance unit, bool async)
            {
                _unit = unit;
                _async = async;
                
                // Constructor hides the shadow: through HideShadow(true) in async mode, through
                // ShowShadow(false) otherwise.
                if (_async)
                {
                    _unit.View.HideShadow(true);
                }
                else
                {
                    _unit.View.ShowShadow(false);
                }
            }

            /// <summary>
            /// Restores the shadow with the opposite call of the same mode; calling Dispose twice
            /// just restores it twice.
            /// </summary>
            public void Dispose()
            {
                if (_async)
                {
                    _unit.View.HideShadow(false);
                }
                else
                {
                    _unit.View.ShowShadow(true);
                }
            }
        }
        #endregion
    }
}
