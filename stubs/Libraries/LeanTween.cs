// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType, TweenAction): written from
// what this game's scripts call, not the library's source. Tweens run over frames on a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType {
    linear, easeInSine, easeOutSine, easeInOutSine, easeInOutQuad, easeInOutCubic, easeInExpo, easeOutExpo,
    easeInCirc, easeInOutCirc, easeOutBounce, easeInOutBounce, easeInElastic, easeOutElastic
}

public enum TweenAction {
    MOVE, MOVE_X, MOVE_Y, MOVE_LOCAL, MOVE_LOCAL_X, MOVE_LOCAL_Y, CANVAS_MOVE, CANVAS_MOVE_X,
    SCALE, SCALE_X, SCALE_Z, ROTATE, ROTATE_LOCAL, ROTATE_Z, ROTATE_AROUND, ALPHA, CANVAS_ALPHA, VALUE, VALUE2
}

public class LTDescrOptional {
    public Action onComplete;
    public Action onStart;
    public Action<float> onUpdateFloat;
    public Action<Vector2> onUpdateVector2;
}

public class LTDescr {
    static int lastId;

    public readonly int uniqueId = ++lastId;
    public int id { get { return uniqueId; } }
    public bool toggle = true;
    public Transform trans;
    public TweenAction type;
    public LTDescrOptional _optional = new LTDescrOptional();

    internal bool done;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal int axis = -1;
    internal bool angles;
    internal Vector3 from, to;
    internal float time;
    float passed, delay;
    bool started, pingPong;
    int loopCount, direction = 1;
    LeanTweenType ease = LeanTweenType.linear;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseLinear() { return setEase(LeanTweenType.linear); }
    public LTDescr setEaseInSine() { return setEase(LeanTweenType.easeInSine); }
    public LTDescr setEaseOutSine() { return setEase(LeanTweenType.easeOutSine); }
    public LTDescr setEaseInOutSine() { return setEase(LeanTweenType.easeInOutSine); }
    public LTDescr setEaseInExpo() { return setEase(LeanTweenType.easeInExpo); }
    public LTDescr setEaseOutExpo() { return setEase(LeanTweenType.easeOutExpo); }
    public LTDescr setEaseInCirc() { return setEase(LeanTweenType.easeInCirc); }
    public LTDescr setEaseInOutCirc() { return setEase(LeanTweenType.easeInOutCirc); }
    public LTDescr setEaseOutBounce() { return setEase(LeanTweenType.easeOutBounce); }
    public LTDescr setEaseInOutBounce() { return setEase(LeanTweenType.easeInOutBounce); }
    public LTDescr setEaseInElastic() { return setEase(LeanTweenType.easeInElastic); }
    public LTDescr setEaseOutElastic() { return setEase(LeanTweenType.easeOutElastic); }

    public LTDescr setDelay(float seconds) { delay = seconds; return this; }

    // loopCount counts legs still to play (a ping-pong loop is two legs); -1 plays forever.
    public LTDescr setLoopPingPong() {
        pingPong = true;
        if (loopCount == 0) loopCount = -1;
        return this;
    }

    public LTDescr setLoopPingPong(int loops) {
        pingPong = true;
        loopCount = loops <= 0 ? -1 : loops * 2;
        return this;
    }

    public LTDescr setRepeat(int repeat) { loopCount = repeat <= 0 ? -1 : repeat; return this; }

