/*
 * Extension helpers for map entities. They collect the nodes entities stand on into pooled
 * collections, snap or move entities onto node positions, forward camera focus requests, and build
 * a pooled attack that deals a fixed damage to one entity. The pooled collections are returned so
 * the caller can dispose them in a using block.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public static class EntityExtensions
	{
		/// <summary>
		/// Nodes are added through AddNotNullNoDuplicate, one entry per entity's current node.
		/// Dispose the returned object when done with the list.
		/// </summary>
		public static PoolableList<Node> PoolNodes<T>(this List<T> entities, out List<Node> nodes) where T : IEntity
		{
			PoolableList<Node> poolableList = PoolableList<Node>.Pool(out nodes);

			foreach(T entity in entities)
				nodes.AddNotNullNoDuplicate(entity.CurrentNode);

			return poolableList;
		}

		/// <summary>
		/// Entities without a node are skipped. If two entities share a node, the later one in the
		/// list overwrites the earlier one.
		/// </summary>
		public static PoolableDictionary<Node, T> PoolNodesDic<T>(this List<T> entities, out Dictionary<Node, T> nodes) where T : IEntity
		{
			PoolableDictionary<Node, T> poolableList = PoolableDictionary<Node, T>.Pool(out nodes);

			foreach(T entity in entities)
				if(entity.CurrentNode != null)
					nodes[entity.CurrentNode] = entity;

			return poolableList;
		}

		public static void ResetPosition(this List<IEntity> entities)
		{
			foreach(IEntity entity in entities)
				ResetPosition(entity);
		}

		public static void ResetPosition(this IEntity entity)
		{
			if(entity != null)
				if(entity.transform.IsNotNull() && entity.CurrentNode != null)
					entity.transform.SetPosition(entity.CurrentNode.ElevatedPosition);
		}

		/// <summary>
		/// The node is cleared for the length of the move, so the entity occupies neither the old
		/// nor the target node until the lerp has finished.
		/// </summary>
		public static IEnumerator LerpTo(this IEntity entity, Node target, float duration)
		{
			entity.SetNode(null);
			yield return entity.transform.LerpPosition(duration, target.ElevatedPosition);
			entity.SetNode(target);
		}

		public static int Distance(this IEntity entity, Node node)
		{
			return entity.CurrentNode.Distance(node);
		}

		public static IEnumerator FocusIfNotInViewport(this IEntity entity, TacticMapFlowManager flow)
		{
			return flow.FocusIfNotInViewport(entity);
		}

		public static IEnumerator FocusIfNotInViewport(this IEntity entity, TacticMapCamera camera)
		{
			return camera.FocusIfNotInViewport(entity);
		}
		/// <summary>
		/// The pooled node list is released when the routine ends. With a null flow nothing is
		/// yielded.
		/// </summary>
		public static IEnumerator FocusMultipleTargets<T>(this TacticMapFlowManager flow, List<T> targets, bool immediate = true) where T : IEntity
		{
			using(targets.PoolNodes(out var nodes))
			{
				if(flow.IsNotNull())
					yield return flow.Camera.FocusMultipleTargets(nodes, immediate);
			}
		}

		public static AttackContext GetOneShotAttack(this IEntity entity, TacticMapGraph tacticMap)
		{
			return GetAttackOnEntity(entity, tacticMap, 1000);
		}

		/// <summary>
		/// Builds an attack whose origin and target are the entity's own node, with no source
		/// passed, and a single hit. If Target.GetTarget returns null, the hit is left with no
		/// targets and no damage.
		/// </summary>
		public static AttackContext GetAttackOnEntity(this IEntity entity, TacticMapGraph tacticMap, int inflictedDamage)
		{
			AttackContext attack = StaticPooler<AttackContext>.Get();
			attack.TryReset(tacticMap, null, entity.CurrentNode, entity.CurrentNode);
			
			HitContext hit = StaticPooler<HitContext>.Get();
			attack.AddHit(hit);
			
			TargetList targetList = TargetList.Get();
			Target target = Target.GetTarget(entity);
			if(target != null)
			{
				targetList.Add(target);
				hit.AddTargets(targetList);

				PoolableDictionary<Target, DamageContext> damages = PoolableDictionary<Target, DamageContext>.Pool();
				DamageContext damageContext = DamageContext.Pool(target, attack);
				damages.Dictionary[target] = damageContext;
				damageContext.SetDamage(inflictedDamage);
				hit.AddDamages(damages);
			}
			
			return attack;
		}

		public static bool IsEnemyOrBoss(this IEntity entity)
		{
			return new SEntity(entity).IsEnemyOrBoss();
		}
	}
}
