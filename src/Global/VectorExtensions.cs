using UnityEngine;

/// <summary>
/// Component edits and conversions of vectors. In the global namespace because the global-namespace scripts call it
/// too.
/// </summary>
public static class VectorExtensions
{
    public static Vector3 AddY(this Vector3 vector, float y)
    {
        vector.y += y;
        return vector;
    }

    public static Vector3 SetY(this Vector3 vector, float y)
    {
        vector.y = y;
        return vector;
    }

    public static Vector2 SetY(this Vector2 vector, float y)
    {
        vector.y = y;
        return vector;
    }

    public static Vector3 SetZ(this Vector3 vector, float z)
    {
        vector.z = z;
        return vector;
    }

    public static Vector3Int SetZ(this Vector3Int vector, int z)
    {
        vector.z = z;
        return vector;
    }

    public static Vector2 ClampX(this Vector2 vector, float min, float max)
    {
        vector.x = Mathf.Clamp(vector.x, min, max);
        return vector;
    }

    public static Vector3 ClampX(this Vector3 vector, float min, float max)
    {
        vector.x = Mathf.Clamp(vector.x, min, max);
        return vector;
    }

    public static Vector2 ClampY(this Vector2 vector, float min, float max)
    {
        vector.y = Mathf.Clamp(vector.y, min, max);
        return vector;
    }

    public static Vector3 ClampY(this Vector3 vector, float min, float max)
    {
        vector.y = Mathf.Clamp(vector.y, min, max);
        return vector;
    }

    /// <summary>Multiplies each component by its factor; z is multiplied by 0 unless a factor is given.</summary>
    public static Vector3 Multiply(this Vector3 vector, float x, float y, float z = 0f) =>
        new Vector3(vector.x * x, vector.y * y, vector.z * z);

    /// <summary>The vector with z = 0.</summary>
    public static Vector3 ToVector3(this Vector2 vector) => new Vector3(vector.x, vector.y, 0f);

    /// <summary>The x and y of the coordinates.</summary>
    public static Vector2Int Convert2D(this Vector3Int coordinates) => new Vector2Int(coordinates.x, coordinates.y);

    /// <summary>The coordinates with z = 0.</summary>
    public static Vector3Int Convert3D(this Vector2Int coordinates) => new Vector3Int(coordinates.x, coordinates.y, 0);

    /// <summary>Whether the value lies between range.x and range.y, both included.</summary>
    public static bool IsInRange(this Vector2Int range, int value) => value >= range.x && value <= range.y;

    /// <summary>The position moved by a random offset of at most radius in the x-y plane.</summary>
    public static Vector3 NoisePosition(this Vector3 position, float radius)
    {
        var angle = Random.Range(0f, 2f * Mathf.PI);
        var distance = radius * Mathf.Sqrt(Random.value);
        return new Vector3(position.x + distance * Mathf.Cos(angle), position.y + distance * Mathf.Sin(angle), position.z);
    }

    /// <summary>The direction turned in the x-y plane by a random angle of at most maxAngle radians either way.</summary>
    public static Vector3 NoiseDirection(this Vector3 direction, float maxAngle)
    {
        var angle = Random.Range(-maxAngle, maxAngle);
        var cos = Mathf.Cos(angle);
        var sin = Mathf.Sin(angle);
        return new Vector3(direction.x * cos - direction.y * sin, direction.x * sin + direction.y * cos, direction.z);
    }
}
