/*
 * Previews the adrenaline changes that drawn attacks would cause. DrawAttack asks the factory for
 * a per-character amount and adds it to a running total for that character. It then pushes every
 * total to the applier with the preview turned on. OnClear turns each total's preview off before
 * emptying the totals, so it must run before the totals are discarded.
 */
using Rentetor.ValleLia.TacticMap.Adrenaline;
using UnityEngine;
using System.Collections.Generic;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	internal class AttackAdrenalinePreview : AttackView
	{
		[SerializeField]
		private ApplyAdrenaline _applyAdrenaline;
		[SerializeField]
		private AdrenalineFactory _adrenalineFactory;
		private Dictionary<CharacterInstance, int> _previews;
		private Dictionary<CharacterInstance, int> Previews => _previews ??= new Dictionary<CharacterInstance, int>(10);

		internal override void DrawAttack(AttackContext attack)
		{
			AdrenalineContext context = _adrenalineFactory.Compute(attack);
			Preview(context);
			PreviewAll(true);
		}
		protected override void OnClear()
		{
			base.OnClear();
			PreviewAll(false);
			Previews.Clear();
		}
		private void Preview(AdrenalineContext context)
		{
			foreach (var DATA in context.GetValues())
			{
				int value = DATA.Value;
				// Attacks drawn between clears add up per character: one attack giving 2 and
				// another giving 3 leave that character at 5.
				if (Previews.TryGetValue(DATA.Key, out int currentPreview))
				{
					value += currentPreview;
				}
				Previews[DATA.Key] = value;
			}
		}
		private void PreviewAll(bool toggle)
		{
			using var POOL = Previews.PoolDictionary(out Dictionary<CharacterInstance, int> POOLED);
			foreach (var DATA in POOLED)
			{
				_applyAdrenaline.PreviewAdrenaline(DATA.Key, DATA.Value, toggle);
			}
		}
	}
}
