/*
 * Defines a breakable sarcophagus prop that, when it dies or is triggered, either burns away or
 * plays an opening animation and spawns an enemy onto a chosen node. SarcophagusConfig holds
 * shared sorting, timing and sound settings and maps each audio case to a clip. Detection is
 * checked with IsInRange. SpawnEnemyRoutine overlaps the prop animation, a pooled foreground
 * effect and the delayed enemy spawn, and calls Fallback on the graph before it finishes.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Rendering;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props {
    [System.Serializable]
    public class SarcophagusConfig {
        public enum EAudio {
            DestroySpawn,
            DestroyFire,
            PathSpawn,
        }
        
        [SerializeField] private string _sortingLayer;
        [SerializeField] private int _sortingOrder = 1;
        [SerializeField] private int _framesBeforeSpawn = 10;
        
        [SerializeField] private List<Abilities.Ability> _abilitiesPreventingSpawn;
        [SerializeField] private List<string> _systemsPreventingSpawn;
        [SerializeField] private List<ValleLia.Weapons.WeaponSystem> _weaponSystemsPreventingSpawn;
        
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _spawnSfx;
        [SerializeField] private AudioEvent _destroyFireSfx;
        [SerializeField] private AudioEvent _openPathSfx;

        public string Layer => _sortingLayer;
        public int SortingOrder => _sortingOrder;
        public int FramesBeforeSpawn => _framesBeforeSpawn;

        public bool PreventsSpawn(AttackContext attack) {
            return true;
        }
        
        /// <summary>
        /// Plays the clip chosen by GetSfx at the elevated position of the sarcophagus origin node.
        /// </summary>
        public void PlaySfx(Sarcophagus sarcophagus, EAudio audio) {
            AudioEvent sfx = GetSfx(audio);
            _audioPlayer.SafePlay(sfx, sarcophagus.Origin.ElevatedPosition);
        }
        
        #region Editor
        
        #pragma warning disable

        /// <summary>
        /// Editor helper that yields the name of each sorting layer defined in the project.
        /// </summary>
        private IEnumerable<string> GetLayers() {
            foreach (var layer in SortingLayer.layers) {
                yield return layer.name;
            }
        }
        
        #pragma warning restore

        #endregion

        /// <summary>
        /// Any value outside the three cases falls back to the fire clip.
        /// </summary>
        private AudioEvent GetSfx(EAudio audio) {
            switch (audio) {
                case EAudio.DestroySpawn:
                    return _spawnSfx;
                case EAudio.DestroyFire:
                    return _destroyFireSfx;
                case EAudio.PathSpawn:
                    return _openPathSfx;
            }

            return _destroyFireSfx;
        }
    }

    public class Sarcophagus : Destructible {
        private TacticMapFactory _factory;
        private TacticMapGraph _graph;
        private SarcophagusConfig _config;

        private List<Sprite> _fireDeathAnim;
        private List<Sprite> _rangeDetectionAnim;
        private List<Sprite> _rangeDetectionForegroundAnim;

        public int RangeDection { get; private set; }
        public EnemySheet EnemyToSpawn { get; private set; }

        /// <summary>
        /// Passes 1 and the death animation as base arguments; the factory and graph are kept for
        /// the later enemy spawn.
        /// </summary>
        public Sarcophagus(TacticMapFactory factory, TacticMapGraph graph, SarcophagusConfig config,
            int rangeDetection, EnemySheet spawnEnemy, List<Sprite> deathAnim, List<Sprite> fireDeathAnim,
            List<Sprite> rangeDectectAnim, List<Sprite> rangeDetectionForegroundAnim, int elevation) : base(1, null, 
            deathAnim, elevation, null) {
            _factory = factory;
            _graph = graph;
            RangeDection = rangeDetection;
            EnemyToSpawn = spawnEnemy;
            _config = config;
            _fireDeathAnim = fireDeathAnim;
            _rangeDetectionAnim = rangeDectectAnim;
            _rangeDetectionForegroundAnim = rangeDetectionForegroundAnim;
        }
        
        /// <summary>
        /// True when any node of the prop is within RangeDection of the given node and on the same
        /// altitude. With a range of 2, a node 2 away at equal altitude is in range, but a node 1
        /// away on another altitude is not.
        /// </summary>
        public bool IsInRange(Node node) {
            foreach (Node sarcoNode in Nodes) {
                if (node.Distance(sarcoNode) <= RangeDection && node.HasSameAltitude(sarcoNode)) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The sound, prop animation and foreground effect start together, and the enemy spawn
        /// starts only after FramesBeforeSpawn frames, so it appears partway through the opening.
        /// The routine then waits for both animations, calls Fallback, and finally waits for the
        /// spawn. The path flag only picks between the path and destroy spawn clips. The pooled
        /// FxConfig is disposed when the routine ends.
        /// </summary>
        internal IEnumerator SpawnEnemyRoutine(TacticMapGraph graph, Node node, EDirection direction, bool path = true) {
            using FxConfig fx = StaticPooler<FxConfig>.Get();
            SarcophagusConfig.EAudio audio = path ? SarcophagusConfig.EAudio.PathSpawn : SarcophagusConfig.EAudio.DestroySpawn;
            _config.PlaySfx(this, audio);
            fx.sortingLayer = _config.Layer;
            fx.sortingOrder = _config.SortingOrder;
            fx.worldPos = Origin.ElevatedPosition;
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(_prop.PlayAnim(_rangeDetectionAnim, false));

            WaitForRentetorCoroutine fgAnim =
                CoroutineHelper.StartCoroutine(FxPlayer.Play(fx, _rangeDetectionForegroundAnim));
            
            
            yield return Tick.WaitForFrames(_config.FramesBeforeSpawn);
            WaitForRentetorCoroutine spawn = CoroutineHelper.StartCoroutine(SpawnEnemy(node, direction));

            yield return anim;
            yield return fgAnim;
            Fallback(graph);

            yield return spawn;
        }
        
        public bool GetSpawnPosition(AttackContext attack, out Node spawnNode, out EDirection direction) {
            spawnNode = null;
            direction = EDirection.None;

            return false;
        }

        public override string ToString() {
            return "Sarcophagus";
        }

        #region Internal
        internal override void TakeDamage(AttackContext attack, int damage) {
            base.TakeDamage(attack, damage);
        }

        /// <summary>
        /// When no spawn position is found, the fire clip and fire death animation play and then
        /// Fallback runs; otherwise the spawn routine runs with the destroy spawn clip.
        /// </summary>
        internal override IEnumerator PlayDeath(AttackContext attack) {
            if (!GetSpawnPosition(attack, out Node spawnNode, out EDirection direction)) {
                _config.PlaySfx(this, SarcophagusConfig.EAudio.DestroyFire);
                yield return _prop.PlayAnim(_fireDeathAnim, false);
                Fallback(attack.Graph);
            }
            else {
                yield return SpawnEnemyRoutine(attack.Graph, spawnNode, direction, false);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing without an enemy sheet. After the factory spawns the enemy, the new
        /// character is looked up on that same node so its reveal animation can play.
        /// </summary>
        private IEnumerator SpawnEnemy(Node node, EDirection direction) {
            if (EnemyToSpawn.IsNull()) {
                yield break;
            }
            yield return _factory.SpawnEnemy(_graph, EnemyToSpawn, node, direction, false);
            CharacterInstance instance = _graph.GetCharacterOnNode(node);
            yield return _factory.RevealEnemyWithAnim(instance, string.Empty, 0);
        }
    }
}
