/*
 * Timeline behaviour that starts a looping animation, with a facing direction, on the bound
 * CharacterInstanceView once per arming, and can cancel the loop at once. SetData arms it, and the
 * _isPlaying flag stops later frames from restarting the animation.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using UnityEngine.Playables;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;

namespace Rentetor.Tools.Timelines
{
	public class CharacterInstanceViewBehaviour : PlayableBehaviour
	{
		private CharacterInstanceView _view;
		private string _animName;
		private EDirection _direction = EDirection.None;
		private bool _isPlaying;
		private bool _cancelLoop;

		public void SetData(string anim, EDirection direction, bool cancelLoop)
		{
			_animName = anim;
			_direction = direction;
			_cancelLoop = cancelLoop;
			// Clearing the flag lets the next processed frame trigger the animation again.
			_isPlaying = false;
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			_view = (CharacterInstanceView)playerData;
			// The Application.isPlaying check means editor scrubbing outside play mode never
			// drives the view.
			if(_view.IsNotNull() && !_isPlaying && Application.isPlaying)
			{
				_view.PlayLoopAnim(_animName, _direction);
				if(_cancelLoop)
				{
					_view.CancelLoop();
				}
				_isPlaying = true;
			}
		}
	}
}
