// Stand-in for UnityEngine.Bounds and BoundsInt: axis-aligned boxes in world space and in cells.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            var newMin = Vector3.Min(min, point);
            var newMax = Vector3.Max(max, point);
            center = (newMin + newMax) * 0.5f;
            extents = (newMax - newMin) * 0.5f;
        }
    }

    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        public Vector3Int position;
        public Vector3Int size;

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            this.position = position;
            this.size = size;
        }

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
            : this(new Vector3Int(xMin, yMin, zMin), new Vector3Int(sizeX, sizeY, sizeZ))
        {
        }
        public int xMin { get => position.x; set { var oldMax = xMax; position.x = value; size.x = oldMax - value; } }
        public int yMin { get => position.y; set { var oldMax = yMax; position.y = value; size.y = oldMax - value; } }
        /// <summary>
        /// Unlike Unity's BoundsInt, zMin and zMax have no setter here, so the z range can be set
        /// only through min, max, size or SetMinMax.
        /// </summary>
        public int zMin => position.z;
        public int xMax { get => position.x + size.x; set => size.x = value - position.x; }
        public int yMax { get => position.y + size.y; set => size.y = value - position.y; }
        public int zMax => position.z + size.z;
        public Vector3Int min { get => position; set { var oldMax = max; position = value; size = oldMax - value; } }
        public Vector3Int max { get => position + size; set => size = value - position; }

        public IEnumerable<Vector3Int> allPositionsWithin
        {
            get
            {
                for (var z = zMin; z < zMax; z++)
                {
                    for (var y = yMin; y < yMax; y++)
                    {
                        for (var x = xMin; x < xMax; x++)
                        {
                            yield return new Vector3Int(x, y, z);
                        }
                    }
                }
            }
        }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition)
        {
            position = minPosition;
            size = maxPosition - minPosition;
        }

        public static bool operator ==(BoundsInt a, BoundsInt b) => a.Equals(b);
        public static bool operator !=(BoundsInt a, BoundsInt b) => !a.Equals(b);

        public bool Equals(BoundsInt other) => position == other.position && size == other.size;
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(position, size);
        public override string ToString() => $"Position: {position}, Size: {size}";
    }
}
