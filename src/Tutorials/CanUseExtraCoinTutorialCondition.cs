using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    /// <summary>
    /// This tutorial condition checks that there are at least one dead NON assist unit and one additonal coin
    /// </summary>
    [CreateAssetMenu(fileName = "CanUseExtraCoinTutorialCondition.tutoCondition.asset", menuName = "Rentetor/Tutorials/CanUseExtraCoinTutorialCondition")]
    internal class CanUseExtraCoinTutorialCondition : TutorialCondition
    {
        [SerializeField] private ReinforcementTacticMapContext _reinforcement;
        [SerializeField] private CharacterParty _playerParty;

        /// <summary>
        /// Needs at least one spare reinforcement point and a dead, non-assist player unit whose
        /// corpse is still present.
        /// </summary>
        protected override bool Compute()
        {
            if (_reinforcement.GetActualPoints() <= 0)
                return false;

            foreach(var unit in _playerParty.AllInstances)
                if (!unit.Alive && unit.IsCorpse() && !_playerParty.IsAssist(unit))
                    return true;

            return false;
       }   
    }
}
