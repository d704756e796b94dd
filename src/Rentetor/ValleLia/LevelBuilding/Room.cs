using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A room of a mission, the root of a room prefab: its layers (RoomTilemap), spawn points and
    /// objective. Cells are those of its ground layers (elevation 0): a cell holds one level for
    /// every non-cosmetic layer with a tile over it (FillElevations), which is what the navigation
    /// nodes are built from. A layer of elevation e has its tile over a ground cell at the cell
    /// its ground position raised by e steps falls in (RoomTilemap.GetCell).
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/Room")]
    [RequireComponent(typeof(RoomReveal))]
    public class Room : LevelInstance
    {
        [SerializeField] private ERoomOjective _objective;
        [SerializeField] private BiomeSheet _biome;
        [SerializeField] private RoomReveal _roomReveal;
        /// <summary>
        /// Turns the room stays once revealed; 0 or less for no limit.
        /// </summary>
        [SerializeField] private int _durationInTurns;
        [SerializeField] private List<AutomaticReveal> _automaticReveals = new List<AutomaticReveal>();
        [SerializeField] private EnemyReinforcementsConfig _reinforcements;
        [SerializeField] private List<AssetReferenceGameObject> _addressableDecorations = new List<AssetReferenceGameObject>();

        private float _alpha = 1f;
        private readonly List<AsyncOperationHandle<GameObject>> _decorationOperations = new List<AsyncOperationHandle<GameObject>>();

        public ERoomOjective Objective => _objective;

        public BiomeSheet Biome => _biome;

        public RoomReveal RoomReveal => _roomReveal != null ? _roomReveal : _roomReveal = GetComponent<RoomReveal>();

        /// <summary>
        /// False while the room is hidden (alpha 0).
        /// </summary>
        public bool Visible => _alpha > 0f;

        private void OnDestroy()
        {
            foreach (var operation in _decorationOperations)
            {
                Addressables.ReleaseInstance(operation);
            }

            _decorationOperations.Clear();
        }

        #region Cells

        /// <summary>
        /// The cells of the ground layers, in the room's own cell coordinates, flat (z 0, depth 1).
        /// </summary>
        public BoundsInt GetBounds()
        {
            bool any = false;
            Vector3Int min = default, max = default;
            foreach (var layer in GroundLayers())
            {
                var bounds = layer.Tilemap.cellBounds;
                if (bounds.size.x <= 0 || bounds.size.y <= 0)
                {
                    continue;
                }

                min = any ? Vector3Int.Min(min, bounds.min) : bounds.min;
                max = any ? Vector3Int.Max(max, bounds.max) : bounds.max;
                any = true;
            }

            if (!any)
            {
                return default;
            }

            return new BoundsInt(new Vector3Int(min.x, min.y, 0), new Vector3Int(max.x - min.x, max.y - min.y, 1));
        }

        public Vector3Int GetSize()
        {
            return GetBounds().size;
        }

        /// <summary>
        /// World position of the centre of the ground cell.
        /// </summary>
        public Vector3 GetCellCenterWorld(Vector3Int cell)
        {
            foreach (var layer in GroundLayers())
            {
                return layer.Tilemap.GetCellCenterWorld(cell);
            }

            return transform.position;
        }

        /// <summary>
        /// Adds one level per non-cosmetic layer with a tile over the ground cell: the layer's
        /// elevation, the height of its tile (0 for a tile that is not an MsTile) and whether the
        /// layer is excluded from navigation.
        /// </summary>
        public void FillElevations(Vector3Int cell, List<ElevInfo> elevations)
        {
            var groundPosition = GetCellCenterWorld(cell);
            foreach (var layer in AllTilemaps)
            {
                if (layer.IsCosmetic)
                {
                    continue;
                }

                var layerCell = layer.GetCell(groundPosition);
                if (!layer.Tilemap.HasTile(layerCell))
                {
                    continue;
                }

                var tile = layer.Tilemap.GetTile<MsTile>(layerCell);
                elevations.Add(new ElevInfo
                {
                    elevation = layer.Elevation,
                    height = tile != null ? tile.Size.z : 0,
                    excludeNav = layer.ExcludeNav,
                });
            }
        }

        /// <summary>
        /// Adds, per layer of elevation z, the tiles of that layer over the ground position that
        /// make props. The layer's cell is found from the ground position (RoomTilemap.GetCell),
        /// which for a layer of elevation z is the cell of the elevated position.
        /// </summary>
        public void FillTiles(Dictionary<RoomTilemap, List<MsTile>> tiles, Vector3 position, Vector3 elevatedPosition, int z)
        {
            foreach (var layer in AllTilemaps)
            {
                if (layer.IsCosmetic || layer.Elevation != z)
                {
                    continue;
                }

                var tile = layer.Tilemap.GetTile<MsTile>(layer.GetCell(position));
                if (tile == null || !tile.HasProps)
                {
                    continue;
                }

                if (!tiles.TryGetValue(layer, out var list))
                {
                    list = new List<MsTile>(2);
                    tiles[layer] = list;
                }

                list.Add(tile);
            }
        }

        /// <summary>
        /// Adds the tiles of type T of the non-cosmetic layers of elevation z over the ground
        /// position.
        /// </summary>
        public void FillTiles<T>(List<T> tiles, Vector3 position, int z) where T : TileBase
        {
            foreach (var layer in AllTilemaps)
            {
                if (layer.IsCosmetic || layer.Elevation != z)
                {
                    continue;
                }

                var tile = layer.Tilemap.GetTile<T>(layer.GetCell(position));
                if (tile != null)
                {
                    tiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// Adds the tilemaps of the layers of elevation z with a tile over the ground position,
        /// cosmetic ones only when asked.
        /// </summary>
        public void FillTilemaps(List<Tilemap> tilemaps, Vector3 position, int z, bool includeCosmetic)
        {
            foreach (var layer in AllTilemaps)
            {
                if ((layer.IsCosmetic && !includeCosmetic) || layer.Elevation != z)
                {
                    continue;
                }

                if (layer.Tilemap.HasTile(layer.GetCell(position)))
                {
                    tilemaps.Add(layer.Tilemap);
                }
            }
        }

        /// <summary>
        /// Fits every layer's bounds to its tiles and refreshes its cells, a layer a frame.
        /// </summary>
        public IEnumerator RefreshTilemaps()
        {
            foreach (var layer in AllTilemaps)
            {
                layer.Tilemap.CompressBounds();
                layer.Tilemap.RefreshAllTiles();
                yield return null;
            }
        }

        public List<RoomAnchor> GetAnchors(EDirection direction)
        {
            var anchors = new List<RoomAnchor>();
            foreach (var anchor in GetComponentsInChildren<RoomAnchor>(true))
            {
                if (anchor.direction == direction)
                {
                    anchors.Add(anchor);
                }
            }

            return anchors;
        }

        #endregion

        #region Reveal

        /// <summary>
        /// Shows (alpha above 0) or hides (0) every layer.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
            foreach (var layer in AllTilemaps)
            {
                var renderer = layer.GetComponent<TilemapRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = alpha > 0f;
                }
            }
        }

        public IEnumerator Reveal(EDirection direction, bool dropTilemaps, bool instant)
        {
            return RoomReveal.Reveal(this, direction, dropTilemaps, instant);
        }

        /// <summary>
        /// The turns after which the room next to this one in the direction reveals by itself, when
        /// the room has such a reveal.
        /// </summary>
        public bool TryGetTurnsCountBeforeAutomaticReveal(EDirection direction, out int turnsBeforeReveal)
        {
            foreach (var reveal in _automaticReveals)
            {
                if (reveal.direction == direction)
                {
                    turnsBeforeReveal = reveal.turns;
                    return true;
                }
            }

            turnsBeforeReveal = -1;
            return false;
        }

        public bool TryGetDurationInTurns(out int duration)
        {
            duration = _durationInTurns;
            return _durationInTurns > 0;
        }

        /// <summary>
        /// Instantiates the room's addressable decorations under it; they are released with the
        /// room.
        /// </summary>
        public void LoadAddressables()
        {
            foreach (var decoration in _addressableDecorations)
            {
                _decorationOperations.Add(decoration.InstantiateAsync(transform));
            }
        }

        /// <summary>
        /// Adds the animation ids the room's units need: the escort prefix when the room has an
        /// escort spawn, and the animals' prefixes.
        /// </summary>
        public void FillAnimIds(string escortPrefix, List<string> animIds)
        {
            if (GetEscortSpawnPoints().Count > 0 && !animIds.Contains(escortPrefix))
            {
                animIds.Add(escortPrefix);
            }

            foreach (var animal in GetComponentsInChildren<AnimalSpawnPoint>(true))
            {
                if (animal.sheet != null && !animIds.Contains(animal.sheet.AnimPrefix))
                {
                    animIds.Add(animal.sheet.AnimPrefix);
                }
            }
        }

        #endregion

        #region Spawn points

        /// <summary>
        /// Pools copies of the enemy spawn points of the picked profile into spawns; free the
        /// entries, then dispose the returned list.
        /// </summary>
        public PoolableList<EnemySpawn> PoolEnemySpawnPoints(RoomSeedsConfig seeds, ref List<EnemySpawn> spawns)
        {
            var pool = PoolableList<EnemySpawn>.Pool(out spawns);
            var points = new List<EnemySpawnPoint>();
            FillActive(points, seeds);
            foreach (var point in points)
            {
                spawns.Add(EnemySpawn.Pool(point));
            }

            return pool;
        }

        public PoolableList<EnemyReinforcementSpawnPoint> PoolReinforcementSpawnPoints(ref List<EnemyReinforcementSpawnPoint> spawns)
        {
            var pool = PoolableList<EnemyReinforcementSpawnPoint>.Pool(out spawns);
            FillActive(spawns);
            return pool;
        }

        /// <summary>
        /// The picked profile's reinforcements, otherwise the room's own.
        /// </summary>
        public bool TryGetReinforcementsConfig(RoomSeedsConfig seeds, out EnemyReinforcementsConfig config)
        {
            if (PickedRoomProfileConfig == null)
            {
                PickAndSetUpSpawnProfile(seeds);
            }

            config = PickedRoomProfileConfig != null && PickedRoomProfileConfig.Reinforcements != null
                ? PickedRoomProfileConfig.Reinforcements
                : _reinforcements;
            return config != null;
        }

        public BossSpawn GetBossSpawnPoint()
        {
            var spawns = new List<BossSpawn>();
            FillActive(spawns);
            return spawns.Count > 0 ? spawns[0] : null;
        }

        public void FillBossSpawnPoints(List<BossSpawn> spawns) => FillActive(spawns);

        public void FillCannonSpawnPoints(List<CannonSpawn> spawns) => FillActive(spawns);

        public void FillPlayerSpawnPoints(RoomSeedsConfig seeds, List<PlayerSpawn> spawns) => FillActive(spawns, seeds);

        public void FillSpecialSpawnPoints(List<SpecialSpawn> spawns) => FillActive(spawns);

        public void FillInteractionPoints(List<InteractionPoint> points) => FillActive(points);

        public List<VehicleSpawn> GetVehicleSpawnPoints(RoomSeedsConfig seeds)
        {
            var spawns = new List<VehicleSpawn>();
            FillActive(spawns, seeds);
            return spawns;
        }

        public List<PrisonerSpawn> GetPrisonerSpawnPoints(RoomSeedsConfig seeds)
        {
            var spawns = new List<PrisonerSpawn>();
            FillActive(spawns, seeds);
            return spawns;
        }

        public List<EscortSpawn> GetEscortSpawnPoints()
        {
            var spawns = new List<EscortSpawn>();
            FillActive(spawns);
            return spawns;
        }

        public List<ExitZoneNode> GetExitZoneNodes()
        {
            var nodes = new List<ExitZoneNode>();
            FillActive(nodes);
            return nodes;
        }

        public FocusPoint GetFocusPoint()
        {
            return GetComponentInChildren<FocusPoint>(true);
        }

        #endregion

        /// <summary>
        /// The non-cosmetic layers of elevation 0; all layers when there is none.
        /// </summary>
        private IEnumerable<RoomTilemap> GroundLayers()
        {
            bool any = false;
            foreach (var layer in AllTilemaps)
            {
                if (!layer.IsCosmetic && layer.Elevation == 0)
                {
                    any = true;
                    yield return layer;
                }
            }

            if (any)
            {
                yield break;
            }

            foreach (var layer in AllTilemaps)
            {
                yield return layer;
            }
        }

        /// <summary>
        /// A room next to this one in direction reveals by itself after turns turns.
        /// </summary>
        [Serializable]
        private class AutomaticReveal
        {
            public EDirection direction;
            public int turns;
        }
    }
}
