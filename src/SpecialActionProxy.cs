/*
 * ScriptableObject that describes one special action: its display name, type, adrenaline price and
 * range shape, plus the checks and coroutine steps that run it against an SAContext. CanUse
 * decides whether a unit may use the action at all, FillRange fills the context's range lists, and
 * CanValidate judges a single target. Prepare, UpdateEffect, Use, CleanUp and CleanPrepare wrap
 * protected virtual hooks that subclasses override; the hooks do nothing by default.
 * UseOldTargettingSystem chooses between the built-in range and target rules and a subclass-driven
 * path through NewTargettingFillRange and DoTryValidateTarget.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using UnityEngine.Serialization;

namespace Rentetor.ValleLia.TacticMap
{
    public class SpecialActionProxy : RentetorScriptableObject, ISelectable, IUpdateable, IUpdateable<System.Action>, ICanUseWeaponSystem
    {
        [SerializeField][Header("Base Configuration")] private string _displayName;
        [SerializeField] private ESpecialActionType _type;
        [SerializeField] private bool _consumeAllAdrenaline;
        [SerializeField] private int _adrenalineCost;

        [SerializeField][Header("Target")] private Vector2Int _range = Vector2Int.up;
        [SerializeField] private bool _checkAltitude = true;
        [SerializeField][Header("Target")] private bool _feedbackActionRange;
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the earlier field name.
        /// </summary>
        [SerializeField][FormerlySerializedAs("_rangeHoverVoid")] private bool _rangeOverVoid;
        [SerializeField] private bool _crossShape;

        /// <summary>
        /// Listeners added through RegisterUpdateCallback and invoked by CallUpdate.
        /// </summary>
        private System.Action _onUpdatedCallback;

        public string DisplayName => _displayName;
        public ESpecialActionType Type => _type;
        public bool ConsumeAllAdrenaline => _consumeAllAdrenaline;
        public Vector2Int Range => _range;
        public bool FeedbackActionRange => _feedbackActionRange;
        public bool CheckAltitude => _checkAltitude;
        public bool RangeOverVoid => _rangeOverVoid;
        public bool CrossShape => _crossShape;
        /// <summary>
        /// The asset name doubles as the identifier, so two assets with the same name share an id.
        /// </summary>
        public string UniqueId => name;

        /// <summary>
        /// Subclasses switch targeting mode by overriding UseOldTargettingSystem, which returns
        /// true by default.
        /// </summary>
        public bool OldTargettingSystem => UseOldTargettingSystem();
        public virtual int RequiredTargets
        {
            get => 1;
        }
        
        /// <summary>
        /// Checks stop at the first failure, in this order: the unit is alive, is not in a vehicle,
        /// is allowed this action, and has enough adrenaline. Next comes the weapon check, which is
        /// an attack for Attack and a chain of two attacks for ChainedAttacks. The subclass hook
        /// runs last.
        /// </summary>
        internal bool CanUse(TacticMapGraph tacticMap, CharacterInstance unit, UnitsTrackedData trackedData)
        {
            if (!unit.Alive) return false;
            if (unit.IsInVehicle()) return false;
            if (!unit.CanUseSpecialAction(this)) return false;
            if (!HasEnoughAdrenaline(unit, trackedData)) return false;
            if (Type == ESpecialActionType.Attack && !unit.CanAttackWithEquippedWeapon()) return false;
            if (Type == ESpecialActionType.ChainedAttacks &&
                !unit.CanChainAttacksWithEquippedWeapon(2))
                return false;
            return LightCheckCanUse(tacticMap, unit);
        }

        internal bool LightCheckCanUse(TacticMapGraph tacticMap, CharacterInstance unit)
        {
            return AdditionalCanUseCheck(tacticMap, unit);
        }

        /// <summary>
        /// Consume-all actions only need at least one point, whatever the cost. For other actions,
        /// a unit with 3 adrenaline fails a cost of 4 and passes a cost of 3.
        /// </summary>
        internal bool HasEnoughAdrenaline(CharacterInstance unit, UnitsTrackedData trackedData)
        {
            int cost = AdrenalineCost(unit, trackedData);
            if (_consumeAllAdrenaline) return unit.Adrenaline > 0;
            return unit.Adrenaline >= cost;
        }

        /// <summary>
        /// TargetVehicle reads vehicleTarget rather than the node, so SetTarget must already have
        /// run on this target, as it does in IsValidTarget.
        /// </summary>
        internal bool CanValidate(SAContext context, Node target)
        {
            if (target == null) return false;
            if (context.tacticMap.GameplayDeactivated(target)) return false;
            if (AdditionalCanValidateCheck(context, target) == false) return false;

            switch (Type)
            {
                case ESpecialActionType.TargetCharacter:
                    return context.tacticMap.TryFindCharacterOnNode(target, out _);
                case ESpecialActionType.TargetVehicle:
                    return context.vehicleTarget != null;
                // An interactible only counts when it can be activated and the node has no module
                // that asks for additional targets.
                case ESpecialActionType.TargetInteractible:
                    return context.tacticMap.TryFindPropModule(target, out Interactible interractible) && interractible.CanBeActivated
                                            && context.tacticMap.TryFindPropModuleGeneric<
                                                IAdditionalTargetsInteractible>(target,
                                                out _) == false;
                case ESpecialActionType.Attack:
                    return true;
                case ESpecialActionType.Players:
                    return context.tacticMap.TryFindCharacterOnNode(target, out var character)
                           && character.IsPlayer();
                // Types without a case, ChainedAttacks and CharacterAndNode among them, fall
                // through to CheckTarget.
                default:
                    return CheckTarget(context, target);
            }
        }

        /// <summary>
        /// Determine the range of the SA upon selection in TM (before the player starts hovering nodes)
        /// </summary>
        internal void FillRange(SAContext context)
        {
            // All three collections are emptied first, so results from an earlier action or target
            // do not carry over into this one.
            context.range.Clear();
            context.validTargets.Clear();
            context.ExtendGraph.Clear();
            if (!OldTargettingSystem)
            {
                NewTargettingFillRange(context);
            }
            else
            {
                OldFillRange(context);                
            }

            // Holes are stripped from both lists after either filler has run; then every node the
            // map flags as extended is registered in ExtendGraph.
            context.tacticMap.RemoveHoles(context.range);
            context.tacticMap.RemoveHoles(context.validTargets);

            foreach (var node in context.range)
            {
                if (context.tacticMap.IsExtendedNode(node))
                {
                    context.ExtendGraph.AddNode(node);
                }
            }
        }

        internal IEnumerator Prepare(SAContext context)
        {
            // Preparation happens once per context: a second call returns null rather than an
            // enumerator, and the flag is cleared only by SAContext.Reset.
            if (context.prepared) return null;
            context.prepared = true;
            return DoPrepare(context);
        }

        internal void UpdateEffect(SAContext context)
        {
            // The previous preview is always cleaned, but a new one is drawn only when the current
            // target is valid.
            CleanBeforeUpdate(context);
            if (context.validTargets.Contains(context.targetNode))
                DoUpdate(context);
        }

        internal void CleanUpdateEffect(SAContext context)
        {
            CleanBeforeUpdate(context);
        }

        internal IEnumerator Use(SAContext context)
        {
            // Clears any preview and notifies the user that this action is being used, then yields
            // the Run coroutine.
            CleanBeforeUpdate(context);
            context.user.OnUseAction(this);
            yield return Run(context);
        }

        internal IEnumerator CleanUp(SAContext context)
        {
            yield return Clean(context);
        }

        internal IEnumerator CleanPrepare(SAContext context)
        {
            yield return UndoPrepare(context);
        }

        public bool TryValidateTarget(SAContext context, Node target)
        {
            // Only the new targeting system validates here; old-style actions always return false.
            if (OldTargettingSystem) return false;
            if (!context.validTargets.Contains(target))
                return false;
            return DoTryValidateTarget(context, target);
        }

        public int AdrenalineCost(CharacterInstance owner, UnitsTrackedData trackedData)
        {
            // Tracked data may change the base cost per owner; with no tracked data the serialized
            // cost applies.
            if (trackedData.IsNotNull())
                return trackedData.GetCost(owner, this, _adrenalineCost);
            return _adrenalineCost;
        }


        public virtual void FillAoe(SAContext context, List<Node> aoe)
        {
            // Nothing is added when the current target fails CanValidate. Otherwise the target
            // itself goes in first and subclasses add the rest.
            if (!CanValidate(context, context.targetNode))
                return;

            aoe.AddNotNullNoDuplicate(context.targetNode);
            DoFillAoe(context, aoe);
        }
        
        public UnityEngine.Sprite Sprite => null;
        public void CallUpdate() => _onUpdatedCallback?.Invoke();

        public void RegisterUpdateCallback(System.Action callback, bool toggle)
        {
            // true subscribes the callback and false unsubscribes it.
            if (toggle)
            {
                _onUpdatedCallback += callback;
                return;
            }
            _onUpdatedCallback -= callback;
        }

        protected virtual bool UseOldTargettingSystem() => true;

        protected virtual IEnumerator DoPrepare(SAContext context) => CoroutineHelper.NoWait;
        protected virtual void CleanBeforeUpdate(SAContext context){}

        protected virtual void DoUpdate(SAContext context){}

        protected virtual IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;

        protected virtual IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

        protected virtual IEnumerator UndoPrepare(SAContext context) => CoroutineHelper.NoWait;

        protected virtual bool AdditionalCanUseCheck(TacticMapGraph tacticMap, CharacterInstance character) => true;

        protected virtual bool AdditionalCanValidateCheck(SAContext context, Node target) => true;
        protected virtual bool DoTryValidateTarget(SAContext context, Node target) => false;

        protected virtual void NewTargettingFillRange(SAContext context)
        {
            
        }

        protected virtual void DoFillAoe(SAContext context, List<Node> aoe)
        {
            
        }

        protected virtual bool CheckTarget(SAContext context, Node target)
        {
            var graph = context.tacticMap;
            // A node is a valid target if it is free, holds something killable or holds a corpse.
            return graph.IsNodeFree(target) || graph.HasKillableEntity(target) || graph.HasCorpse(target);
        }

        private void OldFillRange(SAContext context)
        {
            var user = context.user;
            var range = context.range;
            // When the range crosses the void and altitude is checked, nodes may be created and
            // are placed in ExtendGraph. Any other range only collects existing nodes.
            if (RangeOverVoid && CheckAltitude)
            {
                context.tacticMap.FillOrCreateNodesInRangeAtSameElevation(context.ExtendGraph, user, Range, range);
            }
            else
            {
                context.tacticMap.FillNodesInRange(user,
                    Range, CheckAltitude, range);
            }

            var current = user.CurrentNode;
            if (CrossShape)
            {
                // The loop walks backwards so that RemoveAt does not skip the following node. The
                // user's own node is kept, and every other node must be aligned with it.
                for (int i = range.Count - 1; i >= 0; i--)
                {
                    if(range[i] != current)
                        if (range[i].IsAligned(current) == false)
                            range.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Weapon systems accept every action unless a subclass overrides this.
        /// </summary>
        public virtual bool CanUse(WeaponSystem system) => true;
    }
}
