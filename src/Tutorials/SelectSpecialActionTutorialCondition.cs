/*
 * Tutorial condition that holds when the currently referenced special action proxy is one of the
 * listed entries. The check is a plain membership test of the referenced object against the list.
 */
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using System.Collections.Generic;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "SelectSpecialActionTutorialCondition.tutoCondition.asset", menuName = "Rentetor/Tutorials/SelectSpecialActionTutorialCondition")]
	internal class SelectSpecialActionTutorialCondition : TutorialCondition
	{
		[SerializeField] private SpecialActionProxyReference _reference;
		[SerializeField] private List<SpecialActionProxy> _entries;

		protected override bool Compute() => _entries.Contains(_reference.SafeGetObject());
	}

}
