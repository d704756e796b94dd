/*
 * Serializable limit-breaker entry that ties an ability to its modifiers and to the
 * ApplyAdrenaline asset.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Adrenaline;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [Serializable]
    public struct SLimitBreaker
    {
        public Ability ability;
        public Modifiers modifiers;
        public ApplyAdrenaline applyAdrenaline;
    }
}
