/*
 * Looks up a BulletProofEffect in a list asset in one of two ways: by exact ability, or as the
 * first entry whose ability a given unit has. Both lookups scan the list from the start and stop
 * at the first match, so when several entries match, list order decides which effect is returned.
 * When nothing matches they return false and set the out value to null.
 */
using Rentetor.ValleLia.Abilities;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.BulletProof
{
    [CreateAssetMenu(fileName = "BulletProofEffectTable", menuName = "ValleLia/TacticMap/BulletProof/BulletProofEffectTable")]
    public class BulletProofEffectTable : ListValue<BulletProofEffect>
    {
        public bool TryGetEffect(Ability ability, out BulletProofEffect effect)
        {
            foreach (var bulletProofEffect in _value)
            {
                if (bulletProofEffect.Ability == ability)
                {
                    effect = bulletProofEffect;
                    return true;
                }
            }

            effect = null;
            return false;
        }
        
        public bool TryGetEffect(CharacterInstance unit, out BulletProofEffect effect)
        {
            foreach (var bulletProofEffect in _value)
            {
                // A unit holding the abilities of two entries gets the effect of whichever entry
                // comes first in the list.
                if (unit.HasAbility(bulletProofEffect.Ability))
                {
                    effect = bulletProofEffect;
                    return true;
                }
            }

            effect = null;
            return false;
        }
    }
}
