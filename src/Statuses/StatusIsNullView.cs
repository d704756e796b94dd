/*
 * Drives two opposite boolean targets from whether the shown status slot is empty, so the UI can
 * switch between an empty look and a filled look.
 */
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [AddComponentMenu("ValleLia/Statuses/StatusIsNullView")]
	internal class StatusIsNullView : StatusUiElement
	{
		[SerializeField] private BoolTarget _isNull;
		[SerializeField] private BoolTarget _isNotNull;

		protected override void SetUp(Status instance)
		{
			bool isNull = instance.IsNull();
			_isNull.SafeSetValue(isNull);
			_isNotNull.SafeSetValue(!isNull);
		}
    }
}
