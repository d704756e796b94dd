/*
 * Caches each unit's unit and weapon abilities in a pooled hash set for the length of a using
 * scope, so ability checks become lookups. ComputeCacheScope registers the cache in a shared
 * dictionary and marks it current. Disposing the cache returns it to the pool, where ResetElement
 * unregisters it and clears the current fields. While a BlockScope is open, every lookup reports
 * no cached answer.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public static class UnitAbilityCache
	{
		public static bool Blocked { get; private set; }
		private static Dictionary<CharacterInstance, Cache> _caches;
		private static Dictionary<CharacterInstance, Cache> Caches => _caches ??= new Dictionary<CharacterInstance, Cache>(100);
		
		private static CharacterInstance CurrentUnit { get; set; }
		private static Cache CurrentCache { get; set; }

		public static IDisposable ComputeCacheScope(this CharacterInstance unit)
		{
			// A null unit gets a dummy disposable, so callers can always dispose the result.
			if (unit.IsNull()) return DisposableDummy.Instance;
			var cache = StaticPooler<Cache>.Get();

			cache.Unit = unit;
			Caches[unit] = cache;
			CurrentUnit = unit;
			CurrentCache = cache;

			using (PoolableList<Ability>.Pool(out List<Ability> list))
			{
				unit.FillUnitAndWeaponAbilities(list);
				cache.Abilities.Set.AddRange(list);
			}

			return cache;
		}

		public static IDisposable BlockScope()
		{
			Blocked = true;
			// Dispose sets Blocked to false outright, so disposing an inner scope also ends an
			// outer one.
			return new SBlockScope();
		}
		
		/// <summary>
		/// Returns false when blocked or when no cache exists for the unit, so the caller must
		/// compute the answer another way; true means hasAbility holds the cached answer. The
		/// current-unit check skips the dictionary lookup.
		/// </summary>
		public static bool TryGetHasAbility(CharacterInstance unit, Ability ability, out bool hasAbility)
		{
			hasAbility = false;
			if (Blocked || unit.IsNull()) return false;

			if (unit == CurrentUnit && CurrentCache != null)
			{
				hasAbility = CurrentCache.Abilities.Set.Contains(ability);
				return true;
			}

			if (Caches.TryGetValue(unit, out var cache) == false) return false;
			hasAbility = cache.Abilities.Set.Contains(ability);
			return true;
		}
		
		/// <summary>
		/// A unit with no cache is treated the same as one without the ability.
		/// </summary>
		public static bool HasAbility(CharacterInstance unit, Ability ability) =>
			TryGetHasAbility(unit, ability, out var hasAbility) && hasAbility;
		
		public static bool HasAnyAbility(CharacterInstance unit, List<Ability> abilities)
		{
			foreach (var ability in abilities)
				if (HasAbility(unit, ability)) return true;
			return false;
		}
		
		private class Cache : IPoolable, IDisposable
		{
			public CharacterInstance Unit { get; set; }
			public PoolableHashSet<Ability> Abilities { get; set; }
			
			public void Prepare() => Abilities = PoolableHashSet<Ability>.Pool();

			public void ResetElement()
			{
				if (CurrentUnit == Unit) CurrentUnit = null;
				if (CurrentCache == this) CurrentCache = null;
				
				Caches.Remove(Unit);
				Unit = null;
				Abilities.Free();
				Abilities = null;
			}
			
			public void Dispose()
			{
				StaticPooler.Free(this);
			}
		}

		private struct SBlockScope : IDisposable
		{
			public void Dispose() => Blocked = false;
		}
	}
}
