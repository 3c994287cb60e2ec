// Stand-in for the Unity engine's maths (UnityEngine), not the engine: plain values; rotations hand on to System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    /// <summary>
    /// Any index other than 0 or 1 gives z here, unlike Unity, which throws
    /// IndexOutOfRangeException for an index outside 0 to 2.
    /// </summary>
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => (float)Math.Sqrt(Dot(this, this));

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 d = target - current;
        float m = d.magnitude;
        return m <= maxDistanceDelta ? target : current + d / m * maxDistanceDelta;
    }
    public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
    {
        float from = current.magnitude, to = target.magnitude;
        if (from == 0 || to == 0) return MoveTowards(current, target, maxMagnitudeDelta);
        float angle = (float)Math.Acos(Math.Clamp(Dot(current, target) / from / to, -1f, 1f));
        Vector3 dir = target / to;
        if (angle > maxRadiansDelta) dir = N.Vector3.Transform(current / from, N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(N.Vector3.Cross(current, target)), maxRadiansDelta));
        return dir * (from + Math.Clamp(to - from, -maxMagnitudeDelta, maxMagnitudeDelta));
    }
    /// <summary>
    /// Prints up to two decimals with trailing zeros dropped, as (1, 0.5, 0), unlike Unity, which
    /// prints a fixed number of decimals.
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    // Turns around z, then x, then y, in degrees.
    public static Quaternion Euler(float x, float y, float z) => N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        if (forward.magnitude == 0) return identity;
        N.Vector3 f = N.Vector3.Normalize(forward), r = N.Vector3.Cross(upwards, f);
        r = r.LengthSquared() < 1e-12f ? N.Vector3.UnitX : N.Vector3.Normalize(r);
        N.Vector3 u = N.Vector3.Cross(f, r);
        return N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1));
    }
    public static Quaternion operator *(Quaternion a, Quaternion b) => N.Quaternion.Multiply(a, b);
    public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);
    public static implicit operator N.Quaternion(Quaternion q) => new N.Quaternion(q.x, q.y, q.z, q.w);
    public static implicit operator Quaternion(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    /// <summary>
    /// Prints only r, g and b, as (0, 0, 1), unlike Unity's Color, which prints all four channels,
    /// alpha included, after an RGBA prefix.
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"({r:0.##}, {g:0.##}, {b:0.##})");
}

public static class Mathf
{
    public const float Infinity = float.PositiveInfinity;
    public const float Deg2Rad = (float)Math.PI / 180f;
    public static float Round(float f) => (float)Math.Round(f);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Abs(float f) => Math.Abs(f);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

public struct Bounds
{
    public Vector3 min, max;
    public Bounds(Vector3 center, Vector3 size)
    {
        min = center - size / 2;
        max = center + size / 2;
    }
}

public struct Ray
{
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
}

public struct RaycastHit
{
    public Vector3 point;
    public Collider collider;
}

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}
