/*
 * When an attack leaves marked targets, every player-party member who has the on-spot ability
 * gains adrenaline for each mark. Both temporary lists come from pools and are disposed by their
 * using blocks, even on the early returns.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineOnSpotComputer", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineOnSpotComputer")]
    class AdrenalineOnSpotComputer : AdrenalineComputer
    {
        [SerializeField] CharacterParty _playerParty;
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Boxed)] Ability _onSpot;
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Boxed)] MarkStatusesAttackPostProcessor _mark;
        [SerializeField] private int _adrenalineGain = 1;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            using (PoolableList<CharacterInstance>.Pool(out var fellows))
            {
                // If no party member has the ability, this returns before any marks are computed.
                if (!_playerParty.TryFillUnitsWithAbility(_onSpot, fellows))
                {
                    return;
                }
                
                using (_mark.PoolMarkTargets(attack, out var marks))
                {
                    // A null or empty mark list grants nothing.
                    if (marks.IsNullOrEmpty())
                    {
                        return;
                    }

                    foreach (var spotPerson in fellows)
                    {
                        // Every holder of the ability gains the same amount. For example, 3 marks
                        // with a gain of 1 give each of two holders +3.
                        context.Add(spotPerson, marks.Count * _adrenalineGain);
                    }
                }
            }
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }
    }
}
