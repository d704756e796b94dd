/*
 * Lowers the adrenaline of each member of _characterParty that has any, by the configured amount
 * once per flow pass. PostProcess returns false without work when per-turn decrease is off, when
 * the amount is zero or less, or when no member has adrenaline. Otherwise it calls the private
 * PostProcess. That method has no yield, so the decrease happens right away and postProcess is
 * null even though true is returned.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "DecreaseAdrenalinePostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/DecreaseAdrenalinePostProcessor")]
    public class DecreaseAdrenalinePostProcessor : FlowPostProcessor
    {
        [SerializeField]
        private CharacterParty _characterParty;
        [SerializeField]
        private AdrenalineConfiguration _adrenalineConfiguration;
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = null;


            // Both conditions must hold. A negative DecreaseAmout counts as no decrease.
            bool anyDecrease = _adrenalineConfiguration.DecreaseEachTurn
                && _adrenalineConfiguration.DecreaseAmout > 0;
            if (anyDecrease is false)
            { return false; }

            bool anyAdrenaline = false;
            // The scan stops at the first member with adrenaline above 0.
            foreach (CharacterInstance character in _characterParty.Instances)
            {
                if (character.Adrenaline > 0)
                {
                    anyAdrenaline = true;
                    break;
                }
            }

            if (anyAdrenaline is false)
            { return false; }

            postProcess = PostProcess();
            return true;
        }


        private IEnumerator PostProcess()
        {
            foreach (CharacterInstance character in _characterParty.Instances)
            {
                if (character.Adrenaline > 0)
                {
                    // The amount is passed as a negative value. For example, DecreaseAmout 2 calls
                    // AddAdrenaline with -2 for each member that still has adrenaline.
                    _applyAdrenaline.AddAdrenaline(character, -_adrenalineConfiguration.DecreaseAmout);
                }
            }

            // Without a yield, this runs fully inside the caller and returns null.
            return null;
        }
    }
}
