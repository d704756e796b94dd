/*
 * Static helpers for synchronized attacks. A shared list tracks desynchronized entities. Each
 * entity is added only once, and its update callback is invoked when it enters the list and again
 * when the list is cleared. The target helpers collect hit targets for follow-up actions. The
 * best-attack search simulates an attack from the player unit at candidate nodes in its range. It
 * scores each by target nodes covered, enemies hit and friendly fire, and keeps the
 * highest-scoring valid one while disposing the others. The perpetual helpers pick the nearest
 * enemy or boss in range not already killed by earlier attacks.
 */
using Rentetor.ValleLia.Pathfinding;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.GUI;

using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	public static class SynchronizationHelper
	{
        #region Desynchronize
		/// <summary>
		/// Shared by all callers and emptied only by ClearDesynchronized; Contains scans the whole
		/// list.
		/// </summary>
		static List<IEntity> DesynchronizedUnits { get; set; } = new List<IEntity>(10);

		/// <summary>
		/// Scoring weights: a damaged ally costs 4, an undamaged ally 0.01, a damaged enemy gains
		/// 1, an undamaged enemy 0.1. LOWESTSCORE marks a rejected attack and MAXSCORE ends the
		/// search early.
		/// </summary>
		private const int FRIENDLYFIREMALUS = 4;
		private const float FRIENDLYFIRENODAMAGEMALUS = .01f;
		private const int ENEMYHITBONUS = 1;
		private const float ENEMYHITNODAMAGEBONUS = .1f;
		private const int LOWESTSCORE = -1000;
		private const int MAXSCORE = 1000;

		/// <summary>
		/// Desynchronize the entity. This gathers if not already done this turn
		/// </summary>
		/// <param name="entity">Entity to desynchronize</param>
		public static void Desynchronize(this IEntity entity)
		{
			// Null and repeated entities are ignored, so the callback fires once per entity until
			// the list is cleared.
			if (entity == null || DesynchronizedUnits.Contains(entity))
				return;

			DesynchronizedUnits.Add(entity);
			entity.TryCallUpdateCallbackOrDelay();
		}
		public static void Desynchronize(this List<IEntity> entities)
		{
			foreach (IEntity entity in entities)
				entity.Desynchronize();
		}

		public static void ClearDesynchronized()
		{
			// Walks backward so RemoveAt does not shift entries still to be visited; each callback
			// is called while its entity is still in the list.
			for (int i = DesynchronizedUnits.Count - 1; i >= 0; i--)
			{
				IEntity entity = DesynchronizedUnits[i];

				/// In case the entity has died, we cannot at this point check
				/// its <see cref="CharacterParty"><c>Party</c></see>
				if (entity != null)
					entity.TryCallUpdateCallbackOrDelay(); // Recalculated if its player / ennemy after clearing 

				DesynchronizedUnits.RemoveAt(i);
			}
		}

		internal static bool IsDesynchronized(this Target target) => target.TryGetIEntity(out IEntity entity) && entity.IsDesynchronized();

		public static bool IsDesynchronized(this IEntity entity) => DesynchronizedUnits.Contains(entity);
		#endregion

		#region Common filters during Loot and Perpetual
		internal static void FillTargetEnemyHit(List<Target> targets, AttackContext baseAttack, CharacterParty playerParty)
		{
			foreach (HitContext hitContext in baseAttack.Hits)
			{
				targets.AddRangeNotNullNoDuplicate(hitContext.Targets);
			}
			targets.AddRangeNotNullNoDuplicate(baseAttack.TargetsContext.External);

			// Walks backward so each removal leaves the indices still to be checked unchanged.
			for (int i = targets.Count - 1; i >= 0; i--)
			{
				Target target = targets[i];

				if
				(
					target.IsDesynchronized() ||
					target.IsComplementary ||
					target.TargetType == ETargetType.Miner ||
					(target.TargetType == ETargetType.Character && playerParty.IsInParty(target.GetCharacterTarget()))
				)
				{
					targets.RemoveAt(i);
				}
			}
		}

		internal static void FillTargetNodes(List<Node> nodes, List<Target> targets, TacticMapGraph graph)
		{
			// The pooled set merges nodes shared by several targets before they are appended;
			// nodes already in the list are not checked against it.
			using var TargetPool = PoolableHashSet<Node>.Pool(out HashSet<Node> targetsHash);
			Fill(targetsHash);
			nodes.AddRange(targetsHash);

			void Fill(HashSet<Node> targetsHash)
			{
				foreach (Target target in targets)
				{
					if (target.IsComplementary) continue;
					target.FillNodes(targetsHash, graph);
				}
			}
		}
		internal static void FillTargetNodes(HashSet<Node> nodesHash, List<Target> targets, TacticMapGraph graph)
		{
			foreach (Target target in targets)
			{
				if (target.IsComplementary == false)
					target.FillNodes(nodesHash, graph);
			}
		}

		/// <summary>
		/// Count number of target actually in the Aoe.<br />
		/// </summary>
		/// <returns>The number of targets in the Aoe</returns>
		internal static int CountTargetInAoe(List<Node> targetNodes, AttackContext attackContext)
		{
			// Counts target nodes, not targets: a target occupying two nodes inside the AoE adds
			// 2.
			int count = 0;
			foreach (Node node in targetNodes)
			{
				if(attackContext.AoeContext.Contains(node))
					count++;
			}
			return count;
		}

		internal static bool TryGetBestAttackInRange(ISynchronizationContext context, List<Node> targetNodes, CharacterInstance playerUnit, out AttackContext attack)
		{
			if (playerUnit.EquippedWeapon == null)
			{
				attack = null;
				return false;
			}

			// This throwaway attack aimed at the unit's own node only supplies the weapon's range
			// and is disposed when the method returns.
			using var simulAttackPool = context.CreateSynchronizedAttack(playerUnit, playerUnit.CurrentNode, playerUnit.CurrentNode);
			AttackRangeContext range = simulAttackPool.RangeContext;

			return TryGetBestAttackInRange(context, targetNodes, playerUnit, range, out attack);
		}
		static bool TryGetBestAttackInRange(ISynchronizationContext context, List<Node> targetNodes, CharacterInstance playerUnit, AttackRangeContext rangeContext, out AttackContext attack)
		{
			// A single-node AoE can reach a target only if a target node is itself in range, so
			// the sort and simulation are skipped otherwise.
			if (playerUnit.EquippedWeapon.Aoe.GetNodesCount() == 1 && rangeContext.Nodes.ContainsAny(targetNodes) == false)
			{
				attack = null;
				return false;
			}

			using var RangePool = rangeContext.Nodes.Pool(out List<Node> range);
			using var InTargetsPool = Rentetor.Tools.PoolableDictionary<Node, bool>.Pool(out Dictionary<Node, bool> inTargets);
			using var DistancePool = Rentetor.Tools.PoolableDictionary<Node, int>.Pool(out Dictionary<Node, int> distance);

			// Candidate aim nodes are ordered so target nodes come first, then by smallest summed
			// distance to the targets. This puts the most promising aims early for the MAXSCORE
			// exit. The two dictionaries cache membership and distance across comparisons.
			range.Sort((a, b) => Compare(a, b, targetNodes, inTargets, distance));

			return TryGetBestAttackInRange(context, targetNodes, playerUnit, rangeContext, range, out attack);
		}

		private static int Compare(Node a, Node b, List<Node> targetNodes, Dictionary<Node, bool> inTargets, Dictionary<Node, int> distance)
		{
			if (!inTargets.TryGetValue(a, out var aIsInTargets))
			{
				aIsInTargets = targetNodes.Contains(a);
				inTargets[a] = aIsInTargets;
			}
			if (!inTargets.TryGetValue(b, out var bIsInTargets))
			{
				bIsInTargets = targetNodes.Contains(b);
				inTargets[b] = bIsInTargets;
			}
			// Comparing b to a puts true first: if a is a target node and b is not,
			// false.CompareTo(true) is -1, so a sorts ahead.
			int comparison = bIsInTargets.CompareTo(aIsInTargets);

			if (comparison == 0)
			{
				if (!distance.TryGetValue(a, out var aDistance))
				{
					aDistance = Distance(a, targetNodes);
					distance[a] = aDistance;
				}
				if (!distance.TryGetValue(b, out var bDistance))
				{
					bDistance = Distance(b, targetNodes);
					distance[b] = bDistance;
				}
				comparison = aDistance.CompareTo(bDistance);
			}

			return comparison;
		}
		/// <summary>
		/// Sum of distances to every target node: distances 2 and 3 give 5.
		/// </summary>
		private static int Distance(Node n, List<Node> targetNodes)
		{
			int distance = 0;
			foreach (Node target in targetNodes)
			{
				distance += n.Distance(target);
			}
			return distance;
		}
		private static bool TryGetBestAttackInRange(ISynchronizationContext context, List<Node> targetNodes, CharacterInstance playerUnit, AttackRangeContext rangeContext, List<Node> range, out AttackContext attack)
		{
			float maxScore = LOWESTSCORE;
			attack = null;

			foreach (Node node in range)
			{
				// Each simulated attack is disposed unless it becomes the best so far, and the
				// previous best is disposed when replaced, so the caller owns only the returned
				// attack.
				AttackContext simulatedAttack = context.CreateSynchronizedAttack(playerUnit, playerUnit.CurrentNode, node, rangeContext);
				simulatedAttack.SetCost(0);
				if (IsValid(simulatedAttack))
				{
					float score = GetScore(simulatedAttack, targetNodes, context.AllowMiss);

					if (score > maxScore)
					{
						attack?.Dispose();
						attack = simulatedAttack;
						maxScore = score;

						if (maxScore >= MAXSCORE)
							break;
					}
					else
						simulatedAttack.Dispose();
				}
				else
					simulatedAttack.Dispose();
			}
			// A miss-allowed attack scored -999 still beats LOWESTSCORE and is returned.
			return maxScore > LOWESTSCORE;
		}

		private static float GetScore(AttackContext simulAttack, List<Node> targetNodes, bool allowMiss)
		{
			int countTargetNodeInAoe = CountTargetInAoe(targetNodes, simulAttack);

			// An aim node whose AoE covers no target node is rejected outright.
			if (countTargetNodeInAoe <= 0)
				return LOWESTSCORE;

			// Example: 2 target nodes covered, one damaged enemy and one undamaged ally give 2 + 1
			// - 0.01 = 2.99.
			float score = countTargetNodeInAoe;

			score += TargetsScore(simulAttack, out bool hasEnemyTarget, out bool friendlyFire, out int enemiesHitWithDamage);

			// With no enemy the attack is rejected, unless misses are allowed, no ally is damaged
			// and no destructible is hit; it then scores -999.
			if (hasEnemyTarget == false)
			{
				score = LOWESTSCORE;
				if (allowMiss && !friendlyFire && simulAttack.CountDestructiblesHit() <= 0)
					score += 1;
			}
			else if (IsMaxScore(simulAttack, targetNodes, friendlyFire, enemiesHitWithDamage))
				return MAXSCORE;

			return score;
		}
		private static bool IsMaxScore(AttackContext simulAttack, List<Node> targetNodes, bool friendlyFire, int enemiesHitWithDamage)
		{
			if (friendlyFire)
				return false;

			// Perfect only when every target node matches a damaged enemy and the AoE pattern has
			// that many nodes, e.g. 3 target nodes, a 3-node pattern and 3 damaged enemies.
			if (targetNodes.Count == enemiesHitWithDamage && simulAttack.AoePatron.GetNodesCount() == enemiesHitWithDamage)
				return true;

			return false;
		}
		private static float TargetsScore(AttackContext simulAttack, out bool hasEnemyTarget, out bool friendlyFire, out int enemiesHitWithDamage)
		{
			using var PoolTargets = simulAttack.PoolAllTargets(out List<Target> targets);
			float score = 0;
			hasEnemyTarget = false;
			friendlyFire = false;
			enemiesHitWithDamage = 0;

			foreach (var target in targets)
			{
				// An undamaged boss skips the boss branch and is scored by the enemy branch only
				// if IsEnemy also holds for it.
				bool willReceiveDamage = simulAttack.WillReceiveDamage(target.GetMainEntity());
				if (target.IsPlayer())
				{
					friendlyFire |= willReceiveDamage;
					score -= willReceiveDamage ? FRIENDLYFIREMALUS : FRIENDLYFIRENODAMAGEMALUS;
				}
				else if (target.IsBoss() && willReceiveDamage)
				{
					hasEnemyTarget = true;
					enemiesHitWithDamage += 1;
					score += ENEMYHITBONUS;
				}
				else if (target.IsEnemy())
				{
					hasEnemyTarget = true;
					if (willReceiveDamage)
						enemiesHitWithDamage += 1;

					score += willReceiveDamage ? ENEMYHITBONUS : ENEMYHITNODAMAGEBONUS;
				}
			}
			return score;
		}

		/// <summary>
		/// Same scoring as the context version but built through the factory. It scans range nodes
		/// in their own order, with no sorting, no early exit and no allowance for misses.
		/// </summary>
		internal static bool TryGetBestAttackInRange(AttackFactory factory, TacticMapGraph graph, List<Node> targetNodes, CharacterInstance playerUnit, out AttackContext attack)
		{
			if (playerUnit.EquippedWeapon == null)
			{
				attack = null;
				return false;
			}

            using var simulAttackPool = factory.CreateAttack(graph, playerUnit, playerUnit.CurrentNode, playerUnit.CurrentNode);
            AttackRangeContext range = simulAttackPool.RangeContext;

			float maxScore = LOWESTSCORE;
			attack = null;

			foreach (Node node in range.Nodes)
			{
				AttackContext simulatedAttack = factory.CreateAttack(graph, playerUnit, playerUnit.CurrentNode, node);
				simulatedAttack.SetCost(0);
				if (IsValid(simulatedAttack))
				{
					float score = GetScore(simulatedAttack, targetNodes, false);

					if (score > maxScore)
					{
						attack?.Dispose();
						attack = simulatedAttack;
						maxScore = score;
					}
					else
						simulatedAttack.Dispose();
				}
				else
					simulatedAttack.Dispose();
			}
			return maxScore > LOWESTSCORE;
		}
		#endregion

		#region Perpetual action utils

		internal static bool IsValid(AttackContext attack) => attack.Attacker.CanAttack(attack);

		#region Perpetual
		public static bool TryGetPerpetualActionTarget(TacticMapGraph graph, CharacterInstance attacker, RangeComputer range, out Node target) => TryGetPerpetualActionTarget(graph, attacker, range, null, out target);
		public static bool TryGetPerpetualActionTarget(ISynchronizationContext context, CharacterInstance attacker, RangeComputer range, out Node target)
		{
			using var POOL = context.PoolAttacks(out List<AttackContext> previous);
			return TryGetPerpetualActionTarget(context.Graph, attacker, range, previous, out target);
		}
		/// <summary>
		/// Keeps the node closest to the attacker that holds an enemy or boss not killed by a
		/// previous attack; on ties the first node met wins. previous may be null.
		/// </summary>
		public static bool TryGetPerpetualActionTarget(TacticMapGraph graph, CharacterInstance attacker, RangeComputer range, List<AttackContext> previous, out Node target)
		{
			using var ctxPool = range.PoolRange(graph, attacker, previous);
			using var TARGETS = PoolKilledTargets(previous, out List<IEntity> targets);
            int distance = int.MaxValue;
			Node nTarget = null;
			foreach (var node in ctxPool.RangeContext.Nodes)
			{
				if (!graph.TryGetEntityOnNode(node, out IEntity entity))
					continue;
				if (!entity.IsEnemyOrBoss())
					continue;
				if (targets.Contains(entity))
					continue;

				int d = attacker.Distance(node);
				if (d < distance)
				{
					distance = d;
					nTarget = node;
				}
			}
			target = nTarget;

			return target != null;
		}

		/// <summary>
		/// The returned pool owns the list and must be disposed by the caller; a null attack list
		/// leaves it empty.
		/// </summary>
		private static PoolableList<IEntity> PoolKilledTargets(List<AttackContext> previousAttacks, out List<IEntity> targets)
		{
			var pool = PoolableList<IEntity>.Pool(out targets);
			if (previousAttacks != null)
				foreach (var attack in previousAttacks)
				{
					using var RecursivePool = attack.PoolEnemiesOrBossKilledRecursive(out List<Target> killedTargets);
					using var KILLEDTARGETSENTITIES = killedTargets.PoolEntities(out List<IEntity> killedEntities);
					targets.AddRangeNotNullNoDuplicate(killedEntities);
				}
			return pool;
		}
		#endregion
		#endregion
	}
}
