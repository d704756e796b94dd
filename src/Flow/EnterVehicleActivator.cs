/*
 * Offers the enter-vehicle button when the selected character stands on a node holding a vehicle,
 * is not already in a vehicle and lacks the configured status. The activation check stores the
 * vehicle it found in _vehicle. SetCanActivate then loads that vehicle's icon through Addressables
 * and pushes it to the sprite target. The load handle is kept so the sprite can be released before
 * the next load, on every SetCanActivate and on Clear.
 */
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using System;
using Rentetor.ValleLia.Vehicles;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Flow
{

[Obsolete("Use the CanEnterVehicle class instead")]
class EnterVehicleActivator : LButtonStateActivator
{
    [SerializeField] private Status _mummyStatus;
    [SerializeField] private CharacterInstanceReference _selectedCharacter;
    [SerializeField] private TacticMapFlowManager _flow;
    [SerializeField] private SpriteTarget _icon;

    private VehicleInstance _vehicle;
    private Sprite _iconSprite;
    AsyncOperationHandle<Sprite> _iconLoadOperation;
    
    /// <summary>
    /// Releases the handle only while a sprite is held, then drops the sprite, so a second call
    /// does nothing.
    /// </summary>
    private void ReleaseIconSprite()
    {
        if(_iconSprite != null)
        {
            Addressables.Release(_iconLoadOperation);
            _iconSprite = null;
        }
    }

    private void LoadIconSprite(VehicleSheet vehicleSheet)
    {
        ReleaseIconSprite();
        _iconLoadOperation = Addressables.LoadAssetAsync<Sprite>(vehicleSheet.IconRef);
        // Blocks until the asset has loaded, so Result is usable on the next line.
        _iconLoadOperation.WaitForCompletion();
        _iconSprite = _iconLoadOperation.Result;
        _icon.SafeSetValue(_iconLoadOperation.Result);
    }
    
    protected override void SetCanActivate ( bool toggle )
    {
        base.SetCanActivate ( toggle );
        // Drops the previous icon first; if no vehicle was found, the target receives null.
        ReleaseIconSprite();
        // _vehicle holds whatever the latest AdditionalCheckForCanBeActivated call stored.
        if (_vehicle && _vehicle.Sheet)
        {
            LoadIconSprite(_vehicle.Sheet);
        }
        _icon.SafeSetValue(_iconSprite);
    }

    protected override bool AdditionalCheckForCanBeActivated()
    {
        if(!base.AdditionalCheckForCanBeActivated()) return false;
        
        if(_flow.TacticMap == null || _selectedCharacter.Object == null || 
                _selectedCharacter.Object.Vehicle != null ||
                _selectedCharacter.Object.HasStatus(_mummyStatus))
        {
            // Cleared here so that a later SetCanActivate shows no icon.
            _vehicle = null;
            return false;
        }

        _vehicle = _flow.TacticMap.GetVehicle(_selectedCharacter.Object.CurrentNode);
        return _vehicle != null;
    }

    protected override void Clear()
    {
        base.Clear();
        ReleaseIconSprite();
    }
}
}
