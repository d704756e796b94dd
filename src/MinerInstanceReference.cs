/*
 * Asset holding a reference to one MinerInstance; CallUpdateCallback raises the base change
 * notification so listeners refresh without a new object being set.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "MinerInstanceReference", menuName = "ValleLia/TacticMap/Miners/MinerInstanceReference")]
	public class MinerInstanceReference : Reference<MinerInstance>
	{
		public override void SetObject(MinerInstance obj)
		{
			base.SetObject(obj);
		}

		public void CallUpdateCallback()
		{
			InvokeOnChanged();
		}
	}
}