    public LTDescr setOnComplete(Action onComplete) { _optional.onComplete = onComplete; return this; }
    public LTDescr setOnStart(Action onStart) { _optional.onStart = onStart; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { _optional.onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { _optional.onUpdateVector2 = onUpdate; return this; }

    internal void Step(float dt) {
        if (!toggle) return;
        if (delay > 0f) {
            delay -= dt;
            if (delay > 0f) return;
            dt = -delay;
            delay = 0f;
        }
        if (!started) {
            started = true;
            if (_optional.onStart != null) _optional.onStart();
            if (done || trans == null) return;
            from = get();
            if (angles) {
                for (int i = 0; i < 3; i++) to[i] = from[i] + Mathf.DeltaAngle(from[i], to[i]);
            }
        }
        passed += dt;
        float t = time > 0f ? Mathf.Min(passed / time, 1f) : 1f;
        Apply(direction > 0 ? t : 1f - t);
        if (t < 1f || done) return;
        if (loopCount > 1 || loopCount < 0) {
            if (loopCount > 0) loopCount--;
            passed = time > 0f ? passed - time : 0f;
            if (pingPong) direction = -direction;
            return;
        }
        done = true;
        if (_optional.onComplete != null) _optional.onComplete();
    }

    void Apply(float ratio) {
        Vector3 v = from + (to - from) * Ease(ease, ratio);
        if (set != null) {
            if (axis >= 0) {
                Vector3 cur = get();
                cur[axis] = v[axis];
                v = cur;
            }
            set(v);
        }
        if (_optional.onUpdateFloat != null) _optional.onUpdateFloat(v.x);
        if (_optional.onUpdateVector2 != null) _optional.onUpdateVector2(new Vector2(v.x, v.y));
    }

    static float Ease(LeanTweenType e, float t) {
        const float c4 = 2f * Mathf.PI / 3f;
        switch (e) {
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            case LeanTweenType.easeInElastic:
                return t <= 0f ? 0f : t >= 1f ? 1f : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * c4);
            case LeanTweenType.easeOutElastic:
                return t <= 0f ? 0f : t >= 1f ? 1f : Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * c4) + 1f;
            default: return t;
        }
    }

    static float Bounce(float t) {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}

public static class LeanTween {
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTweenRunner runner;

    static LTDescr Add(Transform trans, TweenAction type, float time, Vector3 to, Func<Vector3> get, Action<Vector3> set, int axis = -1) {
        if (runner == null) {
            GameObject go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTweenRunner>();
        }
        LTDescr d = new LTDescr();
        d.trans = trans != null ? trans : runner.transform;
        d.type = type;
        d.time = time;
        d.to = to;
        d.get = get;
        d.set = set;
        d.axis = axis;
        tweens.Add(d);
        return d;
    }

    static Vector3 On(int axis, float value) {
        Vector3 v = Vector3.zero;
        v[axis] = value;
        return v;
    }

    internal static void Step() {
        float dt = Time.deltaTime;
        foreach (LTDescr d in tweens.ToArray()) {
            if (d.done) continue;
            if (d.trans == null) d.done = true;
            else d.Step(dt);
        }
        tweens.RemoveAll(d => d.done);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.MOVE, time, to, () => t.position, v => t.position = v);
    }

