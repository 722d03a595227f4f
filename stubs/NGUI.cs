// Stand-in for the NGUI user interface kit: event listeners (the host's clicks call them), widgets
// holding their sprite, label text, colour and alpha, and tweens that interpolate on unscaled time.
using System;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public VoidDelegate onDragOver;
    public VoidDelegate onDragOut;
    public BoolDelegate onPress;

    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;

    public float alpha { get => color.a; set => color.a = value; }

    /// <summary>
    /// Does nothing in this stub, whereas NGUI resizes the widget to the native pixel size of its
    /// sprite or texture.
    /// </summary>
    public void MakePixelPerfect() { }
}

public class UISprite : UIWidget
{
    public string spriteName;
    public float fillAmount = 1;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1;
    float factor, wait;
    bool begun;
    Action onFinished;

    public void AddOnFinished(Action callback) => onFinished += callback;

    public void ResetToBeginning()
    {
        factor = 0;
        begun = false;
        Apply(0);
    }

    public void PlayForward()
    {
        begun = false;
        enabled = true;
    }

    /// <summary>
    /// Each tween here plays once and stops; NGUI's Loop and PingPong styles are absent.
    /// </summary>
    void Update()
    {
        if (!begun) { begun = true; wait = delay; }
        if (wait > 0) { wait -= Time.unscaledDeltaTime; return; }
        factor = duration <= 0 ? 1 : Mathf.Clamp01(factor + Time.unscaledDeltaTime / duration);
        Apply(factor);
        if (factor < 1) return;
        enabled = false;
        onFinished?.Invoke();
    }

    protected abstract void Apply(float t);
}

public class TweenAlpha : UITweener
{
    public float from = 1, to = 1;

    protected override void Apply(float t)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = Mathf.Lerp(from, to, t);
    }

    /// <summary>
    /// With a zero duration NGUI sets the alpha at once and disables the tween, while this stub
    /// waits for the next Update to apply it.
    /// </summary>
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
        UIWidget w = go.GetComponent<UIWidget>();
        tween.from = w != null ? w.alpha : 1;
        tween.to = alpha;
        tween.duration = duration;
        tween.ResetToBeginning();
        tween.PlayForward();
        return tween;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    protected override void Apply(float t) => transform.localPosition = Vector3.Lerp(from, to, t);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void Apply(float t) => transform.localScale = Vector3.Lerp(from, to, t);
}

public class TweenColor : UITweener
{
    public Color from = Color.white, to = Color.white;

    protected override void Apply(float t)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = Color.Lerp(from, to, t);
    }
}
