/*
 * Makes snake baskets hit by an attack release their snakes. Actual targets that are snake baskets
 * with the snake still inside are collected with a direction, and the returned coroutine calls
 * ExitBasket on each in turn.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools.Extensions;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SnakeBasketAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/SnakeBasketAttackPostProcessor")]
    internal class SnakeBasketAttackPostProcessor : AttackPostProcessor
    {
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // Taken from the pool outside any using, because on success the dictionary must
            // outlive this call and is freed by Perform.
            var dictionary = PoolableDictionary<SnakeBasket, EDirection>.Pool();
            using (var targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly))
            {
                foreach (var target in targets)
                {
                    if (target.TargetType != ETargetType.Destructible) continue;
                    if (target.Destructible is not SnakeBasket basket) continue;
                    if (basket.SnakeIsOut) continue;

                    var direction = attack.Origin.DirectionToNotAligned(basket.Origin);
                    // A basket hit more than once keeps the direction from its last entry.
                    dictionary.Dictionary.SafeAddOrReplace(basket, direction);
                }

                // With no basket found, the pool is returned at once and no coroutine is given.
                if (dictionary.Dictionary.IsNullOrEmpty())
                {
                    dictionary.Free();
                    postProcess = null;
                    return false;
                }
                else
                {
                    postProcess = Perform(dictionary);
                    return true;
                }
            }
        }

        private IEnumerator Perform(PoolableDictionary<SnakeBasket, EDirection> dictionary)
        {
            foreach (var kp in dictionary.Dictionary)
            {
                yield return kp.Key.ExitBasket(kp.Value);
            }
            // Freed only after every basket has finished exiting.
            dictionary.Free();
        }
    }
}
