/*
 * Shows a damage preview for the destructible on the shown prop: its current HP, its max HP and
 * the damage the attack preview reports. It refreshes whenever the attack preview signals a
 * change. Before Start has run, the first registration detaches the object from its parent, and
 * Start reattaches it.
 */
using System;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class DestructibleDamageView : PropUiElement
    {
        [SerializeField] private AttackDamagePreview _attackPreview;

        [SerializeField] private DamagePreviewView _view;

        private bool _startCalled;
        /// <summary>
        /// Parent remembered while the object is detached before Start. A non-null value also
        /// prevents a second detach.
        /// </summary>
        private Transform _previousParent;

        private Action _onPreviewCallback;
        private Action OnPreviewCallback => _onPreviewCallback ?? (_onPreviewCallback = OnPreview);

        private void OnDestroy()
        {
            Register(false);
        }

        private void Start()
        {
            _startCalled = true;

            if (_previousParent != null)
            {
                transform.SetParent(_previousParent, true);

                // Zero offsets make the rect fill its anchors again after reparenting.
                if (TryGetComponent(out RectTransform rect))
                {
                    rect.offsetMin = Vector2.zero;
                    rect.offsetMax = Vector2.zero;
                }
            }
        }

        protected override void SetUp(Prop instance)
        {
            // Removing the preview listener first means that a prop without an active destructible
            // leaves nothing registered.
            Register(false);

            if (instance == null || !instance.Active || !instance.TryGetModule(out Destructible destructible) || !destructible.Active)
            {
                _view.Clear();

                return;
            }

            Register(true);

            _attackPreview.TryGetDamage(destructible, out AttackDamagePreview.SAttackDamagePreview s);

            _view.Setup(destructible.CurrentHP, destructible.MaxHP, s);
        }

        private void Register(bool toggle)
        {
            if (!_startCalled && _previousParent == null)
            {
                _previousParent = transform.parent;
                transform.SetParent(null, true);
            }

            _attackPreview.Register(this, OnPreviewCallback, toggle);
        }

        private void OnPreview()
        {
            SetUp(Current);
        }
    }
}
