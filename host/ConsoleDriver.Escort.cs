using System.Collections.Generic;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The escort as the map shows it: the player's assists (the escorted unit) are marked S (s once dead).
    /// </summary>
    public partial class ConsoleDriver
    {
        private void MarkEscort(Dictionary<Vector2Int, char> marks)
        {
            foreach (var unit in _mission.PlayerParty.AllInstances)
            {
                if (unit.CurrentNode != null && _mission.PlayerParty.IsAssist(unit))
                {
                    marks[new Vector2Int(unit.CurrentNode.Coordinates.x, unit.CurrentNode.Coordinates.y)] = unit.Alive ? 'S' : 's';
                }
            }
        }
    }
}
