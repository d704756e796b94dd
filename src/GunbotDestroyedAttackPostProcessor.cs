/*
 * Handles the loss of gunbot and iron lizard units, each identified by a list of character sheets.
 * When an attack kills one, the unit is removed from the player instances and from the party's
 * assists. For a gunbot, the handgun weapon of the unit with the _nadia sheet is also reactivated,
 * with a feedback when that unit is alive. The two public Try methods run the same gunbot cleanup
 * outside an attack, for a living or a dead gunbot, without the feedback.
 */
using Rentetor.Attributes;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "GunbotDestroyedAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/GunbotDestroyedAttackPostProcessor")]
    public class GunbotDestroyedAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private string _gunFeedback = "+Gun";
        [SerializeField] private List<CharacterSheet> _gunbot;
        [SerializeField] private List<CharacterSheet> _ironLizard;
        [SerializeField] private CharacterSheet _nadia;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterInstanceList _playerInstances;
        [SerializeField] private WeaponSystem _handgun;

        [SerializeField] private LocalizedStringHandler _locGunFeedback;

        /// <summary>
        /// Picks a living gunbot from the party; the caller must still run the returned routine.
        /// </summary>
        public bool TryDeactivateGunbot(out IEnumerator routine)
        {
            if (_playerParty.TryGetUnitAlive(_gunbot, out var unit))
            {
                routine = PostProcess(unit, false);
                return true;
            }
            routine = null;
            return false;
        }

        public bool TryCleanDeadGunbot(out IEnumerator routine)
        {
            if (_playerParty.TryGetUnitDead(_gunbot, out var unit))
            {
                routine = PostProcess(unit, false);
                return true;
            }
            routine = null;
            return false;
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (attack.PoolTargetsKilledRecursive(out var killed))
            {
                CharacterInstance gunbot = null;
                CharacterInstance ironLizard = null;
                foreach (var target in killed)
                {
                    // Only character targets that are no longer alive and have a sheet count.
                    if (!target.TryGetCharacterTarget(out var killedInstance)) continue;
                    if (killedInstance.Alive) continue;
                    if (!killedInstance.Sheet.IsNotNull()) continue;

                    if (_gunbot.Contains(killedInstance.Sheet))
                    {
                        // Only one unit of each kind is kept: when several are killed, the last
                        // one in the list wins.
                        gunbot = killedInstance;
                    }
                    else if (_ironLizard.Contains(killedInstance.Sheet))
                    {
                        ironLizard = killedInstance;
                    }
                }

                if (gunbot.IsNotNull() || ironLizard.IsNotNull())
                {
                    postProcess = PostProcess(gunbot, ironLizard);
                    return true;
                }
            }
            postProcess = null;
            return false;
        }

        private IEnumerator PostProcess(CharacterInstance gunbot, CharacterInstance ironLizard)
        {
            if (gunbot.IsNotNull())
            {
                yield return PostProcess(gunbot, true);
            }

            if (ironLizard.IsNotNull())
            {
                // Iron lizards are only removed; they give no gun back.
                _playerInstances.Remove(ironLizard);
                _playerParty.RemoveAssist(ironLizard);
            }
        }

        private IEnumerator PostProcess(CharacterInstance gunbot, bool feedbackGun)
        {
            _playerInstances.Remove(gunbot);
            _playerParty.RemoveAssist(gunbot);

            if (_playerParty.TryGetUnit(_nadia, out var nadia) && nadia.TryGetWeaponOfSystem(_handgun, out var gun))
            {
                // The gun is reactivated even when that unit is dead; only the feedback depends on
                // being alive and on feedbackGun.
                gun.Reactivate();
                if (feedbackGun && nadia.Alive)
                {
                    yield return CharacterFeedback.Feedback(_locGunFeedback, nadia);
                }
            }

        }
    }
}
