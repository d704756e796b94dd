/*
 * Climbable prop that links its origin to the neighbouring node in its direction. Pathfinding asks
 * it for that edge. When an actor climbs, the prop plays lift, fall, down and rewind animations
 * with sounds in parallel, while the actor is moved to the next node's elevation over six frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools.Audio;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Props
{
	[System.Serializable]
	public class CreeperConfig
	{
		public enum EAudio
		{
			Lift,
			Rewind
		}

		[Header("Audio")]
		[SerializeField]
		AudioPlayer _audioPlayer;
		[SerializeField]
		AudioEvent _liftSfx;
		[SerializeField]
		AudioEvent _rewindSfx;

		public void PlaySfx(Creeper prop, EAudio audio)
		{
			var sfx = GetSfx(audio);
			_audioPlayer.SafePlay(sfx, prop.Origin.ElevatedPosition);
		}
		/// <summary>
		/// Any value without its own case falls back to the lift sound.
		/// </summary>
		private AudioEvent GetSfx(EAudio audio)
		{
			switch (audio)
			{
				case EAudio.Lift:
					return _liftSfx;
				case EAudio.Rewind:
					return _rewindSfx;
			}
			return _liftSfx;
		}
	}
	public class Creeper : PropModule, IClimb, IJump
	{
		private CreeperConfig _config;
		private List<Sprite> _fallAnim;
		private List<Sprite> _downAnim;
		private List<Sprite> _rewindAnim;

		public int Elevation { get; private set; }
		public EDirection Direction { get; private set; }
		public Creeper(CreeperConfig config, int elevation, EDirection direction, List<Sprite> fallAnim, List<Sprite> downAnim, List<Sprite> rewindAnim)
		{
			_config = config;
			Elevation = elevation;
			Direction = direction;

			_fallAnim = fallAnim;
			_downAnim = downAnim;
			_rewindAnim = rewindAnim;
		}

		/// <summary>
		/// Yields no edge when there is no neighbour in the creeper's direction; otherwise the
		/// result comes from the origin's connection to that neighbour.
		/// </summary>
		public bool TryGetEdge(DijkstraGraph graph, out Edge edge)
		{
			var possibleNeighbour = Origin.Neighbour(graph, Direction);
			if (possibleNeighbour == null)
			{
				edge = null;
				return false;
			}
			return Origin.TryGetConnexion(possibleNeighbour, true, out edge);
		}

		public override string ToString()
		{
			return "Creeper";
		}

		/// <summary>
		/// The prop animation is added to the caller's routines so it can be awaited, while the
		/// returned routine moves only the actor.
		/// </summary>
		public IEnumerator OnClimb(WalkLineContext context, List<WaitForRentetorCoroutine> routines)
		{
			CoroutineHelper.StartAndAddRoutine(PropAnim(), routines);
			return LerpActor(context);
		}
		public JumpAnimationContext GetJumpAnimationContext()
		{
			var context = StaticPooler<JumpAnimationContext>.Get();
			// The pooled context skips the first two frames of the jump animation.
			context.jumpAnimOverride.skipJumpFramesStart = 2;
			return context;
		}
		private IEnumerator LerpActor(WalkLineContext context)
			{
				context.owner.View.HideShadow(true);
				context.owner.View.PlayLoop("climb", context.Direction);
				// Six ticks of frame time for the whole climb.
				var duration = Tick.FrameDuration * 6;
				var diff = NodeExtensions.ElevationDeltaTo(context.current, context.nextNode);
				// The target is the current node's position offset by the elevation difference to
				// the next node.
				Vector3 end = context.Graph.GetOffsettedPosition(context.current, diff);
				yield return context.owner.transform.LerpPosition(duration, end, null, true, true);
			}

		/// <summary>
		/// Plays the lift sound before the fall and down animations, then the rewind sound before
		/// the rewind animation, each waiting for the previous one.
		/// </summary>
		private IEnumerator PropAnim()
		{
			_config.PlaySfx(this, CreeperConfig.EAudio.Lift);
			yield return _prop.PlayAnim(_fallAnim, false);
			yield return _prop.PlayAnim(_downAnim, false);
			_config.PlaySfx(this, CreeperConfig.EAudio.Rewind);
			yield return _prop.PlayAnim(_rewindAnim, true);
		}
	}
}
