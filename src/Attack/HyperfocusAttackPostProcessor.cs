/*
 * Rewards hyperfocus units in the player party after an attack that killed at least one enemy or
 * boss and had a hyperfocus attacker. The legacy flag picks between two behaviours. Legacy gives
 * every non-assist hyperfocus unit bonus movement and the after image status. SpawnOnKill spawns
 * an after image on the tile of each eligible killed enemy through the after image path
 * post-processor.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "HyperfocusAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/HyperfocusAttackPostProcessor")]
    internal class HyperfocusAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability _boss;
        [SerializeField]
        private Ability _hyperfocus;
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private WeaponSystem _overkillWeapon;
        [SerializeField]
        private Status _afterImage;
        [SerializeField]
        private int _bonusMovement = 3;
        [SerializeField]
        private string _statusFeedback = "After Image";
        [SerializeField]
        private AfterImagePathPostProcessor _afterImagePathPostProcessor;
        [Header("Use original implementation")]
        [SerializeField]
        private bool _legacy;
        [SerializeField]
        private ApplyBonusMovement _applyBonusMovement;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            // Both gates look at the attackers of the whole attack chain, while the rewards below
            // are chosen from the player party.
            if (attack.CountEnemiesOrBossKilledRecursive() <= 0)
                return false;

            using (attack.PoolAttackersRecursive(out var attackers))
            using (attackers.PoolUnitsWithAbility(_hyperfocus, out var hyperfocusedAttackers))
            {
                if (hyperfocusedAttackers.IsNullOrEmpty())
                    return false;

                postProcess = Perform(attack);
                return true;
            }
        }

        private IEnumerator Perform(AttackContext attack)
        {
            // Perform is not an iterator, so this branch is taken as soon as PostProcess builds
            // the routine, not when the routine first runs.
            if (_legacy)
                return Legacy(attack);

            return SpawnOnKill(attack);
        }

        private IEnumerator Legacy(AttackContext attack)
        {
            using (_playerParty.PoolUnitsWithAbility(_hyperfocus, out var hyperfocusUnits))
            {
                foreach (CharacterInstance unit in hyperfocusUnits)
                {
                    if (_playerParty.IsAssist(unit))
                        continue;

                    yield return _applyBonusMovement.AddBonusMovementFeedback(unit, _bonusMovement, _hyperfocus);

                    // The status is added and announced only once. A unit that already has it
                    // still receives the movement bonus above.
                    if (!unit.HasStatus(_afterImage))
                    {
                        unit.AddStatus(_afterImage, true);
                        yield return CharacterFeedback.FeedbackAbility(_statusFeedback, unit, _hyperfocus);
                    }
                }
            }
        }

        private IEnumerator SpawnOnKill(AttackContext attack)
        {
            using (_playerParty.PoolUnitsWithAbility(_hyperfocus, out var hyperfocusUnits))
            using (attack.PoolTargetsKilledRecursive(out List<Target> targetskilled))
            {
                // Only the first hyperfocus unit of the party is used. A null result ends the
                // routine.
                var unit = hyperfocusUnits.SafeGet(0);

                if (unit == null || _playerParty.IsAssist(unit))
                    yield break;

                if (attack.WeaponSystem() == _overkillWeapon)// Overkill have a problem,
                    yield break;                             // we need the node where the character was killed

                foreach (Target target in targetskilled)
                {
                    // Towers, bosses and units with the boss ability are skipped, so only ordinary
                    // killed enemies leave an after image. Each is spawned with the direction from
                    // the unit's tile toward the kill tile.
                    if (!target.IsEnemy() || target.IsTower() || target.IsBoss() || target.HasAbility(_boss))
                        continue;

                    Node nodeToSpawn = target.GetNode();
                    EDirection direction = unit.CurrentNode.DirectionToNotAligned(nodeToSpawn);

                    yield return _afterImagePathPostProcessor.Spawn(unit, attack.Graph, nodeToSpawn, direction, false, true, true);
                }
            }
        }
    }
}
