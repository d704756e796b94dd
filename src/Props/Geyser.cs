/*
 * Toggles a geyser between active and inactive on each interaction, playing the matching
 * animation. Deactivating plays the deactivate animation and then loops the off animation.
 * Activating plays the activate animation and then lets the GeyserPathPostProcessor react on the
 * tactic map. GetAttackPreview asks the same processor for an attack, but only while the geyser is
 * inactive.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Rentetor.ValleLia.Weapons;

namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// This class is responsible for the Geyser behavior and informations
    /// </summary>
    public class Geyser : PropModule, IInteractible, IInteractibleAttackProvider
    {
        private List<Sprite> ActivateAnim { get; set; }
        private List<Sprite> DeactivateAnim { get; set; }

        private List<Sprite> OffAnim { get; set; }

        private GeyserPathPostProcessor Processor { get; set; }

        public bool GeyserActive { get; private set; }

        /// <summary>
        /// Constructor for the Geyser class
        /// </summary>
        /// <param name="activate"></param>
        /// <param name="deactivate"></param>
        /// <param name="off"></param>
        /// <param name="processor"></param>
        public Geyser(List<Sprite> activate, List<Sprite> deactivate, List<Sprite> off, GeyserPathPostProcessor processor)
        {
            GeyserActive = true;
            ActivateAnim = activate;
            DeactivateAnim = deactivate;
            OffAnim = off;
            Processor = processor;
        }

        public IEnumerator Run(InteractibleContext context)
        {
            // The sound is triggered before the state check, so it plays on both toggles.
            Processor.SFX(this);
            if (GeyserActive)
            {
                yield return _prop.PlayAnim(DeactivateAnim, false);
                _prop.PlayLoop(OffAnim);
            }
            else
            {
                yield return _prop.PlayAnim(ActivateAnim, true);
                yield return Processor.OnGeyserActivationPostProcess(context.TacticMap, this);
            }

            // The flag is flipped only after the animations finish, so during Run GeyserActive
            // still shows the state being left.
            GeyserActive = !GeyserActive;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _prop.ResetDefaultAnimation();
        }

        public AttackContext GetAttackPreview(InteractibleContext context, Node target)
        {
            // An active geyser gives no preview; null is also returned when the processor computes
            // no attack.
            if (GeyserActive)
                return null;

            if (!Processor.TryComputeAttack(context.TacticMap, this, out var attack))
                return null;

            return attack;
        }
    }
}
