/*
 * Prepares the shared special-action context for the selected character before
 * PerformSpecialAction runs. It creates the context if it is missing, resets it, and fills in the
 * map, tracked data, view, user, current action and matching ability. An action that can't be used
 * is cleared from the context, the unit and the selection reference. Otherwise the action prepares
 * itself and becomes the selection that PerformSpecialAction later checks.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class PrepareSpecialAction : TransitionView
    {
        [SerializeField] private SpecialActionContextReference _context;
        [SerializeField] protected CharacterInstanceReference _selectedCharacterInstance;
        [SerializeField] private SpecialActionProxyReference _selectedAction;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private TacticMapView _view;
        [SerializeField] private Characters.UnitsTrackedData _trackedData;
        [SerializeField] private AbilitySpecialActionsTable _abilitySpecialActionsTable;

        protected override IEnumerator GetRun()
        {
            if (_context.Object == null)
            {
                _context.SetObject(new SAContext());
            }
            var user = _selectedCharacterInstance.Object;
            var context = _context.Object;
            // Reset before filling, so values from a previous action do not carry over.
            context.Reset();
            context.tacticMap = _flow.TacticMap;
            context.trackedData = _trackedData;
            context.view = _view;
            context.SetUser(user);
            context.selectedSpecialAction = user.CurrentSpecialAction;

            if (_abilitySpecialActionsTable.TryGetFirstKey(user.CurrentSpecialAction, out Abilities.Ability ability))
            {
                _context.Object.ability = ability;
            }

            // A null action takes the else branch, which skips Prepare and stores null as the
            // selection.
            if (user.CurrentSpecialAction != null && !user.CurrentSpecialAction.CanUse(_flow.TacticMap, user, _trackedData))
            {
                context.selectedSpecialAction = null;
                user.SetSpecialAction(null, false);
                _selectedAction.SetObject(null);
            }
            else
            {
                if (user.CurrentSpecialAction != null)
                {
                    yield return user.CurrentSpecialAction.Prepare(_context.Object);
                }
                _selectedAction.SetObject(user.CurrentSpecialAction);
            }
        }
    }
}
