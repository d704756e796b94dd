/*
 * Moves the flow to its next state when the selected special action differs from the one the
 * special action context holds. The same comparison runs on automatic activation and whenever the
 * selected-action reference raises its change callback. The callback path runs only while
 * CanActivate is true.
 */
using System;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
public class ChangeSpecialActionsActivator : StateActivator
{
    [SerializeField] private SpecialActionContextReference _context;
    [SerializeField] private SpecialActionProxyReference _selectedSpecialAction;

    private Action _selectedSAChangedAction;
    /// <summary>
    /// Built once and reused, so registering and unregistering hand the same delegate instance to
    /// the reference.
    /// </summary>
    private Action SelectedSAChangedAction => _selectedSAChangedAction ??= SelectedSAChanged;
    
    protected override void AdditionalRegister(bool toggle)
    {
        _selectedSpecialAction?.Register(this, SelectedSAChangedAction, toggle);
    }

    protected override bool TryAutomaticActivation()
    {
        if(_selectedSpecialAction?.Object != null)
        {
            // If the context or its object is null, the comparison is against null, so any
            // selected action counts as a change.
            return _selectedSpecialAction.Object != _context?.Object?.selectedSpecialAction;
        }
        
        return false;
    }

    private void SelectedSAChanged()
    {
        if(!CanActivate)
            return;
            
        if(_selectedSpecialAction?.Object != null)
        {
            if(_selectedSpecialAction.Object != _context?.Object?.selectedSpecialAction)
            {
                RequestNextState();
            }
        }
    }
}
}
