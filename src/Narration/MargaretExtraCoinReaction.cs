/*
 * A Margaret reaction that applies only when the reinforcement context reports zero actual points.
 * The base class chooses the line.
 */
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Narration
{
public class MargaretExtraCoinReaction : MargaretReaction
{
    [SerializeField] private ReinforcementTacticMapContext _reinforcements;

    protected override bool IsValid()
    {
        return _reinforcements.GetActualPoints() == 0;
    }
}
}
