/*
 * Extension methods that drive an SAContext: drawing previews through its view or tactic map,
 * working out which nodes in range are valid targets, setting the current target and finding the
 * characters that stand on target nodes. ComputeRange asks the selected action to fill the range,
 * then tests each node with IsValidTarget. IsValidTarget calls SetTarget and then the action's
 * CanValidate, so the context's target fields change as a side effect of computing the range. Most
 * drawing helpers return silently when the context or its view is missing.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Characters;

namespace Rentetor.ValleLia.TacticMap
{
    public static class SpecialActionExtensions
    {
        public static void PreviewPath(this SAContext context, PathContext path)
        {
            if (context == null)
                return;

            // Without a view nothing is displayed, so the path is not passed on, even though the
            // drawing itself goes through tacticMap.
            if (context.view.IsNull() || path == null)
                return;

            context.tacticMap.DrawSpecialActionPath(context, path);
        }

        public static void PreviewPaths(this SAContext context, List<PathContext> paths)
        {
            if (context == null)
                return;

            if (context.view.IsNull() || paths.IsNullOrEmpty())
                return;

            context.tacticMap.DrawSpecialActionPaths(context, paths);
        }

        public static bool IsAttack(this SpecialActionProxy specialAction)
        {
            if (specialAction == null)
                return false;
            // ChainedAttacks counts as an attack, just like plain Attack.
            return specialAction.Type == ESpecialActionType.Attack ||
                   specialAction.Type == ESpecialActionType.ChainedAttacks;
        }
        
        public static void ShowAttack(this SAContext context, Node target, AttackContext attack)
        {
            if (context == null || context.view.IsNull())
                return;

            context.view.DrawSpecialActionAttack(target, attack, false);
        }

        public static void ClearView(this SAContext context)
        {
            if (context == null || context.view.IsNull())
                return;

            // While the action runs, the view is wiped with ClearAll; during targeting only Clear
            // is used.
            if(context.isRunning)
                context.view.ClearAll();
            else
                context.view.Clear();
        }

        public static void Draw(this SAContext context, Node node)
        {
            if (context == null || context.view.IsNull())
                return;

            context.view.Draw(node);
        }


        public static string SafeName(this SpecialActionProxy action)
        {
            if (action.IsNull()) return null;
            // Without a display name, the asset name is used up to its first dot, so an asset
            // named "Dash.Strong" shows as "Dash".
            if (action.DisplayName.IsNullOrEmpty())
            {
                return action.name.Split('.')[0];
            }

            return action.DisplayName;
        }

        public static CharacterInstance GetCharacterTarget(this SAContext context)
        {
            context.TryGetCharacterTarget(out var target);
            return target;
        }

        public static bool TryGetCharacterTarget(this SAContext context, out CharacterInstance target)
        {
            // A stored character target wins; otherwise the character standing on targetNode is
            // looked up on the map.
            if (context.characterTarget.IsNotNull())
            {
                target = context.characterTarget;
                return true;
            }

            return context.tacticMap.TryFindCharacterOnNode(context.targetNode, out target);
        }

        public static PoolableList<CharacterInstance> PoolCharacterTargets(this SAContext context,
            out List<CharacterInstance> targets)
        {
            // Only queued nodes with a character on them add an entry, so the list can be shorter
            // than QueueCount; the caller disposes the returned wrapper.
            var list = PoolableList<CharacterInstance>.Pool(out targets);
            using (context.PoolTargetsInQueue(out var nodeTargets))
            {
                foreach (var target in nodeTargets)
                {
                    if (context.tacticMap.TryFindCharacterOnNode(target, out var unit))
                    {
                        targets.Add(unit);
                    }
                }
            }

            return list;
        }

        public static void ComputeRange(this SpecialActionContextReference context)
        {
            // Does nothing when the reference or its context is missing.
            if (context.IsNotNull() && context.Object != null)
                ComputeRange(context.Object);
        }
        
        public static void ComputeRange(this SAContext context)
        {
            // FillRange clears and refills range and validTargets before the loop below tests each
            // node.
            context.selectedSpecialAction.FillRange(context);

            foreach (var node in context.range)
            {
                // The tile is listed first so SetTarget accepts it while it is tested.
                context.validTargets.Add(node);
                if (!context.IsValidTarget(node))
                {
                    context.validTargets.Remove(node);
                }
            }
        }

        public static bool IsValidTarget(this SAContext context, Node target)
        {
            // Usability is checked before the node is written into the context, so CanValidate
            // sees the node as the current target. The context keeps the last tested target
            // afterwards.
            if (context.selectedSpecialAction.IsNull() || context.selectedSpecialAction.CanUse(context.tacticMap, context.user, context.trackedData) == false) return false;
            context.SetTarget(target);
            return context.selectedSpecialAction.CanValidate(context, target);
        }

        public static bool SetTarget(this SpecialActionContextReference context, Node target)
        {
            if (context.IsNull() || context.Object is null)
                return false;
            return SetTarget(context.Object, target);
        }

        public static bool SetTarget(this SAContext context, Node target)
        {
            // Under the new targeting system any node, null included, becomes targetNode and is
            // accepted.
            if (context.selectedSpecialAction.OldTargettingSystem == false)
            {
                context.targetNode = target;
                return true;
            }
            
            // For CharacterAndNode the earlier character and vehicle targets are kept, so a node
            // can be picked on top of a chosen character; every other type starts from cleared
            // targets.
            if (context.selectedSpecialAction.Type != ESpecialActionType.CharacterAndNode)
                context.ResetTargets();

            if (target == null)
            {
                return false;
            }
            else if (!context.validTargets.Contains(target))
            {
                return false;
            }
            else
            {
                context.targetNode = target;
                // Only TargetCharacter and TargetVehicle store the occupant, and the method still
                // returns true when no occupant is found.
                switch (context.selectedSpecialAction.Type)
                {
                    case ESpecialActionType.TargetCharacter:
                        context.tacticMap.TryFindCharacterOnNode(target, out context.characterTarget);
                        break;
                    case ESpecialActionType.TargetVehicle:
                        context.tacticMap.TryFindVehicleOnNode(target, out context.vehicleTarget);
                        break;
                }

                return true;
            }
        }
    }
}
