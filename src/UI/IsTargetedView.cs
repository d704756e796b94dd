/*
 * Marks the current prop as targeted by the previewed attack. The prop qualifies if its active,
 * alive Destructible is a target of the AttackDamagePreview, or if its active Cover appears in the
 * target list; either one is enough. The view re-evaluates on SetUp and whenever the preview
 * invokes the callback registered in AdditionnalRegister.
 */
using System;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsTargetedView : PropUiElement
    {
        [SerializeField] AttackDamagePreview _attackPreview;
        [SerializeField] TargetListValue _targets;
        [SerializeField] BoolTarget _target;
        Action _onUpdateCallback;
        
        /// <summary>
        /// Cached so the registration and its removal use one delegate instance.
        /// </summary>
        Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;

        //----------------------------------------------------------------------------------------------------

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _attackPreview.Register(this, OnUpdateCallback, toggle);
        }

        protected override void SetUp(Prop instance)
        {
            OnUpdate();
        }

        //----------------------------------------------------------------------------------------------------

        void OnUpdate()
        {
            Prop prop = Current;
            _target.SafeSetValue(prop != null && prop.Active && IsTarget(prop));
        }

        bool IsTarget(Prop prop)
        {
            bool isDestructibleTarget = prop.TryGetModule(out Destructible destructible) && destructible.Active && destructible.Alive && _attackPreview.IsTarget(destructible);
            // Both checks are computed separately, so a prop that has both modules is tested
            // against each of them.
            bool isCoverTarget = prop.TryGetModule(out Cover cover) && cover.Active && IsTarget(cover);

            return isDestructibleTarget || isCoverTarget;
        }
        
        bool IsTarget(Cover cover)
        {
            // Compares each Target's Cover with the given cover by equality. An empty target list
            // means the cover is not targeted.
            foreach (Target target in _targets.GetValue)
            {
                if (target.Cover == cover) return true;
            }
            
            return false;
        }
    }
}
