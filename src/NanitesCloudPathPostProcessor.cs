/*
 * Mind-controls an enemy whose move touches a nanites cloud. The first cloud found among the
 * checked nodes plays its attack, adds the status and shows feedback.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "NanitesCloudPathPostProcessor", menuName = "ValleLia/TacticMap/PathPostProcess/NanitesCloudPathPostProcessor")]
    internal class NanitesCloudPathPostProcessor : PathPostProcessor
    {
        [SerializeField] private Status _mindControl;
        [SerializeField] private bool _onlyTriggerForPathTarget;
        [SerializeField] private string _feedback = "Mind Control";

        public IEnumerator ApplyMindControl(NanitesCloud nanite, CharacterInstance unit)
        {
            // The cloud's attack animation plays only when the cloud still has an instance.
            nanite.Instance.Safe()?.Attack();
            unit.AddStatus(_mindControl, true);
            if (!_feedback.IsNullOrEmpty())
            {
                yield return CharacterFeedback.FeedbackStatus(_feedback, unit, _mindControl);
            }
        }

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            // Non-enemy units and enemies already under mind control are never affected.
            if (path.Owner.HasStatus(_mindControl) || !path.Owner.IsEnemy())
            {
                postProcess = null;
                return false;
            }

            using (Rentetor.Tools.PoolableList<Node>.Pool(out var list))
            {
                // When this flag is set only the destination counts; otherwise every path node is
                // checked, with nulls and duplicates removed.
                if (_onlyTriggerForPathTarget)
                {
                    list.AddNotNullNoDuplicate(path.Target);
                }
                else
                {
                    list.AddRangeNotNullNoDuplicate(path.path.Nodes);
                }

                foreach (var node in list)
                {
                    if (path.Graph.TryFindPropModule(node, out NanitesCloud nanite))
                    {
                        // Only the first node holding a cloud applies, so one move gives the
                        // status once.
                        postProcess = ApplyMindControl(nanite, path.Owner);
                        return true;
                    }
                }
            }

            postProcess = null;
            return false;
        }
    }
}
