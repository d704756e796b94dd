/*
 * Tutorial condition that holds when the tactic map has any objective of the listed types. It is
 * false when the flow manager is missing or has no objectives context.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using System.Collections.Generic;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "HasObjectiveTutorialCondition.tutoCondition.asset", menuName = "Rentetor/Tutorials/HasObjectiveTutorialCondition")]
	internal class HasObjectiveTutorialCondition : TutorialCondition
	{
		[SerializeField] private TacticMapFlowManager _flow;
		[SerializeField] private List<MissionObjectiveType> _objectives;

		protected override bool Compute()
		{
			ObjectivesContext objectivesContext = _flow.Safe()?.Objectives;
			if (objectivesContext == null) return false;

			if (!objectivesContext.HasAnyObjectiveOfType(_objectives)) return false;

			return true;
		}
	}
}
