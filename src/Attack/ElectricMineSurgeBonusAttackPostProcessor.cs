/*
 * Grants surge to the attacker's allies caught in an electric mine attack and shows a dodge
 * feedback over each of them. PostProcess returns the AddSurge coroutine only when the attack has
 * the electric mine ability and at least one node in its area holds an ally of the attacker.
 * AddSurge repeats the same node scan to collect those allies, so the two tests must stay
 * identical. Units with the invoked bot ability receive the bot bonus and all other allies receive
 * the ally bonus.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ElectricMineSurgeBonusAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ElectricMineSurgeBonusAttackPostProcessor")]
    internal class ElectricMineSurgeBonusAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private int _bonusForAllies = 1;
        [SerializeField]
        private int _bonusForBots = 2;
        [SerializeField]
        private Abilities.Ability _electricMine;
        [SerializeField]
        private TacticMap.Adrenaline.ApplyAdrenaline _apply;
        [SerializeField]
        private string _feedbackFormat = "+{0} Dodge";
        [SerializeField]
        private Abilities.Ability _invokedBot;

        /// <summary>
        /// Stops at the first allied node found. When the ability is missing or no ally is in the
        /// area, the coroutine is null and the result is false.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (!attack.HasAbility(_electricMine))
            {
                postProcess = null;
                return false;
            }

            foreach (var node in attack.AoeContext.Nodes)
            {
                if (attack.Graph.TryFindCharacterOnNode(node, out var characterOnNode) && attack.Graph.AreAllies(attack.Attacker, characterOnNode))
                {
                    postProcess = AddSurge(attack);
                    return true;
                }
            }

            postProcess = null;
            return false;
        }

        private IEnumerator AddSurge(AttackContext attack)
        {
            // Both pooled lists are returned when the using blocks exit, which happens after the
            // final wait on the feedback routines.
            using (Tools.PoolableList<CharacterInstance>.Pool(out var characterOnNodes))
            using (Tools.PoolableList<Helpers.Coroutines.WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var node in attack.AoeContext.Nodes)
                {
                    if (attack.Graph.TryFindCharacterOnNode(node, out var characterOnNode) && attack.Graph.AreAllies(attack.Attacker, characterOnNode))
                    {
                        // A character found on more than one node is added once, so it gets a
                        // single bonus.
                        characterOnNodes.AddNotNullNoDuplicate(characterOnNode);
                    }
                }

                foreach (var unit in characterOnNodes)
                {
                    // With the defaults, an invoked bot gets 2 and any other ally gets 1. A bonus
                    // of zero or less skips both the surge and the feedback.
                    int bonus = unit.HasAbility(_invokedBot) ? _bonusForBots : _bonusForAllies;
                    if (bonus <= 0)
                    {
                        continue;
                    }

                    _apply.AddSurge(unit, bonus);
                    // Each feedback starts right away and is collected, so all popups play
                    // together and the single wait below covers them.
                    Helpers.Coroutines.CoroutineHelper.StartAndAddRoutine(CharacterFeedback.FeedbackAbility(string.Format(_feedbackFormat, bonus.ToCulture()), unit, _electricMine), routines);
                }

                yield return Helpers.Coroutines.CoroutineHelper.WaitForRoutines(routines);
            }
        }
    }
}
