/*
 * Spawns electric mines, either on demand through the public SpawnMine or after a synchronized
 * attack whose attacks carry the hypertension ability. For the latter, PostProcess collects those
 * attacks and SpawnMines runs one routine per attack in parallel. Each routine picks a tile and
 * hands off to the public SpawnMine. That method plays the user's animation and sound, creates the
 * mine view, builds the prop and its ElectricMine module, and registers the prop on the graph. It
 * then updates units in the mine's area and finally runs the teslammo routine.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using Rentetor.ValleLia.Abilities;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "HypertensionAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/HypertensionAttackPostProcessor")]
    public class HypertensionAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability                       _hypertension;
        [SerializeField]
        private TacticMapFactory              _tacticmapFactory;
        [SerializeField]
        private AoeComputer                   _aoeComputer;

        [Header("Mine")]
        [SerializeField]
        private LandMineInstance              _minePrefab;
        [SerializeField]
        private WeaponSheet                   _mineWeapon;

        [Header("Ownership")]
        [SerializeField]
        private CharacterSheet                _nadia;
        [SerializeField]
        private CharacterParty                _playerParty;

        [Header("Bonuses")]
        [SerializeField]
        private Rentetor.ValleLia.TacticMap.Statuses.ElectricMineBonusesComputer _bonuses;
        [SerializeField]
        private TeslammoPathPostProcessor     _teslammo;

        [Header("Anims")]
        [SerializeField]
        private string _feedback = "Hypertension";
        [SerializeField]
        private string _unitAnim = "ElectromineAppear";

        [Header("Audio")]
        [SerializeField]
        private AudioPlayer _audioPlayer;
        [SerializeField]
        private AudioEvent _sfx;

        /// <summary>
        /// The mine's owner is the party unit for the configured character sheet when that unit is
        /// present, otherwise the passed user. When mineAnim is null or empty, SetAnims gets true
        /// and no extra animation plays.
        /// </summary>
        public IEnumerator SpawnMine(
            TacticMapGraph graph,
            CharacterInstance user, 
            Node targetNode, 
            bool feedback,
            bool userAnim = true,
            string mineAnim = null)
        {
            if (userAnim)
            {
                _audioPlayer.SafePlay(_sfx, targetNode.ElevatedPosition);
                yield return user.View.PlayAnimRoutine(_unitAnim, user.CurrentDirection);
            }

            LandMineInstance minePrefab = GameObject.Instantiate<LandMineInstance>(_minePrefab);

            if (minePrefab.IsNotNull())
            {
                minePrefab.Init(targetNode, _mineWeapon);
                yield return minePrefab.SetAnims(mineAnim.IsNullOrEmpty());

                if (!mineAnim.IsNullOrEmpty())
                    yield return minePrefab.PlayAnim(mineAnim);
            }

            CharacterInstance unit = user;

            if (_playerParty.TryGetUnit(_nadia, out CharacterInstance monoko))
                unit = monoko;

            Prop prop = _tacticmapFactory.SpawnProp(graph, targetNode);
            var minemodule = CreateMine(graph, prop, minePrefab, unit, out var teslammo);

            // The prop is registered before the area nodes are computed and the units standing on
            // them receive their update callback.
            graph.AddProp(prop);

            using (minemodule.PoolAoeNodes(graph, _aoeComputer, out List<Node> nodes))
            using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> characterOnNodesAffecteds))
            {
                graph.FillUnitsOnNodes(nodes, characterOnNodesAffecteds);
                characterOnNodesAffecteds.CallUpdateCallback();
            }

            if (feedback)
                yield return CharacterFeedback.FeedbackAbility(_feedback, targetNode.ElevatedPosition, _hypertension);

            // The routine from TryAddStatus is created in CreateMine but only yielded here, after
            // the mine is placed and feedback has played.
            yield return teslammo;
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            if (!attack.IsPartOfSync())
                return false;

            // The pooled wrapper is passed on to SpawnMines when it holds attacks. It is freed
            // here only when it is empty.
            PoolableList<AttackContext> attacksWithHypertension = attack.PoolAttacksWithAbility(_hypertension, out List<AttackContext> attacks);

            if (!attacksWithHypertension.List.IsNullOrEmpty())
            {
                postProcess = SpawnMines(attacksWithHypertension);
                return true;
            }

            attacksWithHypertension.Free();

            return false;
        }

        private IEnumerator SpawnMines(PoolableList<AttackContext> attacksWithHypertension)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var coroutines))
            {
                // All mines start together, and the routine ends once every spawn has finished.
                foreach (AttackContext attack in attacksWithHypertension.List)
                    CoroutineHelper.StartAndAddRoutine(SpawnMine(attack), coroutines);

                yield return CoroutineHelper.WaitForRoutines(coroutines);
            }
        }

        private IEnumerator SpawnMine(AttackContext attack)
        {
            Node node;

            // The mine goes under the attacker's current tile, or at the attack origin when there
            // is no attacker or the attacker has no tile.
            if (attack.Attacker.IsNotNull() && attack.Attacker.CurrentNode != null)
                node = attack.Attacker.CurrentNode;
            else
                node = attack.Origin;

            // SKIP
            bool nodeContainsAMine = attack.Graph.HasPropModule<LandMine>(node);

            // A tile that already holds a land mine module gets no second mine.
            if (nodeContainsAMine)
                yield break;

            // The user animation is requested only when an attacker exists.
            yield return SpawnMine(attack.Graph, attack.Attacker, node, true, attack.Attacker.IsNotNull());
        }

        private ElectricMine CreateMine(TacticMapGraph graph, Prop prop, LandMineInstance instance, CharacterInstance owner, out IEnumerator teslammo)
        {
            // The module is attached to the prop before the bonuses are applied to it.
            ElectricMine minemodule = new ElectricMine(instance, owner);
            prop.AddModule(minemodule);

            _bonuses.ApplyBonuses(minemodule);
            teslammo = _teslammo.TryAddStatus(owner, graph);

            return minemodule;
        }
    }
}
