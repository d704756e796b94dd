/*
 * Finds the ground surface under a node and uses it to spawn footstep FX, play footstep audio,
 * provide a sorting layer and order, and pick burnt-ground sprites. Each lookup first calls
 * CheckValidity, which empties the per-node cache when the flow's tactic map changes to a
 * different instance. On a cache miss, Compute tries the ground tilemaps first and then, for
 * raised nodes, the props. It caches the result even when nothing matched, so that node is not
 * computed again. Audio parameters come from the walking unit, and a separate audio list replaces
 * the default one when the unit's vehicle sheet equals the override sheet.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Audio;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "GroundSurfaceCache", menuName = "ValleLia/TacticMap/GroundSurfaceCache")]
	public class GroundSurfaceCache : RentetorScriptableObject
	{
		[SerializeField] private TacticMapFlowManager _flow = default;
		[SerializeField] private List<Surface> _surfaces = default;
		[SerializeField] private AudioPlayer _audioPlayer = default;
		[SerializeField] private AudioParameter _parameter = default;
		[SerializeField] private CharacterAudioParameterTable _unitAudioParameter = default;
		[SerializeField] private List<AudioEntry> _audioEntries = default;
		[SerializeField] private SValleLiaOverride _valleLiaOverrides = default;
		[SerializeField] private float _secondFootstepOffsetMagnitude = 0.15f;
		private TacticMapGraph _latestMap;
		/// <summary>
		/// Created on first use, and valid only for _latestMap.
		/// </summary>
		private SurfaceCache _cache;
		
		[System.Serializable]
		private class Surface
		{
			public string name;
			public float audioParameter;
			public List<string> validTileNames;
			public List<FxEntry> fxsFront;
			public List<FxEntry> fxsBack;
			public List<AssetReferenceAtlasedSprite> burntGroundSpriteRef;
			public override string ToString()
			{
				return name;
			}
		}

		[System.Serializable]
		private class FxEntry
		{
			public EWalkingFxType fxType;
			public List<FxHandle> handles;
		}

		[System.Serializable]
		private class AudioEntry
		{
			public EWalkingFxType fxType;
			public AudioEvent audio;
		}

		private class SurfaceCache
		{
			private Dictionary<Node, NodeSurfaceEntry> _entries;
			
			/// <summary>
			/// Sized to 500 entries at the start so that filling a map's worth of nodes causes
			/// fewer rehashes.
			/// </summary>
			private Dictionary<Node, NodeSurfaceEntry> Entries => _entries ??= new Dictionary<Node, NodeSurfaceEntry>(500);
			
			public bool TryGetValue(Node node, out NodeSurfaceEntry surface) => Entries.TryGetValue(node, out surface);
			public void Set(Node node, NodeSurfaceEntry surface) => Entries[node] = surface;
			public void Clear() => Entries.Clear();
		}

		private struct NodeSurfaceEntry
		{
			public Surface surface;
			public string sortingLayer;
			/// <summary>
			/// This already includes the +1 offset over the matched renderer, so FX drawn with it
			/// appear above the tile or prop.
			/// </summary>
			public int sortingOrder;
			/// <summary>
			/// This is null for surfaces found on props, so sorting and burn lookups report false
			/// for those nodes.
			/// </summary>
			public Tilemap tileMap;
		}
		
		private SurfaceCache Cache => _cache ??= new SurfaceCache();
		
		internal float SecondFootstepOffsetMagnitude => _secondFootstepOffsetMagnitude;
		
		public bool TryGetSurfaceFxs(PathContext path, Node node, EDirection direction, Vector3 position, List<FxConfig> fxs, EWalkingFxType fxType)
		{
			CheckValidity();

			if (_flow?.TacticMap is null || node is null) { return false; }
			
			if (!Cache.TryGetValue(node, out var entry))
			{
				entry = Compute(node);
				Cache.Set(node, entry);
			}

			// A default entry, cached for a node with no surface, ends the call here with no FX
			// and no audio.
			if (entry.surface == null) { return false; }
			bool flipX = CharacterInstanceView.GetFlip(direction);
			
			// Spawn FX
			foreach (var fxEntry in CharacterInstanceView.IsFront(direction) ? entry.surface.fxsFront : entry.surface.fxsBack)
			{
				if (fxType != fxEntry.fxType) { continue; }
				// One handle is chosen at random for each matching entry, so a surface can vary
				// its footstep visuals.
				var handle = fxEntry.handles.Random();
				var fx = handle.Get(position, flipX, entry.sortingOrder, entry.sortingLayer);
				fxs.Add(fx);
			}
			
			// Spawn SFX
			this.PlayAudio(path, position, entry.surface, fxType);

			return true;
		}

		public void PlayAudio(PathContext path, Vector3 position, EWalkingFxType fxType)
		{
			PlayAudio(path, position, null, fxType);
		}

		public bool TryGetSurfaceSorting(Node node, out string sortingLayer, out int sortingOrder)
		{
			CheckValidity();
			sortingOrder = 0;
			// These defaults are what callers receive whenever the method returns false.
			sortingLayer = "Default";

			if (_flow?.TacticMap is null || node is null) { return false; }
			
			if (!Cache.TryGetValue(node, out var entry))
			{
				entry = Compute(node);
				Cache.Set(node, entry);
			}
			
			if (entry.surface is null || entry.tileMap == null) { return false; }

			sortingLayer = entry.sortingLayer;
			sortingOrder = entry.sortingOrder;
			return true;
		}

		public bool TryGetBurnSurface(Node node, out AssetReferenceAtlasedSprite sprite)
		{
			CheckValidity();
			sprite = null;
			
			if (_flow?.TacticMap is null || node is null) { return false; }
			
			if (!Cache.TryGetValue(node, out var entry))
			{
				entry = Compute(node);
				Cache.Set(node, entry);
			}

			// Requires a ground tilemap match and at least one burnt sprite reference. One
			// reference is then picked at random.
			if (entry.surface is null || entry.tileMap == null || entry.surface.burntGroundSpriteRef.IsNullOrEmpty()) { return false; }

			sprite = entry.surface.burntGroundSpriteRef.Random();
			return true;
		}

		public void FillParameters(CharacterInstance unit, Dictionary<string, float> sfxParams)
		{
			_unitAudioParameter.Fill(unit, sfxParams);
		}

		private void CheckValidity()
		{
			//Discard cached values if map has changed
			if (!ReferenceEquals(_flow.TacticMap, _latestMap))
			{
				_latestMap = _flow.TacticMap;
				Cache.Clear();
			}
		}
		
		private NodeSurfaceEntry Compute(Node node)
		{
			// Ground tiles take priority, and props are checked only when no tilemap matches.
			if (TryGetGroundTileSurface(node, out var surface) || TryGetPropSurface(node, out surface))
			{
				return surface;
			}
			return new NodeSurfaceEntry();
		}

		private bool TryGetGroundTileSurface(Node node, out NodeSurfaceEntry entry)
		{
			using (var allTilemaps = PoolableList<Tilemap>.Pool())
			{
				_flow.TacticMap.FillTilemaps(allTilemaps.List, node);

				foreach (var surface in _surfaces)
				{
					if (Matches(node, surface, allTilemaps.List, out string sortingLayer, out int sortingOrder, out var tileMap))
					{
						entry = new NodeSurfaceEntry
						{
							surface = surface,
							sortingLayer = sortingLayer,
							sortingOrder = sortingOrder + 1,
							tileMap = tileMap,
						};
						return true;
					}
				}
			}
			
			entry = new NodeSurfaceEntry();
			return false;
		}

		private bool TryGetPropSurface(Node node, out NodeSurfaceEntry entry)
		{
			entry = new NodeSurfaceEntry();
			// Props are checked only for raised nodes, so a node at z 0 never gets a prop surface.
			if (node.Coordinates.z == 0) return false;

			using (var allProps = PoolableList<Prop>.Pool())
			{
				_flow.TacticMap.FillPropsContainingNode(node, allProps.List);

				// The order of the surfaces decides which one wins. The first surface that matches
				// any prop is used.
				foreach (var surface in _surfaces)
				{
					foreach (var prop in allProps.List)
					{
						if (Matches(node, surface, prop, out string sortingLayer, out int sortingOrder))
						{
							entry = new NodeSurfaceEntry
							{
								surface = surface,
								sortingLayer = sortingLayer,
								sortingOrder = sortingOrder,
							};
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool Matches(Node node, Surface surface, List<Tilemap> tilemaps, out string sortingLayer, out int sortingOrder, out Tilemap tileMap)
		{
			bool matched = false;
			sortingLayer = null;
			sortingOrder = 0;
			tileMap = null;
			foreach (var tilemap in tilemaps)
			{
				var cell = tilemap.WorldToCell(node.Position);
				var tile = tilemap.GetTile(cell);
				if (tile == null) continue;
				foreach (var validTileName in surface.validTileNames)
				{
					// A tile matches when its name contains any valid name as a substring.
					if (!tile.name.Contains(validTileName)) continue;
					matched = true;
					if (tilemap.TryGetComponent<TilemapRenderer>(out var renderer))
					{
						int layer = SortingLayer.GetLayerValueFromName(renderer.sortingLayerName);
						int sLayer = SortingLayer.GetLayerValueFromName(sortingLayer);
						// Among matching tilemaps with a renderer, the highest sorting layer wins,
						// and within one layer the highest order wins. Example: on the same layer,
						// orders 2 and 5 give order 5 and that tilemap.
						if (sortingLayer == null ||
						    layer > sLayer ||
						    (sortingLayer == renderer.sortingLayerName && renderer.sortingOrder > sortingOrder))
						{
							sortingOrder = renderer.sortingOrder;
							sortingLayer = renderer.sortingLayerName;
							tileMap = tilemap;
						}
					}
				}
			}
			return matched;
		}
		
		private bool Matches(Surface surface, List<Tile> tiles)
		{
			foreach (Tile tile in tiles)
			{
				if (this.Matches(surface, tile))
				{
					return true;
				}
			}
			return false;
		}
		
		private bool Matches(Surface surface, Tile tile)
		{
			foreach (var validTileName in surface.validTileNames)
			{
				if (tile.name.Contains(validTileName)) return true;
			}
			return false;
		}

		private bool Matches(Node node, Surface surface, Prop p, out string sortingLayer, out int sortingOrder)
		{
			if(p.Tile != null && p.Tilemap != null)
            {
				// The prop's tile height must equal the node's z, so a prop only gives its surface
				// to nodes at its own top level.
				if (p.Tile.Size.z == node.Coordinates.z && this.Matches(surface, p.Tile))
                {
					if (p.Tilemap.TryGetComponent(out TilemapRenderer renderer))
					{
						sortingLayer = renderer.sortingLayerName;
						sortingOrder = renderer.sortingOrder + 1;
						return true;
					}
                }
			}
			sortingLayer = null;
			sortingOrder = 0;
			return false;
		}

		private void PlayAudio(PathContext path, Vector3 position, Surface s, EWalkingFxType fxType)
		{
			using (PoolableDictionary<string, float>.Pool(out var sfxParams))
			using (PoolableList<AudioEntry>.Pool(out var audioEntries))
			{
				CharacterInstance character = path.Owner;
				FillParameters(character, sfxParams);
				FillAudioEntries(path, audioEntries);
				
				foreach (var audioEntry in audioEntries)
				{
					if (fxType != audioEntry.fxType) continue;
					if (s != null)
					{
						// The surface parameter is set only when a surface is known. The public
						// overload passes null, so it plays the entries with just the unit's
						// parameters.
						sfxParams[_parameter.Name] = s.audioParameter;
					}
					// Every audio entry whose type matches is played, so several entries of one
					// type sound together.
					_audioPlayer.Play(audioEntry.audio, null, position, 0, sfxParams);
				}
			}
		}

		private void FillAudioEntries(PathContext path, List<AudioEntry> audioEntries)
        {
			// An owner riding a vehicle whose sheet is the override sheet uses the override audio
			// list instead of the default one.
			if(path.Owner.Vehicle.IsNotNull() && path.Owner.Vehicle.Sheet == _valleLiaOverrides.valleLia)
            {
				audioEntries.Synchronize(_valleLiaOverrides.audioEntries);
				return;
            }
			audioEntries.Synchronize(_audioEntries);
		}

		[System.Serializable]
		private struct SValleLiaOverride
		{
			public VehicleSheet valleLia;
			public List<AudioEntry> audioEntries;
		}
	}
}
