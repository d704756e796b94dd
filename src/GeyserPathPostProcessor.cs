/*
 * Turns geysers into dummy attacks. During a move it walks the path, and at the first active
 * geyser where the moving unit can be hit it builds an attack fired by a shared dummy character,
 * then runs that attack through the attack manager and the attack post-process. Geyser activation
 * outside movement uses the same dummy through TryComputeAttack, centred on the geyser's origin.
 * The dummy character and weapon are created once and kept in fields, and InitAttack must run
 * before each attack to re-arm them. _lastNode is written while the path is walked and read by
 * TryGetAttack for the elevation check.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "GeyserPathPostProcessor", menuName = "ValleLia/TacticMap/PathPostProcess/GeyserPathPostProcessor")]
    public class GeyserPathPostProcessor : PathPostProcessor
    {
        [SerializeField] private Weapons.EquipWeapon _equipWeapon;
        [SerializeField] private Characteristics.Characteristic _health;
        [SerializeField] private Flow.AbstractAiTable _aiTable;
        [SerializeField] private EnemySheet _mummySheet;
        [SerializeField] private WeaponSheet _weapon;
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private DummyCharacterInstance _dummyCharacter;
        [SerializeField] private AssetReferenceGameObject _dummyWeaponRef;
        /// <summary>
        /// Largest elevation delta between consecutive path nodes, as returned by
        /// ElevationDeltaFrom, at which a geyser still fires; with 5, a step whose delta is 6 is
        /// skipped.
        /// </summary>
        [SerializeField] private int _maxElevationDelta = 5; 

        [SerializeField] private StatusConfig _statusConfig;
        [SerializeField] private MummyAttackPostProcessor _mummy;

        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfx;

        // Local Variables ---
        
        private DummyCharacterInstance _characterInstance = null;
        /// <summary>
        /// The dummy attacker and its weapon are cached on this asset across calls and rebuilt only
        /// when IsNull reports them gone.
        /// </summary>
        private WeaponInstance _weaponInstance = null;
        /// <summary>
        /// Holds the node before the one being tested, so TryGetAttack can measure the step onto
        /// it.
        /// </summary>
        private Node _lastNode;
        
        // External Use -------------------------------

        public string StatusAnimationSuffix => _statusConfig.AnimationSuffix;

        public bool TryComputeAttack(PathContext path, out AttackContext attack, out Node firstDamageNode)
        {
            // Seeding with the owner's starting node makes the first path node's delta measure the
            // step off that node.
            _lastNode = path.Owner.CurrentNode;

            foreach (var node in path.path.Nodes)
            {
                // The first matching node ends the walk, so at most one geyser attack is produced
                // per move.
                if(path.Graph.TryFindPropModule(node, out Geyser geyser) && geyser.GeyserActive && TryGetAttack(path.Owner, path, node, out attack))
                {
                    firstDamageNode = node;
                    return true;
                }
                // Advanced only after a node fails, so _lastNode always trails the node being
                // checked by one step.
                _lastNode = node;
            }
            firstDamageNode = null;
            attack = null;
            return false;
        }

        public bool IsTransformedByAttack(CharacterInstance unit, AttackContext attack)
        {
            //Can't transform null unit
            if (attack == null || unit.IsNull() || unit.HasAnyAbility(_statusConfig.ImmuneStatusOnly))
            {
                return false;
            }

            // With MustDoDamage set, a hit that deals the unit no damage does not transform it.
            if (_statusConfig.MustDoDamage && !attack.ReceivesDamage(unit))
            {
                return false;
            }


            return true;
        }

        // External Use : Attack ------------

        public bool TryComputeAttack(TacticMapGraph graph, Geyser geyser, out AttackContext attack)
        {
            // The attack starts and ends on the geyser's own node and needs no unit standing
            // there.
            Node node = geyser.Origin;
            InitAttack();
            attack = _attackFactory.CreateAttack(graph, _characterInstance, node, node);
            using (attack.PoolCharacterTargets(true, out var characters))
            {
                attack.SetDirection(EDirection.Null);
                // No real character fires this attack, so it has no direction and is flagged as a
                // dummy.
                attack.SetIsDummy(true, false);
            }
            return true;
        }

        public IEnumerator OnGeyserActivationPostProcess(TacticMapGraph graph, Geyser geyser)
        {
            //Compute attack
            if (!TryComputeAttack(graph, geyser, out var attack))
            {
                yield break;
            }

            // The attack is disposed only after both the attack and its post-process have
            // finished.
            using (attack)
            {
                //Perform attack
                yield return _attackManager.Attack(attack);
                yield return _attackPostProcess.SafePostProcess(attack);
            }
        }

        // Fx -----------------------

        public void SFX(Geyser geyser)
        {
            if(geyser != null)
            {
                SFX(geyser.Origin);
            }
        }

        public void SFX(Node node)
        {
            // A null node makes the sound play at the world origin.
            _audioPlayer.SafePlay(_sfx, node?.ElevatedPosition ?? Vector3.zero);
        }

        // PathPostProcessor Methods -------------------------------

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            if(TryComputeAttack(path, out AttackContext attack, out Node firstDamageNode))
            {
                // firstDamageNode is dropped; the coroutine needs only the path and the prepared
                // attack.
                postProcess = PerformAttackOnUnit(path, attack);
                return true;
            }
            postProcess = null;
            return false;
        }

        // ----------------------------------------------------------
        // ---- Implementation --------------------------------------

        private bool TryGetAttack(CharacterInstance unit, PathContext path, Node node, out AttackContext attack)
        {
            // Computed before the checks below, so the caller's loop must already have set
            // _lastNode.
            var elevationDelta = _lastNode.ElevationDeltaFrom(node);
            
            // Dead units, units in vehicles, units that already have the status, fully immune
            // units and steps steeper than the allowed delta never trigger the geyser.
            if(unit == null || !unit.Alive || unit.IsInVehicle() || unit.HasStatus(_statusConfig.Status) || unit.HasAnyAbility(_statusConfig.ImmuneAll) || elevationDelta > _maxElevationDelta)
            {
                attack = null;
                return false;
            }
            
            InitAttack();

            // InitAttack can still leave the dummy null, and this check stops the attack from
            // being created in that case.
            if (_characterInstance.IsNull())
            {
                attack = null;
                return false;
            }

            var gunCharacterOriginalNode = unit.CurrentNode;
            // Origin and target are both the moving unit's current node, so the attack centres on
            // where the unit stands rather than on the geyser node.
            attack = _attackFactory.CreateAttack(path.Graph, _characterInstance, gunCharacterOriginalNode, gunCharacterOriginalNode);
            // The attack is kept only if it has at least one actual target; otherwise it is
            // disposed here.
            if (attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) > 0)
            {
                attack.SetDirection(EDirection.Null);
                attack.SetIsDummy(true, false);
                return true;
            }
            attack.Dispose();
            return false;
        }

        private IEnumerator PerformAttackOnUnit(PathContext path, AttackContext attack)
        {
            // The owner is registered on the graph with the status before the attack runs.
            path.Graph.TrySetLatestPathMummy(path.Owner, _statusConfig.Status);
            yield return _attackManager.SafeAttack(attack);
            yield return _attackPostProcess.SafePostProcess(attack);
        }

        // -----------------------------------------------------------------------
        // ---- Attacks : Dummies ------------------------------------------------

        private void InitAttack()
        {          
            if(_characterInstance.IsNull())
            {
                // The dummy is passed as its own prefab, which creates one scene copy that later
                // calls reuse.
                _characterInstance = _dummyCharacter.InstantiateAsPrefab(_dummyCharacter);
            }

            if (_weaponInstance.IsNull())
            {
                var op = _dummyWeaponRef.InstantiateAsync();
                // Blocks until the addressable weapon has loaded, so the method can hand back a
                // ready attacker synchronously.
                op.WaitForCompletion();
                _weaponInstance = op.Result.GetComponent<WeaponInstance>();
                _weaponInstance.SetPrefabInstantiateOperation(op);
            }

            // These lines run on every call, so each attack starts with the configured weapon
            // sheet, fresh HP and the weapon equipped, whatever earlier attacks did.
            _weaponInstance.Init(_weapon);
            _characterInstance.SetHP();
            _characterInstance.SetWeapon(_weaponInstance);
        }

        // -------------------------------------------------------------------
        // ---- Ability : Mummy ----------------------------------------------

        [System.Serializable]
        public class StatusConfig
        {
            /// <summary>
            /// Configures the status the geyser applies. ImmuneAll stops a unit from triggering the
            /// geyser at all, while ImmuneStatusOnly still lets the attack happen but blocks the
            /// transformation in IsTransformedByAttack.
            /// </summary>
            [SerializeField] public string AnimationSuffix = "Mummy";
            [SerializeField] public int DurationInTurn = 1;
            [SerializeField] public int AdditionalDurationInTurn = 1;
            [SerializeField] public bool MustDoDamage = true;
            [SerializeField] public List<Ability> ImmuneAll;
            [SerializeField] public List<Ability> ImmuneStatusOnly;
            [SerializeField] public Status Status;
            [SerializeField] public string FeedbackText;
        }
    }
}
