/*
 * Picks the shadow sprite reference for a character from per-biome tables, keyed by the biome of
 * the mission selected in this asset. A character with an override table uses that table instead
 * of the general one, and its first value becomes the fallback. When no mission biome is set, the
 * fallback is returned and the result tells whether it is non-null.
 */
using System;
using System.Linq;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "ShadowConfigTable", menuName = "ValleLia/TacticMap/ShadowConfigTable")]
	class ShadowConfigTable : RentetorScriptableObject
	{
		[SerializeField] MissionSheetReference _selectedMission;
		[SerializeField][Range(0, 1)] float _alpha = 1f;
		[SerializeField][Range(0, 1)] float _jumpFadeDuration = 0.1f;
		[SerializeField] AssetReferenceAtlasedSprite _defaultRef;
		[SerializeField] SerializedShadowAddressableDictionary _entriesRef;
		[SerializeField] CharacterShadowOverrideAddressableDictionary _overridesRef;

		internal float Alpha => _alpha;
		internal float JumpFadeDuration => _jumpFadeDuration;

		[Serializable]
		class BiomeSpriteAddressablePair : Pair<BiomeSheet, AssetReferenceAtlasedSprite> { }

		[Serializable]
		class SerializedShadowAddressableDictionary : SerializedDictionary<BiomeSheet, AssetReferenceAtlasedSprite, BiomeSpriteAddressablePair> { }

		[Serializable]
		class CharacterOverrideAddressablePair : Pair<CharacterSheet, SerializedShadowAddressableDictionary> { }

		[Serializable]
		class CharacterShadowOverrideAddressableDictionary : SerializedDictionary<CharacterSheet, SerializedShadowAddressableDictionary, CharacterOverrideAddressablePair> { }

		internal bool TryGetShadow(CharacterSheet sheet, out AssetReferenceAtlasedSprite shadowSprite)
		{
			var entries = _entriesRef;
			var defaultShadow = _defaultRef;

			if (sheet != null && _overridesRef.TryGetValue(sheet, out var characterOverrides))
			{
				entries = characterOverrides;
				// The override table's first value replaces the default; First throws when that
				// table is empty.
				defaultShadow = entries.Values.First();
			}

			shadowSprite = defaultShadow;

			if (_selectedMission?.Object?.Biome == null)
			{
				return shadowSprite != null;
			}

			// Once a biome is set, the fallback is not used: the result comes only from the chosen
			// table, and TryGetValue overwrites shadowSprite.
			return entries.TryGetValue(_selectedMission.Object.Biome, out shadowSprite);
		}
	}
}
