// Stand-in for ParticleSystem, AnimationCurve and Gradient (Unity): module settings kept, curves evaluated, nothing emitted. Written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine;

// Piecewise linear between keys, constant outside them.
[Serializable]
public class AnimationCurve
{
    [SerializeField]
    List<Vector2> keys = new List<Vector2>();

    /// <summary>
    /// Inserts the new key before any key already at that time and returns its index. Unity's
    /// AddKey instead returns -1 and adds nothing when a key already exists at that time.
    /// </summary>
    public int AddKey(float time, float value)
    {
        int i = keys.FindIndex(k => k.x >= time);
        i = i < 0 ? keys.Count : i;
        keys.Insert(i, new Vector2(time, value));
        return i;
    }

    /// <summary>
    /// Blends in a straight line between the two keys around the time. Unity's curves follow each
    /// key's tangents, so values between keys differ from Unity's unless the tangents are linear.
    /// </summary>
    public float Evaluate(float time)
    {
        if (keys.Count == 0)
        {
            return 0;
        }
        int i = keys.FindIndex(k => k.x >= time);
        if (i <= 0)
        {
            return keys[i < 0 ? keys.Count - 1 : 0].y;
        }
        Vector2 a = keys[i - 1], b = keys[i];
        return a.y + (b.y - a.y) * (time - a.x) / (b.x - a.x);
    }
}

[Serializable]
public struct GradientColorKey
{
    public Color color;
    public float time;

    public GradientColorKey(Color color, float time)
    {
        this.color = color;
        this.time = time;
    }
}

[Serializable]
public struct GradientAlphaKey
{
    public float alpha;
    public float time;

    public GradientAlphaKey(float alpha, float time)
    {
        this.alpha = alpha;
        this.time = time;
    }
}

[Serializable]
public class Gradient
{
    public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0) };
    public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0) };

    public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas)
    {
        colorKeys = colors;
        alphaKeys = alphas;
    }

    public Color Evaluate(float time)
    {
        var r = new AnimationCurve();
        var g = new AnimationCurve();
        var b = new AnimationCurve();
        var a = new AnimationCurve();
        foreach (GradientColorKey k in colorKeys)
        {
            r.AddKey(k.time, k.color.r);
            g.AddKey(k.time, k.color.g);
            b.AddKey(k.time, k.color.b);
        }
        foreach (GradientAlphaKey k in alphaKeys)
        {
            a.AddKey(k.time, k.alpha);
        }
        return new Color(r.Evaluate(time), g.Evaluate(time), b.Evaluate(time), a.Evaluate(time));
    }
}

// Modules are shared views on the system's settings, so `var main = ps.main; main.duration = 2;` changes the system.
public class ParticleSystem : Component
{
    [SerializeField]
    MainModule mainModule = new MainModule();
    [SerializeField]
    EmissionModule emissionModule = new EmissionModule();
    [SerializeField]
    SizeOverLifetimeModule sizeModule = new SizeOverLifetimeModule();
    [SerializeField]
    ColorOverLifetimeModule colorModule = new ColorOverLifetimeModule();

    public MainModule main => mainModule;
    public EmissionModule emission => emissionModule;
    public SizeOverLifetimeModule sizeOverLifetime => sizeModule;
    public ColorOverLifetimeModule colorOverLifetime => colorModule;

    [Serializable]
    public class MainModule
    {
        public float duration = 5;
        public MinMaxGradient startColor = Color.white;
        public MinMaxCurve startSize = 1;
    }

    [Serializable]
    public class EmissionModule
    {
        public bool enabled = true;
        public MinMaxCurve rateOverTime = 10;
    }

    [Serializable]
    public class SizeOverLifetimeModule
    {
        public bool enabled;
        public MinMaxCurve size = 1;
    }

    [Serializable]
    public class ColorOverLifetimeModule
    {
        public bool enabled;
        public MinMaxGradient color = Color.white;
    }

    [Serializable]
    public struct MinMaxCurve
    {
        public float constant;
        public float curveMultiplier;
        public AnimationCurve curve;

        public MinMaxCurve(float constant)
        {
            this.constant = constant;
            curveMultiplier = 0;
            curve = null;
        }

        public MinMaxCurve(float multiplier, AnimationCurve curve)
        {
            constant = 0;
            curveMultiplier = multiplier;
            this.curve = curve;
        }

        public float Evaluate(float time) => curve != null ? curve.Evaluate(time) * curveMultiplier : constant;

        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    [Serializable]
    public struct MinMaxGradient
    {
        public Color color;
        public Gradient gradient;

        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { color = Color.white, gradient = gradient };
    }
}
