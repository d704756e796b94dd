/*
 * Holds the mutable state of one special action while it is targeted and run on the tactic map:
 * the user and its starting node, the selected action, the range and valid-target node lists, the
 * current target, a queue of picked targets, the adrenaline cost and the distances units moved.
 * SpecialActionProxy fills range and validTargets through FillRange, and the extension methods in
 * SpecialActionExtensions set targets and read them back. The instance is meant to be reused, with
 * Reset returning every field to its empty state between actions. SetUser must run before any
 * range or cost code, since both read user.
 */
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using System;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;

namespace Rentetor.ValleLia.TacticMap
{
    public class SAContext
    {
        private CharacterInstance _user;
        internal TacticMapView view;

        public UnitsTrackedData trackedData;
        public SpecialActionProxy selectedSpecialAction;
        public Ability ability;
        public CharacterInstance characterTarget;
        public VehicleInstance vehicleTarget;
        public Node secondTarget;
        /// <summary>
        /// Set by PopTarget to the node it removes from the front of the queue.
        /// </summary>
        public Node latestDequeued;
        /// <summary>
        /// Adrenaline price set by SetupCost; for consume-all actions it is the user's whole
        /// adrenaline at the moment SetupCost runs.
        /// </summary>
        public int cost;

        public List<Node> range = new List<Node>(100);
        public List<Node> validTargets = new List<Node>(100);
        /// <summary>
        /// Tiles moved per unit during this action, added to by AddMove and cleared only by Reset.
        /// </summary>
        public Dictionary<CharacterInstance, int> moved = new Dictionary<CharacterInstance, int>(5);

        public TacticMapGraph tacticMap { get; set; }
        public CharacterInstance user => _user;
        public bool prepared { get; set; } = false;
        public bool isRunning { get; set; } = false;
        public bool hasBeenRun { get; set; } = false;
        public bool validated { get; set; } = false;
        public Node targetNode { get; set; }
        public ExtendGraphContext ExtendGraph => _extendGraph ??= new ExtendGraphContext();
        public Node Origin { get; private set; } = null;
        public int QueueCount => TargetsQueue.Count;
        public bool EmptyQueue => QueueCount <= 0;
        public Node LastQueued => TargetsQueue.Last();

        /// <summary>
        /// Targets in the order they were picked; index 0 is the oldest and is the one PopTarget
        /// removes.
        /// </summary>
        private List<Node> TargetsQueue { get; set; } = new List<Node>(10);
        private ExtendGraphContext _extendGraph = null;
        public static Action onValueChanged;

        public void SetUser(CharacterInstance user)
        {
            _user = user;
            // Origin is captured only here, so it keeps the user's starting node even after the
            // user moves during the action; a null user gives a null Origin.
            Origin = user.IsNull() ? null : user.CurrentNode;
        }

        public void Reset()
        {
            tacticMap = null;
            view = null;
            trackedData = null;
            SetUser(null);
            selectedSpecialAction = null;
            ability = null;
            isRunning = false;
            prepared = false;
            hasBeenRun = false;
            validated = false;
            ResetTargets();
            targetNode = null;
            secondTarget = null;
            TargetsQueue.Clear();
            // Reading ExtendGraph creates the context if it does not exist yet, so after Reset
            // there is always an empty one.
            ExtendGraph.Clear();
            range.Clear();
            validTargets.Clear();
            Origin = null;
            cost = 0;
            moved.Clear();
        }

        public void ResetTargets()
        {
            characterTarget = null;
            vehicleTarget = null;
            targetNode = null;
        }

        public void ClearQueue()
        {
            TargetsQueue.Clear();
        }

        public void EnqueueTarget(Node target)
        {
            TargetsQueue.Add(target);
        }

        public void PopTarget()
        {
            latestDequeued = TargetsQueue.SafeGet(0);
            TargetsQueue.RemoveAt(0);
        }

        /// <summary>
        /// Before the action has run, the slot just past the queue stands for the live targetNode:
        /// with two queued nodes, index 2 returns targetNode. Once hasBeenRun is set, the same
        /// index goes to SafeGetWithDefault on the queue.
        /// </summary>
        public Node GetQueuedTarget(int index)
        {
            if (hasBeenRun == false && index == QueueCount)
                return targetNode;
            else
                return TargetsQueue.SafeGetWithDefault(index);
        }

        public Node GetQueuedTargetOrBase(int index)
        {
            // A null from GetQueuedTarget falls back to targetNode.
            var node = GetQueuedTarget(index);
            return node ?? targetNode;
        }

        public bool HasTargetInQueue(Node node)
        {
            return TargetsQueue.Contains(node);
        }

        public void FillTargetsInQueue(List<Node> targets)
        {
            targets.Synchronize(TargetsQueue);
        }

        public PoolableList<Node> PoolTargetsInQueue(out List<Node> targets)
        {
            // The returned pooled wrapper owns targets, so callers dispose it, as
            // PoolCharacterTargets does with a using block.
            var list = PoolableList<Node>.Pool(out targets);
            FillTargetsInQueue(targets);
            return list;
        }

        public void SetupCost(UnitsTrackedData unitsTrackedData, ApplyAdrenaline applyAdrenaline)
        {
            applyAdrenaline.ClearDodgeGainCache();
            // Consume-all actions charge everything the user holds, so a user with 5 adrenaline
            // pays 5. Other actions take AdrenalineCost, which lets the tracked data adjust the
            // base price.
            if (selectedSpecialAction.ConsumeAllAdrenaline)
            {
                cost = user.Adrenaline;
                return;
            }
            cost = selectedSpecialAction.AdrenalineCost(user, unitsTrackedData);
        }

        public void AddMove(CharacterInstance unit, Node target)
        {
            // The distance is measured from the unit's current node, so this must be called before
            // the unit is placed on target.
            var distance = unit.CurrentNode.Distance(target);
            moved.AddInt(unit, distance);
        }

        public void AddMove(PathContext path)
        {
            // Marks the path as belonging to a special action, then records its owner's distance
            // to the path target.
            path.SpecialAction = true;
            AddMove(path.Owner, path.Target);
        }
    }
}
