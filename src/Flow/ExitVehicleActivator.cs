/*
 * Offers the exit-vehicle button when a character is selected and its CanExitVehicle returns true.
 * SetCanActivate shows the icon of the vehicle that character currently rides. It loads the icon
 * synchronously through Addressables and keeps the handle, so the previous sprite is released
 * before each new load and on Clear. When there is no character, no vehicle or no vehicle sheet,
 * the icon target is set to null and nothing is loaded.
 */
using System;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [Obsolete("Use the CanExitVehicle class instead")]
    public class ExitVehicleActivator : LButtonStateActivator
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private SpriteTarget _icon;

        private Sprite _iconSprite;
        AsyncOperationHandle<Sprite> _iconLoadOperation;
        
        /// <summary>
        /// Releases the handle only while a sprite is held, then drops the sprite, so repeated
        /// calls are harmless.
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
            // Waits for the load to finish so Result can be read immediately.
            _iconLoadOperation.WaitForCompletion();
            _iconSprite = _iconLoadOperation.Result;
            _icon.SafeSetValue(_iconLoadOperation.Result);
        }
        
        protected override void SetCanActivate ( bool toggle )
        {
            base.SetCanActivate ( toggle );
            
            // The icon is recomputed on every call from the character's current vehicle, without
            // relying on state left by the activation check.
            if (_selectedCharacter.Object == null)
            {
                _icon.SafeSetValue(null);
                return;
            }

            var vehicle = _selectedCharacter.Object.Vehicle;
            if (vehicle == null || vehicle.Sheet == null)
            {
                _icon.SafeSetValue(null);
                return;
            }
            
            LoadIconSprite(vehicle.Sheet);
            _icon.SafeSetValue(_iconSprite);
        }

        protected override bool AdditionalCheckForCanBeActivated()
        {
            if(!base.AdditionalCheckForCanBeActivated()) return false;

            if (_selectedCharacter.Object == null)
            {
                return false;
            }

            // The base check has already passed here, so the character's own rule decides.
            return _selectedCharacter.Object.CanExitVehicle();
        }

        protected override void Clear()
        {
            base.Clear();
            ReleaseIconSprite();
        }
    }
}
