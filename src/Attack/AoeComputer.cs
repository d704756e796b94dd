/*
 * Computes an attack's area-of-effect nodes and the targets on them, and does nothing when the
 * attack has the physical-ammo ability. Compute fills AoeContext.Nodes from the pivot, using an
 * override list, a room, a weapon override, the laser range, a cannon line or an AoE patron. It
 * then filters those nodes by altitude and prop rules. For each node, ComputeAndCacheCandidates
 * writes candidates into instance fields, and TrySetTargetFromCache reads them into
 * TargetsContext, so the two calls must run in that order for the same node. ComputeCache sets
 * static prevent-target flags for a unit, and disposing the scope it returns clears them along
 * with the patron graph cache.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "AoeComputer", menuName = "ValleLia/TacticMap/Attack/AoeComputer")]
    public class AoeComputer : AttackComputer
    {
        /// <summary>
        /// Used to tell player units from others, both for the harm-prevention filters and for the
        /// after-image rule.
        /// </summary>
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Ability _ignoreExtendedGraph;
        [SerializeField] private Ability _laserAmmo;
        [SerializeField] private Ability _aeshiNeroCannon;
        
        [Header("Elevation")]
        [SerializeField] private List<Ability> _ignoreAltitudeDifference;
        [SerializeField] private AttackRangeOverVoid _rangeOverVoid;
        [SerializeField] private Ability _ignorePivotAndAltitudeDifference;
        
        [Header("Friendly Fire")]
        [SerializeField] private List<Ability> _preventFriendlyFire;
        [SerializeField] private List<Ability> _preventSelfHarm;
        [SerializeField] private List<Ability> _preventPlayerHarm;
        [SerializeField] private List<Ability> _preventNonPlayerHarm;
        
        [Header("Direction")]
        [SerializeField] private Ability _forceNorth;
        [SerializeField] private Ability _forceWest;
        [SerializeField] private Ability _forceAttackerDirection;
        
        [SerializeField] private AoEPatronReference _overrideAoE;
        [SerializeField] private NodeListValue _overrideAoeNodes;
        [SerializeField] private NodeListValue _forbiddenAoeNodes;
        
        [Header("Big Shiee")]
        [SerializeField] private Ability _roomAoe;
        
        [Header("Prevent Delayed Hit Overlap")]
        [SerializeField] private Ability _preventDelayedHitOverlap;
        [SerializeField] private DelayedHitsListValue _delayedHits;
        
        [Header("Spotlight")]
        [SerializeField] private SpotlightComputer _spotlight;
        
        [Header("Solid light")]
        [SerializeField] private Status _solidLight;
        [SerializeField] private CharacterSheet _afterImage;
        
        [Header("Physical Ammo")]
        [SerializeField] private Ability _physicalAmmo;
        /// <summary>
        /// Lazily built empty extension context, passed to the patron instead of the graph's
        /// extensions when the attack has _ignoreExtendedGraph.
        /// </summary>
        private ExtendGraphContext EmptyExtended => _emptyExtended ??= new ExtendGraphContext();
        
        /// <summary>
        /// Candidate flags for the node last passed to ComputeAndCacheCandidates. Each call
        /// overwrites them, and HasTarget and TrySetTargetFromCache read them.
        /// </summary>
        private bool _hasCharacter;
        private bool _hasDestructible;
        private bool _hasVehicle;
        private bool _hasBossModule;
        private bool _hasMiner;

        private CharacterInstance _character;
        /// <summary>
        /// When the spotlight redirect swaps _character to the invoker, this holds the character
        /// that was originally found on the node.
        /// </summary>
        private CharacterInstance _spotlightProxy;
        private Destructible _destructible;
        private Node _destructibleNode;
        private VehicleInstance _vehicle;
        private BossModuleInstance _bossModule;
        private Node _bossModuleNode;
        private MinerInstance _miner;
        private ExtendGraphContext _emptyExtended;

        /// <summary>
        /// With physical ammo, AoeContext is left exactly as it was. Otherwise SetHash runs after
        /// SetUp, even when SetUp returned early because the pivot was out of range.
        /// </summary>
        protected override void Compute(AttackContext attack)
        {
            if (attack.HasAbility(_physicalAmmo)) 
                return;
            
            SetUp(attack);
            attack.AoeContext.SetHash();
        }

        /// <summary>
        /// <inheritdoc cref="AoeComputer.FillNodes(AttackContext,List{Node})"/>
        /// <inheritdoc cref="AoeComputer.SetupTargets"/>
        /// </summary>
        public PoolableList<Node> PoolNodes(AttackContext attack, out List<Node> nodes)
        {
            // The caller owns the returned pooled list and disposes it. The out list is the one
            // inside it. This path removes forbidden nodes but skips the override node list and
            // SetDestructibleNodes.
            PoolableList<Node> aoeNodes = PoolableList<Node>.Pool(out nodes);
            FillNodes(attack, nodes);
            
            var targetContext = GetPreventTargetContext(attack);
            if (!targetContext.ignoreAltitude)
            {
                // Walks backwards so that RemoveAt does not shift entries that have not yet been
                // checked.
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    if (!attack.Origin.HasSameAltitude(nodes[i]))
                        nodes.RemoveAt(i);
                }
            }

            return aoeNodes;
        }
        
        /// <summary>
        /// Reflects only the candidates from the most recent ComputeAndCacheCandidates or
        /// HasValidTarget call.
        /// </summary>
        public bool HasTarget => _hasCharacter || _hasDestructible || _hasVehicle || _hasBossModule || _hasMiner;

        public void SetupTargets(AttackContext attack, List<Node> nodes)
        {
            // Candidates are recomputed per node and committed as a single hit, so a node holding
            // both a character and a destructible adds both.
            foreach (Node n in nodes)
            {
                ComputeAndCacheCandidates(attack, n);
                TrySetTargetFromCache(attack, false);
            }
        }

        public void ComputeAndCacheCandidates(AttackContext attack, Node node)
        {
            // A node already covered by a pending delayed hit from this attacker is skipped and
            // leaves no cached candidates.
            if (attack.HasAbility(_preventDelayedHitOverlap) && _delayedHits.HasHitsContainingNodeFrom(node, attack.Attacker))
            {
                // Only the flags decide what gets committed, so _destructible, _vehicle and _miner
                // may keep stale references here without being added.
                _hasCharacter = _hasDestructible = _hasVehicle = _hasBossModule = _hasMiner = false;
                _character = _spotlightProxy = null;
                _bossModule = null;
                return;
            }
            var targetContext = GetPreventTargetContext(attack);
            
            // TargetUnit can return the spotlight invoker's node, and the destructible, vehicle,
            // miner and boss lookups below then use that node instead of the one passed in.
            node = TargetUnit(attack, node, targetContext);
            TargetDestructible(attack, node, targetContext);
            CheckUnitAndDestr(attack, node, targetContext);
            
            _hasVehicle = attack.Graph.TryFindVehicleOnNode(node, out _vehicle) 
                          && !attack.KilledByPreviousAttacks(_vehicle);
            _hasMiner = attack.Graph.TryFindMiner(node, out _miner)
                        && !attack.KilledByPreviousAttacks(_miner);
            
            TargetBoss(attack, node, targetContext);

            // Runs last because it needs both the vehicle flag and the final character flag.
            TargetVehicleOrUnit();
        }
        
        /// <summary>
        /// Returns false when a synchronization attack meets a desynchronized character or boss
        /// owner, and false after enqueueing a multi-hit target. It returns true after the
        /// single-hit path, even if that path added nothing.
        /// </summary>
        public bool TrySetTargetFromCache(AttackContext attack, bool hasMultiHit)
        {
            // A synchronization attack skips desynchronized targets
            if (attack.AttackType == EAttackType.Synchronization
                && ((_character.IsNotNull() && _character.IsDesynchronized())
                    || (_bossModule.IsNotNull() && _bossModule.Owner.IsNotNull() && _bossModule.Owner.IsDesynchronized())))
            {
                return false;
            }
            
            if (hasMultiHit)
            {
                TrySetMultiHitTargetFromCache(attack);
                return false;
            }

            TrySetSingleHitTargetFromCache(attack);
            return true;
        }

        /// <summary>
        /// This overwrites the cached candidates, so a later TrySetTargetFromCache commits the
        /// targets found for this node.
        /// </summary>
        public bool HasValidTarget(AttackContext attack, Node node)
        {
            ComputeAndCacheCandidates(attack, node);
            return HasTarget;
        }

        /// <summary>
        /// These are static, so they are shared by every AoeComputer asset. They are set by
        /// ComputeCache and reset by SCacheScope.Dispose.
        /// </summary>
        private static bool ComputedTargetCache { get; set; }
        private static SPreventTargetContext PreventTargetCache { get; set; }

        /// <summary>
        /// Meant to be used in a using block. The flags come from the unit's abilities rather than
        /// the attack's. With a null unit or graph nothing is set, yet disposing the returned scope
        /// still clears the statics and the graph cache.
        /// </summary>
        public IDisposable ComputeCache(CharacterInstance unit, TacticMapGraph graph)
        {
            if (unit == null || graph == null)
                return default(SCacheScope);

            ComputedTargetCache = true;
            PreventTargetCache = new SPreventTargetContext()
            {
                ignoreAltitude = unit.HasAnyAbility(_ignoreAltitudeDifference),
                ignorePivotAltitude = unit.HasAbility(_ignorePivotAndAltitudeDifference),
                allowFriendlyFire = !unit.HasAnyAbility(_preventFriendlyFire),
                preventSelfHarm = unit.HasAnyAbility(_preventSelfHarm),
                preventPlayerHarm = unit.HasAnyAbility(_preventPlayerHarm),
                preventNonPlayerHarm = unit.HasAnyAbility(_preventNonPlayerHarm),
            };
            
            // Aligns the shared patron graph cache with the graph's current node hash, so cached
            // patron results match this graph.
            AoEPatron.GraphCache.Synchronize(graph.NodesHash);
            return default(SCacheScope);
        }
        
        private SPreventTargetContext GetPreventTargetContext(AttackContext attack)
        {
            // The unit-based cache is used only while UnitAbilityCache is not blocked. Otherwise
            // the flags are read from the attack's own abilities on every call.
            if (ComputedTargetCache && !UnitAbilityCache.Blocked)
                return PreventTargetCache;
            
            return new SPreventTargetContext()
            {
                ignoreAltitude = attack.HasAnyAbility(_ignoreAltitudeDifference),
                ignorePivotAltitude = attack.HasAbility(_ignorePivotAndAltitudeDifference),
                allowFriendlyFire = !attack.HasAnyAbility(_preventFriendlyFire),
                preventSelfHarm = attack.HasAnyAbility(_preventSelfHarm),
                preventPlayerHarm = attack.HasAnyAbility(_preventPlayerHarm),
                preventNonPlayerHarm = attack.HasAnyAbility(_preventNonPlayerHarm),
            };
        }

        /// <summary>
        /// Override nodes apply only to base attacks, and they bypass the range check, FillNodes
        /// and SetDestructibleNodes. A pivot outside the range leaves the node list untouched and
        /// sets no targets.
        /// </summary>
        private void SetUp(AttackContext attack)
        {
            Node pivot = attack.Pivot;
            List<Node> nodes = attack.AoeContext.Nodes;
            if (_overrideAoeNodes.IsNotNull() && !_overrideAoeNodes.GetValue.IsNullOrEmpty() && attack.IsBase())
            {
                nodes.Synchronize(_overrideAoeNodes.GetValue);
                SetupTargets(attack, nodes);
                return;
            }

            if (!attack.RangeContext.Contains(pivot))
                return;

            FillNodes(attack, nodes);
            SetDestructibleNodes(attack, nodes);
            SetupTargets(attack, nodes);
        }

        /// <summary>
        /// If any of these references is null, the method returns and the list is left unchanged.
        /// Forbidden nodes are removed after the main shape has been filled.
        /// </summary>
        private void FillNodes(AttackContext attack, List<Node> nodes)
        {
            if (nodes == null || attack == null || attack.Graph == null || attack.Graph.NavigationGraph == null)
                return;

            EDirection direction = GetDirection(attack);
            DijkstraGraph graph = attack.Graph.NavigationGraph;
            Node pivot = attack.Pivot;
            FillMainAoeNodes(attack, direction, graph, pivot, nodes);

            if (_forbiddenAoeNodes.IsNotNull() && !_forbiddenAoeNodes.GetValue.IsNullOrEmpty())
                nodes.RemoveRange(_forbiddenAoeNodes.GetValue);
        }

        /// <summary>
        /// The forcing abilities take precedence in this order: North, then West, then the
        /// attacker's current direction. Without any of them, the attack's own direction is used.
        /// </summary>
        private EDirection GetDirection(AttackContext attack)
        {
            EDirection direction = attack.Direction;
            if (attack.HasAbility(_forceNorth))
                direction = EDirection.North;
            else if (attack.HasAbility(_forceWest))
                direction = EDirection.West;
            else if (attack.HasAbility(_forceAttackerDirection))
                direction = attack.Attacker.CurrentDirection;
            return direction;
        }

        /// <summary>
        /// Picks the shape by precedence: room, then the weapon override for centered ranged
        /// attacks, then the laser range, the cannon line, the override patron, the patron without
        /// graph extensions, and finally the patron with the graph's extensions.
        /// </summary>
        private void FillMainAoeNodes(AttackContext attack, EDirection direction, DijkstraGraph graph, Node pivot, List<Node> nodes)
        {
            if (attack.HasAbility(_roomAoe))
            {
                attack.Graph.GetNodeRoom(attack.Pivot)
                    .FillNodes(nodes);
                return;
            }
            
            // shotgun exception
            if (direction == EDirection.Center && attack.Range != default)
            {
                // For a Center direction with a non-default Range, the weapon's override AoE is
                // used in place of every later shape. A null weapon adds nothing.
                attack.Weapon?.TryFillOverrideAoE(nodes);
                return;
            }

            // Laser ammo exception
            if (attack.HasAbility(_laserAmmo))
                attack.RangeContext.FillNodes(nodes, attack.Direction);
            else if (attack.HasAbility(_aeshiNeroCannon))
                FillAeshiNeroCannonAoe(attack, nodes);
            else if (_overrideAoE.Object != null)
                _overrideAoE.Object.FillNodes(graph, pivot, direction, nodes);
            else if (attack.HasAbility(_ignoreExtendedGraph))
                attack.AoePatron.FillNodes(graph, EmptyExtended, pivot, direction, nodes);
            else
                attack.AoePatron.FillNodes(graph, attack.Graph.ExtendGraph, pivot, direction, nodes);
        }

        /// <summary>
        /// Nodes stop getting added after the first turret if there are multiple turrets in the range.
        /// </summary>
        private void FillAeshiNeroCannonAoe(AttackContext attack, List<Node> nodes)
        {
            // Example: range nodes a, b(boss), c(boss), d, e(boss) add a, b and c, then stop at d,
            // because after the first cannon only a run of consecutive boss nodes is kept.
            using (attack.RangeContext.PoolNodes(attack.Direction, out var rangeNodes))
            {
                bool foundCannon = false;
                foreach (Node n in rangeNodes)
                {
                    bool hasBoss = attack.Graph.TryFindBossModuleOnNode(n, out _);
                    if (foundCannon && !hasBoss)
                        return;

                    nodes.Add(n);
                    if (!foundCannon && hasBoss)
                        foundCannon = true;
                }
            }
        }

        /// <summary>
        /// Iterates backwards so that replacing or removing index i is safe. Nodes at a different
        /// altitude from the pivot are lifted or dropped, unless pivot altitude is ignored. A
        /// non-hole node that has an Obstacle but no Destructible is removed.
        /// </summary>
        private void SetDestructibleNodes(AttackContext attack, List<Node> nodes)
        {
            Node pivot = attack.Pivot;
            int pivotHeight = pivot.GetAltitude();
            int pivotElevation = pivot.Elevation();
            var targetContext = GetPreventTargetContext(attack);
            bool checkIncludeNodes = _rangeOverVoid.CheckIncludeNodes(attack);
            
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                Node n = nodes[i];
                
                // Non-pivot destructibles are put back to ground elevation before their altitudes
                // are compared with the pivot.
                if (attack.Graph.TryFindPropModule(n, out Destructible destructibleModule) && n != pivot)
                    destructibleModule.SetGroundElevation();
                
                if (n.GetAltitude() != pivotHeight && !targetContext.ignorePivotAltitude)
                {
                    if (checkIncludeNodes && TryGetOrCreate(attack, n, pivotElevation, out Node node))
                        nodes[i] = node;
                    else
                        nodes.RemoveAt(i);
                    continue;
                }

                if (attack.Graph.HasLevelDesignHole(n) || !attack.Graph.TryFindPropModule(n, out Obstacle _)
                                                       || attack.Graph.TryFindPropModule(n, out destructibleModule))
                    continue;
                
                if (!attack.Graph.TryFindPropModule(n, out destructibleModule) 
                    || attack.Graph.TryFindPropModule(n, out SnakeBasket basket) && basket.SnakeIsOut)
                    nodes.RemoveAt(i);
            }
        }

        /// <summary>
        /// Only nodes at or below the pivot elevation are lifted. Example: a node at elevation 1
        /// with pivot elevation 3 maps to its coordinates with z = 3, while a node at elevation 4
        /// fails and is removed by the caller.
        /// </summary>
        private bool TryGetOrCreate(AttackContext attack, Node n, int elevation, out Node node)
        {
            if (n == null || n.Elevation() > elevation)
            {
                node = null;
                return false;
            }
            
            return attack.TryGetOrCreate(n.Coordinates.SetZ(elevation), out node);
        }

        /// <summary>
        /// A character counts only if it is on the node, was not killed by earlier attacks, is
        /// alive and passes the after-image rule. The team and friendly-fire filters then run on
        /// the character after any spotlight redirect.
        /// </summary>
        private Node TargetUnit(AttackContext attack, Node node, SPreventTargetContext targetContext)
        {
            _hasCharacter = attack.Graph.TryFindCharacterOnNode(node, out _character) 
                            && !attack.KilledByPreviousAttacks(_character)
                            && _character.Alive 
                            && IsValidAfterImage(_character, attack);
            
            _spotlightProxy = null;
            // If the found character has a spotlight invoker that is alive and was not killed
            // earlier, the invoker becomes the target and its node replaces the original node.
            if (_spotlight.IsNotNull() && _spotlight.TryGetSpotlightInvoker(_character, out CharacterInstance invoker)
                                      && attack.KilledByPreviousAttacks(invoker) == false && invoker.Alive)
            {
                _spotlightProxy = _character;
                _character = invoker;
                node = invoker.CurrentNode;
            }

            TestUnitTeam(targetContext);
            TestUnitFriendlyFire(attack, targetContext);
            return node;
        }

        /// <summary>
        /// Any character that is not an after-image is valid. An after-image is valid only when the
        /// attacker is outside the player party and the after-image has the solid-light status.
        /// </summary>
        private bool IsValidAfterImage(CharacterInstance character, AttackContext attack)
        {
            if (character.Sheet != _afterImage) 
                return true;

            if (_playerParty.IsInParty(attack.Attacker) || !character.HasStatus(_solidLight))
                return false;
                
            return true;
        }

        /// <summary>
        /// Drops the character if it is in the player party and player harm is prevented, or if it
        /// is outside the player party and non-player harm is prevented.
        /// </summary>
        private void TestUnitTeam(SPreventTargetContext targetContext)
        {
            if (_hasCharacter && targetContext.preventPlayerHarm && _playerParty.IsInParty(_character))
            {
                _hasCharacter = false;
                _character = null;
            }

            if (_hasCharacter && targetContext.preventNonPlayerHarm && !_playerParty.IsInParty(_character))
            {
                _hasCharacter = false;
                _character = null;
            }
        }

        /// <summary>
        /// Drops same-team targets when friendly fire is disallowed, and drops the attacker or its
        /// owner when self-harm is prevented.
        /// </summary>
        private void TestUnitFriendlyFire(AttackContext attack, SPreventTargetContext targetContext)
        {
            if (_hasCharacter && !targetContext.allowFriendlyFire && attack.SameTeam(_character))
            {
                _hasCharacter = false;
                _character = null;
            }

            if (_hasCharacter && targetContext.preventSelfHarm && attack.IsAttackerOrOwner(_character))
            {
                _hasCharacter = false;
                _character = null;
            }
        }

        /// <summary>
        /// The team, friendly-fire and self-harm filters apply only to a destructible that has a
        /// CharacterInstance. A destructible without one passes them all.
        /// </summary>
        private void TargetDestructible(AttackContext attack, Node node, SPreventTargetContext targetContext)
        {
            _destructibleNode = null;
            _hasDestructible = attack.Graph.TryFindPropModule(node, out _destructible)
                               && !attack.KilledByPreviousAttacks(_destructible);
            
            CharacterInstance character = _destructible?.CharacterInstance;

            if (_hasDestructible && targetContext.preventPlayerHarm && character.IsNotNull() && _playerParty.IsInParty(character))
            {
                _hasDestructible = false;
                _destructible = null;
            }

            if (_hasDestructible && targetContext.preventNonPlayerHarm && character.IsNotNull() && !_playerParty.IsInParty(character))
            {
                _hasDestructible = false;
                _destructible = null;
            }
            
            if (_hasDestructible && !targetContext.allowFriendlyFire & character.IsNotNull() && attack.SameTeam(character))
            {
                _hasDestructible = false;
                _destructible = null;
            }

            if (_hasDestructible && targetContext.preventSelfHarm & character.IsNotNull() && attack.IsAttackerOrOwner(character))
            {
                _hasDestructible = false;
                _destructible = null;
            }
            
            // A basket whose snake is out clears the flag but keeps the reference, so
            // _destructibleNode stays null.
            if (_hasDestructible && _destructible.TryGetModule(out SnakeBasket basket) && basket.SnakeIsOut)
                _hasDestructible = false;

            if (_hasDestructible)
                _destructibleNode = node;
        }

        /// <summary>
        /// Without ignoreAltitude, a destructible at the origin's altitude with no character on it
        /// is kept at its current elevation. Otherwise it is kept only for explosions, or when the
        /// origin is lower, for example origin elevation 1 against node elevation 2. With
        /// ignoreAltitude, the elevation is reset and the destructible is kept for explosions or
        /// when it shares the pivot's altitude.
        /// </summary>
        private void CheckUnitAndDestr(AttackContext attack, Node node, SPreventTargetContext targetContext)
        {
            bool ignoreUnitAltitude = targetContext.ignoreAltitude;
            if (_hasDestructible)
            {
                bool resetElevation = true;
                if (!ignoreUnitAltitude)
                {
                    if (attack.Origin.HasSameAltitude(node) && _hasCharacter == false)
                        resetElevation = false;
                    else
                        _hasDestructible = attack.IsExplosion() || attack.Origin.Elevation() < node.Elevation();
                }
                else
                {
                    _destructible.ResetPropElevation();
                    _hasDestructible = attack.IsExplosion() || _destructible.Origin.HasSameAltitude(attack.Pivot) && true;
                }

                if (resetElevation)
                    _destructible.ResetPropElevation();
            }

            // A character must match the origin's altitude. When altitude is ignored but pivot
            // altitude is not, it must match the pivot's altitude instead, provided the origin and
            // pivot differ.
            if (_hasCharacter)
            {
                if (!ignoreUnitAltitude)
                {
                    _hasCharacter = _character.CurrentNode.HasSameAltitude(attack.Origin);
                }
                else if (attack.Origin != attack.Pivot && !targetContext.ignorePivotAltitude)
                {
                    _hasCharacter = _character.CurrentNode.HasSameAltitude(attack.Pivot);
                }
            }
            
            // If the destructible isn't at the attack origin's altitude, it goes back to its ground elevation
            if (!ignoreUnitAltitude && _hasDestructible && !attack.Origin.HasSameAltitude(_destructible.Origin))
                _destructible.SetGroundElevation();
        }

        /// <summary>
        /// Bosses are filtered only by the self-harm rule, not by the team or friendly-fire rules.
        /// </summary>
        private void TargetBoss(AttackContext attack, Node node, SPreventTargetContext targetContext)
        {
            _bossModuleNode = null;
            _hasBossModule = attack.Graph.TryFindBossModuleOnNode(node, out _bossModule) && !attack.KilledByPreviousAttacks(_bossModule);

            if (targetContext.preventSelfHarm && _hasBossModule && attack.IsAttackerOrOwner(_bossModule))
            {
                _hasBossModule = false;
                _bossModule = null;
            }

            if (_hasBossModule)
                _bossModuleNode = node;
        }

        /// <summary>
        /// When a vehicle and a character share a node, an occupied vehicle wins. Otherwise the
        /// character wins and the vehicle is dropped.
        /// </summary>
        private void TargetVehicleOrUnit()
        {
            if (_hasVehicle && _hasCharacter)
            {
                if (_vehicle.Occupied)
                {
                    _character = null;
                    _hasCharacter = false;
                }
                else
                {
                    _vehicle = null;
                    _hasVehicle = false;
                }
            }
        }

        /// <summary>
        /// Enqueues exactly one target, by priority: character, destructible, vehicle, boss module,
        /// miner.
        /// </summary>
        private void TrySetMultiHitTargetFromCache(AttackContext attack)
        {
            if (_hasCharacter)
                attack.TargetsContext.Enqueue(_character, _spotlightProxy);
            else if (_hasDestructible)
                attack.TargetsContext.Enqueue(_destructible, _destructibleNode);
            else if (_hasVehicle)
                attack.TargetsContext.Enqueue(_vehicle);
            else if (_hasBossModule)
                attack.TargetsContext.Enqueue(_bossModule, _bossModuleNode);
            else if (_hasMiner)
                attack.TargetsContext.Enqueue(_miner);
        }

        /// <summary>
        /// Follows the same priority, except that a destructible sharing the node with a character
        /// is added together with it.
        /// </summary>
        private void TrySetSingleHitTargetFromCache(AttackContext attack)
        {
            if (_hasCharacter)
            {
                attack.TargetsContext.Add(_character, _spotlightProxy);
                
                if (_hasDestructible) 
                    attack.TargetsContext.Add(_destructible, _destructibleNode);
            }
            else if (_hasDestructible)
                attack.TargetsContext.Add(_destructible, _destructibleNode);
            else if (_hasVehicle)
                attack.TargetsContext.Add(_vehicle);
            else if (_hasBossModule)
                attack.TargetsContext.Add(_bossModule, _bossModuleNode);
            else if (_hasMiner)
                attack.TargetsContext.Add(_miner);
        }

        /// <summary>
        /// Dispose resets both statics and clears the patron graph cache. This includes the default
        /// scope returned by the null early exit in ComputeCache.
        /// </summary>
        private struct SCacheScope : IDisposable
        {
            public void Dispose()
            {
                ComputedTargetCache = false;
                PreventTargetCache = default(SPreventTargetContext);
                AoEPatron.GraphCache.Clear();
            }
        }

        /// <summary>
        /// All flags default to false, and that default is what Dispose stores. It is read only
        /// while ComputedTargetCache is true.
        /// </summary>
        private struct SPreventTargetContext
        {
            public bool ignoreAltitude;
            public bool ignorePivotAltitude;
            public bool allowFriendlyFire;
            public bool preventSelfHarm;
            public bool preventPlayerHarm;
            public bool preventNonPlayerHarm;
        }
    }
}
