/*
 * Decides how a tactic-map mission stands and drives how objectives are shown. Defeat comes first,
 * from an empty player side or from the reinforcement context; otherwise the main objective
 * decides. Objective status is written back to the shared objectives context, and the objective
 * computers are asked in array order. The first computer that handles an objective answers for
 * evaluation, text, details, entity and hover feedback. Hovering an objective saves the camera,
 * focuses it on the objective's nodes and places static feedbacks; the next hover call removes
 * them and restores the saved zoom and position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	/// <summary>
	/// Pooled data for formatting objective text; it is taken with Pool and given back with
	/// Dispose, which leads to ResetElement freeing the player list.
	/// </summary>
	public class ObjectivesFormattingContext : IPoolable, IDisposable
	{
		private PoolableList<CharacterSheet> PoolablePlayers { get; set; }
		public IReadOnlyList<CharacterSheet> Players => PoolablePlayers?.List;
		public int CurrentTurn { get; set; }
		public int RemainingTurns { get; set; }
		public int RandomSeed { get; set; }

		/// <summary>
		/// Needs the pooled instance to already hold a list, which Prepare creates; the players are
		/// copied into that list rather than referenced.
		/// </summary>
		public static ObjectivesFormattingContext Pool(IReadOnlyList<CharacterSheet> players)
		{
			var context = StaticPooler<ObjectivesFormattingContext>.Get();
			context.PoolablePlayers.List.AddRange(players);
			return context;
		}

		public CharacterSheet GetRandomPlayer()
		{
			// The pick is made inside a RandomScope built from RandomSeed, so the chosen player
			// depends on that seed and not on whatever random state came before.
			using (new RandomScope(RandomSeed))
			{
				return PoolablePlayers.List.Random();
			}
		}

		public CharacterInstance GetRandomPlayer(CharacterParty playerParty)
		{
			CharacterSheet player = GetRandomPlayer();
			// TryGetUnit's result is ignored, so when the player has no unit in the party the
			// caller gets whatever TryGetUnit writes to the out value.
			playerParty.TryGetUnit(player, out CharacterInstance result);
			return result;
		}

		public void Prepare()
		{
			PoolablePlayers = PoolableList<CharacterSheet>.Pool();
		}

		public void ResetElement()
		{
			PoolablePlayers.Free();
			PoolablePlayers = null;
			CurrentTurn = 0;
			RemainingTurns = 0;
			RandomSeed = 0;
		}

		public void Dispose() => StaticPooler.Free(this);
	}


	[CreateAssetMenu(fileName = "MissionObjectiveEvaluator", menuName = "ValleLia/TacticMap/MissionObjectiveEvaluator")]
	public class MissionObjectiveEvaluator : RentetorScriptableObject
	{
		[SerializeField]
		private TacticMapFlowManager _flow;

		[SerializeField]
		private CharacterParty _playerParty;

		[SerializeField]
		private ReinforcementTacticMapContext _reinforcement;

		[SerializeField]
		private ObjectivesContextReference _objectives;

		[SerializeField]
		private MissionObjectiveComputer[] _computers;

		[Header("Camera focus")]
		[SerializeField]
		private bool _resetZoomAfterFocus = true;

		[SerializeField]
		private bool _resetPositionAfterFocus = true;

		[Header("Narration")]
		[SerializeField]
		private MargaretReaction _secondaryObjectiveCompletedMargaretReaction;

		[SerializeField]
		private CharacterNarrationFactory _narrationFactory;

		[SerializeField]
		private bool _margaretBlocksFlow;

		[NonSerialized]
		private List<CharacterFeedbackItem> _feedbacks;

		private WaitForRentetorCoroutine _feedbackRoutine;

		/// <summary>
		/// Values above zero mean a hover focus saved the camera state; -1 means there is nothing
		/// to restore.
		/// </summary>
		private int _previousCameraPPU = -1;
		private Vector3 _previousCameraPosition;

		/// <summary>
		/// Not serialized, so the list is created on first use.
		/// </summary>
		private List<CharacterFeedbackItem> Feedbacks => _feedbacks ??= new(10);

		/// <summary>
		/// Evaluating objectives here also writes their statuses to the shared context and may
		/// start narration, so calling it has side effects.
		/// </summary>
		public EMissionStatus GetMissionStatus()
		{
			if (AllUnitsDead())
				return EMissionStatus.Defeat;
			if (_reinforcement.IsDefeat())
				return EMissionStatus.Defeat;
			ComputeObjectives(out EObjectiveStatus main, out _);
			// Any main status other than Completed or Failed, including OnGoing, leaves the
			// mission going.
			switch (main)
			{
				case EObjectiveStatus.Completed:
					return EMissionStatus.Victory;
				case EObjectiveStatus.Failed:
					return EMissionStatus.Defeat;
				default:
					return EMissionStatus.OnGoing;
			}
		}

		public bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
		{
			foreach (var computer in _computers)
			{
				if (computer.TryFormat(objective, context, out formattedText))
					return true;
			}
			formattedText = null;
			return false;
		}

		/// <summary>
		/// Passes a null formatting context to the computers.
		/// </summary>
		public bool TryFormatDetails(MissionObjective objective, out string details) => TryFormatDetails(objective, null, out details);
		public bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
		{
			// Gives no details before the flow has started.
			if (false == _flow.HasStarted)
			{
				details = null;
				return false;
			}
			foreach (var computer in _computers)
			{
				if (computer.TryFormatDetails(objective, context, out details))
					return true;
			}

			details = null;
			return false;
		}

		public void TryHoverFeedback(bool isHovered, MissionObjective objective)
		{
			// Every call first removes the previous feedbacks and restores the camera, so a hover
			// that ends or a new hover never stacks on the last one.
			ClearFeedbacks();
			if (isHovered == false || _flow.IsEnemyTurn)
				return;

			_feedbackRoutine = CoroutineHelper.StartCoroutine(TryHover(objective));
		}

		public bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity)
		{
			foreach (var computer in _computers)
			{
				if (computer.TryGetObjectiveEntity(objective, out entity))
					return true;
			}
			entity = default;
			return false;
		}

		private bool AllUnitsDead()
		{
			// Any selectable player unit left means the player side is not out.
			using (_playerParty.PoolSelectablePlayerUnits(out var units))
			{
				if (false == units.IsNullOrEmpty())
					return false;
			}
			// An empty party still counts as alive while the latest action can be cancelled,
			// because undoing it may bring units back.
			if (_flow.TacticMap.IsLatestActionCancellable())
				return false;
			return true;
		}

		public void ComputeObjectives(out EObjectiveStatus mainObjective, out EObjectiveStatus secondary)
		{
			mainObjective = EvaluateMainObjective();
			// The fresh main status is stored before the secondary is evaluated, so
			// EvaluateSecondaryObjective sees it. Example: when the main objective completes in
			// this call, a secondary that completes in the same call plays no narration line.
			_objectives.Object.SetStatuses(mainObjective, _objectives.Object.SecondaryStatus);
			secondary = EvaluateSecondaryObjective();
			// Once the main objective is decided, a secondary still going becomes Failed; this
			// also covers missions with no secondary objective, whose status reads OnGoing.
			if (mainObjective != EObjectiveStatus.OnGoing && secondary == EObjectiveStatus.OnGoing)
				secondary = EObjectiveStatus.Failed;
			_objectives.Object.SetStatuses(mainObjective, secondary);
		}
		private EObjectiveStatus EvaluateMainObjective()
		{
			// A decided main status is kept and never evaluated again.
			if (_objectives.Object.MainStatus != EObjectiveStatus.OnGoing)
				return _objectives.Object.MainStatus;
			MissionObjective objective = _objectives.Object.MainObjective;
			// With no main objective, the mission is won once every room of the tilemap graph is
			// completed.
			if(objective == null)
				return FallbackRoomObjectives();
			return Evaluate(objective);
		}

		private EObjectiveStatus EvaluateSecondaryObjective()
		{
			MissionObjective objective = _objectives.Object.SecondaryObjective;
			if (objective == null)
				return EObjectiveStatus.OnGoing;

			if (_objectives.Object.SecondaryStatus != EObjectiveStatus.OnGoing)
				return _objectives.Object.SecondaryStatus;

			EObjectiveStatus objectiveStatus = Evaluate(objective);

			// The narration line plays only while the main objective is still going and the
			// reaction yields a line.
			if (objectiveStatus == EObjectiveStatus.Completed
				&& _objectives.Object.MainStatus == EObjectiveStatus.OnGoing
				&& _secondaryObjectiveCompletedMargaretReaction.TryGetLine(out var localizedStringHandler))
				CoroutineHelper.StartCoroutine(_narrationFactory.PlayMargaretFirstUnit(localizedStringHandler, _margaretBlocksFlow));

			return objectiveStatus;
		}

		private EObjectiveStatus Evaluate(MissionObjective objective)
		{
			// The first computer that accepts the objective decides; if none accepts it, the
			// objective stays OnGoing.
			foreach (var computer in _computers)
			{
				if(computer.TryEvaluateObjective(objective, out EObjectiveStatus result))
					return result;
			}
			return EObjectiveStatus.OnGoing;
		}

		private EObjectiveStatus FallbackRoomObjectives()
		{
			if (false == _flow.TilemapGraph.AllRoomsCompleted)
				return EObjectiveStatus.OnGoing;
			return EObjectiveStatus.Completed;
		}

		private void ClearFeedbacks()
		{
			CharacterFeedback.ClearStaticFeedbacks(Feedbacks);
			_feedbackRoutine.SafeStopIfRunning();
			_feedbackRoutine = null;
			// Restores the camera once and then clears the flag, so repeated calls do not move it
			// again.
			if (_previousCameraPPU > 0)
			{
				if (_resetZoomAfterFocus)
					_flow.Camera.SetPPUImmediate(_previousCameraPPU);
				if (_resetPositionAfterFocus)
					_flow.Camera.FocusImmediate(_previousCameraPosition);
				_previousCameraPPU = -1;
			}
		}

		private IEnumerator TryHover(MissionObjective objective)
		{
			using (PoolableDictionary<Node, string>.Pool(out var feedbacks))
			{
				// Computers are asked in order until one fills feedbacks for this objective.
				foreach (var computer in _computers)
				{
					if (computer.TryFillFeedbacks(objective, feedbacks))
						break;
				}
				if (feedbacks.IsNullOrEmpty())
					yield break;
				// The camera is saved only when there is something to focus on, just before
				// focusing, so ClearFeedbacks restores it only after a focus has begun.
				_previousCameraPPU = _flow.Camera.CurrentPPU;
				_previousCameraPosition = _flow.Camera.transform.position;
				yield return HoverFeedback(feedbacks);
			}
		}

		/// <summary>
		/// Waits for the camera to finish framing the feedback nodes before placing the feedbacks;
		/// they go into Feedbacks so that ClearFeedbacks can remove them.
		/// </summary>
		private IEnumerator HoverFeedback(Dictionary<Node, string> feedbacks)
		{
			using (feedbacks.Keys.Pool(out var nodes))
			{
				yield return _flow.Camera.FocusTargets(nodes);
				CharacterFeedback.GetStaticFeedbacks(_flow.TacticMap, feedbacks, Feedbacks);
			}
		}
	}
}
