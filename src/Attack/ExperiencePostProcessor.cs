/*
 * Awards experience to the player characters behind an attack, based on the targets it killed.
 * PostProcess pools the attack's owners and its killed targets, then totals the experience through
 * ExperienceConfiguration. If the total is zero or less, it frees the owner list and reports no
 * work. Otherwise it hands the pooled owner list to Run, which splits the experience among the
 * owners and frees the list after its wait.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ExperiencePostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ExperiencePostProcessor")]
    public class ExperiencePostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability _bossAbility;
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private CharacterParty _enemyParty;
        [SerializeField]
        private Status _reinforcement;
        [SerializeField]
        private ExperienceConfiguration _experienceConfiguration;

        [Header("Audio"), SerializeField]
        private AudioPlayer _audioPlayer;
        [SerializeField]
        private AudioEvent _audioEvent;

        [Header("Nadia's Bots"), SerializeField]
        private Ability _bot;
        [SerializeField]
        private CharacterSheet _nadia;

        [Header("Alice Invoc"), SerializeField]
        private CharacterSheet _alice;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            var owners = attack.PoolOwnersRecursive(out var characterOnNodes);
            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            // Any character not in the player party's Instances is dropped from the out list.
            for (int i = characterOnNodes.Count - 1; i >= 0; i--)
            {
                if (!_playerParty.Instances.Contains(characterOnNodes[i]))
                {
                    characterOnNodes.RemoveAt(i);
                }
            }

            int xp;
            using (attack.PoolTargetsKilledRecursive(out var killed))
            {
                xp = GetXp(killed);
            }

            if (xp <= 0)
            {
                postProcess = null;
                owners.Free();
                return false;
            }

            postProcess = Run(xp, owners);
            return true;
        }

        private CharacterInstance GetOwner(AttackContext attack)
        {
            var owner = attack.Owner.IsNull() ? attack.Attacker : attack.Owner;
            if (owner.IsNull() || owner is DummyCharacterInstance)
            {
                return null;
            }

            if (owner.HasAbility(_bot) && _playerParty.TryGetUnit(_nadia, out CharacterInstance nadia))
            {
                owner = nadia;
            }
            return owner;
        }

        [System.Serializable]
        private struct LevelXpKeyValue
        {
            public int level;
            public int xp;
        }

        private IEnumerator Run(int totalXp, PoolableList<CharacterInstance> owners)
        {
            // The character built from the Alice sheet is removed from the owners and never
            // receives experience here.
            if (owners.List.TryGetUnitBySheet(_alice, out CharacterInstance alice))
            {
                owners.List.Remove(alice);
            }

            // When no owner is left, every living player unit shares the experience instead. The
            // list is shuffled because the first entry receives the remainder.
            if (owners.List.IsNullOrEmpty())
            {
                using (_playerParty.PoolActualPlayerUnitsAlive(out var characterOnNodes))
                {
                    owners.List.AddRangeNotNullNoDuplicate(characterOnNodes);
                    owners.List.Shuffle();
                }
            }

            if (owners.List.IsNullOrEmpty())
            {
                yield break;
            }

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var levelRoutines))
            {
                // The owner count is at least one, because the empty case was handled above.
                // Example: 10 XP split over 3 owners gives 3 each with a remainder of 1, so the
                // first owner gets 4 and the others get 3.
                int ownerCount = owners.List.Count;
                int xp = totalXp / ownerCount;
                int remainder = totalXp - (xp * ownerCount);
                int xpForFirst = xp + remainder;

                for (int i = 0, count = owners.List.Count; i < count; i++)
                {
                    int xpToGive = i == 0 ? xpForFirst : xp;
                    owners.List[i].AddXp(xpToGive);
                }

                _audioPlayer.Play(_audioEvent);

                yield return CoroutineHelper.WaitForRoutines(levelRoutines);
                owners.Free();
            }
        }

        /// <summary>
        /// Only the first BossModule target in the list adds experience, and later BossModule
        /// entries are skipped. All other targets add their own value.
        /// </summary>
        private int GetXp(List<Target> killed)
        {
            int xp = 0;
            bool booModuleEncountered = false;
            foreach (var target in killed)
            {
                if (target.TargetType == ETargetType.BossModule)
                {
                    if (booModuleEncountered)
                    {
                        continue;
                    }
                    booModuleEncountered = true;
                }
                xp += GetXp(target);
            }
            return xp;
        }

        /// <summary>
        /// For a dead character that is not on the player team, the boss check comes before the
        /// assist check, so a boss with reinforcement status still gives boss experience. A
        /// BossModule target whose character did not die also gives boss experience. Everything
        /// else gives 0.
        /// </summary>
        private int GetXp(Target target)
        {
            if (target.CharacterDied())
            {
                var unit = target.GetCharacterTarget();
                if (unit != null && !IsPlayerTeam(unit))
                {
                    if (IsBossUnit(unit))
                    {
                        return _experienceConfiguration.XpKilledBoss;
                    }

                    if (IsAssistEnemy(unit))
                    {
                        return _experienceConfiguration.XpKilledEnemyAssist;
                    }

                    return _experienceConfiguration.GetXp(unit);
                }
            }
            else if (target.TargetType == ETargetType.BossModule)
            {
                return _experienceConfiguration.XpKilledBoss;
            }
            return 0;
        }

        /// <summary>
        /// A unit counts as an assist when it has the reinforcement status or when the enemy party
        /// reports it as an assist.
        /// </summary>
        private bool IsAssistEnemy(CharacterInstance unit)
        {
            if (unit.HasStatus(_reinforcement))
            {
                return true;
            }
            return _enemyParty.IsAssist(unit);
        }

        private bool IsBossUnit(CharacterInstance unit)
        {
            return unit.HasAbility(_bossAbility);
        }

        /// <summary>
        /// Checks AllInstances, whereas the owner filter in PostProcess checks Instances.
        /// </summary>
        private bool IsPlayerTeam(CharacterInstance unit)
        {
            return _playerParty.AllInstances.Contains(unit);
        }
    }
}
