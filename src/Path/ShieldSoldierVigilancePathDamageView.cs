/*
 * Shows damage previews for the attacks that shield soldier vigilance would make against each
 * drawn path. The attacks arrive in a pooled list held only for the using block and are handed to
 * the damage preview inside it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [AddComponentMenu("ValleLia/TacticMap/View/ShieldSoldierVigilancePathDamageView")]
    internal class ShieldSoldierVigilancePathDamageView : BasePathView
    {
        [SerializeField] private ShieldSoldierVigilancePathPostProcessor _shieldSoldierVigilancePathPostProcessor;
        [SerializeField] private AttackDamagePreview _attackPreview;
        protected override void DrawPath(List<PathContext> paths)
        {
            foreach (var path in paths) DrawPath(path);
        }

        private void DrawPath(PathContext path)
        {
            using(_shieldSoldierVigilancePathPostProcessor.PoolAttacks(path, out List<AttackContext> attacks))
            {
                _attackPreview.Preview(attacks);
            }
        }
    }
}
