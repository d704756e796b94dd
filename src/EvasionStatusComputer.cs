/*
 * Ties evasion to fatigue. When evasion is removed, the unit gains fatigue through AddStatus with
 * the value 2. When evasion is added while fatigue is present, evasion is turned straight back
 * off.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class EvasionStatusComputer : StatusComputer
    {
        [SerializeField] private Status _evasion;
        [SerializeField] private Status _fatigue;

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
            // While ApplyStatus.Preview is set nothing changes, so previewing an evasion change
            // grants no fatigue and cancels nothing.
            if (ApplyStatus.Preview)
            {
                return;
            }

            if (status == _evasion)
            {
                if (!toggle)
                {
                    unit.AddStatus(_fatigue, 2);
                }
                else if(unit.HasStatus(_fatigue))
                {
                    unit.AddStatus(_evasion, false);
                }
            }
        }
    }
}
