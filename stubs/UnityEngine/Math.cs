// Stand-in for Unity's maths: Vector2, Vector3, Quaternion (degrees, Unity's Z-X-Y Euler order), Mathf, Color,
// Rect, and Random over System.Random (InitState seeds it).
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2(float x, float y)
{
    public float x = x, y = y;

    public static Vector2 up => new(0, 1);
    public static Vector2 down => new(0, -1);
    public static Vector2 left => new(-1, 0);
    public static Vector2 right => new(1, 0);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
}

public struct Vector3(float x, float y, float z = 0)
{
    public float x = x, y = y, z = z;

    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 right => new(1, 0, 0);

    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;

    public static Quaternion identity => new(0, 0, 0, 1);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    // Turns about z, then x, then y.
    public static Quaternion Euler(float x, float y, float z)
    {
        float h = Mathf.Deg2Rad / 2, sx = MathF.Sin(x * h), cx = MathF.Cos(x * h), sy = MathF.Sin(y * h), cy = MathF.Cos(y * h), sz = MathF.Sin(z * h), cz = MathF.Cos(z * h);
        return new(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz, cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
    }

    // Each angle in 0 to 360.
    public Vector3 eulerAngles => new(Deg(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
        Deg(MathF.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))), Deg(MathF.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));

    static float Deg(float rad) => Mathf.Repeat(rad * Mathf.Rad2Deg, 360);
    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
    static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    static Quaternion Mix(Quaternion a, Quaternion b, float r, float s) => new(a.x * r + b.x * s, a.y * r + b.y * s, a.z * r + b.z * s, a.w * r + b.w * s);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z, a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        var q = Mix(a, b, 1 - t, Dot(a, b) < 0 ? -t : t);
        return Mix(q, q, 1 / MathF.Sqrt(Dot(q, q)), 0);
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        float d = Dot(a, b), th = MathF.Acos(MathF.Min(MathF.Abs(d), 1)), s = MathF.Sin(th);
        return s < 1e-3f ? Lerp(a, b, t) : Mix(a, b, MathF.Sin((1 - t) * th) / s, (d < 0 ? -1 : 1) * MathF.Sin(t * th) / s);
    }
}

public static class Mathf
{
    public const float PI = MathF.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;

    public static float Abs(float f) => MathF.Abs(f);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0, length);
}

public struct Color(float r, float g, float b, float a = 1)
{
    public float r = r, g = g, b = b, a = a;

    public static Color white => new(1, 1, 1);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

/// <summary>
/// Only height exists here, while Unity's Rect also holds x, y and width, and exposes height as a
/// property.
/// </summary>
public struct Rect
{
    public float height;
}

public static class Random
{
    static System.Random rng = new();

    public static void InitState(int seed) => rng = new System.Random(seed);

    // Both ends included.
    public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
}
