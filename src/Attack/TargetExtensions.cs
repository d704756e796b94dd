/*
 * Extension methods that answer questions about Target and SEntity values by dispatching on their
 * ETargetType to the wrapped character, vehicle, boss or destructible. They also count, filter and
 * look up targets in lists. Destructible targets answer character queries only through the
 * character they carry, and fall back to 0 or false when they carry none. Methods named Pool...
 * fill a list taken from PoolableList and return the wrapper that owns it, so the out list should
 * be used only until the caller disposes that wrapper. Lookups by entity or node scan lists in
 * order and return the first match.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public static class TargetExtensions
    {
        public static int GetValue(this Target target, Characteristic characteristic)
        {
            // Character, vehicle and boss-module types call their getters with no null check, so
            // targets of those types are expected to carry their instance; only the destructible
            // case goes through TryGetCharacterTarget.
            switch (target.TargetType)
            {
                case ETargetType.Character:
                    return target.GetCharacterTarget().GetCharacteristicValue(characteristic);
                case ETargetType.Vehicle:
                    return target.GetVehicleTarget().GetValue(characteristic);
                case ETargetType.BossModule:
                    return target.GetBossTarget().GetValue(characteristic);
                case ETargetType.Destructible:
                    if (target.TryGetCharacterTarget(out CharacterInstance unit))
                        return unit.GetCharacteristicValue(characteristic);

                    return 0;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Miner targets fall into the default branch and never report an ability.
        /// </summary>
        public static bool HasAbility(this Target target, Ability ability)
        {
            switch (target.TargetType)
            {
                case ETargetType.Character:
                    return target.GetCharacterTarget().HasAbility(ability);

                case ETargetType.Vehicle:
                    return target.GetVehicleTarget().HasAbility(ability);

                case ETargetType.Destructible:
                    return target.TryGetCharacterTarget(out var unit) && unit.HasAbility(ability);

                case ETargetType.BossModule:
                    return target.GetBossTarget().HasAbility(ability);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Hands the whole list to the wrapped instance rather than looping HasAbility, so each
        /// wrapped type decides how the list is matched.
        /// </summary>
        public static bool HasAnyAbility(this Target target, List<Ability> abilities)
        {
            switch (target.TargetType)
            {
                case ETargetType.Character:
                    return target.GetCharacterTarget().HasAnyAbility(abilities);

                case ETargetType.Vehicle:
                    return target.GetVehicleTarget().HasAnyAbility(abilities);

                case ETargetType.Destructible:
                    return target.TryGetCharacterTarget(out var unit) && unit.HasAnyAbility(abilities);

                case ETargetType.BossModule:
                    return target.GetBossTarget().HasAnyAbility(abilities);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Keeps input order, and a target listed twice in targets is added twice because Add does
        /// no duplicate check; dispose the returned wrapper once done with targetsWithAbility.
        /// </summary>
        public static PoolableList<Target> PoolTargetsWithAbility(this List<Target> targets, Ability ability, out List<Target> targetsWithAbility)
        {
            var list = PoolableList<Target>.Pool(out targetsWithAbility);

            foreach (var target in targets)
            {
                if (HasAbility(target, ability))
                    targetsWithAbility.Add(target);
            }

            return list;
        }

        /// <summary>
        /// Only characters and destructibles carrying a character can hold statuses; vehicles,
        /// bosses and miners report false here, which also makes HasAnyStatus, StatusesCount and
        /// PoolTargetsWithStatus treat them as having none.
        /// </summary>
        public static bool HasStatus(this Target target, Status status)
        {
            switch (target.TargetType)
            {
                case ETargetType.Character:
                    return target.GetCharacterTarget().HasStatus(status);

                case ETargetType.Destructible:
                    return target.TryGetCharacterTarget(out var unit) && unit.HasStatus(status);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Stops at the first match; an empty statuses list gives false.
        /// </summary>
        public static bool HasAnyStatus(this Target target, List<Status> statuses)
        {
            foreach (var status in statuses)
            {
                if (target.HasStatus(status))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Types other than character and destructible-with-character leave statuses empty rather
        /// than failing.
        /// </summary>
        public static PoolableList<Status> PoolStatuses(this Target target, out List<Status> statuses)
        {
            var list = PoolableList<Status>.Pool(out statuses);

            switch (target.TargetType)
            {
                case ETargetType.Character:
                    target.GetCharacterTarget().FillStatuses(statuses);
                    break;
                case ETargetType.Destructible:
                    if (target.TryGetCharacterTarget(out var unit))
                        unit.FillStatuses(statuses);
                    break;
            }

            return list;
        }

        /// <summary>
        /// Counts through a pooled list instead of an early-exit check, so the cost grows with the
        /// number of statuses.
        /// </summary>
        public static bool HasAnyStatus(this Target target)
        {
            return target.StatusesCount() > 0;
        }

        public static int StatusesCount(this Target target)
        {
            // The using releases the pooled list once Count has been read, so statuses must not
            // escape this method.
            using var _ = target.PoolStatuses(out var statuses);
            return statuses.Count;
        }

        /// <summary>
        /// Works on any target that yields a character, including destructibles carrying one; other
        /// targets are left untouched. Both steps run: AddStatus with false, then the status's
        /// limited-time value is overridden with -1.
        /// </summary>
        public static void RemoveStatus(this Target target, Status status)
        {
            if (target.TryGetCharacterTarget(out var unit))
            {
                unit.AddStatus(status, false);
                unit.OverrideLimitedTimeStatus(status, -1);
            }
        }

        /// <summary>
        /// Same pattern as PoolTargetsWithAbility, filtered by HasStatus; dispose the returned
        /// wrapper once done with fit.
        /// </summary>
        public static PoolableList<Target> PoolTargetsWithStatus(this List<Target> targets, Status status, out List<Target> fit)
        {
            var list = PoolableList<Target>.Pool(out fit);

            foreach (var target in targets)
            {
                if (target.HasStatus(status))
                    fit.Add(target);
            }

            return list;
        }

        public static bool IsPlayer(this Target target)
        {
            return target.TryGetCharacterTarget(out var unit) && unit.IsPlayer();
        }

        public static bool IsEnemy(this Target target)
        {
            return target.TryGetCharacterTarget(out CharacterInstance unit) && unit.IsEnemy();
        }

        /// <summary>
        /// IsTower and IsDestructible split targets holding a destructible by whether its prop has
        /// a Tower module, so no target is both, and a target with no destructible is neither.
        /// </summary>
        public static bool IsTower(this Target target)
        {
            return target.Destructible != null && target.Destructible.Prop.HasModule<Tower>();
        }

        public static bool IsDestructible(this Target target)
        {
            return target.Destructible != null && !target.Destructible.Prop.HasModule<Tower>();
        }

        /// <summary>
        /// Needs both the boss-module type and a non-null boss; a boss-module target whose boss is
        /// missing is not a boss.
        /// </summary>
        public static bool IsBoss(this Target target)
        {
            return target.TargetType == ETargetType.BossModule && target.GetBossTarget().IsNotNull();
        }

        public static bool IsEnemyOrBoss(this Target target)
        {
            return target.IsBoss() || target.IsEnemy();
        }

        /// <summary>
        /// Example: [enemy, boss, player] gives 2. Null or empty lists give 0.
        /// </summary>
        public static int GetEnemiesOrBossCount(this List<Target> targets)
        {
            if (targets.IsNullOrEmpty()) return 0;

            int count = 0;

            foreach (var target in targets)
            {
                if (target.IsEnemyOrBoss())
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Counts both sides: [enemy, boss, player] gives 3, where GetEnemiesOrBossCount gives 2.
        /// </summary>
        public static int GetUnitsCount(this List<Target> targets)
        {
            if (targets.IsNullOrEmpty()) return 0;

            int count = 0;

            foreach (var target in targets)
            {
                if (target.IsEnemyOrBoss() || target.IsPlayer())
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Goes through IsDestructible, so towers are left out of the count.
        /// </summary>
        public static int GetDestructiblesCount(this List<Target> targets)
        {
            if (targets.IsNullOrEmpty()) return 0;

            int count = 0;

            foreach (var target in targets)
            {
                if (target.IsDestructible())
                    count++;
            }

            return count;
        }

        /// <summary>
        /// SEntity counterparts of the Target checks above, resolving the character through
        /// TryGetEntity instead of the Target accessors.
        /// </summary>
        public static bool IsPlayer(this SEntity target)
        {
            return target.TryGetEntity<CharacterInstance>(out var unit) && unit.IsPlayer();
        }

        /// <summary>
        /// Exposes the resolved character so callers need not resolve it again; unit is set by
        /// TryGetEntity even when the character turns out not to be an enemy.
        /// </summary>
        public static bool IsEnemy(this SEntity target, out CharacterInstance unit)
        {
            return target.TryGetEntity<CharacterInstance>(out unit) && unit.IsEnemy();
        }

        public static bool IsEnemy(this SEntity target)
        {
            return target.IsEnemy(out var _);
        }

        /// <summary>
        /// Checks both the entity type and that the entity resolves as a BossInstance.
        /// </summary>
        public static bool IsBoss(this SEntity target)
        {
            return target.entityType == ETargetType.BossModule && target.TryGetEntity<BossInstance>(out var _);
        }

        public static bool IsEnemyOrBoss(this SEntity target)
        {
            return target.IsBoss() || target.IsEnemy();
        }

        public static int GetEnemiesOrBossCount(this List<SEntity> targets)
        {
            if (targets.IsNullOrEmpty()) return 0;

            int count = 0;

            foreach (var target in targets)
            {
                if (target.IsEnemyOrBoss())
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Null or empty lists give 0; otherwise counts targets for which IsPlayer holds.
        /// </summary>
        public static int GetPlayersCount(this List<Target> targets)
        {
            if (targets.IsNullOrEmpty()) return 0;

            int count = 0;

            foreach (var target in targets)
            {
                if (target.IsPlayer())
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Notifies every object a target stands for. A character target also notifies its
        /// destructible when it has one, and a destructible target also notifies the character it
        /// carries, so both refresh together. Miner targets notify only when the miner resolves,
        /// and unlisted types do nothing.
        /// </summary>
        public static void CallUpdateCallback(this Target target)
        {
            switch (target.TargetType)
            {
                case ETargetType.Character:
                    target.GetCharacterTarget().TryCallUpdateCallbackOrDelay();
                    var destructible = target.Destructible;
                    if (destructible != null)
                        destructible.TryCallUpdateCallbackOrDelay();
                    break;
                case ETargetType.Destructible:
                    target.Destructible.TryCallUpdateCallbackOrDelay();
                    if(target.Destructible.CharacterInstance.IsNotNull())
                        target.Destructible.CharacterInstance.TryCallUpdateCallbackOrDelay();
                    break;
                case ETargetType.Vehicle:
                    target.GetVehicleTarget().TryCallUpdateCallbackOrDelay();
                    break;
                case ETargetType.BossModule:
                    target.GetBossTarget().TryCallUpdateCallbackOrDelay();
                    break;
                case ETargetType.Miner:
                    if (target.TryGetMinerTarget(out MinerInstance miner))
                        miner.TryCallUpdateCallbackOrDelay();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Picks the single entity a target represents by its type; a destructible target yields
        /// the destructible even when it carries a character. Null targets and unlisted types give
        /// default.
        /// </summary>
        public static SEntity GetMainEntity(this Target target)
        {
            if (target == null) return default;

            switch (target.TargetType)
            {
                case ETargetType.Character:
                    return target.GetCharacterTarget();

                case ETargetType.Destructible:
                    return target.Destructible;

                case ETargetType.Vehicle:
                    return target.GetVehicleTarget();

                case ETargetType.BossModule:
                    return target.GetBossTarget();

                case ETargetType.Miner:
                    // The bool from TryGetMinerTarget is ignored and the out value is returned as
                    // is.
                    target.TryGetMinerTarget(out var miner);
                    return miner;

                default:
                    return default;
            }
        }

        public static IEntity GetIEntity(this Target target)
        {
            return target.GetMainEntity().entity;
        }

        /// <summary>
        /// True when the main entity holds a non-null IEntity; PoolEntities relies on this to skip
        /// targets with nothing behind them.
        /// </summary>
        public static bool TryGetIEntity(this Target target, out IEntity entity)
        {
            entity = target.GetIEntity();
            return entity != null;
        }

        /// <summary>
        /// Compares with SEntity.Equals against the main entity only, so a secondary entity such as
        /// a destructible's character does not match; ContainsEntity covers that case.
        /// </summary>
        public static bool IsMainEntity(this Target target, SEntity entity)
        {
            if (target == null) return false;

            return entity.Equals(target.GetMainEntity());
        }

        /// <summary>
        /// Broader than IsMainEntity: a character entity also matches a target whose destructible
        /// carries that character, so a character inside a destructible finds that destructible's
        /// target. Empty entities and null targets never match.
        /// </summary>
        public static bool ContainsEntity(this Target target, SEntity entity)
        {
            if (target == null || entity.isEmpty) return false;

            switch (entity.entityType)
            {
                case ETargetType.Character:
                {
                    var unit = entity.GetEntity<CharacterInstance>();
                    return target.Matches(unit) || target.Destructible?.CharacterInstance == unit;
                }
                case ETargetType.Destructible:
                    return target.Matches(entity.destructible);
                case ETargetType.Vehicle:
                    return target.Matches(entity.GetEntity<VehicleInstance>());
                case ETargetType.BossModule:
                    return target.Matches(entity.GetEntity<BossInstance>());
                case ETargetType.Miner:
                    return target.Matches(entity.GetEntity<MinerInstance>());
                default:
                    return false;
            }
        }

        /// <summary>
        /// Searches the All view (live direct targets, the live queue head and the rest of the
        /// queue). The pooled list is released on return, while match still refers to the Target
        /// that was found.
        /// </summary>
        public static bool TryGetTarget(this TargetsContext targets, SEntity entity, out Target match)
        {
            using var _ = targets.GetPoolableTargetList(TargetsContext.ETargetFilter.All);
            return _.TryGetTarget(entity, out match);
        }

        /// <summary>
        /// Returns the first target in list order that contains entity; match is null when none
        /// does.
        /// </summary>
        public static bool TryGetTarget(this List<Target> targetList, SEntity entity, out Target match)
        {
            foreach (var target in targetList)
            {
                if (target.ContainsEntity(entity))
                {
                    match = target;
                    return true;
                }
            }

            match = null;
            return false;
        }

        /// <summary>
        /// Appends every containing target, not only the first, and skips ones already in
        /// targetsContainingUnit. The result is true when at least one target matched, even if that
        /// target was already present.
        /// </summary>
        public static bool TryFillTargets(this List<Target> targets, SEntity entity, List<Target> targetsContainingUnit)
        {
            bool hasSomething = false;

            foreach (var target in targets)
            {
                if (target.ContainsEntity(entity))
                {
                    targetsContainingUnit.AddNotNullNoDuplicate(target);
                    hasSomething = true;
                }
            }

            return hasSomething;
        }

        /// <summary>
        /// Same All view as the entity overload, matched by node instead of by entity.
        /// </summary>
        public static bool TryGetTarget(this TargetsContext targets, TacticMapGraph graph, Node node, out Target target)
        {
            using var _ = targets.GetPoolableTargetList(TargetsContext.ETargetFilter.All);
            return _.TryGetTarget(graph, node, out target);
        }

        /// <summary>
        /// One pooled node list is reused: it is cleared before each target fills its nodes for
        /// graph, and the first target whose nodes include node wins. Example: a target that fills
        /// nodes A and B is found for either A or B.
        /// </summary>
        public static bool TryGetTarget(this List<Target> targets, TacticMapGraph graph, Node node, out Target target)
        {
            using var poolableNodes = PoolableList<Node>.Pool();

            foreach (var t in targets)
            {
                poolableNodes.List.Clear();

                t.FillNodes(poolableNodes.List, graph);

                if (poolableNodes.List.Contains(node))
                {
                    target = t;
                    return true;
                }
            }

            target = null;
            return false;
        }

        public static bool IsTarget(this List<Target> targets, SEntity entity)
        {
            return targets.TryGetTarget(entity, out var _);
        }

        /// <summary>
        /// Destructible entities always give false with a null transform, whatever their entity
        /// field holds. Otherwise the result is the entity's transform, true only when both the
        /// entity and its transform are present.
        /// </summary>
        public static bool TryGetTransform(this SEntity entity, out Transform transform)
        {
            transform = null;

            if (entity.entityType == ETargetType.Destructible)
                return false;

            transform = entity.entity != null ? entity.entity.transform : null;
            return transform.IsNotNull();
        }

        public static bool TryGetTransform(this Target target, out Transform transform)
        {
            transform = null;

            return target.GetMainEntity().TryGetTransform(out transform);
        }

        /// <summary>
        /// Collects each distinct character that TryGetCharacterTarget yields, so two targets on
        /// the same character add it once; dispose the returned wrapper once done with units.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnits(this List<Target> targets, out List<CharacterInstance> units)
        {
            var list = PoolableList<CharacterInstance>.Pool(out units);

            foreach (var target in targets)
            {
                if (target.TryGetCharacterTarget(out var unit))
                    units.AddNotNullNoDuplicate(unit);
            }

            return list;
        }

        public static PoolableList<IEntity> PoolEntities(this List<Target> targets, out List<IEntity> units)
        {
            var list = PoolableList<IEntity>.Pool(out units);

            foreach (var target in targets)
            {
                if (target.TryGetIEntity(out var unit))
                    units.AddNotNullNoDuplicate(unit);
            }

            return list;
        }

        /// <summary>
        /// Unlike PoolEntities, there is no presence check first; null filtering and duplicates are
        /// left to AddNotNullNoDuplicate.
        /// </summary>
        public static PoolableList<SEntity> PoolSEntities(this List<Target> targets, out List<SEntity> entities)
        {
            var list = PoolableList<SEntity>.Pool(out entities);

            foreach (var target in targets)
            {
                entities.AddNotNullNoDuplicate(target.GetMainEntity());
            }

            return list;
        }

        /// <summary>
        /// Compares main entities, so a different Target object wrapping the same entity still
        /// counts as contained. Each call builds a pooled list of all main entities.
        /// </summary>
        public static bool ContainsEntity(this List<Target> targets, Target target)
        {
            using var _ = targets.PoolSEntities(out var entities);
            var entity = target.GetMainEntity();
            return entities.Contains(entity);
        }
    }
}
