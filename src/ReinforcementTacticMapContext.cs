/*
 * Combines the stored reinforcement points with the points the current mission takes away, and
 * passes tracked unit data changes on to its own listeners. The mission delta is minus the extra
 * coin count. GetActualPoints clamps the sum to the range from 0 to MaxPoints without storing it,
 * while PushMissionPoints writes the delta into the reinforcement context.
 */
using System;
using DTTools;
using Rentetor.ValleLia.Reinforcement;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "ReinforcementTacticMapContext", menuName = "ValleLia/TacticMap/ReinforcementTacticMapContext")]
	internal class ReinforcementTacticMapContext : RentetorScriptableObject, ILockableUpdateable
	{
		[SerializeField] private ReinforcementContext _context;

		[SerializeField] private UnitsTrackedData _unitsTrakedData;
		
		private Action _onUpdatedCallback;
		
		private Action 			_onUnitsTrackedDataChangeCallback;
		/// <summary>
		/// The delegate is cached so that the same instance is both added to the tracked data and
		/// later removed from it.
		/// </summary>
		private Action OnUnitsTrackedDataChangeCallback => _onUnitsTrackedDataChangeCallback ??= OnUnitsTrackedDataChange;

		
		internal bool IsDefeat()
		{
			return false;
		}
		
		internal int GetActualPoints()
		{
			var missionPoints = GetMissionDeltaPoints();
			// E.g. with 10 points, a max of 12 and 3 extra coins the result is 7; with 12 extra
			// coins it is clamped to 0.
			return Mathf.Clamp(_context.Points + missionPoints, 0, _context.MaxPoints);
		}
		
		internal void PushMissionPoints()
		{
			var missionPoints = GetMissionDeltaPoints();
			if (missionPoints > 0) _context.Add(missionPoints);
			else if (missionPoints < 0) _context.Remove(-missionPoints);
			CallUpdateCallback();
		}

		public void RegisterUpdateCallback(Action callback, bool toggle)
		{
			bool hasCallbacks = _onUpdatedCallback != null;
			if(toggle)
			{
				// The subscription to the tracked data is made only for the first listener and
				// dropped when the last listener leaves.
				if(!hasCallbacks) _unitsTrakedData.RegisterUpdateCallback(OnUnitsTrackedDataChangeCallback, true); 
				_onUpdatedCallback += callback;
			}
			else
			{
				_onUpdatedCallback -= callback;
				if(_onUpdatedCallback == null) _unitsTrakedData.RegisterUpdateCallback(OnUnitsTrackedDataChangeCallback, false); 
			}
		}
		
		public void CallUpdateCallback()
		{
			this.TryCallUpdateCallbackOrDelay();
		}
		
		void ILockableUpdateable.CallUpdateCallback()
		{
			_onUpdatedCallback?.Invoke();
		}
		
		private int GetMissionDeltaPoints()
		{
			return -_unitsTrakedData.ExtraCoinsCount();
		}
		
		private void OnUnitsTrackedDataChange() => CallUpdateCallback();
	}
}
