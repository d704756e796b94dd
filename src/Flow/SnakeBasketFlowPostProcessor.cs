/*
 * Finds every SnakeBasket module whose snake is out and, if there are any, returns a coroutine
 * that asks each one to hide back in its basket. For each basket whose snake stays out, it focuses
 * the camera on its origin. The pooled list is freed by hand: right away when nothing is left,
 * otherwise at the end of the coroutine.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "SnakeBasketFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/SnakeBasketFlowPostProcessor")]
    public class SnakeBasketFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            PoolableList<SnakeBasket> snakes = _flow.TacticMap.PoolPropModules<SnakeBasket>();
            // Walks backwards so that RemoveAt does not shift unvisited entries and skip any.
            for (int i = snakes.List.Count - 1; i >= 0; i--)
            {
                if (!snakes.List[i].SnakeIsOut)
                    snakes.List.RemoveAt(i);
            }
            
            if (snakes.List.IsNullOrEmpty())
            {
                snakes.Free();
                postProcess = null;
                return false;
            }
            
            postProcess = Increment(snakes);
            return true;
        }

        private IEnumerator Increment(PoolableList<SnakeBasket> snakes)
        {
            foreach (SnakeBasket snake in snakes.List)
            {
                yield return snake.TryHidingInBasket();
                
                // The camera only moves to baskets whose snake is still out after the hiding
                // attempt.
                if (snake.SnakeIsOut)
                {
                    yield return CoroutineHelper.StartCoroutine(_flow.Camera.FocusNode(snake.Origin));
                }
            }
            
            // Freed only after every basket is handled, because the loop above reads the list.
            snakes.Free();
        }
    }
}
