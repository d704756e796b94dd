/*
 * Abstract base for revive rules. Subclasses implement the protected check, and CheckCanRevive
 * exposes it internally so that CanReviveComputer can query each rule.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = "CanReviveBaseComputer", menuName = "ValleLia/TacticMap/Damage/" + "CanReviveBaseComputer")]
    public abstract class CanReviveBaseComputer : RentetorScriptableObject
    {
        protected abstract bool CanRevive(CharacterInstance unit);

        internal bool CheckCanRevive(CharacterInstance unit) => CanRevive(unit);
    }
}
