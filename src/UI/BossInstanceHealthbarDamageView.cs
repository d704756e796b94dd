/*
 * Draws the boss's health together with the damage preview of a pending attack. Each SetUp first
 * unregisters from the preview source. For a boss, it then registers again, reads the preview and
 * passes current health, max health and the preview to the view. With no boss it clears the view
 * and stays unregistered. A preview change calls SetUp again with the current boss.
 */
using System;
using Rentetor.ValleLia.TacticMap.Cameras;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class BossInstanceHealthbarDamageView : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private AttackDamagePreview _attackPreview = null;
        [SerializeField] private DamagePreviewView   _view          = null;

        #endregion

        // ==============================================================================================================
        #region Accessors

        private Action OnPreviewCallback => _onPreviewCallback ?? (_onPreviewCallback = OnPreview);
        /// <summary>
        /// Cached so that registering and unregistering pass the same delegate instance.
        /// </summary>
        private Action _onPreviewCallback = null;

        #endregion
        
        // ==============================================================================================================
        private void OnDestroy() => Register(false);

        protected override void SetUp(BossInstance instance)
        {
            // Unregistering first keeps a single subscription even when SetUp runs repeatedly,
            // including when the preview callback itself triggers it.
            Register(false);

            if (instance == null)
            {
                _view.Clear();
                return;
            }

            Register(true);
            // The bool result is ignored, so when no damage is found the view receives whatever
            // TryGetDamage wrote to attackPreview.
            _attackPreview.TryGetDamage(instance, out AttackDamagePreview.SAttackDamagePreview attackPreview);
            // Clamped to the range 0 to max, so overkill or overheal cannot push the bar past its
            // ends.
            var currentHp = Mathf.Clamp(instance.HealthPoints, 0, instance.MaxHealthPoints);
            _view.Setup(currentHp, instance.MaxHealthPoints, attackPreview);
        }

        private void Register(bool toggle)
        {
            _attackPreview.Register(this, OnPreviewCallback, toggle);
        }

        // ==============================================================================================================
        private void OnPreview() => SetUp(Current);
    }
}
