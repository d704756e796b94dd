/*
 * Records a unit's value for a health characteristic when the scope is taken. In ResetElement, it
 * brings current HP in line with any change to that value since then.
 */
using System;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class RecomputeHealthPointsScope : IPoolable, IDisposable
	{
		private CharacterInstance Unit { get; set; }
		private Characteristic Health { get; set; }
		private int MaxHp { get; set; }

		public static RecomputeHealthPointsScope Pool(CharacterInstance unit, Characteristic health)
		{
			var result = StaticPooler<RecomputeHealthPointsScope>.Get();

			if (unit.IsNotNull() && health.IsNotNull())
			{
				result.Unit = unit;
				result.Health = health;
				result.MaxHp = unit.GetCharacteristicValue(health);
			}

			return result;
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			if (Unit.IsNotNull())
			{
				var maxHp = Unit.GetCharacteristicValue(Health);
				// Example: a maximum that rose from 10 to 12 heals by 2. One that fell to 8 deals
				// 2 damage to a unit at 10 HP, and does nothing to a unit at 7 HP.
				var gap = maxHp - MaxHp;

				if (gap > 0)
				{
					Unit.Heal(gap, maxHp);
				}
				else if (gap < 0)
				{
					var hpGap = Unit.HP - maxHp;

					if (hpGap > 0)
					{
						Unit.TakeDamage(hpGap);
					}
				}
			}

			Unit = null;
			Health = null;
			MaxHp = 0;
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			StaticPooler.Free(this);
		}

		#endregion
	}
}
