/*
 * While its flow state is active, this controller lets a button toggle a popup that numbers the
 * steps of the enemy turn. A click refreshes the popup and then flips the show flag. Changes to
 * props or to the delayed-hit list refresh it only while it is shown. SetEffectsOrderPopup gives
 * consecutive numbers from 1 in a fixed order: environment effects, delayed hits, boss, then
 * enemies. A section that is absent is hidden and takes no number.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class AIOrderController : StateController
    {
        [SerializeField] private LButton _toggle;
        [SerializeField] private BoolTarget _showEnemyOrder;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private DelayedHitsListValue _delayedHitsList;
        [SerializeField] private PropList _props;
        [SerializeField] private BoolTarget _environment;
        [SerializeField] private IntTarget _environmentIndex;
        [SerializeField] private BoolTarget _delayedHits;
        [SerializeField] private IntTarget _delayedHitsIndex;
        [SerializeField] private BoolTarget _boss;
        [SerializeField] private IntTarget _bossIndex;
        [SerializeField] private IntTarget _enemiesIndex;

        /// <summary>
        /// The delegate is created once and reused, so unsubscribing removes the same instance that
        /// was subscribed.
        /// </summary>
        private System.Action _onClickCallback;

        private System.Action OnClickCallback => _onClickCallback ??= () => OnClick();

        private System.Action _onUpdateCallback;

        private System.Action OnUpdateCallback => _onUpdateCallback ??= () => OnUpdate();

        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);
            // The toggle flag means subscribe when true and unsubscribe when false, and the same
            // flag drives every listener below.
            _toggle.ListenClick(OnClickCallback, toggle);
            _props.Listen(this, OnUpdateCallback, toggle);
            // The handler is always removed first and added back only when toggling on, so
            // registering twice with true never leaves a double subscription.
            _delayedHitsList.onUpdate -= OnUpdateCallback;
            if (toggle)
            {
                _delayedHitsList.onUpdate += OnUpdateCallback;
            }
        }

        protected override void Activate()
        {
            _toggle.SafeSetInteractable(true);
            _showEnemyOrder.SafeSetValue(false);
        }

        protected override void Deactivate()
        {
            _toggle.SafeSetInteractable(false);
            _showEnemyOrder.SafeSetValue(false);
        }

        protected override void CleanUp()
        {
            _toggle.SafeSetInteractable(false);
            _showEnemyOrder.SafeSetValue(false);
        }

        private void OnClick()
        {
            // The popup is refreshed before the flag flips, so its content is current at the
            // moment it appears.
            SetEffectsOrderPopup();
            _showEnemyOrder.SafeToggle();
        }

        private void OnUpdate()
        {
            // Prop or delayed-hit changes are ignored while the popup is hidden, because the next
            // click refreshes it anyway.
            if (_showEnemyOrder.SafeGetValue(false))
            {
                SetEffectsOrderPopup();
            }
        }

        private void SetEffectsOrderPopup()
        {
            int index = 1;

            // The pooled lists of flame, holy fire and electric mine modules are held only to
            // count them, and they go back to the pool when the using block ends.
            using (_flow.TacticMap.PoolPropModules<Flame>(out var flames))
            using (_flow.TacticMap.PoolPropModules<HolyFire>(out var holyFires))
            using (_flow.TacticMap.PoolPropModules<ElectricMine>(out var mines))
            {
                bool hasEffect = flames.Count > 0 || holyFires.Count > 0 || mines.Count > 0;
                _environment.SafeSetValueIfChange(hasEffect);
                index = SetIndex(index, hasEffect, _environmentIndex);
            }

            bool hasDelayedHits = _delayedHitsList.Hits.IsNullOrEmpty().Not();
            _delayedHits.SafeSetValueIfChange(hasDelayedHits);
            index = SetIndex(index, hasDelayedHits, _delayedHitsIndex);

            bool hasBoss = _flow.TacticMap.HasBoss();
            _boss.SafeSetValueIfChange(hasBoss);
            index = SetIndex(index, hasBoss, _bossIndex);

            // Enemies always get a number, which is the next one left free. For example, with no
            // environment effects, some delayed hits and no boss: delayed hits get 1 and enemies
            // get 2.
            SetIndex(index, true, _enemiesIndex);
        }

        /// <summary>
        /// The given number is written only when the section is shown, and only then is it used up.
        /// The return value is the next free number.
        /// </summary>
        private int SetIndex(int index, bool show, IntTarget indexTarget)
        {
            if (show)
            {
                indexTarget.SafeSetValueIfChange(index);
                index++;
            }

            return index;
        }
    }
}
