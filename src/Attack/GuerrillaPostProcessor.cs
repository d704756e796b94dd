/*
 * Grants bonus movement to attackers after a kill. An attacker with the swift ability is always
 * rewarded. One with the guerrilla ability is rewarded when it stands next to, and level with, a
 * node the killed target occupied. PostProcess fills a per-character dictionary of which ability
 * caused the reward, and the returned coroutine plays one bonus-movement feedback per entry and
 * then empties it. ForceTrigger writes into the same dictionary, keyed by character, so repeated
 * triggers for one unit collapse into a single reward carrying the ability written last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.Vehicles;
using Rentetor.ValleLia.TacticMap.Props;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "GuerrillaPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/GuerrillaPostProcessor")]
    public class GuerrillaPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability             _guerrilla;
        [SerializeField]
        private Ability             _swift;
        [SerializeField]
        private int                 _bonusMovementPoints = 3;
        [SerializeField]
        private ApplyBonusMovement  _applyBonus;
        /// <summary>
        /// Not serialized, so the dictionary is created lazily at runtime and never stored in the
        /// asset.
        /// </summary>
        [System.NonSerialized]
        private Dictionary<CharacterInstance, Ability> _charactersForcedTrigger;

        private Dictionary<CharacterInstance, Ability> CharactersForcedTrigger => _charactersForcedTrigger ??= new();

        public int BonusMovementPoints => _bonusMovementPoints;

        /// <summary>
        /// Manually force Guerilla effect on the passed target with the Guerilla ability.
        /// </summary>
        public void ForceTrigger(CharacterInstance target) => ForceTrigger(target, _guerrilla);

        /// <summary>
        /// Manually force passed ability effect on the passed target.
        /// </summary>
        public void ForceTrigger(CharacterInstance target, Ability ability) => CharactersForcedTrigger[target] = ability;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            // Entries from any earlier run, including ForceTrigger calls made before this point,
            // are dropped here.
            CharactersForcedTrigger.Clear();

            if (attack.CountEnemiesOrBossKilledRecursive() <= 0)
                return false;

            using (attack.PoolTargetsKilledRecursive(out List<Target> targets))
            using (attack.PoolAttackersRecursive(out List<CharacterInstance> attackers))
            {
                foreach (CharacterInstance attacker in attackers)
                {
                    // Swift takes precedence over guerrilla: such an attacker skips the adjacency
                    // check entirely.
                    if (attacker.HasAbility(_swift))
                        ForceTrigger(attacker, _swift);
                    else
                    {
                        foreach (Target target in targets)
                        {
                            if (Guerilla(attacker, target.GetMainEntity()))
                                ForceTrigger(attacker, _guerrilla);
                        }
                    }
                }
            }

            if (CharactersForcedTrigger.IsNullOrEmpty())
                return false;

            postProcess = PostProcess();

            return true;
        }

        private IEnumerator PostProcess()
        {
            foreach (var character in CharactersForcedTrigger)
            {
                if (character.Key.IsNull())
                    continue;

                yield return _applyBonus.AddBonusMovementFeedback(character.Key, _bonusMovementPoints, character.Value);
            }

            CharactersForcedTrigger.Clear();
        }

        /// <summary>
        /// Checks the tower's nodes for a destructible tower, or the previous node of a killed
        /// character. A match needs grid distance exactly 1 and the same altitude. Example: an
        /// attacker one step from the victim's previous tile at the same height returns true. Two
        /// steps away, or one step away but at another altitude, returns false.
        /// </summary>
        private bool Guerilla(CharacterInstance attacker, SEntity frag)
        {
            if (!attacker.HasAbility(_guerrilla))
                return false;

            using (PoolableList<Node>.Pool(out List<Node> nodesToCheck))
            {
                if (frag.destructible != null && frag.destructible.TryGetModule(out Tower tower))
                    nodesToCheck.Synchronize(tower.Nodes);
                else if (frag.entityType == ETargetType.Character && frag.TryGetEntity(out CharacterInstance character))
                    nodesToCheck.AddNotNullNoDuplicate(character.PreviousNode);

                foreach (Node nodeToCheck in nodesToCheck)
                {
                    if (attacker.CurrentNode.Distance(nodeToCheck) == 1 && attacker.CurrentNode.HasSameAltitude(nodeToCheck))
                        return true;
                }

                return false;
            }
        }
    }
}
