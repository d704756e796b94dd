/*
 * Draws a health bar with a preview of the damage a pending attack would deal. SetUp drops its
 * subscription to the attack preview, then, for a living unit, subscribes again. It passes current
 * HP, maximum HP and the previewed damage to a DamagePreviewView. Each preview change calls SetUp
 * again with the current unit.
 */
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class HealthbarDamageView : CharacterInstanceUiElement
    {
        // _variables
        [SerializeField] private Characteristic _health;
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private DamagePreviewView _view;
        private System.Action _onPreviewCallback;

        // _properties
        private System.Action OnPreviewCallback => _onPreviewCallback ?? (_onPreviewCallback = OnPreview);

        // _methods
        private void OnDestroy()
        {
            // Removes the preview subscription when the object is destroyed.
            Register(false);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            // Unregistering first keeps at most one subscription, because SetUp also runs from the
            // preview callback.
            Register(false);
            if (instance.IsNull() || instance.Alive == false)
            {
                _view.Clear();
                return;
            }
            Register(true);

            // The boolean result is ignored and the out damage is drawn as is.
            _attackPreview.TryGetDamage(instance, out var damage);
            int max = instance.GetCharacterValueIgnoreVehicle(_health);
            _view.Setup(instance.HP, max, damage);
        }

        private void Register(bool toggle)
        {
            _attackPreview.Register(this, OnPreviewCallback, toggle);
        }

        private void OnPreview()
        {
            SetUp(Current);
        }

        /// <summary>
        /// Static pass-through to DamagePreviewView.DrawBar.
        /// </summary>
        public static void DrawBar(RectTransform bar, int min, int max, int currentMin, int currentMax)
        {
            DamagePreviewView.DrawBar(bar, min, max, currentMin, currentMax);
        }
    }
}
