/*
 * Builds and plays heals after a special action. PoolHealsAbility maps each heal to the ability
 * that caused it: under regeneration the user heals by a modified value of the cost, and under
 * band aid each player character target heals a fixed amount. PostProcess walks that map to play
 * heal feedback and then frees the heal contexts. PoolHeals exposes the same heals as a pooled
 * list.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Heal;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "RegenerationSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/RegenerationSaPostProcessor")]
    internal class RegenerationSaPostProcessor : SpecialActionPostProcessor
    {
        [System.Serializable]
        private struct SBandAid
        {
            public Ability ability;
            public int heal;
        }

        [UnityEngine.SerializeField] private Ability _regeneration;
        [UnityEngine.SerializeField] private HealManager _healManager;
        [UnityEngine.SerializeField] protected ModifierImplementation _convertModifier;

        [UnityEngine.SerializeField, UnityEngine.Header("Band Aid")]
        private SBandAid _bandAid;

        /// <summary>
        /// The dictionary handle is disposed when this using ends. Unlike in PostProcess,
        /// FreeKeysAndClear isn't called on its keys here.
        /// </summary>
        public PoolableList<HealContext> PoolHeals(SAContext context, out List<HealContext> heals)
        {
            using (PoolHealsAbility(context, out Dictionary<HealContext, Ability> healsDic))
            {
                return healsDic.Keys.Pool(out heals);
            }
        }

        public PoolableDictionary<HealContext, Ability> PoolHealsAbility(SAContext context, out Dictionary<HealContext, Ability> heals)
        {
            PoolableDictionary<HealContext, Ability> disposable = PoolableDictionary<HealContext, Ability>.Pool(out heals);

            // Regeneration needs a positive cost. The heal is the cost passed through the convert
            // modifier, so a cost of 0 adds no entry.
            if (context.user.HasAbility(_regeneration) && context.cost > 0)
            {
                int healValue = _convertModifier.GetModifiedValue(context.cost);
                HealContext healContext = HealContext.Pool(context.user, healValue);
                heals[healContext] = _regeneration;
            }

            if(context.user.HasAbility(_bandAid.ability))
            {
                using (context.PoolCharacterTargets(out List<CharacterInstance> targets))
                {
                    foreach (var target in targets)
                    {
                        // Only player characters among the targets are healed. Example: with heal
                        // 5, two player targets and one enemy, two entries of 5 are added.
                        if (target.IsPlayer())
                        {
                            HealContext healTarget = HealContext.Pool(target, _bandAid.heal);
                            heals[healTarget] = _bandAid.ability;
                        }
                    }
                }
            }

            return disposable;
        }

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            // Always true. When neither ability applies, the map is empty and the routine ends at
            // once.
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            using (PoolHealsAbility(context, out Dictionary<HealContext, Ability> heals))
            {
                foreach (var heal in heals)
                {
                    yield return _healManager.HealFeedback(heal.Key.Target, heal.Key.HealAmount, heal.Value);
                }

                // The heal contexts are freed only after every feedback has played, and before the
                // pooled dictionary is disposed.
                heals.FreeKeysAndClear();
            }
        }
    }
}
