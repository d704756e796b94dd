/*
 * Has no data of its own; each created asset differs from the others only by its identity.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "Team", menuName = "ValleLia/TacticMap/Characters/Team")]
	public class Team : ScriptableObject
	{
	}
}
