/*
 * Spreads goo on the tiles of an attack's area when the attack carries the goo ability. The
 * override only checks the ability and hands back a coroutine. The coroutine walks the area nodes
 * and skips boss tiles. On each remaining tile it spawns a prop with a Goo module and an optional
 * visual. It plays one feedback at the pivot if any tile was affected.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "GooAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/GooAttackPostProcessor")]
    internal class GooAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private TacticMapFactory    _tacticMapFactory;
        [SerializeField]
        private Ability             _goo;
        [SerializeField]
        private int                 _turns = 4;
        [SerializeField]
        private GooInstance         _gooPrefab;
        [SerializeField]
        private GroundSurfaceCache  _groundSurfaceCache;
        [SerializeField]
        private WeightModifier      _weightModifier;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            if (!attack.HasAbility(_goo))
                return false;

            postProcess = PostProcess(attack);

            return true;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            bool applied = false;

            foreach (Node node in attack.AoeContext.Nodes)
            {
                if (attack.Graph.GetBossOnNode(node) != null)
                    continue;

                // Set before the clear check, so a tile whose goo alteration is cleared still
                // counts and still triggers the feedback.
                applied = true;

                // When this succeeds, the tile gets no new goo prop. A fresh prop and module are
                // only built when the call returns false.
                if (attack.Graph.TryClearTerrainAlteration<Goo>(node))
                    continue;

                GooInstance instance = this.InstantiatePlaymodeOnly(_gooPrefab);

                if (instance.IsNotNull())
                    instance.Init(node, _groundSurfaceCache);

                Prop prop = _tacticMapFactory.SpawnProp(attack.Graph, node);
                // The module is attached to the prop before Init runs, and it receives the view
                // even when instantiation returned null.
                Goo goo = new Goo(_weightModifier, _turns, instance);
                prop.AddModule(goo);
                goo.Init();
            }


            if (applied)
                yield return CharacterFeedback.FeedbackAbility("Goo", attack.Pivot.ElevatedPosition, _goo);
        }
    }
}
