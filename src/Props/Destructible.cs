using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.Weapons;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [Serializable]
    public struct DestructibleData
    {
        public int maxHp;
        public int currentHp;

        public DestructibleData(Destructible d)
        {
            // A null destructible saves as 0/0, which restores to a prop that is not Alive.
            if (d == null)
            {
                maxHp = 0;
                currentHp = 0;
                return;
            }

            maxHp = d.MaxHP;
            currentHp = d.CurrentHP;

        }
    }

    /// <summary>
    /// This class is responsible for the Destructible behavior.
    /// </summary>
    public class Destructible : PropModule
    {
        protected AttackFactory _attackFactory;
        private AttackManager _attackManager;
        private AttackPostProcess _attackPostProcess;
        private List<Sprite> _hitAnim;
        protected List<Sprite> _deathAnim;

        private int? TempVerticalOffset { get; set; }

        /// <summary>
        /// True only while strictly above zero: with 5 HP, 5 damage kills and 4 leaves it at 1.
        /// </summary>
        public virtual bool IsAliveAfterDamage(int damage)
        {
            return (CurrentHP - damage) > 0;
        }

        private CharacterInstance _characterInstance;

        protected DummyCharacterInstance DummyUnit { get; set; }
        private int _elevation;
        protected bool _hasPlayedDeath;

        private static Action<List<Node>, float> _onDestructionFX;
        private static Action<Vector3> _onFx;

        /// <summary>
        /// Is this prop considered still alive (Current HP > 0)
        /// </summary>
        internal bool Alive => CurrentHP > 0;

        private Dictionary<Node, Node> GroundToWalkableNodes { get; set; } = new Dictionary<Node, Node>(10);
        /// <summary>
        /// Current HP of this prop
        /// </summary>
        public int CurrentHP { get; private set; }

        /// <summary>
        /// Max HP of this prop
        /// </summary>
        public int MaxHP { get; private set; }

        /// <summary>
        /// Offset of the tile for its nodes (if the tile is flying, the nodes will represent 2 heights, because the tile has 1 height in the tileset, but has 2 elevation)
        /// </summary>
        public int ElevationOffset => _elevation;

        /// <summary>
        /// Weapon this prop use to make attack
        /// </summary>
        public WeaponSheet Weapon { get; private set; }

        /// <summary>
        /// CharacterInstance of this prop if it has one.
        /// </summary>
        public CharacterInstance CharacterInstance => _characterInstance;

        /// <summary>
        /// The weapon can have an AOE function, this function return true if the weapon has one.
        /// </summary>
        public virtual bool HasAoe => Weapon.IsNotNull();

        /// <summary>
        /// Constructor to create a new destructible.
        /// </summary>
        /// <param name="healthPoints"></param>
        public Destructible(int healthPoints)
        {
            MaxHP = healthPoints;
            CurrentHP = healthPoints;
        }

        /// <summary>
        /// Constructor to create a new destructible with an elevation.
        /// </summary>
        /// <param name="healthPoints"></param>
        /// <param name="elevation"></param>
        /// <param name="applyDamage"></param>
        public Destructible(int healthPoints, int elevation, ApplyDamage applyDamage) : this(healthPoints)
        {
            _elevation = elevation;
        }

        /// <summary>
        /// Constructor to create a new destructible with an elevation and sprites for the animations.
        /// </summary>
        /// <param name="healthPoints"></param>
        /// <param name="hitAnim"></param>
        /// <param name="deathAnim"></param>
        /// <param name="elevation"></param>
        /// <param name="applyDamage"></param>
        public Destructible(int healthPoints, List<Sprite> hitAnim, List<Sprite> deathAnim, int elevation, ApplyDamage applyDamage)
            : this(healthPoints, elevation, applyDamage)
        {
            _hitAnim = hitAnim;
            _deathAnim = deathAnim;
        }

        /// <summary>
        /// Constructor to create a new destructible with a weapon.
        /// </summary>
        /// <param name="healthPoints"></param>
        /// <param name="hitAnim"></param>
        /// <param name="deathAnim"></param>
        /// <param name="elevation"></param>
        /// <param name="applyDamage"></param>
        /// <param name="weapon"></param>
        /// <param name="attackFactory">The factory use to create the attack.</param>
        /// <param name="attackManager"></param>
        /// <param name="postProcess"></param>
        public Destructible(int healthPoints, List<Sprite> hitAnim, List<Sprite> deathAnim, int elevation, ApplyDamage applyDamage, WeaponSheet weapon, AttackFactory attackFactory, AttackManager attackManager, AttackPostProcess postProcess)
            :this(healthPoints, hitAnim, deathAnim, elevation, applyDamage)
        {
            Weapon = weapon;
            _attackFactory = attackFactory;
            _attackManager = attackManager;
            _attackPostProcess = postProcess;
        }

        /// <summary>
        /// Add a character the this destructible, will be called by the BeforeGenerationPostProcess.
        /// </summary>
        /// <param name="characterInstance"></param>
        internal void SetCharacter(CharacterInstance characterInstance)
        {
            _characterInstance = characterInstance;

            // A character's HP replaces the constructor's health, so both max and current follow
            // the character from here on.
            MaxHP = characterInstance.HP;
            CurrentHP = characterInstance.HP;
            CallUpdateCallback();
        }

        /// <summary>
        /// Called when this destructible take hit from another node.
        /// </summary>
        /// <param name="attack">Attack that dealt damage to him.</param>
        /// <param name="damage">Amount of damage the Destructible took.</param>
        internal virtual void TakeDamage(AttackContext attack, int damage)
        {
            // With a character attached, the character owns the HP and this prop only mirrors it.
            if (_characterInstance.IsNotNull())
            {
                _characterInstance.TakeDamage(damage);
                CurrentHP = _characterInstance.HP;
                return;
            }
            Debug.Log($"<color=red>{_prop} take damage {damage}</color>");
            // Clamped at zero so Alive and the saved data never see negative HP.
            CurrentHP = Mathf.Max(0, CurrentHP - damage);
        }

        internal virtual IEnumerator PlayHit(AttackContext attack)
        {
            // Runs before the animation so listeners see the new HP as the hit plays.
            CallUpdateCallback();

            if (_characterInstance.IsNotNull())
            {
                yield return _characterInstance.PlayHit(_characterInstance.CurrentDirection, attack.AttackWeaponSuffix);
                yield break;
            }

            // Props without hit sprites fall back to a red/white blink.
            if (_hitAnim.IsNullOrEmpty())
            {
                yield return Blink();
            }
            else
            {
                yield return _prop.PlayAnim(_hitAnim, true);
            }
            Prop.AfterHit();
        }

        internal virtual IEnumerator PlayDeath(AttackContext attack)
        {
            // A plain death plays the explosion but never deals its AOE damage.
            return PlayDeath(attack, applyDamage: false);
        }

        /// <summary>
        /// Set up the destructible
        /// </summary>
        /// <param name="dummyUnit">Dummy CharacterInstance, used for the weapon AOE</param>
        public void SetUp(DummyCharacterInstance dummyUnit)
        {
            DummyUnit = dummyUnit;
            if (DummyUnit.IsNotNull())
            {
                DummyUnit.name = _prop?.Tile?.name + " Destructible";
            }
            OnSetUp();
        }

        /// <summary>
        /// Sets up the destructible with a weapon
        /// </summary>
        /// <param name="dummy"></param>
        /// <param name="weapon"></param>
        /// <param name="attackFactory"></param>
        public void SetUp(DummyCharacterInstance dummy, WeaponSheet weapon, AttackFactory attackFactory)
        {
            SetUp(dummy);
            this.Weapon = weapon;
            _attackFactory = attackFactory;
        }

        /// <summary>
        /// Restore the destructible from a save
        /// </summary>
        /// <param name="data"></param>
        public void Restore(DestructibleData data)
        {
            CurrentHP = data.currentHp;
            MaxHP = data.maxHp;
        }

        /// <summary>
        /// Set the destructible on the ground if it has an elevation (majorly for flying drones)
        /// </summary>
        public void SetGroundElevation()
        {
            // Props with no elevation keep their nodes as they are.
            if (_elevation <= 0)
                return;
            // A stored offset means a previous lowering is still active; it is undone first so the
            // saved offset is the real one and not the ground one.
            if (TempVerticalOffset >= 0)
                ResetPropElevation();
            TempVerticalOffset = Origin.VerticalOffset;

            // Props with zero tile height are already on the ground, so their nodes go to 0;
            // others drop by their elevation.
            int groundHeight = IsPermanentlyOnGround() ? 0 : -_elevation;
            foreach (var node in Nodes)
            {
                node.SetVerticalOffset(groundHeight);
            }
        }

        /// <summary>
        /// Reset the prop into its previous elevation
        /// </summary>
        public void ResetPropElevation()
        {
            if (_elevation <= 0)
                return;
            // Nothing was saved by SetGroundElevation, so there is nothing to restore.
            if (TempVerticalOffset is null)
                return;

            int offset = TempVerticalOffset.Value;
            foreach (var node in Nodes)
            {
                node.SetVerticalOffset(offset);
            }
            TempVerticalOffset = null;
            return;
        }

        /// <summary>
        /// Set the drone slightly up, so that drones on the ground under it are pushed and aside if they can.
        /// Once drones have been pushed, finish setting the elevation (ground nodes added...)
        /// </summary>
        /// <param name="graph">Tacticmap</param>
        public void SwapGroundAndElevatedNodes(TacticMapGraph graph)
        {
            bool isObstacle = Prop.HasModule<Obstacle>();

            int nodesNotOnGraph = 0;

            // Works on a copy because Prop.Nodes gets new nodes added inside the loop.
            using (Prop.Nodes.Pool(out var copy))
            {
                // First add one node above each node for aoe purpose
                foreach (Node node in copy)
                {
                    // Adds one node for each level of elevation above every original node, so an
                    // offset of 2 adds two nodes per tile.
                    for (int i = 1; i <= ElevationOffset; i++)
                    {
                        int elevation = node.Elevation() + i;
                        if (!graph.TryGetOrCreateNodeAtElevation(graph.ExtendGraph, node, elevation, out var extended))
                        {
                            nodesNotOnGraph++;
                        }
                        Prop.Nodes.Add(extended);
                    }
                }

                // Obstacles keep their ground nodes and only get the nodes above them.
                if (!isObstacle)
                {
                    // Then swap (will remove ground nodes)
                    SwapGroundAndElevatedNodes(graph, copy);

                    // Then add one ground node under each node
                    foreach (Node node in copy)
                    {
                        if (!graph.TryGetOrCreateNodeAtElevation(graph.ExtendGraph, node, node.Elevation() - ElevationOffset, out var ground))
                        {
                            Prop.Nodes.Add(ground);
                            nodesNotOnGraph++;
                        }
                    }
                }


                Debug.Log($"Created {nodesNotOnGraph} nodes for {Prop}");

                // Cached only after every node has been added, so the cache holds the full set.
                PropsCache.AddToCache(Prop);
            }
        }

        /// <summary>
        /// Reset the nodes of the prop as if it was never elevated
        /// </summary>
        public void ResetGroundNodes()
        {
            SwapGroundAndWalkable();
        }

        /// <summary>
        /// Get the AttackContext for this props use of its own weapon, with its AOE if specified.
        /// Use dummy character that was instanced on the map via SetupDummies().
        /// </summary>
        /// <param name="tacticMap">tactic map the attack will take place on</param>
        /// <returns>attack context</returns>
        public virtual AttackContext GetAttack(TacticMapGraph tacticMap)
        {
            // Without a factory, map or dummy, or if the dummy cannot hold the destructible
            // weapon, the prop has no attack.
            if(_attackFactory.IsNull() || tacticMap == null || DummyUnit.IsNull() || !DummyUnit.EquipWeapon(EWeaponSlot.WeaponDestructible))
            {
                return null;
            }

            AttackContext attack;
            if (HasAoe)
            {
                // Keeps an explosion from clearing the graph while the attack is being built.
                using (_attackFactory.LockClearGraphScope())//Ignorer en cas d'explosion le clear du tacticMap
                {
                    using (DummyUnit.ComputeCacheScope())
                    {
                        attack = _attackFactory.CreateAttack(tacticMap, DummyUnit, Origin, Origin);
                    }
                }
            }
            else
            {
                // With no AOE a bare pooled context is used; the caller disposes it to give it
                // back.
                attack = StaticPooler<AttackContext>.Get();
                attack.TryReset(tacticMap, DummyUnit, Origin, Origin);
            }

            // Fall damage is merged in for both kinds of attack.
            SetupFallDamage(attack);
            return attack;
        }

        /// <summary>
        /// Get the AttackContext for this props use of its own weapon, with its AOE if specified.
        /// Use dummy character that was instanced on the map via SetupDummies().
        /// </summary>
        /// <param name="original">attack whose tactic map the attack will take place on</param>
        /// <returns>attack context</returns>
        public AttackContext GetAttack(AttackContext original)
        {
            if (_attackFactory.IsNull() || DummyUnit.IsNull() || !DummyUnit.EquipWeapon(EWeaponSlot.WeaponDestructible))
            {
                return null;
            }

            AttackContext attack;
            if (HasAoe)
            {
                attack = _attackFactory.CreateAttack(original, original.Graph, DummyUnit, Origin, Origin);
            }
            else
            {
                attack = StaticPooler<AttackContext>.Get();
                attack.TryReset(original.Graph, DummyUnit, Origin, Origin);
            }

            SetupFallDamage(attack);
            return attack;
        }

        public bool OwnsAttack(AttackContext attack)
        {
            // The dummy unit marks attacks made by this prop.
            return attack != null && attack.Attacker == DummyUnit;
        }

        public override string ToString() => $"{_prop?.Tile?.name} Destructible {CurrentHP}/{MaxHP}";

        /// <summary>
        /// Registers callbacks to be used when listening destruction FX events.
        /// </summary>
        /// <param name="callback">the callback to be used. Takes a list of node positions, and a float number as parameters.</param>
        /// <param name="toggle">true is to listen to events, false is to unsubscribe.</param>
        public static void ListenDestructionFx(Action<List<Node>, float> callback, bool toggle)
        {
            if(toggle) { _onDestructionFX += callback; }

            else { _onDestructionFX -= callback; }
        }

        /// <summary>
        /// Registers callbacks to be used when listening explosion FX events.
        /// </summary>
        /// <param name="callback">the callback to be used. Takes a position as parameter.</param>
        /// <param name="toggle">true is to listen to events, false is to unsubscribe.</param>
        public static void ListenFx(Action<Vector3> callback, bool toggle)
        {
            if (toggle) { _onFx += callback; }

            else { _onFx -= callback; }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Only reset here if death has not already done it, so the swap is not undone twice.
            if (!_hasPlayedDeath)
                ResetGroundElevationPermanently();
        }

        protected override void OnFallback(Prop fallbackProp)
        {
            if (!_hasPlayedDeath)
                ResetGroundElevationPermanently();
            base.OnFallback(fallbackProp);
        }

        /// <summary>
        /// Plays the death animation
        /// </summary>
        /// <returns></returns>
        protected IEnumerator PlayDeath(AttackContext attack, bool applyDamage, bool ignoreExplosion = false)
        {
            // Death plays only once, even if several hits kill the prop.
            if (_hasPlayedDeath)
                yield break;

            // The ground nodes must be restored and swapped back in the attack before any
            // animation, so units fall onto valid nodes.
            ResetGroundElevationPermanently();
            foreach (var kvp in GroundToWalkableNodes)
            {
                attack.SwapNode(kvp.Value, kvp.Key);
            }

            // Set before any yield so a death started again during the animation stops at the
            // guard.
            _hasPlayedDeath = true;
            CallUpdateCallback();

            if (_characterInstance.IsNotNull())
            {
                yield return _characterInstance.PlayDeath(_characterInstance.CurrentDirection, attack.AttackWeaponSuffix, ECanRevive.PlayDeath);
                // The character's explosion comes between its death animation and Die, so its AOE
                // hits while it is still on the map.
                yield return Explode(attack, applyDamage);
                yield return _characterInstance.Die();
            }
            else
            {
                WaitForRentetorCoroutine fall = null;
                // The fall starts alongside the explosion and is awaited last, so both animations
                // overlap.
                if (_elevation > 0)
                    fall = UnitsFall(attack.Graph).StartCoroutine();
                if (ignoreExplosion)
                    yield return Destruction(attack.Graph);
                else
                    yield return Explode(attack, applyDamage);

                yield return fall;
            }
        }

        /// <summary>
        /// Animate explosion, do AOE on node around
        /// </summary>
        /// <returns></returns>
        private IEnumerator Explode(AttackContext attack, bool applyDamage)
        {
            // Built before the animation starts because Destruction may deactivate or replace the
            // prop.
            AttackContext aoe = GetAttack(attack);
            // Play anim
            var anim = Destruction(attack.Graph).StartCoroutine();

            //Chercher les CharacterInstance affectés par l'éventuel AOE
            if (aoe is not null)
            {
                // Disposing the context gives it back to its pool once the damage is done.
                using (aoe)
                {
                    if (HasAoe)
                        _onFx?.Invoke(_prop.Barycentre);

                    if (applyDamage)
                        yield return PerformAttack(aoe);
                }
            }
            yield return anim;
        }

        private IEnumerator Destruction(TacticMapGraph graph)
        {
            yield return _prop.PlayAnim(_deathAnim, resetVisual: false);
            Fallback(graph);
        }

        protected IEnumerator PerformAttack(AttackContext aoe)
        {
            yield return _attackManager.Attack(aoe);
            yield return _attackPostProcess.PostProcess(aoe);
        }

        /// <summary>
        /// Starts all target damage routines together and waits until every one has ended.
        /// </summary>
        private static IEnumerator ApplyAoeDamage(AttackContext attack, int aoeDamage, ApplyDamage applyDamage)
        {
            using (var targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly))
            {
                using (PoolableList<WaitForRentetorCoroutine> takeDamageRoutines = PoolableList<WaitForRentetorCoroutine>.Pool())
                {
                    foreach (var target in targets)
                    {
                        WaitForRentetorCoroutine takeDamageRoutine = applyDamage.TakeDamageRoutine(target, aoeDamage, attack).StartCoroutine();
                        takeDamageRoutines.List.Add(takeDamageRoutine);
                    }
                    yield return CoroutineHelper.WaitForRoutines(takeDamageRoutines.List);
                }
            }
        }

        private IEnumerator Fade()
        {
            float duration = 1f;
            // Fades from white to transparent over one second, then sets full transparency to
            // finish exactly.
            for (float timer = 0; timer < duration; timer += Time.deltaTime)
            {
                var color = Color.Lerp(Color.white, new Color(0, 0, 0, 0), timer / duration);
                _prop.SetColor(color);
                yield return null;
            }
            _prop.SetColor(new Color(0, 0, 0, 0));
        }

        /// <summary>
        /// Blink the color of the prop for 1s (hit effect)
        /// </summary>
        private IEnumerator Blink()
        {
            float duration = 1f;
            float timer = 0f;
            bool isWhite = true;
            // Switches every 0.2 s, about 5 color changes per second, then returns to white.
            while (timer < duration)
            {
                var color = isWhite ? Color.red : Color.white;
                isWhite = !isWhite;
                _prop.SetColor(color);
                yield return new RentetorWaitForSeconds(0.2f);
                timer += 0.2f;
            }
            _prop.SetColor(Color.white);
        }

        /// <summary>
        /// Transform the destructible prop into its fallback or deactivate it.
        /// </summary>
        /// <param name="graph"></param>
        protected void Fallback(TacticMapGraph graph)
        {
            // Without a fallback the prop fades out while it is already deactivated.
            if (_prop.Fallback == null)
            {
                // Make the prop disapear
                Fade().StartCoroutine();
                _prop.Deactivate();
            }
            else
            {
                // Make the prop apear into its destroyed state
                _prop.ReplaceWithFallback();
            }

            // Clears the extended nodes the elevated prop added to the graph.
            graph.ClearExtendedDuplicates();
        }

        /// <summary>
        /// Resets the tile elevated state
        /// </summary>
        private void ResetGroundElevationPermanently()
        {
            ResetGroundNodes();
        }

        /// <summary>
        /// Move the units standing on the prop down to the ground
        /// </summary>
        private IEnumerator UnitsFall(TacticMapGraph tacticMap)
        {
            using (PoolableList<Transform>.Pool(out var transforms))
            using (PoolableList<IEntity>.Pool(out var entities))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var tweens))
            {
                tacticMap.FillEntitiesOnNodes(Nodes, entities);


                foreach (var entity in entities)
                    transforms.AddNotNullNoDuplicate(entity.transform);
                foreach (var trans in transforms)
                {
                    // Scales with elevation: an elevation of 2 gives a height of 0.2 and a drop of
                    // 0.5 units.
                    float height = 0.1f * _elevation;

                    float speed = 0.25f;
                    Vector3 direction = -speed * _elevation * Vector3.up;
                    Vector3 end = trans.position + direction;

                    trans
                        .LerpPosition(height, end)
                        .StartAndAddRoutine(tweens);
                }
                yield return CoroutineHelper.WaitForRoutines(tweens);

                // After the tween, each entity is moved onto the non-extended node at the same
                // coordinates.
                foreach (var entity in entities)
                {
                    if (tacticMap.TryGetNodeNotExtendedAtCoordinates(entity.CurrentNode, out var node))
                        entity.SetNode(node);
                }
            }
        }

        /***
         * PRIVATE METHODS
         ***/
        private void SetupFallDamage(AttackContext aoeAttack)
        {
            bool aoeEnabled = HasAoe ? true : false;
            // Nothing is merged if the dummy cannot equip the fall weapon, or if the prop is an
            // obstacle.
            if (!DummyUnit.EquipWeapon(aoeEnabled ? EWeaponSlot.WeaponAOEDestructible : EWeaponSlot.WeaponDestructible) || Prop.HasModule<Obstacle>())
            {
                return;
            }
            using (var fallDamages = _attackFactory.CreateAttack(aoeAttack, aoeAttack.Graph, DummyUnit, Origin, Origin))
            {
                aoeAttack.MergeHits(fallDamages);
            }
        }

        private bool IsPermanentlyOnGround()
        {
            // A prop with no tile counts as on the ground.
            if (PropTile != null)
                return PropTile.Size.z == 0;
            return true;
        }

        private void SwapGroundAndElevatedNodes(TacticMapGraph graph, List<Node> groundNodes)
        {
            foreach (var groundNode in groundNodes)
            {
                Node elevated = null;
                int elevation = groundNode.Elevation();

                // Picks the highest node of the prop that stands over this ground node; null if
                // there is none.
                foreach (var node in Nodes)
                {
                    if (node.Match2D(groundNode) && node.Elevation() > elevation)
                    {
                        elevated = node;
                        elevation = node.Elevation();
                    }
                }
                GroundToWalkableNodes[groundNode] = elevated;
            }

            SwapGroundAndWalkable();
        }

        private void SwapGroundAndWalkable()
        {
            foreach (var kvp in GroundToWalkableNodes)
            {
                // Both nodes of a pair move by the same amount in opposite directions, so calling
                // this twice puts them back.
                int delta = kvp.Key.ElevationDeltaTo(kvp.Value);
                kvp.Key.ChangeElevationPermanently(delta);
                kvp.Value.ChangeElevationPermanently(-delta);
            }
        }

        protected virtual void OnSetUp() { }
    }
}
