// Stand-in for the LeanTween tweening library: value, move, moveLocal and scale tweens that
// interpolate on scaled time (Host steps them each frame), with delays, easing and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeOutBack, easeInBack }

public class LTDescr
{
    internal enum Kind { Value, Move, MoveLocal, Scale }

    internal GameObject target;
    internal Kind kind;
    internal Vector3 from, to;
    internal float time, passed;
    internal bool fromSet;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public float delay;
    public LeanTweenType tweenType = LeanTweenType.linear;

    public LTDescr setOnUpdate(Action<float> action) { onUpdate = action; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
    public void cancel(GameObject go) => LeanTween.cancel(go);

    /// <summary>
    /// Only linear and the two back easings, with the usual 1.70158 overshoot, exist in this stub;
    /// LeanTween itself offers many more curves.
    /// </summary>
    internal float Ease(float t)
    {
        const float s = 1.70158f;
        switch (tweenType)
        {
            case LeanTweenType.easeOutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
            case LeanTweenType.easeInBack: return t * t * ((s + 1) * t - s);
            default: return t;
        }
    }
}

public static class LeanTween
{
    static List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 from, Vector3 to, float time, bool fromSet)
    {
        LTDescr d = new LTDescr { target = go, kind = kind, from = from, to = to, time = time, fromSet = fromSet };
        tweens.Add(d);
        return d;
    }

    public static LTDescr value(GameObject go, float from, float to, float time) =>
        Add(go, LTDescr.Kind.Value, new Vector3(from, 0, 0), new Vector3(to, 0, 0), time, true);
    public static LTDescr move(GameObject go, Vector3 to, float time) => Add(go, LTDescr.Kind.Move, Vector3.zero, to, time, false);
    public static LTDescr moveLocal(GameObject go, Vector3 to, float time) => Add(go, LTDescr.Kind.MoveLocal, Vector3.zero, to, time, false);
    public static LTDescr scale(GameObject go, Vector3 to, float time) => Add(go, LTDescr.Kind.Scale, Vector3.zero, to, time, false);

    public static void cancel(GameObject go) => tweens.RemoveAll(d => d.target == go);

    internal static void Update(float dt)
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (!tweens.Contains(d)) continue;
            if (d.target == null) { tweens.Remove(d); continue; }
            if (d.delay > 0) { d.delay -= dt; continue; }
            Transform t = d.target.transform;
            if (!d.fromSet)
            {
                // Transform tweens start from where the object is when they begin.
                d.from = d.kind == LTDescr.Kind.Move ? t.position : d.kind == LTDescr.Kind.MoveLocal ? t.localPosition : t.localScale;
                d.fromSet = true;
            }
            d.passed += dt;
            float ratio = d.time <= 0 ? 1 : Mathf.Clamp01(d.passed / d.time);
            Vector3 v = d.from + (d.to - d.from) * d.Ease(ratio);
            switch (d.kind)
            {
                case LTDescr.Kind.Value: d.onUpdate?.Invoke(v.x); break;
                case LTDescr.Kind.Move: t.position = v; break;
                case LTDescr.Kind.MoveLocal: t.localPosition = v; break;
                case LTDescr.Kind.Scale: t.localScale = v; break;
            }
            if (ratio < 1) continue;
            tweens.Remove(d);
            Host.Run(() => d.onComplete?.Invoke());
        }
    }
}
