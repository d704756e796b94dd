/*
 * Asset holding crane settings per tile name, box fall tuning, sprite references and audio events.
 * Crane passes its prop tile, and the box offset, landing distance and attack direction are looked
 * up by that tile's name. Animations are rebuilt from already loaded sprites and oriented by
 * direction name. Sounds go through the shared audio player's SafePlay and SafeStop calls.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Rentetor.ValleLia.LevelBuilding;

namespace Rentetor.ValleLia.TacticMap.Props
{
	[CreateAssetMenu(fileName = "CraneVisualConfiguration", menuName = "ValleLia/TacticMap/Props/CraneVisualConfiguration")]
	public class CraneVisualConfiguration : RentetorScriptableObject, ISerializationCallbackReceiver
	{
		/// <summary>
		/// boxOffset moves the box's start from the origin, pivotOffset is how many nodes away it
		/// lands, and direction gives both the landing side and the animation orientation.
		/// </summary>
		[System.Serializable]
		public class CraneTileConfig
		{
			public Vector3 boxOffset;
			public int pivotOffset;
			public EDirection direction;

		}
		[System.Serializable]
		private class MsTileNameCraneTileConfigPair : Pair<string, CraneTileConfig> { }
		[System.Serializable]
		private class MsTileCraneConfigDictionaryByName : SerializedDictionary<string, CraneTileConfig, MsTileNameCraneTileConfigPair> { }
		/// <summary>
		/// Hidden in the inspector and stored as a serialized list of name and config pairs.
		/// </summary>
		[SerializeField, HideInInspector]
		MsTileCraneConfigDictionaryByName _configByTileName;
		[Header("Box")]
		[SerializeField]
		AnimationCurve _fallSpeedCurve;
		[SerializeField]
		float _fallSpeed;
		/// <summary>
		/// Sprite references that Crane loads at drop time and releases after the sequence.
		/// </summary>
		[SerializeField]
		List<AssetReferenceAtlasedSprite> _fallAnimRef;
		[SerializeField]
		List<AssetReferenceAtlasedSprite> _destroyAnimRef;
		/// <summary>
		/// Frames Crane waits before the box starts to fall.
		/// </summary>
		[SerializeField]
		int _framesBeforeBoxFall;
		[SerializeField]
		AssetReferenceGameObject _boxPrefabRef;

		[Header("Audio")]
		[SerializeField]
		AudioPlayer _audioPlayer;
		[SerializeField]
		AudioEvent _idleSfx;
		[SerializeField]
		AudioEvent _destroySfx;
		[SerializeField]
		AudioEvent _boxImpactSfx;

		public AnimationCurve FallSpeedCurve => _fallSpeedCurve;
		public List<AssetReferenceAtlasedSprite> FallAnim => _fallAnimRef;
		public List<AssetReferenceAtlasedSprite> DestroyAnim => _destroyAnimRef;
		public float FallSpeed => _fallSpeed;
		public int FramesBeforeBoxFall => _framesBeforeBoxFall;
		public AssetReferenceGameObject BoxPrefab => _boxPrefabRef;
		/// <summary>
		/// Returns a new animation named after the enum value, so North gives "North", holding a
		/// copy of the given sprites.
		/// </summary>
		public OrientedMsAnimation GetAnimation(List<Sprite> sprites, EDirection direction)
		{
			var animation = new OrientedMsAnimation(direction.ToString());
			animation.Sprites.AddRange(sprites);
			return animation;
		}
		/// <summary>
		/// Keyed by the tile asset's name, so renaming a tile separates it from its config.
		/// </summary>
		public Vector3 GetOffset(MsTile tile)
		{
			return _configByTileName.SafeGetValue(tile.name).boxOffset;
		}
		public EDirection GetAttackDir(MsTile tile)
		{
			return _configByTileName.SafeGetValue(tile.name).direction;
		}
		public int GetAttackOffset(MsTile tile)
		{
			return _configByTileName.SafeGetValue(tile.name).pivotOffset;
		}
		/// <summary>
		/// Returns the player so the sound can later be passed to Stop.
		/// </summary>
		public IAudioEventPlayer PlayIdleSfx()
				=> _audioPlayer.SafePlay(_idleSfx);
		public void PlayDestroySfx()
			=> _audioPlayer.SafePlay(_destroySfx);
		public void PlayBoxImpactSfx()
			=> _audioPlayer.SafePlay(_boxImpactSfx);
		public void Stop(IAudioEventPlayer? eventPlayer)
			=> _audioPlayer.SafeStop(eventPlayer);

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}
}
