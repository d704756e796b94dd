/*
 * Drives the sprite visuals of one unit on the tactic map. It loads animation tables
 * asynchronously through Addressables and picks oriented animations by name, direction, equipped
 * weapon, vehicle and optional override. Those animations play either on a single main player or
 * split across layered players. Setup coroutines hide the view, prepare the shadow, load tables
 * into the main context and start a loop, and an override context can later take over every
 * lookup. Walking, combat, visibility and vehicle coroutines build on the same lookups, moving the
 * transform, depth and sorting order and raising static callbacks shared by all instances. Every
 * loaded handle is kept in a field so the matching Release methods can free it on reload, override
 * reset or destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Rendering;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using UnityEngine.Rendering;


namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Pooled view component. Prepare does nothing, and ResetElement only drops the override tables
    /// and deactivates the object, so other state such as the main tables, weapon and death flag
    /// remains until later calls change it.
    /// </summary>
    [AddComponentMenu("ValleLia/TacticMap/Characters/CharacterInstanceView")]
    public class CharacterInstanceView : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// Written only through SetLatestDirection, which also forwards it to the depth component.
        /// Calls that pass EDirection.None fall back to this value, and it starts as DownRight.
        /// </summary>
        protected EDirection _latestDirection { get; set; } = EDirection.DownRight;

        /// <summary>
        /// SetPosYLocal moves this transform on local Y to lift the renderers during flat jumps
        /// without moving the root transform that feeds depth and sorting.
        /// </summary>
        [SerializeField]
        private Transform _renderersRoot;
        [SerializeField]
        protected SortingGroup _sortingGroup;
        [SerializeField]
        protected SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Used alone when a lookup yields no composite animations. When composites exist it is
        /// cleared and the layered players take over.
        /// </summary>
        [SerializeField]
        protected CharacterAnimPlayer _animPlayer;
        /// <summary>
        /// Index i plays composite animation i, and players beyond the composite count are cleared.
        /// The list is iterated without null checks throughout, so it must be assigned.
        /// </summary>
        [SerializeField]
        protected List<CharacterAnimPlayer> _layeredAnimPlayers;
        /// <summary>
        /// Cast to float and waited in PrepareAttack before the attack animation is played.
        /// </summary>
        [SerializeField]
        private Values.FloatValue _delayBeforeAttack;
        [SerializeField]
        protected CharacterShadow _shadow;
        [SerializeField]
        protected CharacterMovementConfiguration _moveConfiguration;
        [SerializeField]
        private CharacterDepth _characterDepth;
        /// <summary>
        /// While true, SetAlpha returns at once, so the half-transparency applied when the unit is
        /// behind a boss or tower never shows.
        /// </summary>
        [SerializeField]
        private bool _ignoreAlphad = true;

        /// <summary>
        /// Set only by the CharacterSheet overload of SetSheet. It enables grenade and laser hit
        /// handling and the weapon layer in GetAnimation, and together with _isPlayer it decides
        /// whether layered tables load.
        /// </summary>
        private bool _isCharacter;
        /// <summary>
        /// When _isCharacter is true and this is false, LoadLayeredAnimTables returns at once, so
        /// such characters animate from their main table only.
        /// </summary>
        private bool _isPlayer;
        private Node _currentNode;

        /// <summary>
        /// Id of the main animation table. LoadLayeredAnimTables also matches layered table names
        /// against it, and UpdateAnim passes it to the depth component.
        /// </summary>
        protected string AnimationPrefix { get; set; }

        /// <summary>
        /// Equipped weapon suffix passed to every lookup. TryAddWeapon combines it with
        /// _weaponVariant to find the weapon layer table.
        /// </summary>
        protected string _weapon;
        protected string _weaponVariant;
        /// <summary>
        /// Vehicle prefix handed to lookups while entering or exiting, so those animations can
        /// depend on the vehicle. ExitVehicle sets it back to null when it finishes.
        /// </summary>
        private string _vehicle;

        /// <summary>
        /// Set by Die and ShowCorpse and cleared by Reviving. It stops HitBlink early and keeps
        /// weapon changes and laser hits from restarting the idle loop.
        /// </summary>
        private bool _dead;

        /// <summary>
        /// Animation names passed to the table lookups. Front and Back are the orientation strings
        /// returned by GetOrientation rather than animation names.
        /// </summary>
        public const string Idle = "idle";
        public const string Move = "move";
        public const string Jump = "jump";
        public const string Hit = "hit";
        public const string Death = "death";
        public const string AttackAnim = "attack";
        public const string Fire = "fire";
        public const string Front = "Front";
        public const string Back = "Back";
        public const string Victory = "Victory";
        public const string Enter = "enter";
        public const string Exit = "exit";
        public const string Revive = "revive";
        public const string Activate = "Activate";

        /// <summary>
        /// Loop to return to after a one-shot animation; PlayAnimRoutine restores it unless
        /// cancelLoop is set. CancelLoop sets it to null.
        /// </summary>
        protected string _currentLoopAnim = null;

        /// <summary>
        /// While true, SetColor forces alpha to zero, and SetAlpha and the boss check in
        /// SetPosition do nothing.
        /// </summary>
        private bool _hidden;

        /// <summary>
        /// World offset per unit of vehicle height. For a vehicle of Height 2 the character aims
        /// 0.5 units above or below the vehicle node.
        /// </summary>
        private const float VerticalOffset = 0.25f;

        /// <summary>
        /// Built lazily on first access and then shared by every instance as the same mutable list.
        /// </summary>
        private static List<string> _allAnims;
        public static List<string> AllAnims
        {
            get
            {
                if (_allAnims == null)
                {
                    _allAnims = new List<string>
                    {
                        Idle,
                        Move,
                        Jump,
                        Hit,
                        Death,
                        Revive,
                        AttackAnim,
                        Victory,
                        Enter,
                        Exit,
                        Activate
                    };
                }
                return _allAnims;
            }
        }

        /// <summary>
        /// Same lazy, shared scheme as AllAnims, without the victory, vehicle and activate
        /// animations.
        /// </summary>
        public static List<string> _enemyAnims;
        public static List<string> EnemyAnims
        {
            get
            {
                if (_enemyAnims == null)
                {
                    _enemyAnims = new List<string>
                    {
                        Idle,
                        Move,
                        Jump,
                        Hit,
                        Death,
                        Revive,
                        AttackAnim,
                    };
                }
                return _enemyAnims;
            }
        }

        /// <summary>
        /// Subclasses return false to keep the current animation when the weapon changes.
        /// </summary>
        protected virtual bool PlayIdleOnEquipWeapon => true;
        /// <summary>
        /// Both parts are required. OverrideAnimation sets the prefix before loading, and Valid
        /// holds only once usable tables were loaded, so a failed override load leaves every lookup
        /// on the main tables.
        /// </summary>
        protected bool HasAnimOverride =>
            OverridenAnimationPrefix != null && OverrideAnims != null && OverrideAnims.Valid;

        /// <summary>
        /// Every main-table lookup goes through here, so an active override fully replaces the main
        /// tables.
        /// </summary>
        private CharacterAnimationsTable AnimsTable =>
            HasAnimOverride ? OverrideAnims.MainAnimsTable : MainAnims.MainAnimsTable;

        private List<CharacterAnimationsTable> LayeredAnimTables =>
            HasAnimOverride ? OverrideAnims.LayeredAnimTables : MainAnims.LayeredAnimTables;

        /// <summary>
        /// Two independent contexts: loading into one leaves the tables of the other untouched, and
        /// UnloadOverrideAnims drops only the second.
        /// </summary>
        private CharacterAnimContext MainAnims = new CharacterAnimContext();
        private CharacterAnimContext OverrideAnims = new CharacterAnimContext();

        /// <summary>
        /// Shared scratch list, created on first use and cleared by each caller before a lookup.
        /// PlayAnimRoutine copies it into a pooled list before waiting, so later lookups that clear
        /// it do not change what is being waited on.
        /// </summary>
        private List<OrientedMsAnimation> CompositeAnims => _compositeAnims ??= new List<OrientedMsAnimation>(6);
        private List<OrientedMsAnimation> _compositeAnims;


        /// <summary>
        /// A non-null value means _mainAnimationTableLoadOperation holds a handle that
        /// ReleaseMainAnimTable must free.
        /// </summary>
        private CharacterAnimationsTable _mainAnimationTable = null;
        private AsyncOperationHandle<CharacterAnimationsTable> _mainAnimationTableLoadOperation;

        /// <summary>
        /// Replaced on every TryAddWeapon call, which first releases the previous handle.
        /// </summary>
        private CharacterAnimationsTable _weaponAnimTable = null;
        private AsyncOperationHandle<CharacterAnimationsTable> _weaponAnimTableLoadOperation;

        /// <summary>
        /// Handles of the main context's layered tables, kept even for failed loads so
        /// ReleaseLayeredAnimTables can free each of them.
        /// </summary>
        private List<AsyncOperationHandle<CharacterAnimationsTable>> _layeredAnimTableLoadOperations = new();

        private CharacterAnimationsTable _overrideAnimationTable = null;
        private AsyncOperationHandle<CharacterAnimationsTable> _overrideAnimationTableLoadOperation;
        private List<AsyncOperationHandle<CharacterAnimationsTable>> _overrideLayeredAnimTableLoadOperations = new();

        /// <summary>
        /// Tracks whether _inGamePlaceHolderLoadOperation holds a handle to release, because the
        /// handle is a struct and cannot be tested against null.
        /// </summary>
        private bool _hasInGamePlaceHolderLoadOperation;
        private AsyncOperationHandle<Sprite> _inGamePlaceHolderLoadOperation;

        private Sprite _icon;
        private AsyncOperationHandle<Sprite> _iconLoadOperation;


        /// <summary>
        /// Frees any previous icon before loading, then shows the loaded sprite on the sprite
        /// renderer once the handle completes.
        /// </summary>
        private IEnumerator LoadIcon(AssetReferenceAtlasedSprite spriteReference)
        {
            ReleaseIcon();
            _iconLoadOperation = Addressables.LoadAssetAsync<Sprite>(spriteReference);
            yield return _iconLoadOperation;
            _icon = _iconLoadOperation.Result;
            _spriteRenderer.sprite = _icon;
        }

        /// <summary>
        /// Keyed on the loaded sprite, so a handle whose load never completed is not released here.
        /// </summary>
        private void ReleaseIcon()
        {
            if (_icon != null)
            {
                Addressables.Release(_iconLoadOperation);
                _icon = null;
            }
        }

        /// <summary>
        /// Does nothing in edit mode or with an invalid key. The flag is set before yielding, so a
        /// release requested while the load is still running still frees the handle.
        /// </summary>
        private IEnumerator LoadInGamePlaceHolder(AssetReferenceAtlasedSprite spriteReference)
        {
            ReleaseInGamePlaceHolder();
            if (!ApplicationUtility.IsEditorNotPlaying() && spriteReference.RuntimeKeyIsValid())
            {
                _inGamePlaceHolderLoadOperation = Addressables.LoadAssetAsync<Sprite>(spriteReference.RuntimeKey);
                _hasInGamePlaceHolderLoadOperation = true;
                yield return _inGamePlaceHolderLoadOperation;
                _spriteRenderer.sprite = _inGamePlaceHolderLoadOperation.Result;
            }
        }

        /// <summary>
        /// Clears the renderer's sprite before releasing, so the renderer does not keep showing a
        /// sprite whose asset was just released.
        /// </summary>
        private void ReleaseInGamePlaceHolder()
        {
            if (_hasInGamePlaceHolderLoadOperation)
            {
                if (_spriteRenderer)
                {
                    _spriteRenderer.sprite = null;
                }
                _hasInGamePlaceHolderLoadOperation = false;
                Addressables.Release(_inGamePlaceHolderLoadOperation);
            }
        }

        public Node CurrentNode => _currentNode;
        public SpriteRenderer Renderer => _spriteRenderer;
        public Vector3 RendererPosition => _spriteRenderer.transform.position;
        public EDirection CurrentDirection => _latestDirection;

        public string OverridenAnimationPrefix { get; private set; }
        public string OverridenAnimationSuffix { get; private set; }
        public bool PlayingAnim => _animPlayer.IsPlaying;

        public string Weapon => _weapon;
        public string WeaponVariant => _weaponVariant;
        public CharacterMovementConfiguration MoveConfiguration => _moveConfiguration;
        public CharacterDepth Depth => _characterDepth.Safe();
        public bool Visible => !_hidden;

        /// <summary>
        /// Clears both contexts and the composite list, then frees every Addressables handle this
        /// view holds. Finally it drops the serialized references.
        /// </summary>
        protected virtual void OnDestroy()
        {
            MainAnims.Clear();
            OverrideAnims.Clear();
            _compositeAnims?.Clear();
            _compositeAnims = null;
            ReleaseMainAnimTable();
            ReleaseLayeredAnimTables();
            ReleaseOverrideAnimTables();
            ReleaseWeaponAnimTable();
            ReleaseIcon();
            ReleaseInGamePlaceHolder();
            _renderersRoot
                = null;
            _sortingGroup = null;
            _spriteRenderer = null;
            _animPlayer = null;
            _layeredAnimPlayers = null;
            _delayBeforeAttack = null;
            _shadow = null;
            _moveConfiguration = null;
            _characterDepth = null;
        }

        /// <summary>
        /// Hides the view first, so nothing shows while the shadow, placeholder sprite and tables
        /// load. It never calls Show, so the unit stays hidden until a Show or Reveal call. The
        /// optional move configuration replaces the current one, even with null.
        /// </summary>
        public IEnumerator SetSheet(CharacterSheet sheet, EDirection direction, CharacterMovementConfiguration moveConfiguration = null, bool isPlayer = true)
        {
            AnimationPrefix = sheet.Prefix;
            _isCharacter = true;
            _isPlayer = isPlayer;
            Hide();

            if (_shadow.IsNotNull())
            {
                yield return _shadow.SetUp(sheet);
            }

            yield return LoadInGamePlaceHolder(sheet.InGamePlaceholderRef);

            _moveConfiguration = moveConfiguration;
            MainAnims.Clear();
            OverrideAnims.Clear();

            yield return LoadMainAnims();
            LoopAnim(Idle, direction);
        }

        /// <summary>
        /// Vehicle variant: _isCharacter is not set, an icon sprite replaces the placeholder, the
        /// shadow gets no sheet, and the idle loop always faces DownRight.
        /// </summary>
        public IEnumerator SetSheet(VehicleSheet vehicle)
        {
            AnimationPrefix = vehicle.Prefix;
            Hide();

            if (_shadow.IsNotNull())
            {
                yield return _shadow.SetUp(null);
            }

            yield return LoadIcon(vehicle.IconRef);

            MainAnims.Clear();
            OverrideAnims.Clear();

            yield return LoadMainAnims();
            LoopAnim(Idle, EDirection.DownRight);
        }

        /// <summary>
        /// Unlike SetSheet it neither hides the view nor clears the contexts. It loads the tables
        /// before preparing the shadow and idles facing DownLeft.
        /// </summary>
        public IEnumerator SetPrisoner(string prefix)
        {
            AnimationPrefix = prefix;
            yield return LoadMainAnims();

            if (_shadow.IsNotNull())
            {
                yield return _shadow.SetUp(null);
            }

            LoopAnim(Idle, EDirection.DownLeft);
        }

        /// <summary>
        /// Same sequence as SetPrisoner.
        /// </summary>
        public IEnumerator SetMiner(string prefix)
        {
            AnimationPrefix = prefix;
            yield return LoadMainAnims();

            if (_shadow.IsNotNull())
            {
                yield return _shadow.SetUp(null);
            }

            LoopAnim(Idle, EDirection.DownLeft);
        }

        /// <summary>
        /// Same loading as SetPrisoner but starts no loop, so the caller must pick the first
        /// animation.
        /// </summary>
        public IEnumerator SetSnake(string prefix)
        {
            AnimationPrefix = prefix;
            yield return LoadMainAnims();

            if (_shadow.IsNotNull())
            {
                yield return _shadow.SetUp(null);
            }
        }

        /// <summary>
        /// The override table id is prefix plus suffix. If that table is not valid, the fallback
        /// prefix is loaded without a suffix. OverridenAnimationPrefix keeps the requested prefix,
        /// so HasAnimOverride turns true if the fallback loads. The idle loop restarts either way.
        /// </summary>
        public IEnumerator OverrideAnimation(string overrideAnimationPrefix, string suffix, EDirection direction, string fallbackAnimationPrefix = null)
        {
            OverridenAnimationSuffix = suffix;
            OverridenAnimationPrefix = overrideAnimationPrefix;

            yield return LoadAnims(overrideAnimationPrefix, suffix, OverrideAnims);

            if (!HasAnimOverride && !string.IsNullOrEmpty(fallbackAnimationPrefix))
            {
                OverrideAnims.Clear();
                Debug.LogWarning($"Try to fallback to {fallbackAnimationPrefix}.", this);
                yield return LoadAnims(fallbackAnimationPrefix, null, OverrideAnims);

                if (!HasAnimOverride)
                {
                    Debug.LogWarning($"Couldn't find an animations table for {fallbackAnimationPrefix}!", this);
                }
            }
            LoopAnim(Idle, direction);
        }

        /// <summary>
        /// Drops override tables and immediately loops idle from the main tables.
        /// </summary>
        public IEnumerator ResetAnimation(EDirection direction)
        {
            UnloadOverrideAnims();

            LoopAnim(Idle, direction);
            yield break;
        }

        /// <summary>
        /// Drops override tables without restarting a loop, so the players keep their current
        /// animations until the next play call.
        /// </summary>
        public void ClearAnimationOverride(EDirection direction)
        {
            UnloadOverrideAnims();
        }


        /// <summary>
        /// Shows the given sprite first, then plays each named animation in turn. Show is called
        /// after each animation starts, so the view becomes visible on an animation frame rather
        /// than on a hidden renderer. It ends in an idle loop.
        /// </summary>
        public IEnumerator Reveal(Sprite firstSprite, params string[] anims)
        {
            CancelLoop();
            _animPlayer.Renderer.sprite = firstSprite;
            foreach (string anim in anims)
            {
                WaitForRentetorCoroutine routine = CoroutineHelper.StartCoroutine(PlayAnimRoutine(anim, _latestDirection, null));
                Show();
                yield return routine;
            }

            LoopAnim(Idle, CurrentDirection);
            Show();
        }

        public void ResetDirection(EDirection direction)
        {
            LoopAnim(Idle, direction);
        }

        /// <summary>
        /// Stops ticking and clears the current animation on every player. Resume only restarts
        /// ticking and does not bring back what Freeze cleared.
        /// </summary>
        public void Freeze()
        {
            StopTick();
            _animPlayer.ClearCurrent();
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                animPlayer.ClearCurrent();
            }
        }

        public void Resume()
        {
            InitTick();
        }

        public void ForceLoop(string anim, EDirection direction)
        {
            LoopAnim(anim, direction);
        }

        /// <summary>
        /// Also clears _currentLoopAnim, so PlayAnimRoutine will not resume any loop afterwards.
        /// </summary>
        public void CancelLoop()
        {
            if (!HasAnimPlayer())
            {
                return;
            }
            _currentLoopAnim = null;
            _animPlayer.CancelLoop();
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                animPlayer.CancelLoop();
            }
        }

        public void PlayLoop(string loop, EDirection direction)
        {
            LoopAnim(loop, direction);
        }

        /// <summary>
        /// Pairs players by index: this view's layered players followed by its main player, against
        /// the other view's in the same order. Every player here is cleared first, and only the
        /// shorter count is copied.
        /// </summary>
        public void CopyAnims(CharacterInstanceView toCopy)
        {
            SetLatestDirection(toCopy._latestDirection);
            using (_layeredAnimPlayers.Pool(out List<CharacterAnimPlayer> fromAnims))
            using (toCopy._layeredAnimPlayers.Pool(out List<CharacterAnimPlayer> toAnims))
            {
                fromAnims.AddNotNullNoDuplicate(_animPlayer);
                toAnims.AddNotNullNoDuplicate(toCopy._animPlayer);

                ClearAll();
                for (int i = 0, count = Mathf.Min(fromAnims.Count, toAnims.Count); i < count; i++)
                {
                    fromAnims[i].Copy(toAnims[i]);
                }
            }
        }

        /// <summary>
        /// Applied to all players so layered parts stay frame-aligned.
        /// </summary>
        public void SkipFrames(int count)
        {
            _animPlayer?.SkipFrames(count);
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                animPlayer.SkipFrames(count);
            }
        }

        public void ClearAll()
        {
            _animPlayer?.ClearAll();
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                animPlayer.ClearAll();
            }
        }

        /// <summary>
        /// Uses its own pooled list instead of CompositeAnims, so checking does not disturb a
        /// composite in use. The main-table result is added to the same list, and any entry with
        /// sprites counts.
        /// </summary>
        public bool HasAnimation(string animName)
        {
            using (PoolableList<OrientedMsAnimation>.Pool(out List<OrientedMsAnimation> compositeAnims))
            {
                OrientedMsAnimation anim = GetAnimation(animName, CurrentDirection, null, compositeAnims);
                compositeAnims.AddNotNullNoDuplicate(anim);

                foreach (OrientedMsAnimation animation in compositeAnims)
                {
                    if (!animation.Sprites.IsNullOrEmpty())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Paths with fewer than two nodes only turn the unit. Longer paths raise the start
        /// callback, walk each straight line in order, idle facing the final direction and raise
        /// the end callback. Only then does it wait for the side routines that climb and drop
        /// modules added along the way.
        /// </summary>
        public virtual IEnumerator WalkPath(PathContext path)
        {
            if (path.path.Nodes.Count < 2)
            {
                EDirection finalDirection = path.GetFinalDirection();
                if (!path.IgnoreAnimations)
                {
                    LoopAnim(Idle, finalDirection);
                }
            }
            else
            {
                _onPathStart?.Invoke(path);
                path.path.OnAgentStart();

                Debug.Log($"<color=blue>{name}</color> : <color=yellow>{path.Lines.Count} lines</color>");
                using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
                {
                    foreach (StraightLine line in path.Lines)
                    {
                        yield return WalkLine(path, line, routines);
                    }

                    EDirection finalDirection = path.GetFinalDirection();
                    if (!path.IgnoreAnimations)
                    {
                        LoopAnim(Idle, finalDirection);
                    }

                    path.path.OnAgentArrived();
                    _onPathEnd?.Invoke(path);
                    yield return routines.WaitForRoutines();
                }
            }
        }

        /// <summary>
        /// With setSortingOrder, a null node resets sorting to 0, while the position changes only
        /// for a non-null node. Without a sprite renderer, only the node is stored.
        /// </summary>
        public void SetNode(Node node, bool setSortingOrder = true)
        {
            _currentNode = node;
            if (_spriteRenderer.IsNull())
            {
                return;
            }
            if (setSortingOrder) SetSortingOrder(node?.Coordinates.z ?? 0);
            if (node != null)
            {
                SetPosition(_currentNode.ElevatedPosition);
            }
        }

        public void SetNodeOnly(Node node)
        {
            _currentNode = node;
        }

        /// <summary>
        /// A null weapon or sheet becomes a null weapon with the default variant.
        /// </summary>
        public void SetWeapon(WeaponInstance weapon)
        {
            SetWeapon(weapon?.Sheet?.EquippedWeaponSystemSuffix, weapon?.Sheet?.VariantPrefix);
        }

        /// <summary>
        /// An empty variant becomes "classic" before comparing, so SetWeapon("Rifle", null)
        /// followed by SetWeapon("Rifle", "classic") counts as no change and the idle loop is not
        /// restarted.
        /// </summary>
        public void SetWeapon(string weapon, string variant)
        {
            variant = variant.IsNullOrEmpty() ? "classic" : variant;
            bool changed = weapon != _weapon || _weaponVariant != variant;
            _weapon = weapon;
            _weaponVariant = variant;

            if (changed && PlayIdleOnEquipWeapon)
            {
                if (!_dead)
                {
                    LoopAnim(Idle, _latestDirection);
                }
            }
        }

        /// <summary>
        /// Only waits the configured delay; subclasses may add animation.
        /// </summary>
        public virtual IEnumerator PrepareAttack(EDirection direction)
        {
            yield return new RentetorWaitForSeconds((float)_delayBeforeAttack);
        }

        public virtual IEnumerator Attack(EDirection direction)
        {
            string animName = AttackAnim;
            yield return PlayAnimRoutine(animName, direction, null);
        }

        /// <summary>
        /// Returns no routine; subclasses can supply one.
        /// </summary>
        public virtual IEnumerator AfterAttack()
        {
            return null;
        }

        public virtual float GetAttackDuration(EDirection direction)
        {
            return GetAnimDuration(AttackAnim, direction);
        }

        /// <summary>
        /// Uses a pooled list instead of CompositeAnims, so it can be called while another routine
        /// relies on the shared list.
        /// </summary>
        public float GetAnimationDuration(string animName, EDirection direction)
        {
            using (PoolableList<OrientedMsAnimation> poolableList = PoolableList<OrientedMsAnimation>.Pool())
            {
                OrientedMsAnimation anim = GetAnimation(animName, direction, null, poolableList.List);
                return GetAnimDuration(anim, poolableList.List);
            }
        }

        /// <summary>
        /// For characters, attackerWeapon is lowercased, so it must not be null there. A grenade
        /// first tries the grenade sequence and falls through to a normal hit if that played
        /// nothing. A laser loops the hit animation during an 11-frame blink. Other hits play once,
        /// blink, then resume the saved loop.
        /// </summary>
        public virtual IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            if (!HasAnimPlayer())
            {
                yield break;
            }

            if (direction == EDirection.None)
            {
                direction = CurrentDirection;
            }

            // Shared list is reset here so the laser and standard branches start from an empty
            // composite.
            CompositeAnims.Clear();
            // Only play grenade animations for characters, not vehicles or prisoners.
            if (_isCharacter)
            {
                if (attackerWeapon.ToLower() == "grenade")
                {
                    using (PoolableWrapper<bool> playedAnim = PoolableWrapper<bool>.Pool())
                    {
                        yield return TakeDamageGrenade(direction, attackerWeapon, playedAnim);
                        if (playedAnim.value)
                        {
                            yield break;
                        }
                    }
                }
                else if (attackerWeapon.ToLower() == "laser")
                {
                    OrientedMsAnimation laserHit = GetHitAnim(direction, attackerWeapon, CompositeAnims, out EDirection laserAnimDirection);
                    LoopAnim(laserHit, CompositeAnims, laserAnimDirection, false);
                    yield return HitBlink(11 * Tick.FrameDuration);
                    if (!_dead)
                    {
                        LoopAnim(Idle, laserAnimDirection);
                    }
                    yield break;
                }
            }

            OrientedMsAnimation hit = GetHitAnim(direction, attackerWeapon, CompositeAnims, out EDirection animDirection);
            // Skipping an animation that is already showing keeps repeated hits from restarting
            // it.
            if (IsCurrentAnim(hit, CompositeAnims))
            {
                yield break;
            }
            float hitDuration = GetAnimDuration(hit, CompositeAnims);
            // CancelLoop nulls _currentLoopAnim, so the name is saved and restored to resume the
            // same loop after the hit.
            string loop = _currentLoopAnim;
            CancelLoop();
            _currentLoopAnim = loop;

            PlayAnim(hit, CompositeAnims, animDirection);
            yield return HitBlink(hitDuration);

            CompositeAnims.Clear();
            // Die may have started during the blink. Resuming the loop only when the death
            // animation is not current keeps a dying unit from snapping back to idle.
            OrientedMsAnimation deathAnim = GetAnimation(Death, animDirection, attackerWeapon, CompositeAnims);
            if (!IsCurrentAnim(deathAnim, CompositeAnims))
            {
                LoopAnim(_currentLoopAnim, animDirection);
            }
        }

        /// <summary>
        /// Toggles red and white once per iteration, and each iteration spans two frames. At 60 fps
        /// with a 0.2 s duration that is six iterations, red, white, red, white, red, white, before
        /// ending on white. SetColor keeps a hidden unit transparent throughout.
        /// </summary>
        public IEnumerator HitBlink(float duration)
        {
            float timer = 0;
            bool on = true;
            while (timer < duration)
            {
                Color color = on ? Color.red : Color.white;
                SetColor(color);
                on = !on;

                if (_dead)
                {
                    SetColor(Color.white);
                    yield break;
                }

                yield return null;
                timer += Time.deltaTime;
                yield return null;
                timer += Time.deltaTime;
            }

            SetColor(Color.white);
        }

        /// <summary>
        /// Marks the unit dead before animating, so any running HitBlink stops. The death animation
        /// plays with cancelLoop, so no loop resumes after it.
        /// </summary>
        public virtual IEnumerator Die(EDirection direction, string attackerWeapon = null)
        {
            if (direction == EDirection.None)
            {
                direction = CurrentDirection;
            }

            _dead = true;
            Debug.Log($"{name} die anim", gameObject);
            HideShadow(true);
            yield return PlayAnimRoutine(Death, direction, attackerWeapon, true);
            Debug.Log($"{name} dead", gameObject);
        }

        /// <summary>
        /// Puts the last death frame straight onto the sprite renderer without playing anything.
        /// Without a death animation the sprite becomes null.
        /// </summary>
        public void ShowCorpse(EDirection direction)
        {
            if (direction == EDirection.None)
            {
                direction = CurrentDirection;
            }
            _dead = true;
            ClearAll();
            OrientedMsAnimation deadAnim = GetAnimation(Death, direction, null, null);
            _spriteRenderer.sprite = deadAnim?.Sprites.Last();
        }

        /// <summary>
        /// Flickers three times between 0.2 and full alpha, one tick frame each, then fades
        /// linearly from 1 to 0 over 0.2 s; at 0.1 s alpha is 0.5. It ends at exactly zero because
        /// the loop may stop just short of it.
        /// </summary>
        public IEnumerator HideDead()
        {
            if (_shadow.IsNotNull())
            {
                _shadow.Show(false);
            }
            float duration = 0.2f;
            float timer = 0;
            Debug.Log($"{name} hide dead anim", gameObject);
            for (int i = 0; i < 3; i++)
            {
                SetColor(Color.white.SetAlpha(0.2f));
                yield return Tick.WaitForFrames();

                SetColor(Color.white);
                yield return Tick.WaitForFrames();
            }

            while (timer < duration)
            {
                float t = Mathf.Lerp(1, 0, timer / duration);
                SetColor(Color.white.SetAlpha(t));
                yield return null;
                timer += Time.deltaTime;
            }
            Debug.Log($"{name} hided dead anim", gameObject);

            SetColor(Color.white.SetAlpha(0));
        }

        /// <summary>
        /// Clears the dead flag first so later hits and weapon changes animate normally again.
        /// </summary>
        public IEnumerator Reviving()
        {
            _dead = false;
            Debug.Log($"{name} revive anim", gameObject);
            HideShadow(false);
            yield return PlayAnimRoutine(Revive, CurrentDirection, null);
            LoopAnim(Idle, CurrentDirection);
            Debug.Log($"{name} alive", gameObject);
        }

        public virtual void Reveal()
        {
            Show();
        }

        /// <summary>
        /// The flag is cleared before SetColor, which would otherwise force alpha to zero.
        /// </summary>
        public void Show()
        {
            _hidden = false;
            SetColor(Color.white);
            if (_shadow.IsNotNull())
            {
                _shadow.Show(true);
            }
            Depth.SafeSetEnabled(true);
        }

        /// <summary>
        /// Only the flag changes; colours stay as they are until the next SetColor.
        /// </summary>
        public void SetVisible()
        {
            _hidden = false;
        }

        public void Hide()
        {
            _hidden = true;
            SetColor(new Color(0, 0, 0, 0));
            if (_shadow.IsNotNull())
            {
                _shadow.Show(false);
            }
            Depth.SafeSetEnabled(false);
        }

        /// <summary>
        /// Makes the renderers clear without setting _hidden, so Visible still reports true.
        /// </summary>
        internal void SetTransparent()
        {
            SetColor(Color.clear);
            ClearAll();
            if (_shadow.IsNotNull())
            {
                _shadow.Show(false);
            }
        }

        internal void Shadow(bool toggle)
        {
            if (_shadow.IsNotNull())
            {
                _shadow.Show(toggle);
            }
        }

        /// <summary>
        /// Goes through ApplyColor rather than SetColor, so the colour applies even while hidden,
        /// and the shadow gets the same colour.
        /// </summary>
        public void ForceSetColor(Color color)
        {
            ApplyColor(color);
            if (_shadow.IsNotNull())
            {
                _shadow.ForceSetColor(color);
            }
        }

        /// <summary>
        /// Alpha becomes 0.5 when alphad and 1 otherwise, on every player, the shadow and the depth
        /// component.
        /// </summary>
        public void SetAlpha(bool alphad)
        {
            if (_hidden || _ignoreAlphad)
            {
                return;
            }

            float alpha = alphad ? 0.5f : 1f;
            _animPlayer.Renderer.SafeSetAlpha(alpha);
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                animPlayer.Renderer.SafeSetAlpha(alpha);
            }

            if (_shadow.IsNotNull())
            {
                _shadow.Set(alphad);
            }

            _characterDepth.SetAlphad(alphad);
        }

        /// <summary>
        /// Re-applies the current position so depth and the boss transparency check refresh.
        /// </summary>
        public void UpdatePosition()
        {
            SetPosition(transform.position);
        }

        /// <summary>
        /// Runs one colour lerp per player in parallel and completes when all have finished.
        /// </summary>
        public IEnumerator LerpColor(Color target, float duration)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                _animPlayer.Renderer.Lerp(target, duration).StartAndAddRoutine(routines);
                foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
                {
                    animPlayer.Renderer.Lerp(target, duration).StartAndAddRoutine(routines);
                }

                yield return routines.WaitForRoutines();
            }
        }

        /// <summary>
        /// Starts the shadow fade without waiting for it.
        /// </summary>
        public void HideShadow(bool hide = true)
        {
            if (_shadow.IsNotNull())
            {
                _shadow.FadeAsync(hide);
            }
        }

        /// <summary>
        /// When showing, the flag is cleared first so the lerp is not forced transparent. When
        /// hiding, it is set only after the fade so the fade stays visible. The shadow fade is
        /// awaited while the colour lerp runs alongside it.
        /// </summary>
        public IEnumerator Show(float duration, bool show)
        {
            if (show)
            {
                _hidden = false;
                Depth.SafeSetEnabled(true);
            }
            Color targetColor = show ? Color.white : Color.white.SetAlpha(0);
            WaitForRentetorCoroutine color = CoroutineHelper.StartCoroutine(LerpColor(targetColor, duration));

            if (_shadow.IsNotNull())
            {
                yield return _shadow.Fade(!show, duration);
            }

            yield return color;

            if (!show)
            {
                _hidden = true;
                Depth.SafeSetEnabled(false);
            }
        }

        /// <summary>
        /// Sets both the main renderer and the sorting group, when one is assigned.
        /// </summary>
        public void SetLayerOrder(int sortingLayer, int sortingOrder)
        {
            SpriteRenderer renderer = _animPlayer.Renderer;
            renderer.sortingLayerID = sortingLayer;
            renderer.sortingOrder = sortingOrder;
            if (!_sortingGroup.SafeIsUnityNull())
            {
                _sortingGroup.sortingLayerID = sortingLayer;
                _sortingGroup.sortingOrder = sortingOrder;
            }
        }

        public void IncreaseSortingOrder()
        {
            if (!_sortingGroup.SafeIsUnityNull())
            {
                _sortingGroup.sortingOrder++;
            }
        }

        /// <summary>
        /// Sorting follows node z, so units on higher tiles draw over lower ones.
        /// </summary>
        public void SetSortingOrder(int order)
        {
            if (_animPlayer.IsNotNull() && _animPlayer.Renderer.IsNotNull())
            {
                _animPlayer.Renderer.sortingOrder = order;
            }

            if (!_sortingGroup.SafeIsUnityNull())
            {
                _sortingGroup.sortingOrder = order;
            }
        }

        /// <summary>
        /// The layer name comes from the sprite renderer and the order from the main player's
        /// renderer. Both default to empty and 0 when the sprite renderer is missing.
        /// </summary>
        public void GetSorting(out string sortingLayer, out int sortingOrder)
        {
            if (Renderer.IsNotNull())
            {
                sortingLayer = Renderer.sortingLayerName;
                sortingOrder = _animPlayer.Renderer.sortingOrder;
            }
            else
            {
                sortingLayer = string.Empty;
                sortingOrder = 0;
            }
        }

        /// <summary>
        /// Starts from a zero-size rect at the renderer position and grows it by each active
        /// player's world rect. Returns true only if at least one player contributed.
        /// </summary>
        public bool TryGetWorldRect(out Rect rect)
        {
            rect = new Rect(RendererPosition, Vector2.zero);

            bool hasChanged = TryExpandRect(_animPlayer, ref rect);

            if (_layeredAnimPlayers.IsNullOrEmpty())
            {
                return hasChanged;
            }
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                hasChanged |= TryExpandRect(animPlayer, ref rect);
            }
            return hasChanged;
        }

        /// <summary>
        /// When a depth component exists, it receives the material instead of the renderers.
        /// </summary>
        protected void SetMaterial(Material sharedMaterial)
        {
            CharacterDepth depth = Depth;
            if (depth.IsNotNull())
            {
                depth.SetCharacterMaterial(sharedMaterial);
                return;
            }
            SetMaterialIgnoreDepth(sharedMaterial);
        }

        /// <summary>
        /// Duplicate renderers are collected once, so a renderer shared by two players is assigned
        /// once.
        /// </summary>
        public void SetMaterialIgnoreDepth(Material sharedMaterial)
        {
            using (PoolableList<SpriteRenderer>.Pool(out List<SpriteRenderer> renderers))
            {
                renderers.AddNotNullNoDuplicate(Renderer);
                foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
                {
                    renderers.AddNotNullNoDuplicate(animPlayer?.Renderer);
                }
                foreach (SpriteRenderer spriteRenderer in renderers)
                {
                    spriteRenderer.sharedMaterial = sharedMaterial;
                }
            }
        }
        
        /// <summary>
        /// An empty animation name falls back to Activate.
        /// </summary>
        public IEnumerator ActivateInteractible(EDirection direction, string animation = "")
        {
            Debug.Log($"{name} activate anim", gameObject);
            yield return PlayAnimRoutine(animation.IsNullOrEmpty() ? Activate : animation, direction, null);
        }

        /// <summary>
        /// The unit faces the vehicle, or keeps its last direction when both share a node. With an
        /// enter animation, it moves for the animation's tick length to a point above the vehicle
        /// node while the animation plays. Without one, it slides for 0.5 s to a point below the
        /// node while fading out. Either way it ends transparent.
        /// </summary>
        internal IEnumerator EnterVehicle(VehicleInstance vehicle)
        {
            EDirection direction = CurrentNode.DirectionTo(vehicle.CurrentNode);
            if (direction == EDirection.None)
            {
                direction = _latestDirection;
            }
            if (_shadow.IsNotNull())
            {
                _shadow.Show(false);
            }

            _vehicle = vehicle.Sheet.Prefix;
            float timer = 0;
            float duration = 0.5f;
            Vector3 initialPosition = transform.position;
            Vector3 targetPosition = vehicle.CurrentNode.ElevatedPosition
                                     + VerticalOffset * vehicle.Sheet.Height * Vector3.down;
            
            // For Height 2, the target is 0.5 units above the elevated node instead of 0.5 below.
            if (GetAnimation(Enter, direction, null, null) is { } enter)
            {
                _onJump?.Invoke(vehicle.Occupant);

                targetPosition = vehicle.CurrentNode.ElevatedPosition
                                 + VerticalOffset * vehicle.Sheet.Height * Vector3.up;
                
                duration = enter.TickDuration * Tick.FrameDuration;
                WaitForRentetorCoroutine routine = CoroutineHelper.StartCoroutine(PlayAnimRoutine(Enter, direction, null, true));
                
                while (timer < duration)
                {
                    timer += Time.deltaTime;
                    float t = Mathf.Clamp(timer / duration, 0, 1);
                    Vector3 position = Vector3.Lerp(initialPosition, targetPosition, t);
                    SetPosition(position);
                    yield return null;
                }

                yield return routine;
                SetTransparent();
                yield break;
            }
            
            // _vehicle is already set, so the current loop is looked up in its vehicle variant.
            LoopAnim(_currentLoopAnim, direction);
            Color initialColor = _spriteRenderer.color;
            Color targetColor = new(0, 0, 0, 0);
            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp(timer / duration, 0, 1);
                Vector3 position = Vector3.Lerp(initialPosition, targetPosition, t);
                SetPosition(position);
                ApplyColor(Color.Lerp(initialColor, targetColor, t));
                yield return null;
            }

            SetTransparent();
        }


        /// <summary>
        /// The unit starts above the vehicle. When the target node is the vehicle's own node it
        /// stays there, sorted higher by the vehicle height. The exit animation uses the direction
        /// toward the node, while the latest direction comes from the vehicle. Without an exit
        /// animation it fades in from transparent over 0.5 s.
        /// </summary>
        internal IEnumerator ExitVehicle(CharacterInstance unit, VehicleInstance vehicle, Node node)
        {
            EDirection direction = vehicle.CurrentNode.DirectionTo(node);

            if (_shadow.IsNotNull())
            {
                _shadow.Show(true);
            }

            _vehicle = vehicle.Sheet.Prefix;

            Vector3 initialPosition = vehicle.transform.position
                                      + VerticalOffset * vehicle.Sheet.Height * Vector3.up;
            Vector3 targetPosition = node.ElevatedPosition;
            if (node == vehicle.CurrentNode)
            {
                direction = _latestDirection;
                targetPosition = initialPosition;
                SetSortingOrder(vehicle.CurrentNode.Coordinates.z + vehicle.Sheet.Height);
            }
            else
            {
                SetSortingOrder(node.Coordinates.z);
            }

            SetLatestDirection(vehicle.CurrentDirection);

            float timer = 0;
            float duration = 0.5f;
            
            if (GetAnimation(Exit, direction, null, null) is { } exit)
            {
                _onJump?.Invoke(unit);

                duration = exit.TickDuration * Tick.FrameDuration;

                // The position is set to the target before the animation starts; the loop below
                // then lerps from above the vehicle to the target.
                SetPosition(targetPosition);
                WaitForRentetorCoroutine routine = CoroutineHelper.StartCoroutine(PlayAnimRoutine(Exit, direction, null));
                ApplyColor(Color.white);

                while (timer < duration)
                {
                    timer += Time.deltaTime;
                    float t = Mathf.Clamp(timer / duration, 0, 1);
                    Vector3 position = Vector3.Lerp(initialPosition, targetPosition, t);
                    SetPosition(position);
                    yield return null;
                }
                yield return routine;
                _vehicle = null;
                LoopAnim(Idle, _latestDirection);
                yield break;
            }

            ApplyColor(Color.white);
            LoopAnim(Idle, direction);
            _vehicle = null;
            Color initialColor = new(0, 0, 0, 0);
            Color targetColor = Color.white;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp(timer / duration, 0, 1);
                Vector3 position = Vector3.Lerp(initialPosition, targetPosition, t);
                SetPosition(position);
                ApplyColor(Color.Lerp(initialColor, targetColor, t));
                yield return null;
            }

            LoopAnim(Idle, _latestDirection);
        }

        /// <summary>
        /// Up-facing directions swap to their down-facing counterparts so the victory loop plays
        /// from the front set.
        /// </summary>
        public void PlayVictory()
        {
            EDirection dir = _latestDirection;
            switch (_latestDirection)
            {
                case EDirection.UpLeft:
                    dir = EDirection.DownLeft;
                    break;
                case EDirection.UpRight:
                    dir = EDirection.DownRight;
                    break;
            }

            LoopAnim(Victory, dir);
        }

        public void PlayLoopAnim(string animName, EDirection direction)
        {
            LoopAnim(animName, direction);
        }

        public void ShowShadow(bool toggle)
        {
            Shadow(toggle);
        }

        /// <summary>
        /// Only the two up directions count as back-facing; every other value, None included, is
        /// front.
        /// </summary>
        public static bool IsFront(EDirection direction)
        {
            switch (direction)
            {
                case EDirection.UpLeft:
                case EDirection.UpRight:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Left-facing directions return false; every other value, None included, returns true.
        /// </summary>
        public static bool GetFlip(EDirection direction)
        {
            switch (direction)
            {
                case EDirection.UpLeft:
                case EDirection.DownLeft:
                    return false;
                default:
                    return true;
            }
        }

        public static string GetOrientation(EDirection direction)
        {

            if (!IsFront(direction))
            {
                return Back;
            }
            return Front;
        }

        /// <summary>
        /// Static, so every instance raises the same callbacks.
        /// </summary>
        protected static Action<PathContext, EDirection, bool, float> _onPath;
        protected static Action<PathContext> _onPathStart;
        protected static Action<PathContext> _onPathEnd;
        protected static Action<PathContext> _onJumpEnd;

        /// <summary>
        /// Each callback is removed before it is added, so calling this twice with true leaves one
        /// subscription. Passing false only unsubscribes.
        /// </summary>
        public static void Listen(Action<PathContext> startCallback, Action<PathContext, EDirection, bool, float> callback, Action<PathContext> endCallback,
            Action<PathContext> jumpEndCallback, bool toggle)
        {
            _onPathStart -= startCallback;
            _onPath -= callback;
            _onPathEnd -= endCallback;
            _onJumpEnd -= jumpEndCallback;

            if (toggle)
            {
                _onPathStart += startCallback;
                _onPath += callback;
                _onPathEnd += endCallback;
                _onJumpEnd += jumpEndCallback;
            }
        }

        /// <summary>
        /// Raised with the occupant or unit when a vehicle enter or exit animation exists.
        /// </summary>
        protected static Action<CharacterInstance> _onJump;
        public static void Listen(Action<CharacterInstance> jump, bool toggle)
        {
            _onJump -= jump;
            if (toggle)
            {
                _onJump += jump;
            }

        }

        /// <summary>
        /// A sewer segment runs its own routine and then marks the next node reached once.
        /// Otherwise the move loop starts and the unit steps node by node until the path index
        /// reaches the line's end index.
        /// </summary>
        protected virtual IEnumerator WalkLine(PathContext path, StraightLine line, List<WaitForRentetorCoroutine> routines)
        {
            if (CharacterAnimsHelper.TryGetSewer(path, line, out IEnumerator sewerRoutine))
            {
                using (WalkLineContext context = CharacterAnimsHelper.GetWalkLineContext(path, line, _moveConfiguration))
                {
                    yield return sewerRoutine;
                    OnReachNode(context);
                }
            }
            else
            {
                if (!path.IgnoreAnimations)
                {
                    LoopAnim(Move, line.direction);
                }
                Debug.Log($"<color=blue>{name}</color> Walk <color=yellow>{line}</color>");

                while (path.path.CurrentIndex < line.endIndex)
                {
                    yield return GoToNextNode(path, line, routines);
                }
            }
        }

        /// <summary>
        /// The context is disposed when this coroutine ends. For jumps the order is climb, start
        /// the jump animation, hide the shadow, move, wait for the before-jump animation, then
        /// finish the jump.
        /// </summary>
        protected virtual IEnumerator GoToNextNode(PathContext path, StraightLine line, List<WaitForRentetorCoroutine> routines)
        {
            using WalkLineContext context = CharacterAnimsHelper.GetWalkLineContext(path, line, _moveConfiguration);

            _onPath?.Invoke(path, context.line.direction, context.jump, context.duration);


            if (context.jump && !context.path.IgnoreAnimations)
            {
                yield return ClimbRoutine(context, routines);
                yield return PrepareJump(context);
                HideShadow(true);
            }

            yield return GoToNextNode(context);

            if (context.beforeJump != null)
            {
                yield return context.beforeJump;
            }

            if (context.jump)
            {
                yield return JumpEnd(context, routines);
            }
        }

        /// <summary>
        /// Returns null when the current node has no climb module, so the caller's yield just
        /// passes.
        /// </summary>
        private IEnumerator ClimbRoutine(WalkLineContext context, List<WaitForRentetorCoroutine> routines)
        {
            if (context.path.Graph.TryFindPropModuleGeneric(CurrentNode, out IClimb climb))
            {
                return climb.OnClimb(context, routines);
            }

            return null;
        }

        /// <summary>
        /// While moving, sorting uses the higher z of the two nodes; from z 1 to z 3 it is 3 for
        /// the whole step. On an upward jump the node is reached before the lerp. Otherwise it is
        /// reached afterwards and SetNode snaps the unit onto the new node's elevated position.
        /// </summary>
        private IEnumerator GoToNextNode(WalkLineContext context)
        {
            SetSortingOrder(Mathf.Max(context.current.Coordinates.z, context.nextNode.Coordinates.z));

            bool setBefore = context.JumpUp;
            if (setBefore)
            {
                OnReachNode(context);
            }

            yield return LerpToTarget(context);

            if (!setBefore)
            {
                OnReachNode(context);
                SetNode(_currentNode);
            }
        }

        /// <summary>
        /// Sorting is set from the next node before ReachCurrentNode advances the path.
        /// </summary>
        private void OnReachNode(WalkLineContext context)
        {
            SetSortingOrder(context.nextNode.Coordinates.z);
            ReachCurrentNode(context.path);
        }

        /// <summary>
        /// Moves once per frame until the duration passes; a zero duration moves nothing and leaves
        /// SetNode to place the unit. The height curve lifts only the renderers on a flat jump.
        /// Otherwise the curve value interpolates between start and target y, and Mathf.Lerp clamps
        /// it, so values above 1 stay at the target height.
        /// </summary>
        private IEnumerator LerpToTarget(WalkLineContext context)
        {
            float timer = 0f;
            Vector3 initialPosition = transform.position;
            Vector3 targetPosition = context.nextNode.ElevatedPosition;

            while (timer < context.duration)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp(timer / context.duration, 0, 1);
                Vector3 position = Vector3.Lerp(initialPosition, targetPosition, t);

                float elevation = context.LerpElevation(t);
                SetPosition(position, elevation);

                if (context.heightCurve != null)
                {
                    float heightOffset = context.heightCurve.Evaluate(t);
                    if (context.jumpOver && context.delta == 0)
                    {
                        // only elevate the renderer but NOT the depth
                        SetPosYLocal(heightOffset);
                    }
                    else
                    {
                        // fake elevation on cliffs
                        float height = Mathf.Lerp(initialPosition.y, targetPosition.y, heightOffset);
                        position = transform.position.SetY(height);
                        SetPosition(position, elevation);
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Clears any renderer lift left from a flat jump before telling the path the node was
        /// reached.
        /// </summary>
        protected void ReachCurrentNode(PathContext path)
        {
            Node node = path.path.NextNode;
            _currentNode = node;
            SetSortingOrder(node?.Coordinates.z ?? 0);
            SetPosYLocal(0);
            path.path.OnReachedNode();
        }

        /// <summary>
        /// Reads the animation context of the next path index. Its before-animation starts as a
        /// separate routine stored on the context, and GoToNextNode waits for it after the move.
        /// </summary>
        private IEnumerator PrepareJump(WalkLineContext context)
        {
            JumpAnimOverride animOverride = null;
            if (context.path.TryGetAnimationContext(context.path.path.CurrentIndex + 1, out JumpAnimationContext animationContext))
            {
                animOverride = animationContext.jumpAnimOverride;
                context.waitAfterJumpEnd = animOverride.waitAfterJumpEnd;
                if (!animationContext.before.animationOverride.IsNullOrEmpty())
                {
                    context.beforeJump = StartJumpBeforeAnimation(context.line.direction, animationContext).StartCoroutine();
                }
            }

            return StartJumpAnimation(context.line.direction, context.lastJump, animOverride);
        }

        /// <summary>
        /// Waits the configured frames, then plays the before-animation. Frames are skipped only
        /// when a start skip is set.
        /// </summary>
        private IEnumerator StartJumpBeforeAnimation(EDirection direction, JumpAnimationContext animationContext)
        {
            string animation = animationContext.before.animationOverride.IsNullOrEmpty() ? Jump : animationContext.before.animationOverride;
            yield return Tick.WaitForFrames(animationContext.before.waitBefore);
            CompositeAnims.Clear();
            OrientedMsAnimation anim = GetAnimation(animation, direction, null, CompositeAnims);
            PlayAnim(anim, CompositeAnims, direction);
            if (animationContext.before.skipJumpFramesStart != 0)
            {
                SkipFrames(animationContext.before.skipJumpFramesStart);
                yield break;
            }
        }

        /// <summary>
        /// An override with a nonzero start skip uses that skip. Otherwise a jump that is not the
        /// last skips 2 frames. The last jump without an override skips nothing and waits 2 frames
        /// instead.
        /// </summary>
        private IEnumerator StartJumpAnimation(EDirection direction, bool isLastJump, JumpAnimOverride animationOverride)
        {
            string animation = animationOverride == null || animationOverride.animationOverride.IsNullOrEmpty() ? Jump : animationOverride.animationOverride;
            CompositeAnims.Clear();
            OrientedMsAnimation anim = GetAnimation(animation, direction, null, CompositeAnims);
            PlayAnim(anim, CompositeAnims, direction);
            int skipFrames = 0;
            if (animationOverride != null && animationOverride.skipJumpFramesStart != 0)
            {
                skipFrames = animationOverride.skipJumpFramesStart;
            }
            else if (!isLastJump)
            {
                skipFrames = 2;
            }
            if (skipFrames > 0)
            {
                SkipFrames(skipFrames);
                yield break;
            }
            yield return Tick.WaitForFrames(2);
        }

        /// <summary>
        /// A drop module's routine joins the list that WalkPath waits on at the end. After the last
        /// jump, or when a wait is configured, the unit waits for the landing animation to finish
        /// before looping Move again.
        /// </summary>
        private IEnumerator JumpEnd(WalkLineContext context, List<WaitForRentetorCoroutine> routines)
        {
            HideShadow(false);
            _onJumpEnd?.Invoke(context.path);

            if (context.path.Graph.TryFindPropModuleGeneric(CurrentNode, out IDrop drop))
            {
                drop.OnDrop().StartAndAddRoutine(routines);
            }

            if (context.lastJump || context.waitAfterJumpEnd > 0)
            {
                SetIdleFallback();
                yield return WaitForAnimEnd(context.waitAfterJumpEnd);
                LoopAnim(Move, context.line.direction);
            }
            else if (!context.lastJump && !context.path.IgnoreAnimations)
            {
                LoopAnim(Move, context.line.direction);
            }
        }

        /// <summary>
        /// Elevation comes from the current node, or 0 without one.
        /// </summary>
        protected void SetPosition(Vector3 position)
        {
            SetPosition(position, _currentNode?.z ?? 0);
        }

        /// <summary>
        /// Depth receives the position minus the current node's elevation offset, together with the
        /// flip for the current direction. Transparency behind the boss or tower is then refreshed
        /// unless the unit is hidden.
        /// </summary>
        protected void SetPosition(Vector3 position, float elevation)
        {
            transform.SetPosition(position);
            if (_characterDepth.IsNotNull() && CurrentNode != null)
            {
                Vector3 nodeOffset = _currentNode.ElevatedPosition - _currentNode.Position;
                _characterDepth.UpdatePosition(position - nodeOffset, elevation, GetFlip(CurrentDirection));

                if (!_hidden && BossHover.Instance.IsNotNull())
                {
                    bool isBehindBoss = BossHover.Instance.IsBehindBossOrTower(this, position);
                    SetAlpha(isBehindBoss);
                }
            }
        }

        protected virtual bool GetFlipLocal(EDirection direction)
        {
            return GetFlip(direction);
        }

        protected virtual bool IsFrontLocal(EDirection direction)
        {
            return IsFront(direction);
        }

        protected virtual string GetOrientationLocal(EDirection direction)
        {
            if (!IsFrontLocal(direction))
            {
                return Back;
            }
            return Front;
        }

        /// <summary>
        /// A missing table only logs a warning; the views keep whatever the players last had.
        /// </summary>
        protected IEnumerator LoadMainAnims()
        {
            yield return LoadAnims(AnimationPrefix, null, MainAnims);

            if (MainAnims.Valid)
            {
                yield break;
            }
            Debug.LogWarning($"Couldn't find an animations table for {AnimationPrefix}!", this);
        }

        /// <summary>
        /// Table id is prefix plus suffix, where a null suffix adds nothing. A case-insensitive
        /// match with the loaded table's id skips the reload. Otherwise the context's previous
        /// handles are released, the new one stored and the layered tables loaded. Ticking restarts
        /// one frame later, and only for a valid context.
        /// </summary>
        private IEnumerator LoadAnims(string prefix, string suffix, CharacterAnimContext animContext)
        {
            if (ApplicationUtility.IsEditorNotPlaying())
            {
                yield break;
            }

            string tableId = prefix + suffix;
            CharacterAnimationsTable loadedTable = animContext.MainAnimsTable.Safe();

            if (tableId.Equals(loadedTable?.Id, StringComparison.InvariantCultureIgnoreCase))
            {
                yield break;
            }

            Stopwatch sw = new();
            sw.Start();

            // Each context keeps its own handles, so loading an override releases only the
            // handles recorded for the previous override load.
            bool isOverride = animContext == OverrideAnims;
            if (isOverride)
            {
                ReleaseOverrideAnimTables();
            }
            else
            {
                ReleaseMainAnimTable();
            }
            AsyncOperationHandle<CharacterAnimationsTable> loadOperation = CharacterAnimationsTable.LoadAsync(tableId);
            yield return loadOperation;
            if (isOverride)
            {
                _overrideAnimationTableLoadOperation = loadOperation;
                _overrideAnimationTable = loadOperation.Result;
            }
            else
            {
                _mainAnimationTableLoadOperation = loadOperation;
                _mainAnimationTable = loadOperation.Result;
            }
            
            
            animContext.MainAnimsTable = loadedTable = loadOperation.Result;
            animContext.LayeredAnimTables.Clear();

            yield return LoadLayeredAnimTables(prefix, suffix, animContext);

            if (!animContext.Valid)
            {
                yield break;
            }

            // Skip frame to reset animation loading
            yield return null;

            InitTick();
            sw.Stop();
            Debug.Log($"<color=yellow>Load {AnimationPrefix} Anims Table</color> took {sw.ElapsedMilliseconds} ms", this);
        }

        /// <summary>
        /// Keyed on the table, so a handle whose load was not recorded is left alone.
        /// </summary>
        private void ReleaseMainAnimTable()
        {
            if (_mainAnimationTable != null)
            {
                Addressables.Release(_mainAnimationTableLoadOperation);
                _mainAnimationTable = null;
            }
        }

        /// <summary>
        /// Every recorded handle is released, including failed loads, then the list is emptied.
        /// </summary>
        private void ReleaseLayeredAnimTables()
        {
            foreach (AsyncOperationHandle<CharacterAnimationsTable> operation in _layeredAnimTableLoadOperations)
            {
                Addressables.Release(operation);
            }
            _layeredAnimTableLoadOperations.Clear();
        }

        private void ReleaseOverrideAnimTables()
        {
            if (_overrideAnimationTable != null)
            {
                Addressables.Release(_overrideAnimationTableLoadOperation);
                _overrideAnimationTable = null;
            }
            foreach (AsyncOperationHandle<CharacterAnimationsTable> operation in _overrideLayeredAnimTableLoadOperations)
            {
                Addressables.Release(operation);
            }
            _overrideLayeredAnimTableLoadOperations.Clear();
        }

        /// <summary>
        /// Override loads keep the main context's layered handles. Each prefix is checked for
        /// existence before loading. Afterwards all layered tables are dropped unless at least one
        /// name contains AnimationPrefix in lower case, and an empty prefix matches any name. The
        /// check uses the main prefix even for override loads.
        /// </summary>
        private IEnumerator LoadLayeredAnimTables(string prefix, string suffix, CharacterAnimContext animContext)
        {
            if (_isCharacter && !_isPlayer)
            {
                yield break;
            }

            if (animContext != OverrideAnims)
            {
                ReleaseLayeredAnimTables();
            }
            using (PoolableList<string> prefixes = PoolableList<string>.Pool())
            {
                FillLayerTablesPrefixes(prefix, suffix, prefixes.List);
                foreach (string layerPrefix in prefixes.List)
                {
                    AsyncOperationHandle<IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> existsAsyncOp = CharacterAnimationsTable.GetExistsAsyncOperation(layerPrefix);
                    yield return existsAsyncOp;

                    if (CharacterAnimationsTable.CheckAndReleaseExistsAsyncOperation(existsAsyncOp))
                    {
                        AsyncOperationHandle<CharacterAnimationsTable> tableLoadOperation = CharacterAnimationsTable.LoadAsync(layerPrefix);
                        yield return tableLoadOperation;
                        if (tableLoadOperation.Status == AsyncOperationStatus.Succeeded)
                        {
                            animContext.LayeredAnimTables.AddNotNullNoDuplicate(tableLoadOperation.Result);
                        }
                        // The handle is kept even when loading failed so it can still be
                        // released.
                        (animContext == OverrideAnims ? _overrideLayeredAnimTableLoadOperations : _layeredAnimTableLoadOperations).Add(tableLoadOperation);
                    }
                    else
                    {
                        Debug.Log($"CharacterAnimationsTable {layerPrefix} does not exist");
                    }
                }

                bool containsPrefix = false;

                // Check if one of the layered tables contains its prefix. That is made to prevent conflicts with override animations.
                foreach (CharacterAnimationsTable layerAnimsTable in animContext.LayeredAnimTables)
                {
                    string filter = AnimationPrefix.IsNullOrEmpty() ? string.Empty : AnimationPrefix.ToLower();
                    containsPrefix |= layerAnimsTable.name.ToLower().Contains(filter);
                }

                if (!containsPrefix)
                {
                    animContext.LayeredAnimTables.Clear();
                }
            }
        }

        /// <summary>
        /// The names are cleared even when no override is loaded. Ticking stops if no main table
        /// remains to animate from.
        /// </summary>
        protected void UnloadOverrideAnims()
        {
            OverridenAnimationPrefix = null;
            OverridenAnimationSuffix = null;
            if (!OverrideAnims.Valid)
            {
                return;
            }

            OverrideAnims.Clear();
            ReleaseOverrideAnimTables();
            if (AnimsTable == null)
            {
                StopTick();
            }
        }

        /// <summary>
        /// With a composite list, each layered table adds its animation in layer order. For
        /// characters without an override, the weapon animation is inserted before the table at the
        /// weapon layer index. The returned value always comes from the main or override table, and
        /// callers prefer the composite list when it is not empty.
        /// </summary>
        protected OrientedMsAnimation GetAnimation(string animName, EDirection direction, string attackerWeapon = null, List<OrientedMsAnimation> compositeAnims = null)
        {
            if (compositeAnims is not null)
            {
                OrientedMsAnimation weaponAnim = null;
                for (int i = 0, count = LayeredAnimTables.Count; i < count; i++)
                {
                    if (i == CharacterAnimsHelper.WeaponLayerIndex && _isCharacter && !HasAnimOverride)
                    {
                        TryAddWeapon(animName, direction, _weapon, _weaponVariant, attackerWeapon, compositeAnims);
                    }

                    TryAddCompositeAnim(LayeredAnimTables[i], animName, direction, attackerWeapon, compositeAnims);
                }

                if (compositeAnims.Count == 1 && compositeAnims[0] == weaponAnim)
                {
                    compositeAnims.Clear();
                }
            }

            return GetAnimLocal(AnimsTable, animName, _weapon, attackerWeapon, _vehicle, GetOrientationLocal(direction));
        }

        protected virtual OrientedMsAnimation GetAnimLocal(CharacterAnimationsTable animsTable, string animName,
            string equippedWeapon, string attackerWeapon, string vehicle, string direction, bool onlyAuthorizedFallbacks = false)
        {
            return CharacterAnimsHelper.GetAnim(animsTable, animName, equippedWeapon, attackerWeapon, vehicle, direction, onlyAuthorizedFallbacks);
        }

        /// <summary>
        /// Inside GetAnimation's loop the layered tables are never empty, so the last argument is
        /// true whenever this is reached from there.
        /// </summary>
        protected virtual void TryAddCompositeAnim(CharacterAnimationsTable table, string animName, EDirection direction, string attackerWeapon, List<OrientedMsAnimation> anims)
        {
            string orientation = GetOrientationLocal(direction);
            OrientedMsAnimation anim = GetAnimLocal(table, animName, _weapon, attackerWeapon, _vehicle, orientation, LayeredAnimTables.Count > 0);
            CharacterAnimsHelper.TryAdd(anim, orientation, _weapon, attackerWeapon, anims);
        }

        private void ReleaseWeaponAnimTable()
        {
            if (_weaponAnimTable != null)
            {
                Addressables.Release(_weaponAnimTableLoadOperation);
                _weaponAnimTable = null;
            }
        }

        /// <summary>
        /// Releases the previous weapon table and loads one on each call, blocking with
        /// WaitForCompletion. With an override suffix the id is suffix, variant and weapon joined,
        /// for example "MummyclassicRifle". Without a found table, the lookup gets a null table.
        /// </summary>
        private OrientedMsAnimation TryAddWeapon(string animName, EDirection direction, string playerWeapon, string weaponVariant, string attackerWeapon, List<OrientedMsAnimation> anims)
        {
            ReleaseWeaponAnimTable();
            bool foundWeapon = false;
            if (!OverridenAnimationSuffix.IsNullOrEmpty() && !playerWeapon.IsNullOrEmpty())
            {
                string weaponEquippedFromOverride = OverridenAnimationSuffix + weaponVariant + playerWeapon;
                if (CharacterAnimationsTable.Exists(weaponEquippedFromOverride))
                {
                    _weaponAnimTableLoadOperation = CharacterAnimationsTable.LoadAsync(weaponEquippedFromOverride);
                    foundWeapon = true;
                }
            }

            if (!foundWeapon)
            {
                foundWeapon = TryLoadWeapon(playerWeapon, weaponVariant);
            }

            if (foundWeapon)
            {
                _weaponAnimTable = _weaponAnimTableLoadOperation.WaitForCompletion();
            }
            OrientedMsAnimation anim = GetAnimLocal(_weaponAnimTable, animName, playerWeapon, attackerWeapon, _vehicle, GetOrientationLocal(direction), true);
            anims.AddNotNullNoDuplicate(anim);
            return anim;
        }

        /// <summary>
        /// Logs an error and leaves the handle untouched when the helper finds no table id.
        /// </summary>
        private bool TryLoadWeapon(string playerWeapon, string weaponVariant)
        {
            if (CharacterAnimsHelper.TryGetWeaponTableId(playerWeapon, weaponVariant, out string weaponId))
            {
                _weaponAnimTableLoadOperation = CharacterAnimationsTable.LoadAsync(weaponId);
                return true;
            }
            Debug.LogError($"Could not find anim table for {weaponVariant}{playerWeapon}");
            return false;
        }

        /// <summary>
        /// Returns at once when no animation or composite was found. The composite is copied into a
        /// pooled list before playing, because other calls clear CompositeAnims during the wait.
        /// </summary>
        public virtual IEnumerator PlayAnimRoutine(string animName, EDirection direction, string attackerWeapon = null, bool cancelLoop = false)
        {
            if (!HasAnimPlayer())
            {
                yield break;
            }
            CompositeAnims.Clear();
            OrientedMsAnimation anim = GetAnimation(animName, direction, attackerWeapon, CompositeAnims);
            if (anim == null && CompositeAnims.IsNullOrEmpty())
            {
                yield break;
            }
            UpdateAnim(animName, direction);

            using (PoolableList<OrientedMsAnimation> anims = PoolableList<OrientedMsAnimation>.Pool(CompositeAnims))
            {
                yield return PlayAnimRoutine(anim, anims.List, direction, cancelLoop);
            }
        }

        /// <summary>
        /// Plays once, waits until the players move past it, then resumes the stored loop unless
        /// cancelLoop was set.
        /// </summary>
        public virtual IEnumerator PlayAnimRoutine(OrientedMsAnimation anim, List<OrientedMsAnimation> compositeAnims, EDirection direction, bool cancelLoop = false)
        {
            PlayAnim(anim, compositeAnims, direction, cancelLoop);
            yield return WaitForCurrentChange(anim, compositeAnims);
            if (!cancelLoop && !_currentLoopAnim.IsNullOrEmpty())
            {
                LoopAnim(_currentLoopAnim, direction);
            }
        }

        /// <summary>
        /// The main player is awaited only while it plays. Then each layered player is awaited in
        /// order against its composite entry, and a count mismatch is logged and skipped.
        /// </summary>
        private IEnumerator WaitForCurrentChange(OrientedMsAnimation anim, List<OrientedMsAnimation> compositeAnims)
        {
            if (_animPlayer.IsPlaying)
            {
                yield return _animPlayer.WaitForCurrentChange(anim);
            }

            if (compositeAnims.IsNullOrEmpty())
            {
                yield break;
            }
            for (int i = 0, length = compositeAnims.SafeCount(); i < length; i++)
            {
                if (i >= compositeAnims.SafeCount() || i >= _layeredAnimPlayers.SafeCount() || i < 0)
                {
                    Debug.LogError($"{name} view: anims length does not match expectations!", this);
                    continue;
                }
                yield return _layeredAnimPlayers[i].WaitForCurrentChange(compositeAnims[i]);
            }
        }

        /// <summary>
        /// Without any animation playing it loops idle at once; otherwise it waits until some
        /// player is looping, then waits the extra tick frames.
        /// </summary>
        private IEnumerator WaitForAnimEnd(int waitAfterJumpEnd)
        {
            if (!IsPlayingAnim())
            {
                LoopAnim(Idle, CurrentDirection);
            }
            else
            {
                while (!IsLooping()) { yield return null; }
            }
            yield return Tick.WaitForFrames(waitAfterJumpEnd);
        }
        
        /// <summary>
        /// Clears and refills the shared CompositeAnims list, unlike GetAnimationDuration.
        /// </summary>
        protected float GetAnimDuration(string animName, EDirection direction)
        {
            CompositeAnims.Clear();
            OrientedMsAnimation anim = GetAnimation(animName, direction, null, CompositeAnims);
            return GetAnimDuration(anim, CompositeAnims);
        }

        /// <summary>
        /// A composite uses the first layer's frame count without a minimum. A single animation
        /// lasts at least 0.3 s: 4 sprites at a 0.05 s frame duration give 0.2 s, raised to 0.3.
        /// </summary>
        private float GetAnimDuration(OrientedMsAnimation anim, List<OrientedMsAnimation> compositeAnims)
        {
            if (!compositeAnims.IsNullOrEmpty())
            {
                return compositeAnims[0].Sprites.Count * Tick.FrameDuration;
            }
            if (anim == null || anim.Sprites.IsNullOrEmpty())
            {
                return 0.3f;
            }
            return Mathf.Max(anim.Sprites.Count * Tick.FrameDuration, 0.3f);
        }

        /// <summary>
        /// Returns whether anything was started. A direction change also re-targets the idle
        /// fallback to the new direction.
        /// </summary>
        protected virtual bool PlayAnim(OrientedMsAnimation anim, List<OrientedMsAnimation> compositeAnims, EDirection direction, bool cancelLoop = false)
        {
            bool flipRenderer = GetFlipLocal(direction);
            if (compositeAnims.IsNullOrEmpty())
            {
                _animPlayer.PlayOnce(anim, flipRenderer);
                foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
                {
                    animPlayer.ClearAll();
                }
            }
            else
            {
                _animPlayer.ClearAll();
                for (int i = 0, count = _layeredAnimPlayers.Count; i < count; i++)
                {
                    if (i >= compositeAnims.Count)
                    {
                        _layeredAnimPlayers[i].ClearAll();
                    }
                    else
                    {
                        _layeredAnimPlayers[i].PlayOnce(compositeAnims[i], flipRenderer);
                    }
                }
            }

            if (_latestDirection != direction)
            {
                SetLatestDirection(direction);
                SetIdleFallback();
            }

            if (cancelLoop)
            {
                CancelLoop();
            }

            return anim != null || !compositeAnims.IsNullOrEmpty();
        }

        /// <summary>
        /// A composite sets per-layer fallbacks, with null for layers beyond its count. Otherwise
        /// the main player falls back to the idle animation.
        /// </summary>
        private void SetIdleFallback()
        {
            CompositeAnims.Clear();
            OrientedMsAnimation idle = GetAnimation(Idle, CurrentDirection, null, CompositeAnims);

            if (!CompositeAnims.IsNullOrEmpty())
            {
                for (int i = 0, count = _layeredAnimPlayers.Count; i < count; i++)
                {
                    if (i >= CompositeAnims.Count)
                    {
                        _layeredAnimPlayers[i].SetFallback(null);
                    }
                    else
                    {
                        _layeredAnimPlayers[i].SetFallback(CompositeAnims[i]);
                    }
                }
                return;
            }

            _animPlayer.SetFallback(idle);
        }

        /// <summary>
        /// Records the loop name before looking it up, so later one-shot animations return to it.
        /// Only the idle loop starts on a random frame.
        /// </summary>
        protected virtual void LoopAnim(string animName, EDirection direction)
        {
            _currentLoopAnim = animName;
            CompositeAnims.Clear();
            OrientedMsAnimation anim = GetAnimation(animName, direction, null, CompositeAnims);
            bool randomiseFirstFrame = animName == Idle;

            UpdateAnim(animName, direction);
            LoopAnim(anim, CompositeAnims, direction, randomiseFirstFrame);
        }

        /// <summary>
        /// EDirection.None keeps the latest direction instead of changing it.
        /// </summary>
        private void LoopAnim(OrientedMsAnimation anim, List<OrientedMsAnimation> compositeAnims, EDirection direction, bool randomiseFirstFrame)
        {
            if (!HasAnimPlayer())
            {
                return;
            }

            if (direction == EDirection.None)
            {
                direction = _latestDirection;
            }
            else
            {
                SetLatestDirection(direction);
            }

            bool flipRenderer = GetFlipLocal(direction);

            if (compositeAnims.IsNullOrEmpty())
            {
                _animPlayer.Loop(anim, flipRenderer, randomiseFirstFrame);
                foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
                {
                    animPlayer.ClearAll();
                }
            }
            else
            {
                _animPlayer.ClearAll();
                for (int i = 0, count = _layeredAnimPlayers.Count; i < count; i++)
                {
                    if (i >= compositeAnims.Count)
                    {
                        _layeredAnimPlayers[i].ClearAll();
                    }
                    else
                    {
                        _layeredAnimPlayers[i].Loop(compositeAnims[i], flipRenderer);
                    }
                }
            }
        }

        protected bool IsLooping()
        {
            if (_animPlayer.PlayingLoop)
            {
                return true;
            }
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                if (animPlayer.PlayingLoop)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsPlayingAnim()
        {
            if (_animPlayer.IsPlaying)
            {
                return true;
            }
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                if (animPlayer.IsPlaying)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Hit direction equals the attack direction here; subclasses can return a different one.
        /// </summary>
        protected virtual OrientedMsAnimation GetHitAnim(EDirection attackDirection, string attackerWeapon, List<OrientedMsAnimation> compositeAnims, out EDirection animDirection)
        {
            animDirection = attackDirection;
            return GetAnimation(Hit, attackDirection, attackerWeapon, compositeAnims);
        }
        
        protected virtual void FillLayerTablesPrefixes(string prefix, string suffix, List<string> prefixes)
        {
            CharacterAnimsHelper.FillTables(prefix, suffix, prefixes);
        }

        /// <summary>
        /// True when either the main player or any layered player exists.
        /// </summary>
        private bool HasAnimPlayer()
        {
            return _animPlayer.IsNotNull() || !_layeredAnimPlayers.IsNullOrEmpty();
        }

        private void SetLatestDirection(EDirection direction)
        {
            _latestDirection = direction;
            if (Depth.IsNotNull())
            {
                Depth.SetDirection((int)direction);
            }
        }

        private IEnumerator TakeDamageGrenade(EDirection direction, string attackerWeapon, PoolableWrapper<bool> playedAnim)
        {
            // Mummy does not have death, revive and hit for laser. That's why it has to be specifically handled
            if (OverridenAnimationSuffix == "Mummy")
            {
                return TakeDamageGrenadeMummy(direction, attackerWeapon, playedAnim);
            }
            return TakeDamageGrenadeStandard(direction, attackerWeapon, playedAnim);
        }

        private IEnumerator TakeDamageGrenadeStandard(EDirection direction, string attackerWeapon, PoolableWrapper<bool> playedAnim)
        {
            OrientedMsAnimation reviveAnimation = GetAnimation(Revive, direction, null, null);
            playedAnim.value = reviveAnimation is not null;
            if (playedAnim.value)
            {
                OrientedMsAnimation death = GetAnimation(Death, direction, attackerWeapon, null);
                float duration = GetAnimDuration(death, null);

                PlayAnim(death, null, direction, true);
                yield return HitBlink(duration);
                yield return PlayAnimRoutine(reviveAnimation, null, CurrentDirection);
                LoopAnim(Idle, direction);
            }
        }
        private IEnumerator TakeDamageGrenadeMummy(EDirection direction, string attackerWeapon, PoolableWrapper<bool> playedAnim)
        {
            OrientedMsAnimation mummyHit = GetAnimation(Revive, direction, null, CompositeAnims);
            playedAnim.value = mummyHit is not null || !CompositeAnims.IsNullOrEmpty();
            if (playedAnim.value)
            {
                CompositeAnims.Clear();
                OrientedMsAnimation hit = GetAnimation(Hit, direction, attackerWeapon, CompositeAnims);
                float duration = GetAnimDuration(hit, CompositeAnims);

                PlayAnim(hit, CompositeAnims, direction, true);
                yield return HitBlink(duration);

                CompositeAnims.Clear();
                mummyHit = GetAnimation(Revive, direction, null, CompositeAnims);
                yield return PlayAnimRoutine(mummyHit, CompositeAnims, CurrentDirection);
                LoopAnim(Idle, direction);
            }
        }

        /// <summary>
        /// Hidden units keep alpha 0 whatever colour is requested.
        /// </summary>
        private void SetColor(Color c)
        {
            if (_hidden)
            {
                c = c.SetAlpha(0);
            }
            ApplyColor(c);
        }

        protected virtual void ApplyColor(Color c)
        {
            if (_animPlayer.IsNotNull())
            {
                _animPlayer.Renderer.color = c;
            }
            foreach (CharacterAnimPlayer animPlayer in _layeredAnimPlayers)
            {
                animPlayer.Renderer.color = c;
            }
        }

        /// <summary>
        /// Progression is measured in tick frames: for 4 frames it samples 0, 0.25, 0.5 and 0.75,
        /// then sets the curve value at 1. A duration of 0 skips the loop, so there is no division
        /// by zero.
        /// </summary>
        protected IEnumerator ShadowAlphaCurve(AnimationCurve curve, int durationFrames)
        {
            if (_shadow.IsNull())
            {
                yield break;
            }
            int startFrame = Tick.CurrentFrame;
            int endFrame = startFrame + durationFrames;
            for (int frame = startFrame; frame < endFrame; frame = Tick.CurrentFrame)
            {
                float progression = (float)(frame - startFrame) / (endFrame - startFrame);
                float alpha = curve.Evaluate(progression);
                _shadow.SetColorAlpha(alpha);
                yield return Tick.WaitForFrames();
            }
            _shadow.SetColorAlpha(curve.Evaluate(1));
        }


        /// <summary>
        /// Only the prefix and animation name reach the depth component.
        /// </summary>
        protected void UpdateAnim(string anim, EDirection direction)
        {
            CharacterDepth depth = Depth;
            if (depth.IsNull())
            {
                return;
            }

            depth.UpdateAnimation(AnimationPrefix, anim);
        }

        private void InitTick()
        {
            _animPlayer?.InitTick();
            foreach (CharacterAnimPlayer layeredAnimPlayer in _layeredAnimPlayers)
            {
                layeredAnimPlayer.InitTick();
            }
        }

        private void StopTick()
        {
            _animPlayer?.StopTick();
            foreach (CharacterAnimPlayer layeredAnimPlayer in _layeredAnimPlayers)
            {
                layeredAnimPlayer.StopTick();
            }
        }

        private void SetPosYLocal(float y)
        {
            if (!_renderersRoot.SafeIsUnityNull())
            {
                _renderersRoot.transform.SetPosYLocal(y);
            }
        }

        /// <summary>
        /// A composite counts as current only when every layer shows its entry; otherwise the main
        /// player is compared. The layered players must cover the composite count.
        /// </summary>
        private bool IsCurrentAnim(OrientedMsAnimation anim, List<OrientedMsAnimation> compositeAnims)
        {
            if (!compositeAnims.IsNullOrEmpty())
            {
                for (int i = 0, count = compositeAnims.Count; i < count; i++)
                {
                    if (_layeredAnimPlayers[i].Current != compositeAnims[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return anim != null && _animPlayer.Current == anim;
        }

        /// <summary>
        /// Inactive or missing players and renderers without a world rect leave the rect unchanged
        /// and return false.
        /// </summary>
        private bool TryExpandRect(CharacterAnimPlayer animPlayer, ref Rect rect)
        {
            if (animPlayer.IsNull() || !animPlayer.isActiveAndEnabled)
            {
                return false;
            }

            Rect subRect = default;
            if (!animPlayer.Renderer.TryGetWorldRect(ref subRect))
            {
                return false;
            }

            rect = rect.Expand(subRect);
            return true;
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// Override tables are released before the object goes inactive back into the pool.
        /// </summary>
        public void ResetElement()
        {
            UnloadOverrideAnims();
            this.SafeSetGameobjectActive(false);
        }
    }
}
