/*
 * Drives a boss's visuals. A SetSheet coroutine loads the boss sheet's preview sprite through
 * Addressables and its animation tables. Every looping animation started through the private Loop
 * then reshapes the polygon colliders of child sprite renderers to match the sprites now shown.
 * _sheet, set by SetSheet, supplies the layer prefixes for animation tables, and _latestDirection,
 * set by BossSetDirection, is the direction that BossPlay and BossLoopAnim(string) use. The
 * preview handle is released before each reload and on destroy, and a static helper builds ordered
 * candidate animation names for one boss's layered tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Debug = UnityEngine.Debug;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    public class BossInstanceView : CharacterInstanceView
    {
        #region Animations const

        /// <summary>
        /// Animation names used by this boss; the flamethrower names carry an [FTDIR] token that
        /// DragonNosukeFallbackAnims replaces with a direction name.
        /// </summary>
        protected const string JumpStart = "jumpStart";
        protected const string JumpLoop = "jumpLoop";
        protected const string JumpEnd = "jumpEnd";
        protected const string CrushStart = "crushStart";
        protected const string CrushLoop = "crushLoop";
        protected const string CrushEnd = "crushEnd";
        protected const string CannonStart = "cannonStart";
        protected const string CannonShot = "cannonShot";
        protected const string FlamethrowerIdle = "flamethrower[FTDIR]_idle";
        protected const string FlamethrowerIn = "flamethrower[FTDIR]_in";
        protected const string FlamethrowerLoop = "flamethrower[FTDIR]_loop";
        protected const string FlamethrowerOut = "flamethrower[FTDIR]_out";
        protected const string Grenade = "grenade";
        protected const string MoveNorth = "moveNorth";
        protected const string MoveEast = "moveEast";
        protected const string MoveSouth = "moveSouth";
        protected const string MoveWest = "moveWest";
        protected const string TurnNorth = "turnNorth";
        protected const string TurnEast = "turnEast";
        protected const string TurnSouth = "turnSouth";
        protected const string TurnWest = "turnWest";
        protected const string FullTurn = "fullTurn";
        protected const string GatlingOut = "gatlingOut";
        protected const string GatlingStart = "gatlingStart";
        protected const string GatlingAttack = "gatlingAttack";
        protected const string GatlingEnd = "gatlingEnd";
        protected const string GatlingIn = "gatlingIn";
        /// <summary>
        /// Overridden to false; this view starts its own loops through SetSheet, BossLoopAnim and
        /// BossPlay.
        /// </summary>
        protected override bool PlayIdleOnEquipWeapon => false;
        #endregion

        #region Colliders

        /// <summary>
        /// Created on first access with room for 10 entries; CacheColliders fills it once and
        /// ResetColliders walks it after each loop change.
        /// </summary>
        private Dictionary<SpriteRenderer, PolygonCollider2D> RendererColliders => _rendererColliders ??= new Dictionary<SpriteRenderer, PolygonCollider2D>(10);
        #endregion
        /// <summary>
        /// Releases the Addressables preview handle before the base teardown so the loaded sprite
        /// is not left held.
        /// </summary>
        protected override void OnDestroy()
        {
            UnloadIllustration();
            base.OnDestroy();
        }
        

        #region Local fields

        [Header("Boss settings")]
        [SerializeField] private Material _baseMaterial;
        /// <summary>
        /// Both materials must be assigned for SetIsHovered to do anything.
        /// </summary>
        [SerializeField] private Material _hoveredMaterial;
        /// <summary>
        /// Tracks whether _illustrationLoadOperation holds a live handle, because the struct handle
        /// itself is never checked before release.
        /// </summary>
        private bool _hasIllustrationLoadOperation;
        private AsyncOperationHandle<Sprite> _illustrationLoadOperation;
        /// <summary>
        /// Set by SetSheet; FillLayerTablesPrefixes reads its LayerPrefixes, so that hook needs
        /// SetSheet to have assigned it first.
        /// </summary>
        private BossSheet _sheet;
        private Dictionary<SpriteRenderer, PolygonCollider2D> _rendererColliders;

        #endregion

        #region Static save

        private static List<string> _dragonNosukeAnims;
        /// <summary>
        /// Static list of every animation name this boss uses, built on first access; the
        /// flamethrower entries still carry the [FTDIR] token.
        /// </summary>
        public static List<string> DragonNosukeAnims => _dragonNosukeAnims ??= new List<string>()
        {
            Idle,
            MoveNorth,
            MoveEast,
            MoveSouth,
            MoveWest,
            TurnNorth,
            TurnEast,
            TurnSouth,
            TurnWest,
            FullTurn,
            JumpStart,
            JumpLoop,
            JumpEnd,
            Hit,
            Death,
            CrushStart,
            CrushLoop,
            CrushEnd,
            CannonStart,
            CannonShot,
            FlamethrowerIdle,
            FlamethrowerIn,
            FlamethrowerLoop,
            FlamethrowerOut,
            Grenade,
            GatlingOut,
            GatlingStart,
            GatlingAttack,
            GatlingEnd,
            GatlingIn
        };

        #endregion

        #region Public methods

        /// <summary>
        /// The caller must run this coroutine to the end. Order matters: the sheet and
        /// AnimationPrefix are set before any load so that lookups use this boss, the old preview
        /// handle is released before a new one is taken, and the idle loop starts only after
        /// LoadMainAnims has finished.
        /// </summary>
        public IEnumerator SetSheet(BossSheet boss, EDirection direction = EDirection.South, bool hide = true)
        {
            _sheet = boss;
            AnimationPrefix = boss.AnimationPrefix;
            
            if (hide)
            {
                Hide();
            }

            // Releases any previous preview handle so that repeated calls don't leave handles
            // held.
            UnloadIllustration();
            // With no valid runtime key the preview load is skipped and the renderer keeps
            // whatever sprite it has.
            if (boss.GameplayPreview.RuntimeKeyIsValid())
            {
                _illustrationLoadOperation = Addressables.LoadAssetAsync<Sprite>(boss.GameplayPreview.RuntimeKey);
                _hasIllustrationLoadOperation = true;
                yield return _illustrationLoadOperation;
                _spriteRenderer.sprite = _illustrationLoadOperation.Result;
            }
            // Times only the animation table load and logs the result.
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            yield return LoadMainAnims();
            sw.Stop();
            Debug.Log($"<color=yellow>Load {AnimationPrefix} Anims Table</color> took {sw.ElapsedMilliseconds} ms", this);
            Loop(Idle, direction);
        }

        /// <summary>
        /// Drops the incoming direction, so the base call never receives the attacker's side.
        /// </summary>
        public override IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            return base.TakeDamage(EDirection.None, attackerWeapon);
        }

        /// <summary>
        /// Defaults to facing South.
        /// </summary>
        public void BossLoopAnim(bool moveOrIdle)
        {
            BossLoopAnim(moveOrIdle, EDirection.South);
        }

        /// <summary>
        /// true loops Move and false loops Idle, both in the given direction.
        /// </summary>
        public void BossLoopAnim(bool moveOrIdle, EDirection direction)
        {
            if (moveOrIdle)
            {
                Loop(Move, direction);
                return;
            }

            Loop(Idle, direction);
        }

        /// <summary>
        /// Uses the direction stored by BossSetDirection rather than the one currently shown.
        /// </summary>
        public void BossLoopAnim(string loop)
        {
            Loop(loop, this._latestDirection);
        }

        /// <summary>
        /// When a loop name is given, the running loop is cancelled before the one-shot and the new
        /// loop starts after it ends. With a null or empty loop the current loop is not cancelled
        /// and nothing new is looped afterwards.
        /// </summary>
        public IEnumerator BossPlay(string anim, string loop = null)
        {
            if (!loop.IsNullOrEmpty())
                _animPlayer.CancelLoop();
            yield return PlayAnimRoutine(anim, _latestDirection);
            if (!loop.IsNullOrEmpty())
                Loop(loop, _latestDirection);
        }

        /// <summary>
        /// Makes the Idle animation for the current direction the player's fallback and records
        /// Idle as the current loop, without starting a loop or updating colliders.
        /// </summary>
        public void SetFallbackIdle()
        {
            OrientedMsAnimation anim = GetAnimation(Idle, CurrentDirection);
            _animPlayer.SetFallback(anim);
            _currentLoopAnim = Idle;
        }

        /// <summary>
        /// Only stores the direction; nothing plays until BossPlay or BossLoopAnim(string) reads
        /// it.
        /// </summary>
        public void BossSetDirection(EDirection direction)
        {
            _latestDirection = direction;
        }

        /// <summary>
        /// Swaps between the two serialized materials and returns early when either one is missing.
        /// </summary>
        public virtual void SetIsHovered(bool hovered)
        {
            if(_baseMaterial == null || _hoveredMaterial == null) return;
            
            Material mat = hovered ? _hoveredMaterial : _baseMaterial;
            SetMaterial(mat);
        }

        /// <summary>
        /// Builds candidate names in order for one table. Death yields none, Hit yields none except
        /// on the main table, and both checks ignore case. Example: with turret and flamethrower
        /// both South, 'flamethrower[FTDIR]_in' becomes 'flamethrowerSouth_in', giving
        /// 'South_flamethrowerSouth_in', 'flamethrowerSouth_inSouth' and
        /// 'South_flamethrowerSouth_inSouth'. 'South_withGatling_flamethrowerSouth_in' follows if
        /// withGatling is set, and the idle candidates come last.
        /// </summary>
        public static string[] DragonNosukeFallbackAnims(CharacterAnimationsTable table, string requestedAnim, EDirection turretDirection, EDirection flamethrowerDirection, bool withGatling)
        {
            string[] rtn = new string[0];
            // Only the table with exactly this name can return candidates for Hit.
            bool mainTable = table.name == "boss_dragonnosukeCharacterAnimationsTable";

            if (requestedAnim.Equals(Death, StringComparison.InvariantCultureIgnoreCase)) return rtn;
            if (requestedAnim.Equals(Hit, StringComparison.InvariantCultureIgnoreCase) && !mainTable) return rtn;

            string turretDir = turretDirection.ToString();
            requestedAnim = requestedAnim.Replace("[FTDIR]", flamethrowerDirection.ToString());

            rtn = rtn.Add(turretDir + "_" + requestedAnim);
            rtn = rtn.Add(requestedAnim + turretDir);
            rtn = rtn.Add(turretDir + "_" + requestedAnim + turretDir);
            if (withGatling)
                rtn = rtn.Add(turretDir + "_withGatling_" + requestedAnim);
            // Tables whose name contains 'turret' end with three direction-tagged idle names; any
            // other table ends with the plain Idle name.
            if (table.name.Contains("turret"))
            {
                rtn = rtn.Add(turretDir + "_idle");
                rtn = rtn.Add(Idle + turretDir);
                rtn = rtn.Add(turretDir + "_idle" + turretDir);
            }
            else
                rtn = rtn.Add(Idle);

            return rtn;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Does nothing unless a handle is held; it clears the sprite before release so the
        /// renderer doesn't keep the released asset's sprite.
        /// </summary>
        private void UnloadIllustration()
        {
            if(!_hasIllustrationLoadOperation)
                return;
            _spriteRenderer.sprite = null;
            _hasIllustrationLoadOperation = false;
            Addressables.Release(_illustrationLoadOperation);
        }

        /// <summary>
        /// Appends the current weapon value to a base animation name.
        /// </summary>
        protected virtual string GetAnimName(string animName)
        {
            return animName + _weapon;
        }

        /// <summary>
        /// Ignores suffix and adds one prefix per sheet layer. For example, prefix 'boss_' with
        /// layers 'a' and 'b' gives 'boss_a' and 'boss_b'.
        /// </summary>
        protected override void FillLayerTablesPrefixes(string prefix, string suffix, List<string> prefixes)
        {
            foreach (var layerPrefix in _sheet.LayerPrefixes)
            {
                prefixes.AddNotNullNoDuplicate(prefix + layerPrefix);
            }
        }

        /// <summary>
        /// Every loop change reshapes the colliders, because the new loop can change which sprites
        /// the child renderers show.
        /// </summary>
        private void Loop(string loop, EDirection direction)
        {
            LoopAnim(loop, direction);
            CacheColliders();
            ResetColliders();
        }

        /// <summary>
        /// Scans child renderers only while the cache is empty and skips renderers with no
        /// PolygonCollider2D. If no renderer has one, the cache stays empty and the scan repeats on
        /// every Loop.
        /// </summary>
        private void CacheColliders()
        {
            if (!RendererColliders.IsNullOrEmpty())
                return;
            // The pooled list holds the GetComponentsInChildren result and is released at the end
            // of the using block.
            using (var renderers = PoolableList<SpriteRenderer>.Pool())
            {
                gameObject.GetComponentsInChildren(renderers.List);
                foreach (var renderer in renderers.List)
                {
                    if (renderer.TryGetComponent<PolygonCollider2D>(out var collider))
                    {
                        RendererColliders[renderer] = collider;
                    }
                }
            }
        }

        private void ResetColliders()
        {
            foreach (var colliderPair in RendererColliders)
            {
                ResetCollider(colliderPair.Value, colliderPair.Key);
            }
        }

        /// <summary>
        /// A disabled renderer, or one with no sprite, gets its collider disabled while its paths
        /// are left as they were.
        /// </summary>
        private void ResetCollider(PolygonCollider2D collider, SpriteRenderer renderer)
        {
            if (!renderer.enabled || renderer.sprite == null)
            {
                collider.SafeSetEnabled(false);
                return;
            }
            collider.SafeSetEnabled(true);
            Sprite s = renderer.sprite;

            // Only the paths both objects have are replaced. Example: a sprite with 3 shapes on a
            // collider with 2 paths updates 2 paths; extra collider paths keep their old points.
            int pathCount = Mathf.Min(s.GetPhysicsShapeCount(), collider.pathCount);
            using (var path = PoolableList<Vector2>.Pool())
            {
                // One pooled list is reused for every path, and clearing it first keeps the
                // previous shape's points out.
                for (int i = 0; i < pathCount; i++)
                {
                    path.List.Clear();
                    s.GetPhysicsShape(i, path.List);
                    collider.SetPath(i, path.List);
                }
            }
        }
        #endregion
    }
}
