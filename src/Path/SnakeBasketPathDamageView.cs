/*
 * Draws damage previews for the snake baskets watching the target node of each path. A path is
 * skipped when its owner is missing or in a vehicle. For the rest, the snake computer collects the
 * watching baskets, and while a simulated-path scope for that path is alive, each basket's attack
 * on the target is computed and sent to the damage preview. The pooled list, the scope and the
 * attack contexts are disposed by using declarations.
 */
using Rentetor.Tools;
using UnityEngine;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.ValleLia.TacticMap.Props;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [AddComponentMenu("ValleLia/TacticMap/View/SnakeBasketPathDamageView")]
    internal class SnakeBasketPathDamageView : BasePathView
    {
        [SerializeField] private SnakeBasketPathComputer _snakeComputer = null;
        [SerializeField] private SnakeBasketPathPostProcessor _snakepathPostProcessor = null;
        [SerializeField] private AttackDamagePreview _attackPreview = null;

        protected override void DrawPath(List<PathContext> paths)
        {
            foreach (var path in paths)
            {
                DrawPath(path);
            }
        }

        private void DrawPath(PathContext path)
        {
            var character = path.Owner;
            if (character.IsNull() || character.IsInVehicle()) return;

            // The pooled list is released when the method exits, early returns included.
            using var pool = PoolableList<SnakeBasket>.Pool(out var snakeBaskets);
            if (!_snakeComputer.FindSnakesWatchingNode(path.Graph, path.Target, snakeBaskets)) return;

            // The scope stays active across all baskets of this path, so every attack is computed
            // against the simulated path.
            using var _ = SimulatePathScope.Pool(path);
            foreach (var snakeBasket in snakeBaskets)
            {
                // Each attack context is disposed at the end of its iteration, after the preview
                // has used it.
                using var attackContext = _snakepathPostProcessor.ComputeAttack(snakeBasket, path.Target);
                _attackPreview.Preview(attackContext);
            }
        }
    }
}
