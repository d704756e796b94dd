/*
 * For a unit that has moved, finds snake baskets watching the path's target node and returns a
 * coroutine in which each basket attacks the unit in turn. PostProcess fills a pooled list; when
 * no basket watches, it frees the list and returns false with no coroutine. Otherwise Perform
 * takes over the list and frees it after its loop. Each attack has its cost set to 0, focuses the
 * camera on the basket, runs the basket's animation alongside the attack and its post-processing,
 * and then waits for the animation.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SnakeBasketPathPostProcessor", menuName = "ValleLia/" + nameof(TacticMap) + "/PathPostProcess/SnakeBasketPathPostProcessor")]
    internal class SnakeBasketPathPostProcessor : PathPostProcessor
    {
        [SerializeField]
        private SnakeBasketPathComputer _snakeComputer;
        [SerializeField]
        private AttackFactory _factory;
        [SerializeField]
        private AttackManager _manager;
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private AttackPostProcess _attackPostProcess;
        public AttackContext ComputeAttack(SnakeBasket snake, Node target)
            => snake.GetAttack(_flow.TacticMap, target, _factory);

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            TacticMapGraph tacticMap = path.Graph;
            Node target = path.Target;
            PoolableList<SnakeBasket> snakes = PoolableList<SnakeBasket>.Pool();
            if (!_snakeComputer.FindSnakesWatchingNode(tacticMap, target, snakes.List))
            {
                snakes.Free();
                postProcess = null;
                return false;
            }
            postProcess = Perform(path.Owner, snakes);
            return true;
        }

        private IEnumerator Perform(CharacterInstance target, PoolableList<SnakeBasket> snakes)
        {
            foreach (SnakeBasket basket in snakes.List)
            {
                // Checked before each basket, so once the unit dies the remaining baskets do not
                // attack. The target node is read again each time.
                if (target.Alive)
                    yield return PerformAttack(basket, target.CurrentNode);
            }
            snakes.Free();
        }
        private IEnumerator PerformAttack(SnakeBasket snake, Node target)
        {
            AttackContext interceptionAttack = ComputeAttack(snake, target);
            interceptionAttack.SetCost(0);
            yield return _flow.Camera.Focus(snake.Origin, snake.Origin.DirectionToNotAligned(target), 0);
            // The animation runs as a separate parallel coroutine and is awaited last, so the
            // attack does not wait for it.
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(snake.PlayAttackAnim(interceptionAttack.Direction));
            yield return _manager.Attack(interceptionAttack);
            yield return _attackPostProcess.PostProcess(interceptionAttack);
            yield return anim;
        }
    }
}
