using System.Collections.Generic;
using Rentetor.Tools.FSM;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using Ability = Rentetor.ValleLia.Abilities.Ability;

namespace TacticMap.Host
{
    /// <summary>
    /// The provocation (--provoke): the Gunner's shotgun taunts the enemies it hits. A provoked enemy targets the Gunner
    /// alone for that turn and the next (the AI reads the provocation in every mission; with no taunt nothing provokes),
    /// and cannot be provoked again in the turn that follows.
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>The turns a provocation lasts, counting its own, and the turns after it that the enemy is immune.</summary>
        public const int ProvocationTurns = 2;
        public const int ProvocationImmunityTurns = 1;

        /// <summary>The enemies' hit points in this mission, so that they outlast the Gunner's shot.</summary>
        public const int ProvokedGruntHealth = 8;

        private void BuildProvocation()
        {
            if (!Has("--provoke"))
            {
                return;
            }

            SetValues(_grunt, (Slot<Characteristic>("health"), ProvokedGruntHealth));
            var taunt = Slot<Ability>("provocation");
            taunt.name = "Taunt";
            _shotgun.Get<List<Ability>>("_abilities").Add(taunt);
            var provoker = Slot<Status>("provoker");
            provoker.name = "Provoker";
            var provoked = Slot<Status>("provoked");
            provoked.name = "Provoked";
            // The statuses count down as each player turn starts, and go as the provocation ends.
            var statuses = new List<Status> { provoker, provoked };
            AddPostProcessor(Slot<FlowPostProcess>("turnStart"), One("ConsumeStatusesFlowPostProcessor").Set("_statuses", statuses));
            BeforeAfterAttack(One<ProvocationPostProcessor>()
                .Set("_provocation", taunt)
                .Set("_counters", new List<Ability>())
                .Set("_feebackText", "Provoked!")
                .Set("_durationInTurns", ProvocationTurns)
                .Set("_immunityInTurns", ProvocationImmunityTurns)
                .Set("_provoker", provoker)
                .Set("_provoked", provoked));
        }
    }
}
