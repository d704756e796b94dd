/*
 * Memberless prop module that the antenna post-processor looks up to find where reinforcements
 * appear.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
	public class CommunicationsTent : PropModule { }
}
