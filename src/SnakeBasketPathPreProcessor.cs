/*
 * Passes each path to the snake path computer to be adjusted, and never schedules anything: it
 * always returns false with a null postProcess.
 */
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SnakeBasketPathPreProcessor", menuName = "ValleLia/" + nameof(TacticMap) + "/PathPostProcess/SnakeBasketPathPreProcessor")]
    internal class SnakeBasketPathPreProcessor : PathPostProcessor
    {
        [SerializeField]
        private SnakeBasketPathComputer _snakePathComputer;
        protected override bool PostProcess(PathContext path, out System.Collections.IEnumerator postProcess)
        {
            _snakePathComputer.ProcessPath(path);
            postProcess = null;
            return false;
        }
    }
}
