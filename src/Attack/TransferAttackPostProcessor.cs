/*
 * Teleports an attacker that has the transfer ability onto the node of an enemy it killed. The
 * frag mapping is walked per attack, so each attack listed there is handled on its own. Each
 * teleport sets the node, shows feedback, and optionally runs the path post-process.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "TransferAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/TransferAttackPostProcessor")]
    class TransferAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Ability _transferAbility;
        [SerializeField] private string _feedback = "Transfer";

        [Header("Path")]
        [SerializeField] private bool _postProcessPath = default;
        [SerializeField] private PathPostProcess _pathPostProcess;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            // Each value is a pooled list of the entities that attack killed.
            using var outerPool = attack.PoolFragsPerAttackRecursive(out var killedPerAttack);

            foreach (var kvp in killedPerAttack)
            {
                var currentAttack = kvp.Key;
                var frags = kvp.Value.List;
                var attacker = currentAttack.Attacker;

                // Attacks whose attacker lacks the ability, or that killed nothing, are skipped.
                if (!attacker.HasAbility(_transferAbility) || frags.IsNullOrEmpty()) continue;
                yield return Perfom(currentAttack, frags);
            }

            // Frees the inner pooled lists before the outer pool is disposed.
            killedPerAttack.FreeValuesAndClear();
        }

        /// <summary>
        /// Not an iterator: it returns the Teleport coroutine directly. It scans from the end, so
        /// the last enemy in the list is chosen; with no enemy it returns null.
        /// </summary>
        private IEnumerator Perfom(AttackContext attack, List<SEntity> killed)
        {
            for (int i = killed.Count - 1; i >= 0; i--)
            {
                var entity = killed[i];
                if (entity.IsEnemy())
                {
                    return Teleport(attack.Graph, attack.Attacker, entity.GetEntity<CharacterInstance>());
                }
            }
            return default;
        }

        private IEnumerator Teleport(TacticMapGraph graph, CharacterInstance toTP, CharacterInstance killed)
        {
            // Falls back to the killed character's previous node when it has no current node.
            Node originNode = killed.CurrentNode ?? killed.PreviousNode;

            using var teleportContext = graph.PoolTeleportPath(toTP, originNode);
            // The attacker is moved before the feedback plays, so the feedback shows at the new
            // position.
            teleportContext.Owner.SetNode(teleportContext.Target);
            yield return CharacterFeedback.FeedbackAbility(_feedback, toTP, _transferAbility);
            if (_postProcessPath) yield return _pathPostProcess.SafePostProcess(teleportContext);
        }
    }
}
