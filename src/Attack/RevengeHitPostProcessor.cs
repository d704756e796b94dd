/*
 * Turns certain deaths into a follow-up attack made by the dead unit itself. A kill qualifies,
 * checked in this order, as a revenge hit, a self destruct or an explosive decoy. A revenge hit
 * needs the dead unit to have the revenge ability and the killer to be an adjacent, same-altitude
 * non-enemy without a forbidden weapon system. A self destruct needs the dead unit to have a
 * listed ability and not to have killed itself. An explosive decoy needs the dead unit to use the
 * decoy sheet. PostProcess sorts real kills by kind and chains their coroutines, while FillAttacks
 * builds the same attacks from predicted kills without running them. Every self destruct reuses
 * one lazily spawned weapon instance.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Helpers.Coroutines;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools.Audio;
using Rentetor.ValleLia.Characters;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "RevengeHitPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RevengeHitPostProcessor")]
    public class RevengeHitPostProcessor : AttackPostProcessor
    {
        [SerializeField] private AttackManager _attackManager = default;
        [SerializeField] private AttackFactory _attackFactory = default;
        [SerializeField] private EquipWeapon _equipweapon = default;
        /// <summary>
        /// Frames waited before a revenge hit starts; self destructs and decoys do not wait.
        /// </summary>
        [SerializeField] private int _framesBeforeAttack = 15;
        /// <summary>
        /// Prefab spawned once for the shared self-destruct weapon instance.
        /// </summary>
        [SerializeField] private AssetReferenceGameObject _weaponPrefabRef = default;

        [Header("Revenge Hit (Arabian Berserker)")]
        [SerializeField] private Ability _revengeHit = default;
        [SerializeField] private WeaponSheet _revengeWeapon = default;
        /// <summary>
        /// A killer whose equipped weapon matches any of these systems gets no revenge hit.
        /// </summary>
        [SerializeField] private List<WeaponSystem> _forbiddenSystems = default;
        /// <summary>
        /// Run on each revenge hit after the attack resolves.
        /// </summary>
        [SerializeField] private AttackPostProcess _revengeHitPostProcess = default;

        [Header("Self Destruct (Iron Lizard)")]
        [SerializeField] private List<SSelfDestruct> _selfDestructs = default;

        [Header("Explosive Decoy")]
        [SerializeField] private CharacterSheet _explosiveDecoy = default;
        /// <summary>
        /// Also used for explosive decoys.
        /// </summary>
        [SerializeField] private AttackPostProcess _selfDestructPostProcess = default;
        [SerializeField] private AudioPlayer _audioPlayer = default;
        [SerializeField] private AudioEvent _explosiveDecoySfx = default;

        /// <summary>
        /// Spawned on the first self destruct and initialized again with each later one's weapon
        /// sheet.
        /// </summary>
        private WeaponInstance SelfDestructWeaponInstance { get; set; }

        public Ability RevengeHit { get => _revengeHit; }

        /// <summary>
        /// A target qualifies only when it is dead and fits one of the three kinds.
        /// </summary>
        public bool CanPerformHit(Target target, CharacterInstance attacker)
        {
            return target.IsAlive() == false && CheckAbilityAndNodes(target, attacker, out _);
        }
        /// <summary>
        /// Prediction path: for each target the predicted attack kills, this builds the matching
        /// follow-up attack and adds it to revengeHits without performing it. The Get methods
        /// called here apply the same weapon equip or override on the dead unit as the real run
        /// does.
        /// </summary>
        public void FillAttacks(AttackContext attack, List<AttackContext> revengeHits)
        {
            // Null input leaves the list untouched.
            if (attack == null || revengeHits is null) return;

            using (attack.Predictive_PoolTargetsKilledPerAttackRecursive(out Dictionary<Target, AttackContext> targetsKilled))
            {
                foreach (KeyValuePair<Target, AttackContext> keyValuePair in targetsKilled)
                {
                    AttackContext attackThatKilled = keyValuePair.Value;
                    // The killer is the attacker of the sub-attack that made this kill, not
                    // necessarily the root attacker.
                    if (CheckAbilityAndNodes(keyValuePair.Key, attackThatKilled.Attacker, out EResult result) == false) continue;

                    if (keyValuePair.Key.TryGetCharacterTarget(out CharacterInstance killedUnit) == false) continue;

                    switch (result)
                    {
                        case EResult.RevengeHit:
                            AttackContext newAttack = GetRevengeHit(killedUnit, attackThatKilled);
                            revengeHits.Add(newAttack);
                            break;
                        case EResult.SelfDestruct:
                            AttackContext selfDestructAttack = GetSelfDestruct(killedUnit, attackThatKilled);
                            revengeHits.Add(selfDestructAttack);
                            break;
                        case EResult.ExplosiveDecoy:
                            // Like the other two branches, the decoy is built from the attack
                            // that made the kill.
                            AttackContext decoyAttack = GetExplosiveDecoy(killedUnit, attackThatKilled);
                            revengeHits.Add(decoyAttack);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Collects kills from the whole attack tree, each paired with the sub-attack that made it,
        /// and queues follow-ups grouped by kind. All revenge hits run first, then all self
        /// destructs, then all decoys.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (attack.PoolTargetsKilledPerAttackRecursive(out Dictionary<SEntity, AttackContext> targetsKilled))
            {
                using (PoolableList<KeyValuePair<CharacterInstance, AttackContext>>.Pool(out List<KeyValuePair<CharacterInstance, AttackContext>> revengeHits))
                {
                    using (PoolableList<KeyValuePair<CharacterInstance, AttackContext>>.Pool(out List<KeyValuePair<CharacterInstance, AttackContext>> selfDestructs))
                    {
                        using (PoolableList<KeyValuePair<CharacterInstance, AttackContext>>.Pool(out List<KeyValuePair<CharacterInstance, AttackContext>> explosiveDecoys))
                        {
                            // Stays null when nothing qualifies; each Append below adds a
                            // coroutine after those already queued.
                            postProcess = null;

                            foreach (KeyValuePair<SEntity, AttackContext> keyValuePair in targetsKilled)
                            {
                                SEntity target = keyValuePair.Key;
                                AttackContext attackThatKilled = keyValuePair.Value;

                                if (CanPerformHit(target, attackThatKilled.Attacker, out CharacterInstance killedUnit, out EResult result))
                                {
                                    KeyValuePair<CharacterInstance, AttackContext> postAttack = new KeyValuePair<CharacterInstance, AttackContext>(killedUnit, attackThatKilled);

                                    switch (result)
                                    {
                                        case EResult.RevengeHit:
                                            revengeHits.Add(postAttack);
                                            break;
                                        case EResult.SelfDestruct:
                                            selfDestructs.Add(postAttack);
                                            break;
                                        case EResult.ExplosiveDecoy:
                                            explosiveDecoys.Add(postAttack);
                                            break;
                                    }
                                }
                            }

                            foreach (KeyValuePair<CharacterInstance, AttackContext> keyValuePair in revengeHits)
                            {
                                CharacterInstance killedUnit = keyValuePair.Key;
                                AttackContext attackThatKilled = keyValuePair.Value;

                                // Calling PerformRevengeHit only creates the enumerator, which
                                // captures its arguments, so the pooled lists can be released when
                                // this method returns.
                                postProcess = postProcess.Append(PerformRevengeHit(killedUnit, attackThatKilled));
                            }

                            foreach (KeyValuePair<CharacterInstance, AttackContext> keyValuePair in selfDestructs)
                            {
                                CharacterInstance killedUnit = keyValuePair.Key;
                                AttackContext attackThatKilled = keyValuePair.Value;

                                postProcess = postProcess.Append(PerformSelfDestruct(killedUnit, attackThatKilled));
                            }

                            foreach (KeyValuePair<CharacterInstance, AttackContext> keyValuePair in explosiveDecoys)
                            {
                                CharacterInstance killedUnit = keyValuePair.Key;
                                AttackContext attackThatKilled = keyValuePair.Value;

                                postProcess = postProcess.Append(PerformExplosiveDecoy(killedUnit, attackThatKilled));
                            }

                            return revengeHits.IsNullOrEmpty() == false || selfDestructs.IsNullOrEmpty() == false || explosiveDecoys.IsNullOrEmpty() == false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The killed entity must resolve to a dead character. result stays CannotAttack when it
        /// does not.
        /// </summary>
        private bool CanPerformHit(SEntity target, CharacterInstance attacker, out CharacterInstance killedUnit, out EResult result)
        {
            result = EResult.CannotAttack;

            return target.TryGetEntity(out killedUnit) && killedUnit.Alive == false && CheckAbilityAndNodes(killedUnit, attacker, out result);
        }
        private bool CheckAbilityAndNodes(Target target, CharacterInstance attacker, out EResult result)
        {
            result = EResult.CannotAttack;

            return target.TryGetCharacterTarget(out CharacterInstance killedUnit) && CheckAbilityAndNodes(killedUnit, attacker, out result);
        }
        /// <summary>
        /// Priority decides the kind when several apply. A unit with both the revenge ability and a
        /// self-destruct ability does a revenge hit if the killer qualifies and self destructs
        /// otherwise.
        /// </summary>
        private bool CheckAbilityAndNodes(CharacterInstance killedUnit, CharacterInstance attacker, out EResult result)
        {
            if (CheckRevengeHit(killedUnit, attacker))
            {
                result = EResult.RevengeHit;
            }
            else if (CheckSelfDestruct(killedUnit, attacker, out WeaponSheet weapon))
            {
                result = EResult.SelfDestruct;
            }
            else if (killedUnit.Sheet == _explosiveDecoy)
            {
                result = EResult.ExplosiveDecoy;
            }
            else result = EResult.CannotAttack;

            return result != EResult.CannotAttack;
        }
        private bool CheckRevengeHit(CharacterInstance killedUnit, CharacterInstance attacker)
        {
            Node currentNode = killedUnit.CurrentNode;
            // A missing node, a missing or enemy killer, a missing ability, an altitude mismatch
            // or a forbidden weapon system rules out the hit.
            if (currentNode is null || attacker.IsNull() || attacker.IsEnemy() || killedUnit.HasAbility(_revengeHit) == false || attacker.CurrentNode is null || currentNode.HasSameAltitude(attacker.CurrentNode) == false || attacker.EquippedWeaponMatchesSystem(_forbiddenSystems)) return false;

            // Only directly adjacent killers qualify; a distance of 2 fails even at the same
            // altitude.
            return currentNode.Distance(attacker.CurrentNode) == 1;
        }
        private bool CheckSelfDestruct(CharacterInstance killedUnit, CharacterInstance attacker, out WeaponSheet weapon)
        {
            weapon = null;

            // A unit that killed itself does not self destruct.
            if (killedUnit == attacker) return false;

            foreach (SSelfDestruct selfDestruct in _selfDestructs)
            {
                if (killedUnit.HasAbility(selfDestruct.ability) == false) continue;

                weapon = selfDestruct.weapon;

                return true;
            }

            return false;
        }
        private IEnumerator PerformRevengeHit(CharacterInstance killedUnit, AttackContext attackThatKilled)
        {
            // Waits _framesBeforeAttack frames, 15 by default, before the dead unit strikes back.
            yield return Tick.WaitForFrames(_framesBeforeAttack);

            // The context is disposed once the attack and its post-process have finished.
            using (AttackContext newAttack = GetRevengeHit(killedUnit, attackThatKilled))
            {
                yield return PerformAttack(newAttack, _revengeHitPostProcess);
            }
        }
        private AttackContext GetRevengeHit(CharacterInstance killedUnit, AttackContext attackThatKilled)
        {
            // The revenge weapon is equipped on the dead unit before the attack is built.
            _equipweapon.TryEquip(killedUnit, _revengeWeapon);

            // Reuses the killing attack's graph and aims from the dead unit's node at that
            // attack's origin.
            AttackContext newAttack = _attackFactory.CreateAttack(attackThatKilled.Graph, killedUnit, killedUnit.CurrentNode, attackThatKilled.Origin);
            newAttack.SetIsDummy(false, false);

            return newAttack;
        }
        private IEnumerator PerformSelfDestruct(CharacterInstance killedUnit, AttackContext attackThatKilled)
        {
            using (AttackContext newAttack = GetSelfDestruct(killedUnit, attackThatKilled))
            {
                yield return PerformAttack(newAttack, _selfDestructPostProcess);
            }
        }
        private AttackContext GetSelfDestruct(CharacterInstance killedUnit, AttackContext attackThatKilled)
        {
            // Spawning waits synchronously on the Addressables operation, so only the first self
            // destruct pays for the load; the handle is then given to the instance.
            if (SelfDestructWeaponInstance.IsNull())
            {
                AsyncOperationHandle<GameObject> loadOperation = _weaponPrefabRef.InstantiateAsync();
                loadOperation.WaitForCompletion();

                SelfDestructWeaponInstance = loadOperation.Result.GetComponent<WeaponInstance>();
                SelfDestructWeaponInstance.SetPrefabInstantiateOperation(loadOperation);
            }

            // Runs the check again only to recover the weapon sheet for this dead unit.
            CheckSelfDestruct(killedUnit, attackThatKilled.Attacker, out WeaponSheet weapon);

            // The shared instance is initialized per call, so its weapon matches this dead unit's
            // self-destruct entry.
            SelfDestructWeaponInstance.Init(weapon);
            _equipweapon.OverrideWeapon(killedUnit, SelfDestructWeaponInstance, true);

            // Built from the killing attack, but both start and aim are the dead unit's own node;
            // the base is then set to null.
            AttackContext newAttack = _attackFactory.CreateAttack(attackThatKilled, attackThatKilled.Graph, killedUnit, killedUnit.CurrentNode, killedUnit.CurrentNode);
            newAttack.SetBase(null);
            newAttack.SetIsDummy(false, false);

            return newAttack;
        }
        private IEnumerator PerformExplosiveDecoy(CharacterInstance killedUnit, AttackContext attackThatKilled)
        {
            using (AttackContext newAttack = GetExplosiveDecoy(killedUnit, attackThatKilled))
            {
                // The death animation starts in parallel and is awaited only after the attack; the
                // decoy is marked as unable to revive.
                var anim = CoroutineHelper.StartCoroutine(killedUnit.PlayDeath(killedUnit.CurrentDirection, string.Empty, ECanRevive.CannotRevive));

                _audioPlayer.SafePlay(_explosiveDecoySfx);

                // hideDead is false, so HideDead and Die are not called for the decoy here.
                yield return PerformAttack(newAttack, _selfDestructPostProcess, false);

                yield return anim;
            }
        }
        private AttackContext GetExplosiveDecoy(CharacterInstance killedUnit, AttackContext attackThatKilled)
        {
            AttackContext newAttack = _attackFactory.CreateAttack(attackThatKilled, attackThatKilled.Graph, killedUnit, killedUnit.CurrentNode, killedUnit.CurrentNode);
            newAttack.SetBase(null);
            newAttack.SetIsDummy(false, false);

            return newAttack;
        }
        /// <summary>
        /// Runs the attack, then the given post-process on it, then, by default, hides the dead
        /// unit and calls Die on it.
        /// </summary>
        private IEnumerator PerformAttack(AttackContext newAttack, AttackPostProcess postProcess, bool hideDead = true)
        {
            newAttack.SetIsDummy(false, false);

            yield return _attackManager.SafeAttack(newAttack);
            yield return postProcess.PostProcess(newAttack);

            // The attacker of the follow-up is the unit that was killed.
            CharacterInstance killedUnit = newAttack.Attacker;

            if (hideDead)
            {
                yield return killedUnit.HideDead();
                yield return killedUnit.Die();
            }
        }

        /// <summary>
        /// CannotAttack is the value every check starts from and the one that means no follow-up.
        /// </summary>
        private enum EResult { CannotAttack, RevengeHit, SelfDestruct, ExplosiveDecoy }

        /// <summary>
        /// Pairs an ability with the weapon used when its holder self destructs; the pairs are set
        /// in the inspector.
        /// </summary>
        [Serializable]
        private struct SSelfDestruct
        {
            public Ability ability;
            public WeaponSheet weapon;
        }
    }
}
