/*
 * Handles the player's attack targeting. On activation it ensures the selected character has a
 * valid weapon and publishes that weapon, or requests the next state when no character is
 * selected. For each hovered node it builds an attack context through the graph and keeps it in a
 * per-node cache until deactivation. It publishes the attack to _attack and draws it. Before each
 * update, the prepare computers rebuild the graph's path modifiers from a temporary context. A
 * click is accepted by looser rules for listed weapon systems and abilities, and confirming it
 * requests the next state.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [AddComponentMenu("ValleLia/TacticMap/Controllers/AttackController")]
    class AttackController : BaseTacticMapController
    {
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackContextReference _attack;
        [SerializeField] private AoeComputer _aoeComputer;
        [SerializeField] private List<AttackComputer> _prepareGraph;
        [SerializeField] private EquipWeapon _equipWeapon;
        [SerializeField] private WeaponInstanceReference _selectedWeapon;
        [SerializeField] private SpecialActionProxyReference _selectedAction;
        [SerializeField] private List<WeaponSystem> _systemValidAttackNoTargets;
        [SerializeField] private List<Ability> _abilitiesValidAttackNoTargets;

        public AoeComputer AoeComputer => _aoeComputer;

        private AttackContext _currentAttack;

        /// <summary>
        /// Attack contexts keyed by target node, so hovering a node again reuses its context. The
        /// dictionary is created lazily with room for 100 entries and emptied on Deactivate.
        /// </summary>
        private Dictionary<Node, AttackContext> _cache;

        private Dictionary<Node, AttackContext> Cache => _cache ??= new Dictionary<Node, AttackContext>(100);

        protected override void Activate()
        {
            base.Activate();
            if(SelectedCharacterInstance == null)
            {
                TryRequestNextState(); //EXIT
            }
            else
            {
                _equipWeapon.EnsureValidWeaponEquipped(SelectedCharacterInstance);
                _selectedWeapon.SetObject(SelectedCharacterInstance.EquippedWeapon);
            }
            UpdateController(null);
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            SetExtendGraph(null);
            _currentAttack = null;
            // The attack still published in _attack is taken out of the cache first, so
            // FreeValuesAndClear does not return it to the pool while it is still referenced.
            Cache.SafeRemove(_attack.SafeGetObject()?.Pivot);
            Cache.FreeValuesAndClear();
        }

        protected override void CleanUp()
        {
            // Removes the path modifiers that BeforeUpdate applied to the shared graph.
            _tilemapGraph.Graph.ClearPathModifiers();
        }

        protected override void BeforeUpdate()
        {

            // Modifiers are cleared before the computers apply theirs, so they never build up
            // across updates. The temporary context goes back to the pool when the using block
            // ends.
            using (AttackContext context = StaticPooler<AttackContext>.Get())
            {
                context.TryReset(_tilemapGraph.Graph, SelectedCharacterInstance, SelectedCharacterInstance.CurrentNode, _latestTarget);

                _tilemapGraph.Graph.ClearPathModifiers();
                foreach (AttackComputer computer in _prepareGraph)
                {
                    computer.Apply(context);
                }
            }
            
            SetExtendGraph(_currentAttack?.ExtendGraph);
        }

        public override void UpdateController(Node target)
        {
            if (target == null)
            {
                return;
            }

            CharacterInstance character = SelectedCharacterInstance;
			
            // The ability and AoE caches for the character exist only while the attack is created
            // and drawn.
            using (UnitAbilityCache.ComputeCacheScope(character))
            using (_aoeComputer.ComputeCache(character, TacticMap))
			{
				// A cache hit assigns _currentAttack directly. On a miss a new attack is created
				// from the character toward the target and stored for later hovers.
				if (Cache.TryGetValue(target, out _currentAttack) == false)
				{
					_currentAttack = _tilemapGraph.Graph.CreateAttack(character, target, _attackFactory);
					Cache[target] = _currentAttack;
				}

				_attack.SafeSetValue(_currentAttack);

				SetExtendGraph(_currentAttack?.ExtendGraph);
				_view.Draw(target, _currentAttack, true);
			}
        }

        protected override void FillNodesOfInterest(List<Node> nodes)
        {
            // Adds the current attack's AoE nodes, skipping nulls and nodes already in the list.
            if (_currentAttack != null)
            {
                nodes.AddRangeNotNullNoDuplicate(_currentAttack.AoeContext.Nodes);
            }
        }

        protected override bool CanClick(Node target)
        {
            // Weapons of the listed systems and characters with a listed ability may confirm a
            // valid selection with no targets. Every other attack must pass CanValidate.
            if (SelectedCharacterInstance.EquippedWeapon.Sheet.MatchWeaponSystem(_systemValidAttackNoTargets) ||
                SelectedCharacterInstance.HasAnyAbility(_abilitiesValidAttackNoTargets))
            {
                return _currentAttack.ValidSelection();
            }

            return _currentAttack.CanValidate();
        }

        protected override void PerformAction(Node target)
        {
            TryRequestNextState();
        }

        protected override void RightClick()
        {
            // Besides the base handling, clears the selected weapon and special action and
            // notifies listeners of the selected character.
            base.RightClick();
            _selectedWeapon.SetObject(null);
            _selectedAction.SetObject(null);
            _selectedCharacterInstance.CallUpdateCallback();
        }

        public void RC() => RightClick();
    }
}
