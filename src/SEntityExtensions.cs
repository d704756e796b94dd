/*
 * Answers whether a targeted entity has an ability, status, character sheet or map tile. Each
 * single-item check puts the item into a pooled one-element list and calls the matching list
 * check. The list checks look only at the entity kinds that can carry that property, and every
 * other kind returns false.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Attack;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap
{
	public static class SEntityExtensions
    {
		public static bool HasAbility(this SEntity entity, Ability ability)
		{
			using(Tools.PoolableList<Ability>.Pool(out List<Ability> abilityList))
			{
				abilityList.Add(ability);
				return HasAnyAbility(entity, abilityList);
			}
		}

		/// <summary>
		/// The kinds are tried in order, character, then vehicle, then boss. The first kind that
		/// TryGetEntity resolves decides the answer.
		/// </summary>
		public static bool HasAnyAbility(this SEntity entity, List<Ability> abilities)
		{
			if(entity.TryGetEntity(out CharacterInstance character))
				return character.HasAnyAbility(abilities);
			else if(entity.TryGetEntity(out VehicleInstance vehicle))
				return vehicle.HasAnyAbility(abilities);
			else if(entity.TryGetEntity(out BossInstance boss))
				return boss.HasAnyAbility(abilities);

			return false;
		}

		public static bool HasStatus(this SEntity entity, Status status)
		{
			using(Tools.PoolableList<Status>.Pool(out List<Status> abilityList))
			{
				abilityList.Add(status);
				return HasAnyStatus(entity, abilityList);
			}
		}

		/// <summary>
		/// Only characters are checked here, so a vehicle, boss or destructible always gives false.
		/// </summary>
		public static bool HasAnyStatus(this SEntity entity, List<Status> abilities)
		{
			if(entity.TryGetEntity(out CharacterInstance character))
				return character.HasAnyStatus(abilities);

			return false;
		}

		public static bool HasSheet(this SEntity entity, CharacterSheet sheet)
		{
			using(Tools.PoolableList<CharacterSheet>.Pool(out List<CharacterSheet> abilityList))
			{
				abilityList.Add(sheet);
				return HasAnySheet(entity, abilityList);
			}
		}

		/// <summary>
		/// The match is on the character's sheet, so any entity that is not a character gives
		/// false.
		/// </summary>
		public static bool HasAnySheet(this SEntity entity, List<CharacterSheet> sheets)
		{
			return entity.TryGetEntity(out CharacterInstance character) && sheets.Contains(character.Sheet);
		}

		public static bool HasTile(this SEntity entity, MsTile tile)
		{
			using(Tools.PoolableList<MsTile>.Pool(out List<MsTile> abilityList))
			{
				abilityList.Add(tile);
				return HasAnyTile(entity, abilityList);
			}
		}

		/// <summary>
		/// Only destructibles that hold a prop are matched, by the prop's tile. A missing
		/// destructible or prop returns false instead of being dereferenced.
		/// </summary>
		public static bool HasAnyTile(this SEntity entity, List<MsTile> tiles)
		{
			return entity.entityType == ETargetType.Destructible
				&& entity.destructible != null
				&& entity.destructible.Prop != null
				&& tiles.Contains(entity.destructible.Prop.Tile);
		}
	}
}
