/*
 * A button activator whose extra activation check returns false in every case, without consulting
 * the base check, so this check never lets the button be activated. SetCanActivate only forwards
 * to the base.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Rentetor.ValleLia.Vehicles;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [Obsolete("Use the CanRescuePrisoner class instead with InteractController")]
    class PickPrisonerRewardActivator : LButtonStateActivator
    {
        protected override void SetCanActivate(bool toggle)
        {
            base.SetCanActivate(toggle);
        }

        protected override bool AdditionalCheckForCanBeActivated()
        {
            return false;
        }
    }
}
