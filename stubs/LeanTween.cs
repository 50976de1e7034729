// Stand-in for the tweening library (LeanTween, LTDescr, LeanTweenType): tweens advance each
// frame on the engine's time and really move, turn and scale their objects. A tween whose object
// is destroyed stops without completing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only two members; LeanTween's enum lists many more ease types.
/// </summary>
public enum LeanTweenType { linear, easeInSine }

public class LTDescr
{
    internal GameObject go;
    internal bool hasObject;
    internal float from, to, duration, start;
    internal Action<float> apply;
    Action<float> onUpdate;
    Action onComplete;
    Func<float, float> ease = t => t;

    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    public LTDescr setEase(LeanTweenType type)
    {
        // Only easeInSine is curved here; every other type falls back to linear, while LeanTween
        // gives each of its ease types its own curve.
        ease = type == LeanTweenType.easeInSine ? t => 1f - Mathf.Cos(t * Mathf.PI * 0.5f) : t => t;
        return this;
    }

    /// <summary>The curve gives the share of the way at each point of the time.</summary>
    public LTDescr setEase(AnimationCurve curve) { ease = curve.Evaluate; return this; }

    /// <summary>Advances the tween; true when it is over.</summary>
    internal bool Step()
    {
        if (hasObject && go == null) return true;
        float t = duration > 0f ? Mathf.Clamp01((Time.time - start) / duration) : 1f;
        float share = ease(t);
        apply?.Invoke(share);
        onUpdate?.Invoke(from + (to - from) * share);
        if (t < 1f) return false;
        onComplete?.Invoke();
        return true;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    internal static int Count => tweens.Count;
    internal static void Clear() => tweens.Clear();

    internal static void Update()
    {
        foreach (var tween in tweens.ToList())
            if (tweens.Contains(tween) && tween.Step()) tweens.Remove(tween);
    }

    static LTDescr Add(GameObject go, float from, float to, float time, Action<float> apply = null)
    {
        var d = new LTDescr { go = go, hasObject = !ReferenceEquals(go, null), from = from, to = to, duration = time, start = Time.time, apply = apply };
        tweens.Add(d);
        return d;
    }

    public static LTDescr value(float from, float to, float time) => Add(null, from, to, time);

    public static LTDescr value(GameObject go, float from, float to, float time) => Add(go, from, to, time);

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.position;
        return Add(go, 0, 1, time, s => go.transform.position = Vector3.LerpUnclamped(from, to, s));
    }

    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        float from = go.transform.localPosition.y;
        return Add(go, from, to, time, s =>
        {
            Vector3 p = go.transform.localPosition;
            go.transform.localPosition = new Vector3(p.x, from + (to - from) * s, p.z);
        });
    }

    public static LTDescr rotate(GameObject go, Vector3 to, float time)
    {
        Quaternion from = go.transform.rotation, target = Quaternion.Euler(to);
        return Add(go, 0, 1, time, s => go.transform.rotation = Quaternion.SlerpUnclamped(from, target, s));
    }

    public static LTDescr rotateLocal(GameObject go, Vector3 to, float time)
    {
        Quaternion from = go.transform.localRotation, target = Quaternion.Euler(to);
        return Add(go, 0, 1, time, s => go.transform.localRotation = Quaternion.SlerpUnclamped(from, target, s));
    }

    public static LTDescr scaleY(GameObject go, float to, float time)
    {
        float from = go.transform.localScale.y;
        return Add(go, from, to, time, s =>
        {
            Vector3 c = go.transform.localScale;
            go.transform.localScale = new Vector3(c.x, from + (to - from) * s, c.z);
        });
    }

    public static void cancel(GameObject go) => tweens.RemoveAll(t => ReferenceEquals(t.go, go));
}
