using System;

/// <summary>
/// Float maths usable on the server thread without UnityEngine.Mathf (same rounding rules as Mathf:
/// Round and RoundToInt round half to even).
/// </summary>
public static class MathEx
{
    public const float PI = (float)Math.PI;

    public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    public static float Exp(float f) { return (float)Math.Exp(f); }
    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Cos(float f) { return (float)Math.Cos(f); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static int Max(int a, int b) { return a > b ? a : b; }
    public static float Floor(float f) { return (float)Math.Floor(f); }
    public static float Round(float f) { return (float)Math.Round(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

    public static float Clamp(float value, float min, float max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static int Clamp(int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static float Clamp01(float value)
    {
        return Clamp(value, 0f, 1f);
    }

    /// <summary>As Mathf.Sign: 1 for zero and positive values, -1 for negative ones.</summary>
    public static float SignUnity(float f)
    {
        return f >= 0f ? 1f : -1f;
    }

    /// <summary>Rotates the vector by the heading (clockwise seen from above, as Heading's angle).</summary>
    public static Pos Rotate(Pos v, Heading heading)
    {
        return v.Rotate(heading);
    }

    public static Pos RotateDeg(Pos v, float degrees)
    {
        return v.Rotate(new Heading(degrees));
    }
}
