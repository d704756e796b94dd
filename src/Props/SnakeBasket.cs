/*
 * Implements a snake basket prop whose snake comes out to watch a set of nodes and attack, then
 * hides again after a number of turns. SnakeBasket keeps the in/out state and turn counter and
 * drives the basket sprites on the prop. It hands the snake's own animations to a
 * SnakeBasketInstanceView taken from its dummy unit. Setup starts Init asynchronously, and
 * ExitBasket waits on that routine before animating. SnakeBasketData takes a snapshot of the state
 * and facing for Restore, while SnakeBasketConfig maps each audio case to a clip.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props {
    [System.Serializable]
    public class SnakeBasketConfig {
        public enum EAudio {
            In,
            Out,
            Attack,
            Hit,
        }
        
        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent    _inSfx;
        [SerializeField] private AudioEvent    _outSfx;
        [SerializeField] private AudioEvent    _attackSfx;
        [SerializeField] private AudioEvent    _hitSfx;
        public void PlaySfx(SnakeBasket snakeBasket, EAudio audio) {
            AudioEvent sfx = GetSfx(audio);
            _audioPlayer.SafePlay(sfx, snakeBasket.Origin.ElevatedPosition);
        }
        /// <summary>
        /// Values outside the four cases fall back to the in clip.
        /// </summary>
        private AudioEvent GetSfx(EAudio audio) {
            switch (audio) {
                case EAudio.In:      return _inSfx;
                case EAudio.Out:     return _outSfx;
                case EAudio.Attack:  return _attackSfx;
                case EAudio.Hit:     return _hitSfx;
            }

            return _inSfx;
        }
    }

    [System.Serializable]
    public struct SnakeBasketData {
        public bool      snakeIsOut;
        public int       turnsOutCout;
        public int       turnsOutBeforeHiding;
        public EDirection direction;
        /// <summary>
        /// A null basket yields a snapshot with the snake inside, zero counters and facing up.
        /// </summary>
        public SnakeBasketData(SnakeBasket s) {
            snakeIsOut = s?.SnakeIsOut ?? false;
            turnsOutCout = s?.TurnsOutCout ?? 0;
            turnsOutBeforeHiding = s?.TurnsOutBeforeHiding ?? 0;
            direction = s?.Direction ?? EDirection.Up;
        }
    }

    public class SnakeBasket: Destructible {
        private SnakeBasketConfig      _config;
        
        private List<Node>             _vigilanceNodes;

        private List<Sprite>           _basketIdleInsideAnim;
        private List<Sprite>           _basketHitAnim;
        private List<Sprite>           _basketIdleOutsideAnim;
        private List<Sprite>           _basketAwokenAnim;
        private List<Sprite>           _basketReturnAnim;
        private List<Sprite>           _basketAttackAnim;

        private string                 _snakeAnimPrefix;

        private SnakeBasketInstanceView SnakeView { get; set; }
        public bool         SnakeIsOut { get; private set; }
        public int          TurnsOutCout { get; private set; }
        public int          TurnsOutBeforeHiding { get; private set; }
        /// <summary>
        /// Turns left before hiding; with TurnsOutBeforeHiding 3 and TurnsOutCout 1, this is 2.
        /// </summary>
        public int          RemainingTurnsOut => TurnsOutBeforeHiding - TurnsOutCout;
        /// <summary>
        /// Falls back to Up while the snake view is not yet set.
        /// </summary>
        public EDirection   Direction => SnakeView?.CurrentDirection ?? EDirection.Up;

        /// <summary>
        /// Handle of the Init routine started in OnSetUp, awaited by ExitBasket so that SnakeView
        /// exists before animations play.
        /// </summary>
        private WaitForRentetorCoroutine                _initRoutine;

        public SnakeBasket(SnakeBasketConfig config, int healthPoints, List<Sprite> hitAnim, List<Sprite> deathAnim,
            int elevation, WeaponSheet weapon, bool startsOut, int turnsOutBeforeHiding, string snakeAnimPrefix,
            List<Node> vigilanceNodes, List<Sprite> basketIdleInsideAnim, List<Sprite> basketIdleOutsideAnim,
            List<Sprite> basketAwokenAnim, List<Sprite> basketHitAnim, List<Sprite> basketReturnAnim, List<Sprite> basketAttackAnim)
            : base(healthPoints, hitAnim, deathAnim, elevation, null, 
                weapon, null, null,
                null) {
            _config = config;
            SnakeIsOut = startsOut;
            TurnsOutBeforeHiding = turnsOutBeforeHiding;
            _vigilanceNodes = vigilanceNodes;

            _basketHitAnim = basketHitAnim;
            _basketIdleInsideAnim = basketIdleInsideAnim;
            _basketIdleOutsideAnim = basketIdleOutsideAnim;
            _basketAwokenAnim = basketAwokenAnim;
            _basketAttackAnim = basketAttackAnim;
            _basketReturnAnim = basketReturnAnim;
            _snakeAnimPrefix = snakeAnimPrefix;
        }

        /// <summary>
        /// Membership test on the vigilance node list given to the constructor.
        /// </summary>
        public bool Watches(Node node) {
            return _vigilanceNodes.Contains(node);
        }

        /// <summary>
        /// Adds the vigilance nodes to the caller's list, skipping nulls and nodes already present.
        /// </summary>
        public void FillWatchesNodes(List<Node> nodes) {
            nodes.AddRangeNotNullNoDuplicate(_vigilanceNodes);
        }

        /// <summary>
        /// Equips the dummy unit's first weapon slot, then builds the attack from the basket's
        /// origin node to the target.
        /// </summary>
        public AttackContext GetAttack(TacticMapGraph graph, Node target, AttackFactory attackFactory) {
            DummyUnit.EquipWeapon(0);
            return attackFactory.CreateAttack(graph, DummyUnit, Origin, target);
        }

        /// <summary>
        /// Resets the counter to zero each time the snake comes out, so the hiding countdown
        /// restarts.
        /// </summary>
        public IEnumerator ExitBasket(EDirection direction) {
            yield return _initRoutine;
            SnakeIsOut = true;
            TurnsOutCout = 0;
            yield return PlayExitAnim(direction);
        }

        /// <summary>
        /// Does nothing while the snake is inside. Each call while out adds one turn, and the snake
        /// hides once RemainingTurnsOut reaches zero or below. With TurnsOutBeforeHiding 3, the
        /// third call after ExitBasket hides it; with 0 or less, the first call does.
        /// </summary>
        public IEnumerator TryHidingInBasket() {
            if (SnakeIsOut == false) {
                yield break;
            }

            TurnsOutCout++;
            if (RemainingTurnsOut <= 0)
            {
                SnakeIsOut = false;
                yield return PlayReturnAnim(SnakeView.CurrentDirection);
            }
        }

        /// <summary>
        /// Basket and snake attack animations run in parallel and are awaited together, then both
        /// return to their outside idle loops.
        /// </summary>
        internal IEnumerator PlayAttackAnim(EDirection direction) {
            _config.PlaySfx(this, SnakeBasketConfig.EAudio.Attack);
            
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> list)) {
                CoroutineHelper.StartAndAddRoutine(Prop.PlayAnim(_basketAttackAnim, false), list);
                CoroutineHelper.StartAndAddRoutine(SnakeView.PlayAttackAnim(direction), list);

                yield return CoroutineHelper.WaitForRoutines(list);
            }

            PlayOutsideAnim(direction);
        }

        /// <summary>
        /// Restores the counters and state; the outside idle is replayed only when the snake was
        /// out, using the saved facing.
        /// </summary>
        internal void Restore(SnakeBasketData data) {
            SnakeIsOut = data.snakeIsOut;
            TurnsOutCout = data.turnsOutCout;
            TurnsOutBeforeHiding = data.turnsOutBeforeHiding;

            if (SnakeIsOut) {
                PlayOutsideAnim(data.direction);
            }
        }
        
        /// <summary>
        /// Damage is ignored here, and IsAliveAfterDamage always reports alive; hits still play
        /// through PlayHit.
        /// </summary>
        internal override void TakeDamage(AttackContext attack, int damage) {
        }

        public override bool IsAliveAfterDamage(int damage) {
            return true;
        }

        /// <summary>
        /// Calls the update callback first, then waits on the basket hit animation.
        /// </summary>
        internal override IEnumerator PlayHit(AttackContext attack) {
            _config.PlaySfx(this, SnakeBasketConfig.EAudio.Hit);
            CallUpdateCallback();
            yield return Prop.PlayAnim(_basketHitAnim, false);
        }

        protected override void OnDeactivate() {
            SnakeView.SafeSetGameobjectActive(false);
        }

        protected override void OnSetUp() {
            _initRoutine = CoroutineHelper.StartCoroutine(Init());
        }

        protected override void Clear() {
            // Do nothing
        }
        
        /// <summary>
        /// Takes the snake view from the dummy unit and waits for its Init with the animation
        /// prefix and origin node. It then shows the outside idle if the snake starts out.
        /// </summary>
        private IEnumerator Init() {
            SnakeView = DummyUnit.View as SnakeBasketInstanceView;
            yield return SnakeView.Init(_snakeAnimPrefix, Origin);
            if (SnakeIsOut) {
                PlayOutsideAnim(SnakeView.CurrentDirection);
            }
        }

        /// <summary>
        /// The inside state puts the basket back on its default animation and the snake on its
        /// inside idle loop.
        /// </summary>
        private void PlayInsideAnim(EDirection direction) {
            Prop.ResetDefaultAnimation();
            SnakeView.PlayInsideIdle(direction);
        }

        private void PlayOutsideAnim(EDirection direction) {
            Prop.PlayLoop(_basketIdleOutsideAnim);
            SnakeView.PlayOutsideIdle(direction);
        }

        /// <summary>
        /// Exit and return each play their sound, run the basket and snake animations together, and
        /// then settle into the matching idle.
        /// </summary>
        private IEnumerator PlayExitAnim(EDirection direction) {
            _config.PlaySfx(this, SnakeBasketConfig.EAudio.Out);
            
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> list)) {
                CoroutineHelper.StartAndAddRoutine(Prop.PlayAnim(_basketAwokenAnim, false), list);
                CoroutineHelper.StartAndAddRoutine(SnakeView.PlayExitAnim(direction), list);
                
                yield return CoroutineHelper.WaitForRoutines(list);
            }

            PlayOutsideAnim(direction);
        }

        private IEnumerator PlayReturnAnim(EDirection direction) {
            _config.PlaySfx(this, SnakeBasketConfig.EAudio.In);

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> list)) {
                CoroutineHelper.StartAndAddRoutine(Prop.PlayAnim(_basketReturnAnim, false), list);
                CoroutineHelper.StartAndAddRoutine(SnakeView.PlayReturnAnim(direction), list);
                
                yield return CoroutineHelper.WaitForRoutines(list);
            }

            PlayInsideAnim(direction);
        }
    }
    
    public class SnakeBasketInstanceView : CharacterInstanceView {
        /// <summary>
        /// Sets the snake up with the prefix, places it on the origin node, hides its shadow and
        /// shows it.
        /// </summary>
        internal IEnumerator Init(string prefix, Node origin) {
            yield return SetSnake(prefix);
            SetNode(origin, true);
            HideShadow(true);
            Show();
        }

        /// <summary>
        /// Only two facings are used. Left and Up use the regular attack animation, and Right and
        /// Down use attackBehind. Left and Right face Down, Up and Down face Up, and any other
        /// direction keeps the regular animation facing Down.
        /// </summary>
        internal IEnumerator PlayAttackAnim(EDirection direction) {
            string anim = AttackAnim;
            EDirection dir = EDirection.Down;
            switch (direction) {
                case EDirection.Left:       anim = AttackAnim;              break;
                case EDirection.Right:      anim = "attackBehind";          break;
                case EDirection.Up:         anim = AttackAnim;              dir = EDirection.Up; break;
                case EDirection.Down:       anim = "attackBehind";          dir = EDirection.Up; break;
            }
            return PlayAnimRoutine(anim, dir, string.Empty, false);
        }
        
        internal IEnumerator PlayExitAnim(EDirection direction) {
            yield return PlayAnimRoutine("awoken", direction, string.Empty, false);
            PlayOutsideIdle(direction);
        }

        internal IEnumerator PlayReturnAnim(EDirection direction) {
            yield return PlayAnimRoutine("return", direction, string.Empty, true);
            PlayInsideIdle(direction);
        }

        internal void PlayInsideIdle(EDirection direction) {
            PlayLoopAnim("idleInside", direction);
        }
        internal void PlayOutsideIdle(EDirection direction) {
            PlayLoopAnim("idleOutside", direction);
        }

        /// <summary>
        /// Attack returns no routine, since the attack animation comes from PlayAttackAnim.
        /// AfterAttack only restores the outside idle for the current facing.
        /// </summary>
        public override IEnumerator Attack(EDirection direction) {
            return null;
        }

        public override IEnumerator AfterAttack() {
            PlayOutsideIdle(CurrentDirection);
            return null;
        }
    }
}
