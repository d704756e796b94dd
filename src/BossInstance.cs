/*
 * Runs a boss on the tactic map. It holds the boss's health, abilities and stat modifiers, leaves
 * drawing and animation to a view, and works out which grid nodes the boss covers. The covered
 * nodes are kept in a cached set, built on demand by laying the sheet's area pattern around the
 * current node and stacking it over a span of elevations. Moving or placing the boss clears that
 * cache so the next query rebuilds it. Init must run first, because GetValue, GetPatron and
 * InitModules all read Sheet. Modules are created from the sheet, their weapons go to a dummy
 * character that Equip arms, and health changes fire the registered update callbacks.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class BossInstance : MonoBehaviour, ILockableUpdateable, IUpdateable, IUpdateable<Action>, IEntity
    {
        #region Fields
        [SerializeField]
        protected BossInstanceView _view = null;
        [SerializeField]
        private BossModuleInstance _modulePrefab = null;
        [SerializeField]
        private bool _ignoreOrientation = true;
        [SerializeField]
        private CharacterAttack _attackModule = null;
        [SerializeField]
        private Modifiers _modifiers = null;

        [SerializeField]
        protected Characteristic _health = null;

        [SerializeField]
        private DummyCharacterInstance _dummyCharacter = null;

        [SerializeField]
        protected AudioPlayer _audioPlayer = null;
        [SerializeField]
        protected AudioEvent _sfxDeath = null;

        /// <summary>
        /// Filled by InitModules; the module at index 0 is treated as the main module.
        /// </summary>
        private List<BossModuleInstance> _modules;
        protected int _maxHealthPoints;
        private List<CharacterAnimPlayer> _unbrokenAnimPlayers;
        /// <summary>
        /// Cache of every node the boss covers, across all its elevations; it is empty until
        /// FillNodes rebuilds it after a clear.
        /// </summary>
        private HashSet<Node> _occupiedNodes;
        private Action _onUpdatedCallback;
        private Abilities.Abilities _abilities;

        protected List<BossModuleInstance> Modules => _modules ??= new List<BossModuleInstance>(10); // Arbitrary max number of modules
        /// <summary>
        /// Collected once from the children; InitModules removes each player it hands to a module,
        /// so the next module looking for the same name gets a different player or null.
        /// </summary>
        private List<CharacterAnimPlayer> UnbrokenAnimPlayers => _unbrokenAnimPlayers ??= GetComponentsInChildren<CharacterAnimPlayer>().ToList();
        private HashSet<Node> OccupiedNodes => _occupiedNodes ??= new HashSet<Node>(30); // Arbitrary max number of nodes;
        private Abilities.Abilities MyAbilities => _abilities ??= new Abilities.Abilities();
        /// <summary>
        /// While true, GetNodes and FillNodes report no nodes at all.
        /// </summary>
        protected bool BlockNodesComputing { get; set; }

        public BossSheet Sheet { get; protected set; } = null;
        public virtual Node CurrentNode => _view.CurrentNode;
        public virtual EDirection CurrentDirection => _view.CurrentDirection;
        /// <summary>
        /// HealthPoints is not clamped at zero, so any value of zero or below counts as dead.
        /// </summary>
        public virtual bool Alive => HealthPoints > 0;
        public virtual int HealthPoints { get; private set; }
        public virtual int MaxHealthPoints => _maxHealthPoints;
        public DummyCharacterInstance DummyCharacter => _dummyCharacter;
        public SpriteRenderer Renderer => _view.Renderer;
        #endregion

        #region Unity API
        /// <summary>
        /// Debug overlay, shown only when admin debug is on: it lists boss HP and then HP for each
        /// destructible module.
        /// </summary>
        void OnGUI()
        {
            if (TacticMapAdminInterface.IsDebugActive == false) { return; }
            string info = $"{name}\nHP {HealthPoints}/{_maxHealthPoints}";
            foreach (BossModuleInstance module in Modules)
            {
                if (module.Sheet != null && module.Sheet.Destructible)
                {
                    info += $"\n{module.Sheet.AnimationPrefix} HP {module.HealthPoints}/{module.MaxHealthPoints}";
                }
            }
            IMGUIUtility.GUIBox(_view.RendererPosition, new GUIContent(info), CameraUtility.main);
        }
        #endregion

        #region API
        public IEnumerator SetSheet(BossSheet sheet, EDirection direction, bool hide)
        {
            return _view.SetSheet(sheet, direction, hide);
        }

        /// <summary>
        /// The order matters. Sheet is set before GetValue reads it, the view must hold a node
        /// before SetupNodes reads CurrentNode, and modules come last. Max health is the starting
        /// health computed with the modifiers active at this point.
        /// </summary>
        public virtual IEnumerator Init(BossSheet sheet, TacticMapGraph graph, Node node)
        {
            Sheet = sheet;
            HealthPoints = GetValue(_health);
            _maxHealthPoints = GetValue(_health);
            MyAbilities.Add(sheet.Abilities);
            _dummyCharacter.SetHP();
            yield return _view.SetSheet(sheet, EDirection.South, true);
            _view.SetNode(node, true);
            SetupNodes(graph);
            InitModules();
        }

        /// <summary>
        /// Only HP and the desync flag come from the save data here; the view animation is reset to
        /// the saved direction before subclasses restore their own state in OnRestore.
        /// </summary>
        public IEnumerator Restore(BossData data, TacticMapGraph graph)
        {
            HealthPoints = data.hp;
            if (data.desynchronized)
            {
                SynchronizationHelper.Desynchronize(this);
            }
            yield return _view.ResetAnimation(data.direction);
            yield return OnRestore(data, graph);
        }

        public int GetValue(Characteristic characteristic)
        {
            return Sheet.GetValue(characteristic, _modifiers);
        }

        public int GetWeaponValue(Characteristic characteristic, WeaponSheet weapon)
        {
            return weapon.GetValue(characteristic, _modifiers);
        }

        /// <summary>
        /// A null target does nothing; otherwise the move loop animation runs for exactly the
        /// length of the move.
        /// </summary>
        public IEnumerator Move(TacticMapGraph graph, Node pivotTarget, float speed)
        {
            if (pivotTarget is null) { yield break; }
            
            LoopMove(pivotTarget);
            yield return PerformMove(graph, pivotTarget, speed);
            StopMove();
        }

        public virtual bool HasAbility(Ability ability)
        {
            return MyAbilities.Contains(ability);
        }

        /// <summary>
        /// An empty list returns false.
        /// </summary>
        public bool HasAnyAbility(List<Ability> abilities)
        {
            foreach (Ability ability in abilities)
            {
                if (HasAbility(ability)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// The GameObject name becomes the id, and UniqueId and the debug label read it back.
        /// </summary>
        public void SetUniqueId(string uniqueId)
        {
            _dummyCharacter.SetUniqueId(uniqueId);
            name = uniqueId;
        }

        public virtual bool IsDesync()
        {
            return SynchronizationHelper.IsDesynchronized(this);
        }

        /// <summary>
        /// toggle true adds the set to this boss's modifiers and false removes it, so the same set
        /// must be passed to undo it.
        /// </summary>
        public void AddModifiers(Modifiers modifiers, bool toggle)
        {
            if (toggle)
            {
                _modifiers.Add(modifiers);
            }
            else
            {
                _modifiers.Remove(modifiers);
            }
        }

        public bool ContainsNode(Node node)
        {
            return OccupiedNodes.Contains(node);
        }

        public bool ContainsAnyNode(List<Node> nodes)
        {
            return OccupiedNodes.ContainsAny(nodes);
        }

        public virtual void SetNode(Node node)
        {
            ClearNodesCache();
            _view.SetNode(node, true);
        }

        public void Simulate(Node node)
        {
            ClearNodesCache();
            _view.SetNodeOnly(node);
        }

        /// <summary>
        /// Returns a disposable list from NodeList.Get that the caller must dispose, as SetupNodes
        /// does; with no current node or while blocked it comes back empty.
        /// </summary>
        public virtual NodeList GetNodes(TacticMapGraph graph)
        {
            if (CurrentNode == null || BlockNodesComputing) {  return NodeList.Get(); }
            var result = NodeList.Get();
            FillNodes(graph, result.List);
            return result;
        }

        /// <summary>
        /// The caller owns the returned pooled wrapper and must dispose it to release nodes.
        /// </summary>
        public PoolableList<Node> PoolNodes(TacticMapGraph graph, out List<Node> nodes)
        {
            var result = PoolableList<Node>.Pool(out nodes);
            FillNodes(graph, nodes);
            return result;
        }

        /// <summary>
        /// The temporary list goes back when the using block ends, after nodes has been
        /// synchronized with it, so only the returned hash set wrapper stays with the caller.
        /// </summary>
        public PoolableHashSet<Node> PoolNodesHash(TacticMapGraph graph, out HashSet<Node> nodes)
        {
            using (PoolNodes(graph, out var list))
            {
                var result = PoolableHashSet<Node>.Pool(out nodes);
                nodes.Synchronize(list);
                return result;
            }
        }

        /// <summary>
        /// Rebuilds the cache only when it is empty, so repeated calls are cheap until something
        /// clears it. It appends to the caller's list without clearing it first.
        /// </summary>
        public virtual void FillNodes(TacticMapGraph graph, List<Node> nodes)
        {
            if (CurrentNode == null || BlockNodesComputing)
            {
                return;
            }
            if (OccupiedNodes.IsNullOrEmpty())
            {
                AoEPatron patron = GetPatron();
                SetupElevatedNodes(graph, patron, OccupiedNodes);
            }
            nodes.AddRange(OccupiedNodes);
        }

        /// <summary>
        /// Calls GetNodes only to fill the cache, then disposes the result right away.
        /// </summary>
        public virtual void SetupNodes(TacticMapGraph graph)
        {
            using (GetNodes(graph)) { }
        }

        /// <summary>
        /// Forces a rebuild from the current node, direction and pattern.
        /// </summary>
        public void ResetNodes(TacticMapGraph graph)
        {
            ClearNodesCache();
            SetupNodes(graph);
        }

        public virtual void Hide()
        {
            _view.Hide();
        }

        public virtual void Show()
        {
            _view.Show();
        }

        public void SetIsHovered(bool hovered)
        {
            _view.SetIsHovered(hovered);
        }

        public void SetAlphad(bool alphad)
        {
            _view.SetAlpha(alphad);
        }
        #endregion

        #region External API
        public IEnumerator PlayAnim(string anim, string loop = null)
        {
            yield return _view.BossPlay(anim, loop);
        }

        public void LoopAnim(string loop)
        {
            _view.BossLoopAnim(loop);
        }

        public virtual void SetDirection(EDirection direction)
        {
            _view.ResetDirection(direction);
        }

        public void CancelLoop()
        {
            _view.CancelLoop();
        }

        /// <summary>
        /// HP is not clamped, so it may go negative; listeners are notified after the change.
        /// </summary>
        public void TakeDamage(int damage)
        {
            Debug.Log($"<color=red>{name} takes damage {damage}</color>", gameObject);
            HealthPoints -= damage;
            CallUpdateCallback();
        }

        /// <summary>
        /// Capped at MaxHealthPoints: with 8/10 HP, healing 5 gives 10.
        /// </summary>
        public void Heal(int heal)
        {
            HealthPoints += heal;
            HealthPoints = Mathf.Min(HealthPoints, MaxHealthPoints);
            CallUpdateCallback();
        }

        public virtual IEnumerator PlayHit()
        {
            return _attackModule.PlayHit(GetDirection(), null);
        }

        /// <summary>
        /// Plays the sound and starts the looping Death animation, then returns null, leaving the
        /// caller no routine to wait on.
        /// </summary>
        public virtual IEnumerator PlayDeath()
        {
            DeathSfx();
            _view.BossLoopAnim("Death");
            return null;
        }

        /// <summary>
        /// Takes the weapon from the first module whose sheet matches. If none matches, the dummy
        /// is given a null weapon, and it is placed on the boss's node and facing either way.
        /// </summary>
        public DummyCharacterInstance Equip(BossModuleSheet module, WeaponSheet weaponSheet)
        {
            WeaponInstance weaponInstance = null;
            foreach (BossModuleInstance instance in Modules)
            {
                if (instance.Sheet == module)
                {
                    weaponInstance = instance.GetWeapon(weaponSheet);
                    break;
                }
            }
            _dummyCharacter.BossSetWeapon(weaponInstance, CurrentNode, MyAbilities, _modifiers);
            _dummyCharacter.BossSetDirection(CurrentDirection);
            return _dummyCharacter;
        }

        public void ClearWeapon()
        {
            _dummyCharacter.BossSetWeapon(null, CurrentNode, _abilities, _modifiers);
        }

        /// <summary>
        /// Only a boss with exactly one module adds anything, and only if it covers at least one of
        /// the given nodes; bosses with several modules add nothing here.
        /// </summary>
        public void FillModules(TacticMapGraph graph, List<Node> nodes, List<BossModuleInstance> modules)
        {
            if (OccupiedNodes.IsNullOrEmpty()) { return; }
            if (Modules.Count == 1 && OccupiedNodes.ContainsAny(nodes))
            {
                modules.AddNotNullNoDuplicate(Modules[0]);
            }
        }

        /// <summary>
        /// With several modules, each module's own pattern is built into a temporary set, falling
        /// back to the boss pattern, and the first module whose set holds the node wins. If modules
        /// A and B both cover it, A is returned.
        /// </summary>
        public BossModuleInstance GetModuleOnNode(TacticMapGraph graph, Node node)
        {
            if (OccupiedNodes.IsNullOrEmpty())
            {
                return null;
            }
            if (Modules.Count == 1)
            {
                return OccupiedNodes.Contains(node) ? Modules[0] : null;
            }
            BossModuleInstance result = null;
            foreach (BossModuleInstance module in Modules)
            {
                bool alternativePatron = UseAlternativePatron();
                AoEPatron patron = module.Sheet != null ? module.Sheet.GetPatron(alternativePatron) : GetPatron();
                patron ??= GetPatron();
                using (PoolableHashSet<Node>.Pool(out HashSet<Node> nodes))
                {
                    SetupElevatedNodes(graph, patron, nodes);
                    if (nodes.Contains(node))
                    {
                        result = module;
                    }
                }
                if (result != null) { break; }
            }
            return result;
        }

        /// <summary>
        /// The module at index 0, read through SafeGet.
        /// </summary>
        public BossModuleInstance MainModule => Modules.SafeGet(0);

        /// <summary>
        /// A sheet that matches no module counts as not destroyed.
        /// </summary>
        public bool IsModuleDestroyed(BossModuleSheet moduleSheet)
        {
            foreach (BossModuleInstance module in Modules)
            {
                if (module.Sheet == moduleSheet)
                {
                    return module.Destroyed;
                }
            }
            return false;
        }

        /// <summary>
        /// Hook for subclasses; the base class ignores it.
        /// </summary>
        public virtual void ModuleDestroyed(BossModuleInstance module)
        {
            return;
        }
        #endregion

        #region Utilities
        protected virtual AoEPatron GetPatron()
        {
            return Sheet.GetPatron(UseAlternativePatron());
        }
        protected virtual bool UseAlternativePatron()
        {
            return false;
        }

        /// <summary>
        /// With _ignoreOrientation set, patterns are always laid facing North, so the footprint
        /// does not turn with the boss.
        /// </summary>
        protected EDirection GetDirection()
        {
            if (_ignoreOrientation) { return EDirection.North; }
            return _view.CurrentDirection;
        }

        /// <summary>
        /// A sheet with no modules gets a single module with no sheet and no animation player;
        /// otherwise each sheet module gets one instance, matched to an animation player by its
        /// AnimationPrefix.
        /// </summary>
        private void InitModules()
        {
            var sheetedModules = Sheet.Modules;
            if (sheetedModules.IsNullOrEmpty())
            {
                var module = Instantiate(_modulePrefab, transform);
                module.Init(this, null, null);
                Modules.Add(module);
                InitModuleWeapons(module);
                return;
            }
            foreach (var module in sheetedModules)
            {
                var instance = Instantiate(_modulePrefab, transform);
                var player = UnbrokenAnimPlayers.Find(a => a.name == module.AnimationPrefix);
                instance.Init(this, module, player);
                Modules.Add(instance);
                InitModuleWeapons(instance);
                if (player != null) { UnbrokenAnimPlayers.Remove(player); }
            }
        }

        /// <summary>
        /// Every weapon from the module is registered on the dummy character so Equip can later
        /// select it.
        /// </summary>
        private void InitModuleWeapons(BossModuleInstance instance)
        {
            using (PoolableList<WeaponInstance>.Pool(out var list))
            {
                instance.FillWeapons(list);
                foreach (var item in list)
                {
                    _dummyCharacter.BossAddWeapon(item);
                }
            }
        }

        /// <summary>
        /// A null pattern returns before the clear, leaving the set as it was. For each pattern
        /// node, the covered column runs from its relative elevation up to MaxHeight, both offset
        /// by the center's elevation. With center elevation 2, relative 1 and MaxHeight 3,
        /// elevations 3 to 5 are added; if the relative value exceeds MaxHeight, that column adds
        /// nothing.
        /// </summary>
        private void SetupElevatedNodes(TacticMapGraph graph, AoEPatron patron, HashSet<Node> occupied)
        {
            if (patron.IsNull()) { return; }

            using (PoolableList<Node>.Pool(out var center))
            {
                occupied.Clear();
                patron.FillNodes(graph.NavigationGraph, graph.ExtendGraph, CurrentNode, GetDirection(), center);
                Node center0 = CurrentNode;
                foreach (Node node in center)
                {
                    bool alternativePatron = UseAlternativePatron();
                    int relativeElevation = Sheet.GetRelativeElevation(alternativePatron, center0.Coordinates, node.Coordinates);
                    int maxElevation = Sheet.MaxHeight;
                    int minElevation = relativeElevation + center0.Elevation();
                    maxElevation += center0.Elevation();
                    for (int i = minElevation; i <= maxElevation; i++)
                    {
                        // Nodes missing at that elevation are created in the extended graph, so
                        // tall bosses still cover every level.
                        graph.TryGetOrCreateNodeAtElevation(graph.ExtendGraph, node, i, out Node occupiedNode);
                        occupied.Add(occupiedNode);
                    }
                }
            }
        }

        protected void ClearNodes(TacticMapGraph graph)
        {
            ClearNodesCache();
        }

        protected void ClearNodesCache()
        {
            OccupiedNodes.Clear();
        }

        protected virtual IEnumerator OnRestore(BossData data, TacticMapGraph graph)
        {
            return null;
        }

        protected virtual void LoopMove(Node pivotTarget)
        {
            _view.BossLoopAnim(true);
        }

        protected virtual void StopMove()
        {
            _view.BossLoopAnim(false);
        }

        /// <summary>
        /// The cache is cleared before moving and again after arrival, so nodes rebuilt from the
        /// old position during the move are thrown away. The transform is snapped to the exact
        /// target after the lerp.
        /// </summary>
        protected IEnumerator PerformMove(TacticMapGraph graph, Node pivotTarget, float speed)
        {
            ClearNodes(graph);

            Vector3 target = pivotTarget.ElevatedPosition;
            yield return PerformMove(target, speed);
            _view.SetNode(pivotTarget, false);
            transform.position = target;

            ClearNodesCache();
            SetupNodes(graph);
        }

        protected IEnumerator PerformMove(Vector3 target, float speed)
        {
            // Duration is distance over speed: 6 units at speed 3 gives 2.
            float duration = Vector3.Distance(transform.position, target) / speed;
            WaitForRentetorCoroutine move = CoroutineHelper.StartCoroutine(transform.LerpPosition(duration, target));
            // The view is refreshed every frame while the lerp runs, so it follows the transform.
            while (move.keepWaiting)
            {
                _view.UpdatePosition();
                yield return null;
            }
            yield return move;
        }

        protected void DeathSfx()
        {
            _audioPlayer.SafePlay(_sfxDeath);
        }

        public string DisplayName => Sheet.DisplayName;

        /// <summary>
        /// toggle true subscribes the callback and false unsubscribes it; TakeDamage and Heal fire
        /// these callbacks.
        /// </summary>
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }

        public void CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }

        /// <summary>
        /// Debug summary: name, node and HP.
        /// </summary>
        public string Details() => $"{name} {CurrentNode} {HealthPoints}/{MaxHealthPoints}";

        public string UniqueId => name;

        Transform IEntity.transform => transform;
        #endregion
    }
}
