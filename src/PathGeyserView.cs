/*
 * Previews geyser attacks for drawn paths. For each path the geyser processor computes an attack,
 * the damage preview shows it, and the attack context is disposed straight after.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/" + nameof(TacticMap) + "/View/PathGeyserView")]
    public class PathGeyserView : BasePathView
    {
        [SerializeField]
        private GeyserPathPostProcessor _geyserPathProcessor;
        [SerializeField]
        private AttackDamagePreview _attackPreview;

        protected override void DrawPath(List<PathContext> paths)
        {
            foreach (PathContext path in paths)
            {
                CharacterInstance owner = path.Owner;
                // A null owner, an owner in a vehicle, or a failed computation returns from the
                // whole method, so any later paths in the list get no preview.
                if (owner.IsNull() || owner.IsInVehicle() || !_geyserPathProcessor.TryComputeAttack(path, out AttackContext attack, out Node target))
                    return;
                _attackPreview.Preview(attack);
                attack.Dispose();
            }

        }
    }
}
