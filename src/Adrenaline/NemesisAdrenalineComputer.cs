using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using UnityEngine;

#if UNITY_EDITOR
using Rentetor.Tools.Synthesie;
#endif

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "NemesisAdrenalineComputer",
        menuName = "ValleLia/TacticMap/Adrenaline/NemesisAdrenalineComputer")]
    internal class NemesisAdrenalineComputer : AdrenalineComputer
    {
        [SerializeField] private int _adrenalineGain = 3;
        [SerializeField] private Ability _applyNemesis;
        [SerializeField] private Status _nemesis;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            if (TryPreview(context, attack))
                return;

            using var pooledList = attack.PoolTargetsHitRecursive(out List<Attack.Target> targets);
            using var pooledList2 = targets.PoolTargetsWithStatus(_nemesis, out List<Attack.Target> filteredTargets);

            for (int i = filteredTargets.Count - 1; i >= 0; i--)
            {
                if (!attack.IsPartOfSync() && !attack.HadStatusBeforeAttack(filteredTargets[i], _nemesis))
                    filteredTargets.RemoveAt(i);
            }

            int adrialineGained = _adrenalineGain * filteredTargets.Count;
            if (adrialineGained <= 0)
                return;

            context.Add(attack.Attacker, adrialineGained);
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }

        private bool TryPreview(AdrenalineContext context, AttackContext attack)
        {
            if (attack.HasBeenExecuted || !attack.IsBase() || !attack.IsPartOfSync() || !attack.HasAbility(_applyNemesis))
                return false;

            using var pooledList = attack.PoolTargetsHit(out List<Attack.Target> targetsHit);
            using var pooledList2 = targetsHit.PoolUnits(out List<CharacterInstance> targetsHitCharacters);

            using var pooledList3 = attack.PoolTargetsHitRecursive(out List<Attack.Target> allTargetsHit);
            using var pooledList4 = allTargetsHit.PoolUnits(out List<CharacterInstance> allTargetsHitCharacters);

            using var pooledList5 = Rentetor.Tools.PoolableList<CharacterInstance>.Pool(out var hitAfterStatusAdded);

            using var pooledList6 = attack.PoolAttackersRecursive(out List<CharacterInstance> attackers);

            foreach (var unit in allTargetsHitCharacters)
            {
                if (targetsHitCharacters.Contains(unit))
                    hitAfterStatusAdded.AddNotNullNoDuplicate(unit);
            }

            int adrenalineGained = _adrenalineGain * hitAfterStatusAdded.Count;

            if (adrenalineGained > 0)
            {
                foreach (var attacker in attackers)
                    context.Add(attacker, adrenalineGained);
            }

            return true;
        }
    }
}
