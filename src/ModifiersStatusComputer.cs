/*
 * Pairs one configured status with one modifier set: the modifiers are added to the unit when that
 * status is added and removed when it is removed. Any other status passes through without effect.
 */
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "ModifiersStatusComputer", menuName = "ValleLia/Statuses/ModifiersStatusComputer")]
    internal class ModifiersStatusComputer : StatusComputer
    {
        [SerializeField] private Status _status;
        [SerializeField] private Modifiers _modifiers;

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
            if (status == _status)
            {
                unit.AddModifiers(_modifiers, toggle);
            }
        }
    }
}
