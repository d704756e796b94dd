using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.Tilemaps;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// The elevation focus display: the cells of one height band (positions with the elevation in
    /// z) and the shadow volumes of what stands on them, set on the focus material with an
    /// intensity that fades in when shown and out when disabled. Enable switches the feature.
    /// Volumes come from level tiles (their size) and from the boss module footprints listed here.
    /// </summary>
    [CreateAssetMenu(fileName = "ElevationFocusData", menuName = "Rentetor/Rendering/ElevationFocusData")]
    public class ElevationFocusData : RentetorScriptableObject
    {
        private const string CellsProperty = "_ElevationFocusCells";
        private const string CellCountProperty = "_ElevationFocusCellCount";
        private const string VolumeOriginsProperty = "_ElevationFocusVolumeOrigins";
        private const string VolumeSizesProperty = "_ElevationFocusVolumeSizes";
        private const string VolumeCountProperty = "_ElevationFocusVolumeCount";
        private const string IntensityProperty = "_ElevationFocusIntensity";

        /// <summary>
        /// The footprint of a boss module, relative to the boss's cell, as drawn unmirrored.
        /// </summary>
        [Serializable]
        private class BossModuleVolume
        {
            public BossSheet boss;
            public BossModuleSheet module;
            public Vector3Int offset;
            public Vector3Int size = Vector3Int.one;
        }

        [SerializeField] private bool _enable = true;
        [SerializeField] private Material _material;
        [SerializeField] private List<BossModuleVolume> _bossModuleVolumes = new List<BossModuleVolume>();

        [NonSerialized] private readonly List<Vector4> _cells = new List<Vector4>();
        [NonSerialized] private readonly List<SOrthographicShadowVolume> _volumes = new List<SOrthographicShadowVolume>();
        [NonSerialized] private WaitForRentetorCoroutine _fade;

        public bool Enable
        {
            get => _enable;
            set => _enable = value;
        }

        /// <summary>
        /// 0 hidden, 1 fully shown.
        /// </summary>
        public float Intensity { get; private set; }

        /// <summary>
        /// Shows the given cells and volumes (copied), fading in over fadeDuration seconds.
        /// </summary>
        public void SetComplexDisplayElevation(List<SOrthographicShadowVolume> volumes, List<Vector4> cells, float fadeDuration)
        {
            _volumes.Clear();
            _volumes.AddRange(volumes);
            _cells.Clear();
            _cells.AddRange(cells);
            ApplyShapes();
            FadeTo(1f, fadeDuration);
        }

        /// <summary>
        /// Fades out over fadeDuration seconds, then forgets the cells and volumes.
        /// </summary>
        public void DisableDisplayElevation(float fadeDuration)
        {
            FadeTo(0f, fadeDuration);
        }

        /// <summary>
        /// Adds the volume of a level tile of the room tilemap: its footprint and height from the
        /// tile's size, from its cell, standing on the tilemap's elevation. Nothing without a tile.
        /// </summary>
        public void FillVolumes(RoomTilemap roomTilemap, TilemapExtensions.TilePosition<MsTile> tilePosition, List<SOrthographicShadowVolume> volumes)
        {
            MsTile tile = tilePosition.tile;
            if (tile == null)
            {
                return;
            }
            Vector3Int cell = tilePosition.cell;
            volumes.Add(new SOrthographicShadowVolume
            {
                origin = new Vector3Int(cell.x, cell.y, roomTilemap.Elevation),
                size = tile.Size,
            });
        }

        /// <summary>
        /// Adds the footprints listed for the boss's module at the boss's cell; a mirrored boss has
        /// its footprints mirrored too (the cell axes swap).
        /// </summary>
        public void FillVolumes(BossSheet boss, BossModuleSheet module, SCellPosition cell, List<SOrthographicShadowVolume> volumes)
        {
            foreach (BossModuleVolume entry in _bossModuleVolumes)
            {
                if (entry.boss != boss || entry.module != module)
                {
                    continue;
                }
                Vector3Int offset = cell.flipX ? Swap(entry.offset) : entry.offset;
                volumes.Add(new SOrthographicShadowVolume
                {
                    origin = cell.cell + offset,
                    size = cell.flipX ? Swap(entry.size) : entry.size,
                });
            }
        }

        private static Vector3Int Swap(Vector3Int value)
        {
            return new Vector3Int(value.y, value.x, value.z);
        }

        private void FadeTo(float target, float duration)
        {
            CoroutineHelper.SafeStopIfRunning(_fade);
            _fade = CoroutineHelper.StartCoroutine(Fade(target, duration));
        }

        private IEnumerator Fade(float target, float duration)
        {
            float start = Intensity;
            for (float timer = 0f; timer < duration; timer += Time.deltaTime)
            {
                SetIntensity(Mathf.Lerp(start, target, timer / duration));
                yield return null;
            }
            SetIntensity(target);

            if (target <= 0f)
            {
                _cells.Clear();
                _volumes.Clear();
                ApplyShapes();
            }
        }

        private void SetIntensity(float intensity)
        {
            Intensity = intensity;
            if (_material != null)
            {
                _material.SetFloat(IntensityProperty, intensity);
            }
        }

        private void ApplyShapes()
        {
            if (_material == null)
            {
                return;
            }
            var origins = new Vector4[_volumes.Count];
            var sizes = new Vector4[_volumes.Count];
            for (int i = 0; i < _volumes.Count; i++)
            {
                origins[i] = (Vector3)_volumes[i].origin;
                sizes[i] = (Vector3)_volumes[i].size;
            }
            _material.SetVectorArray(CellsProperty, _cells.ToArray());
            _material.SetInt(CellCountProperty, _cells.Count);
            _material.SetVectorArray(VolumeOriginsProperty, origins);
            _material.SetVectorArray(VolumeSizesProperty, sizes);
            _material.SetInt(VolumeCountProperty, _volumes.Count);
        }
    }
}
