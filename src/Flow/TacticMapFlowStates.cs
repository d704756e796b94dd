/*
 * Transition views for the tactic map state machine, each wrapping one flow step as a coroutine:
 * computing the mission graph, a new turn, ending a side's turn, ending the mission, and cleaning
 * a prepared special action. A fade transition and a localization target that drives sprite text
 * sit beside them. The turn views clear the selected character before the manager's coroutine
 * runs, and NewTurn reselects one afterwards.
 */
using System;
using System.Collections;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Localization;
using Rentetor.Tools.PropertyDriver;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	class NewTurn : TransitionView
	{
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		CharacterInstanceReference _selectedCharacter;

		[SerializeField]
		TextMeshProUGUI _turnText;

		protected override void BeforeTransition()
		{
			_selectedCharacter.SetObject(null);
		}

		protected override IEnumerator GetRun()
		{
			// Runs the manager's NewTurn, which moves the turn counter and hands control to the
			// player side.
			yield return _flow.NewTurn();
		}

		protected override void AfterTransition()
		{
			// Runs after the turn has advanced, so the label shows the new number and the
			// remembered player character is selected again.
			_flow.SelectPlayerCharacter();
			_turnText.SafeSetText($"Turn {_flow.Turns}");
		}
	}

	public class ComputeMissionGraph : TransitionView
	{
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		TilemapGraph _graph;

		[SerializeField]
		TacticMap.Characters.UnitsTrackedData _trackedData;

		[SerializeField]
		Rentetor.Tools.Audio.AudioPlayer _audioPlayer;

		protected override IEnumerator GetRun()
		{
			// While the black screen is active, audio is locked and room reveals are instant. Both
			// scopes stay open until the graph is computed and the objectives callback has run.
			using (AudioScope())
			using (RoomRevealScope())
			{
				_trackedData.Clear();
				yield return _flow.ComputeMissionGraph(_graph);
				_flow.Objectives?.CallUpdateCallback();
			}
		}

		private IDisposable AudioScope()
		{
			if (BlackScreen.Active)
			{
				return _audioPlayer.SafeLock();
			}
			return DisposableDummy.Instance;
		}

		private IDisposable RoomRevealScope()
		{
			if (BlackScreen.Active)
			{
				return TacticMapRoom.ForceInstantRevealScope();
			}
			return DisposableDummy.Instance;
		}
	}

	class CleanPreparedSpecialAction : TransitionView
	{
		[SerializeField]
		SpecialActionContextReference _context;
		protected override IEnumerator GetRun()
		{
			// Each step is null-checked, so Reset still runs when no special action is selected.
			SpecialActionProxy action = _context?.Object?.selectedSpecialAction;
			if (action != null)
			{
				yield return action.CleanPrepare(_context.Object);
			}
			_context?.Object?.Reset();
		}
	}

	class EndMission : TransitionView
	{
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		SpriteTextTransition _spriteText;

		[SerializeField]
		bool _isVictory;

		[SerializeField]
		CharacterParty _playerParty;

		protected override IEnumerator GetRun()
		{
			yield return _spriteText.Run();
			// Reset runs only after the sprite text finishes, stopping coroutines and clearing the
			// side index.
			_flow.Reset();
		}
	}

	public class EndPartyTurn : TransitionView
	{
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		CharacterInstanceReference _selectedCharacter;

		protected override void BeforeTransition()
		{
			_selectedCharacter.SetObject(null);
		}

		protected override IEnumerator GetRun()
		{
			yield return _flow.EndPartyTurn();
		}
	}

	public class GenericTransition : TransitionView
	{
		[SerializeField]
		CanvasFade _fade;

		protected override IEnumerator GetRun()
		{
			yield return _fade.FadeInAndOut();
		}

		private IEnumerator Anim()
		{
			_fade.FadeIn();
			while (_fade.enabled)
			{
				yield return null;
			}

			_fade.FadeOut();
			while (_fade.enabled)
			{
				yield return null;
			}
		}
	}

	class LocalizeSpriteText : LocalizeStringValueTarget
	{
		[SerializeField]
		SpriteTextTransition _target;

		internal SpriteTextTransition Target { get => _target; set => _target = value; }

		/// <summary>
		/// Registers the target's Text setter as a driven property.
		/// </summary>
		public override void FillDrivenProperty(System.Collections.Generic.HashSet<Tools.PropertyDriver.SDrivenProperty> tracked)
		{
			tracked.Add((_target, RentetorPropertyPaths.GetSetterPropertyPath(nameof(SpriteTextTransition.Text))));
		}

		protected override void ApplyString(string value)
		{
			// A missing target makes ApplyString do nothing.
			if (_target.IsNull()) return;
			_target.Text = value;
		}
	}
}
