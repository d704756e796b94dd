/*
 * Reacts to the mind-control status on a unit through two checks against the player party. When
 * the status is removed and any party instance has the toxicity ability, the unit receives the
 * configured vulnerable status with the configured duration. When any party instance has the
 * hivemind ability, the hivemind modifiers and added abilities are applied on add and taken off on
 * remove.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MindControlComputer", menuName = "ValleLia/Statuses/MindControlComputer")]
    public class MindControlComputer : StatusComputer
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Status _mindControl;
        [SerializeField] private SToxicity _toxicity;
        [SerializeField] private SHivemind _hivemind;

        protected override void Add(CharacterInstance unit, Status status)
        {
            Process(unit, status, true);
        }

        protected override void Remove(CharacterInstance unit, Status status)
        {
            Process(unit, status, false);
        }

        private void Process(CharacterInstance unit, Status status, bool toggle)
        {
            if (status == _mindControl)
            {
                Toxicity(unit, toggle);
                Hivemind(unit, toggle);
            }
        }

        private void Toxicity(CharacterInstance unit, bool toggle)
        {
            // Fires only on removal, so adding mind control never grants the vulnerable status.
            if (!toggle && _playerParty.AllInstances.AnyHasAbility(_toxicity.toxicity))
            {
                unit.AddStatus(_toxicity.vulnerable, _toxicity.duration);
            }
        }
        private void Hivemind(CharacterInstance unit, bool toggle)
        {
            // The party is checked again at removal, so whether the hivemind grants are taken off
            // depends on the party at that moment.
            if (_playerParty.AllInstances.AnyHasAbility(_hivemind.hivemind))
            {
                unit.AddModifiers(_hivemind.modifiers, toggle);
                unit.AddAbilities(_hivemind.addedAbilities, toggle);
            }
        }

        /// <summary>
        /// Inspector group for the hivemind reaction: the ability to look for in the party, plus
        /// the modifiers and abilities it grants.
        /// </summary>
        [System.Serializable]
        private struct SHivemind
        {
            public Ability hivemind;
            public Modifiers modifiers;
            public List<Ability> addedAbilities;
        }

        /// <summary>
        /// Inspector group for the toxicity reaction; duration is passed straight to AddStatus
        /// together with the vulnerable status.
        /// </summary>
        [System.Serializable]
        private struct SToxicity
        {
            public Ability toxicity;
            public Status vulnerable;
            public int duration;
        }
    }
}
