/*
 * Adds adrenaline for attacks that are part of a synchronization. Nothing is applied here: every
 * amount is written into the AdrenalineContext. Compute first gives the attacker alone the value
 * of each `_abilityBonuses` entry whose ability the attack has. SetTeamBonus then sums the
 * matching entries of `_abilityAllParticipantsBonuses` and gives that total to each attacker,
 * gathered recursively from the base attack, who belongs to the player party. Path contexts add
 * nothing.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;
using Pair = Rentetor.Tools.Pair<Rentetor.ValleLia.Abilities.Ability, int>;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineSynchronizationComputer",
        menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineSynchronizationComputer")]
    public class AdrenalineSynchronizationComputer : AdrenalineComputer
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Values.IntValue _bonusForSynchronization;
        [SerializeField] private SerializedAbilityIntDictionary _abilityBonuses;
        [SerializeField] private SerializedAbilityIntDictionary _abilityAllParticipantsBonuses;

        private bool ShowCreateBonus => !_bonusForSynchronization;

        [System.Serializable]
        private class AbilityIntPair : Pair
        {
        }

        [System.Serializable]
        private class SerializedAbilityIntDictionary : SerializedDictionary<Ability, int, AbilityIntPair>
        {
        }

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            // Attacks outside a synchronization get nothing from this computer, team bonus
            // included.
            if (!attack.IsPartOfSync())
                return;
            foreach (var kvp in _abilityBonuses)
            {
                if (attack.HasAbility(kvp.Key))
                    context.Add(attack.Attacker, kvp.Value);
            }

            SetTeamBonus(context, attack);
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }

        private void SetTeamBonus(AdrenalineContext context, AttackContext attack)
        {
            int bonus = GetTeamBonus(attack);
            // The pooled list is released when the method's using scope ends, so `allPlayers` must
            // not be kept past this method.
            using var pooledList = attack.GetBase().PoolAttackersRecursive(out List<CharacterInstance> allPlayers);
            // The loop runs backwards so that RemoveAt does not shift entries still to be checked.
            // Attackers not in the player party are dropped.
            for (int i = allPlayers.Count - 1; i >= 0; i--)
            {
                if (!_playerParty.AllInstances.Contains(allPlayers[i]))
                    allPlayers.RemoveAt(i);
            }

            // A zero or negative sum, such as when no listed ability matches, gives no one
            // anything.
            if (bonus <= 0 || allPlayers.Count == 0)
                return;
            foreach (var player in allPlayers)
                context.Add(player, bonus);
        }

        /// <summary>
        /// Sums the values of every listed ability the attack has. For example, two matches worth 1
        /// and 2 give 3.
        /// </summary>
        private int GetTeamBonus(AttackContext attack)
        {
            int bonus = 0;
            foreach (var kvp in _abilityAllParticipantsBonuses)
            {
                if (attack.HasAbility(kvp.Key))
                    bonus += kvp.Value;
            }

            return bonus;
        }
    }
}
