/*
 * Prepares a camera focus for an interactible switch instead of painting tiles. FetchAndDraw
 * splits the previewed props into one switch and the props without a switch module, keeping both
 * pooled until OnClear or OnDestroy frees them. When a popup is fixed on the matching prop UI,
 * OnFixPopup adds the controlled props' nodes to the switch's nodes and runs the flow manager's
 * FocusMultipleTargets on them.
 */
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Values;
using Rentetor.Tools;
using Rentetor.Tools.GUI.Popups;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    internal class InteractiblesPreview : SubGraphPainter
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private PropList _previewedInteractibles;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private BoolValueRef _focusOnPopupFix;
        [SerializeField] private BoolValueRef _focusImmediate;
        
        private InteractibleSwitch _interactibleSwitch;
        private PoolableList<Prop> _controlled;
        private PoolableList<Node> _nodes;

        private System.Action<PopupTrigger> _onFixPopupAction;
        private System.Action<PopupTrigger> OnFixPopupAction => _onFixPopupAction ??= OnFixPopup;
        
        private void Awake() => Register(true);

        private void OnDestroy()
        {
            Register(false);
            _controlled?.Free();
            _nodes?.Free();
        }

        private void Register(bool toggle)
        {
            PopupsController.ListenOnFix(OnFixPopupAction, toggle);
        }
        
        protected override bool NeedsRedraw(Node target) => true;
        
        internal override void FetchAndDraw()
        {
            // A fresh pooled list on each draw; it is freed at once if no usable group is found.
            _controlled = PoolableList<Prop>.Pool();

            if (!FillProps(_controlled.List, out _interactibleSwitch))
            {
                _controlled.Free();
                _controlled = null;
                return; 
            }
            
            _nodes = PoolableList<Node>.Pool();
            // Seeds the focus set with the switch's own nodes; the controlled props' nodes are
            // added only when a popup is fixed.
            _nodes.List.AddRangeNotNullNoDuplicate(_interactibleSwitch?.Nodes);
        }

        protected override void OnClear()
        {
            _controlled?.Free();
            _nodes?.Free();
            
            _interactibleSwitch = null;
            _controlled = null;
            _nodes = null;
        }

        private bool FillProps(List<Prop> controlled, out InteractibleSwitch interactibleSwitch)
        {
            interactibleSwitch = null;
            
            // Props without an InteractibleSwitch go into controlled, each once; of the props that
            // have one, only the first switch is kept. For example, one switch prop and two other
            // props give a switch and two controlled props, while two switch props alone fail
            // because controlled stays empty.
            foreach (Prop prop in _previewedInteractibles.GetValue)
                if (!prop.TryGetModule(out InteractibleSwitch currSwitch))
                    controlled.AddNotNullNoDuplicate(prop);
                else if (interactibleSwitch == null)
                    interactibleSwitch = currSwitch;

            return interactibleSwitch != null && !controlled.IsNullOrEmpty();
        }

        private void OnFixPopup(PopupTrigger trigger)
        {
            // Bails out unless focusing is enabled, a group was prepared, and the fixed popup
            // belongs to a PropUI whose instance covers this painter's Target.
            if (!_focusOnPopupFix
             || _interactibleSwitch == null
             || _controlled == null
             || _nodes == null
             || !trigger.TryGetComponentInParent(false, out Rentetor.ValleLia.TacticMap.UI.PropUI popup)
             || !popup.GetInstance().Nodes.Contains(Target))
                return;
            
            TryDisplayAll(_controlled.List, _nodes.List);
        }

        private void TryDisplayAll(List<Prop> controlled, List<Node> nodes)
        {
            foreach (Prop prop in controlled)
                nodes.AddRangeNotNullNoDuplicate(prop.Nodes);

            CoroutineHelper.StartCoroutine(_flow.FocusMultipleTargets(nodes, _focusImmediate));
        }
    }
}
