/*
 * Declares a magenta Timeline track that accepts CharacterInstanceViewClip clips and binds to a
 * CharacterInstanceView, which each clip behaviour receives as playerData.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;

namespace Rentetor.Tools.Timelines
{
	[TrackColor(255, 0, 255)]
	[TrackClipType(typeof(CharacterInstanceViewClip))]
	[TrackBindingType( typeof(CharacterInstanceView))]
	public class CharacterInstanceViewTrack : TrackAsset
	{
	}
}
