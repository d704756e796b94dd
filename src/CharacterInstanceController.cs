/*
 * Decides whether a character's GUI should show: while enabled, the component listens to a
 * serialized event trigger, tracks pointer hover, and also shows the GUI when its instance is the
 * one in the shared selection reference. SetUp must supply that instance before selection can
 * count.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.Controls;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/Characters/CharacterInstanceController")]
    public class CharacterInstanceController : MonoBehaviour, IEventTriggerListener
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacterInstance = default;
        [SerializeField] private CustomEventTrigger _trigger = default;

        private CharacterInstance _instance;
        private bool _hover;

        /// <summary>
        /// The null check stops an unset controller from matching an empty selection.
        /// </summary>
        public bool ShowGUI => _hover || (_instance != null && _selectedCharacterInstance.Object == _instance);

        private void OnEnable() => Register(true);
        /// <summary>
        /// Disabling and destroying both unregister, so the trigger drops the listener either way.
        /// </summary>
        private void OnDisable() => Register(false);
        private void OnDestroy() => Register(false);

        private void Register(bool toggle)
        {
            _trigger.Listen(this, toggle);
        }

        public void SetUp(CharacterInstance instance)
        {
            _instance = instance;
        }

        public void Trigger(PointerEventData eventData, EventTriggerType triggerType)
        {
            // Only pointer enter and exit change the hover flag; other trigger types are ignored.
            switch (triggerType)
            {
                case EventTriggerType.PointerEnter:
                    _hover = true;
                    break;
                case EventTriggerType.PointerExit:
                    _hover = false;
                    break;
            }
        }
    }
}
