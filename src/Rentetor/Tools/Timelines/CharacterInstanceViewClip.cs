/*
 * Timeline clip that stores an animation name, a direction and a cancel-loop flag. CreatePlayable
 * passes them to a new CharacterInstanceViewBehaviour. Casting -1 to ClipCaps sets every
 * capability flag.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Rentetor.Tools.Timelines
{
	public class CharacterInstanceViewClip : PlayableAsset, ITimelineClipAsset
	{
		public ClipCaps clipCaps { get { return (ClipCaps) (-1); } }
		
		public string AnimName;
		public EDirection Direction;
		public bool CancelLoop;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<CharacterInstanceViewBehaviour>.Create(graph);
			var behaviour = playable.GetBehaviour();
			behaviour.SetData(AnimName, Direction, CancelLoop);
			return playable;
		}
	}
}