    public static LTDescr move(RectTransform rect, Vector3 to, float time) {
        return Add(rect, TweenAction.CANVAS_MOVE, time, to, () => rect.anchoredPosition3D, v => rect.anchoredPosition3D = v);
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.MOVE_X, time, On(0, to), () => t.position, v => t.position = v, 0);
    }

    public static LTDescr moveX(RectTransform rect, float to, float time) {
        return Add(rect, TweenAction.CANVAS_MOVE_X, time, On(0, to), () => rect.anchoredPosition3D, v => rect.anchoredPosition3D = v, 0);
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.MOVE_Y, time, On(1, to), () => t.position, v => t.position = v, 1);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.MOVE_LOCAL, time, to, () => t.localPosition, v => t.localPosition = v);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.MOVE_LOCAL_X, time, On(0, to), () => t.localPosition, v => t.localPosition = v, 0);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.MOVE_LOCAL_Y, time, On(1, to), () => t.localPosition, v => t.localPosition = v, 1);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) {
        return scale(gameObject.transform, to, time);
    }

    public static LTDescr scale(RectTransform rect, Vector3 to, float time) {
        return scale((Transform)rect, to, time);
    }

    static LTDescr scale(Transform t, Vector3 to, float time) {
        return Add(t, TweenAction.SCALE, time, to, () => t.localScale, v => t.localScale = v);
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time) {
        Transform t = gameObject.transform;
        return Add(t, TweenAction.SCALE_X, time, On(0, to), () => t.localScale, v => t.localScale = v, 0);
    }

    public static LTDescr rotate(RectTransform rect, Vector3 to, float time) {
        LTDescr d = Add(rect, TweenAction.ROTATE, time, to, () => rect.eulerAngles, v => rect.eulerAngles = v);
        d.angles = true;
        return d;
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) {
        Transform t = gameObject.transform;
        LTDescr d = Add(t, TweenAction.ROTATE_LOCAL, time, to, () => t.localEulerAngles, v => t.localEulerAngles = v);
        d.angles = true;
        return d;
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time) {
        Transform t = gameObject.transform;
        LTDescr d = Add(t, TweenAction.ROTATE_Z, time, On(2, to), () => t.localEulerAngles, v => t.localEulerAngles = v, 2);
        d.angles = true;
        return d;
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time) {
        return rotateAround(gameObject.transform, axis, add, time);
    }

    public static LTDescr rotateAround(RectTransform rect, Vector3 axis, float add, float time) {
        return rotateAround((Transform)rect, axis, add, time);
    }

    static LTDescr rotateAround(Transform t, Vector3 axis, float add, float time) {
        Quaternion start = t.localRotation;
        return Add(t, TweenAction.ROTATE_AROUND, time, new Vector3(add, 0f, 0f),
            () => { start = t.localRotation; return Vector3.zero; },
            v => t.localRotation = start * Quaternion.AngleAxis(v.x, axis));
    }

    public static LTDescr alpha(GameObject gameObject, float to, float time) {
        return alpha(gameObject.transform, to, time);
    }

    public static LTDescr alpha(RectTransform rect, float to, float time) {
        return alpha((Transform)rect, to, time);
    }

    static LTDescr alpha(Transform t, float to, float time) {
        return Add(t, TweenAction.ALPHA, time, new Vector3(to, 0f, 0f), () => new Vector3(Alpha(t, 0f, false), 0f, 0f), v => Alpha(t, v.x, true));
    }

    // Reads or writes the alpha of the object's sprite, UI graphic or renderer material colour.
    static float Alpha(Transform t, float a, bool write) {
        // Only this object's own sprite, UI graphic or renderer material is faded here, while
        // LeanTween's alpha also fades the object's children.
        SpriteRenderer sprite = t.GetComponent<SpriteRenderer>();
        Graphic graphic = sprite == null ? t.GetComponent<Graphic>() : null;
        Renderer renderer = sprite == null && graphic == null ? t.GetComponent<Renderer>() : null;
        Color c = sprite != null ? sprite.color : graphic != null ? graphic.color : renderer != null ? renderer.material.color : Color.white;
        if (!write) return c.a;
        c.a = a;
        if (sprite != null) sprite.color = c;
        else if (graphic != null) graphic.color = c;
        else if (renderer != null) renderer.material.color = c;
        return a;
    }

    public static LTDescr alphaCanvas(CanvasGroup group, float to, float time) {
        return Add(group.transform, TweenAction.CANVAS_ALPHA, time, new Vector3(to, 0f, 0f),
            () => new Vector3(group.alpha, 0f, 0f), v => group.alpha = v.x);
    }

    public static LTDescr value(float from, float to, float time) {
        return value((GameObject)null, from, to, time);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time) {
        return Add(gameObject != null ? gameObject.transform : null, TweenAction.VALUE, time, new Vector3(to, 0f, 0f),
            () => new Vector3(from, 0f, 0f), null);
    }

    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time) {
        return Add(gameObject.transform, TweenAction.VALUE2, time, to, () => from, null);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete = false) {
        foreach (LTDescr d in tweens.ToArray()) {
            if (!d.done && d.trans != null && d.trans.gameObject == gameObject) Cancel(d, callOnComplete);
        }
    }

    public static void cancel(int uniqueId, bool callOnComplete = false) {
        LTDescr d = tweens.Find(x => !x.done && x.uniqueId == uniqueId);
        if (d != null) Cancel(d, callOnComplete);
    }

    static void Cancel(LTDescr d, bool callOnComplete) {
        d.done = true;
        if (callOnComplete && d._optional.onComplete != null) d._optional.onComplete();
    }
}

sealed class LeanTweenRunner : MonoBehaviour {
    void Update() {
        LeanTween.Step();
    }
}
