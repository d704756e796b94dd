/*
 * Allows the start-mission button only while every unit of the player party is placed on a node.
 * It listens to each party unit's update callback and refreshes the activator, so changes to a
 * unit re-run the deployment check.
 */
using System;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow.Activators
{
    internal class StartMissionActivator : LButtonStateActivator
    {
        [SerializeField] private CharacterParty _playerParty;

        private Action _onUnitUpdated;
        private Action OnUnitUpdated => _onUnitUpdated ??= OnAnyUnitUpdated;

        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);

            foreach (var instance in _playerParty.Instances)
            {
                // Listeners are attached to the instances present when registration runs.
                instance.RegisterUpdateCallback(OnUnitUpdated, toggle);
            }
        }

        protected override void SetCanActivate(bool toggle)
        {
            // The requested value is AND-ed with the deployment check; with an empty party the
            // check passes.
            base.SetCanActivate(toggle && CheckUnits());
        }

        private bool CheckUnits()
        {
            foreach (var instance in _playerParty.Instances)
            {
                // A unit that is not deployed prevents the mission from starting.
                if (instance.CurrentNode == null)
                    return false;
            }

            return true;
        }

        private void OnAnyUnitUpdated()
        {
            RefreshActivator();
        }
    }
}
