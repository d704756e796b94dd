/*
 * Drives a boolean UI target that says whether the selected character may rescue the prisoner this
 * element shows. SetUp reads the selected character, asks the rescue rule and pushes the answer.
 * It also re-subscribes to the selection reference and to the selected character's update event. A
 * new selection or a character update therefore leads back into SetUp with the current prisoner.
 */
using System;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class CanBeRescuePrisonerInstanceView : PrisonerInstanceUiElement
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private CanRescuePrisoner _canRescue;

        [SerializeField] private BoolTarget _canBeRescueTarget;

        /// <summary>
        /// The delegates are cached so that subscribing and unsubscribing pass the same instances.
        /// </summary>
        private Action _onCharacterChangeCallback;
        private Action _onCharacterUpdateCallback;

        private Action OnCharacterChangeCallback => _onCharacterChangeCallback ?? (_onCharacterChangeCallback = () => { OnCharacterChange(); });
        private Action OnCharacterUpdateCallback => _onCharacterUpdateCallback ?? (_onCharacterUpdateCallback = () => { OnCharacterUpdate(); });

        /// <summary>
        /// Character whose update callback is attached now, or null when none is. It is kept so it
        /// can be detached before another character is attached.
        /// </summary>
        private CharacterInstance _registeredCharacter;

        protected override void SetUp(PrisonerInstance instance)
        {
            // Every listener is removed before registering again, and listeners are re-added only
            // when a prisoner is shown.
            Register(false);
            Register(instance != null);

            CharacterInstance characterInstance = _selectedCharacter.SafeGetObject();
            _canBeRescueTarget.SafeSetValue(_canRescue.IsValidPrisoner(characterInstance, instance));
        }

        private void Register(bool toggle)
        {
            _selectedCharacter.Listen(this, OnCharacterChangeCallback, toggle);
            RegisterCharacter(toggle);
        }

        private void RegisterCharacter(bool toggle)
        {
            if (_registeredCharacter)
            {
                _registeredCharacter.RegisterUpdateCallback(OnCharacterUpdateCallback, false);
                _registeredCharacter = null;
            }

            if (!toggle)
            { return; }

            CharacterInstance characterInstance = _selectedCharacter.SafeGetObject();

            if (characterInstance == null)
            { return; }

            characterInstance.RegisterUpdateCallback(OnCharacterUpdateCallback, toggle);
            _registeredCharacter = characterInstance;
        }

        private void OnCharacterChange()
        {
            RegisterCharacter(true);
            OnCharacterUpdate();
        }

        private void OnCharacterUpdate()
        {
            SetUp(Current);
        }
    }
}
