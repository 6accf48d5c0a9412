// Stand-in for the iTween plug-in (global namespace): each call adds an iTween component to the
// tweened GameObject that moves its position, scale, rotation or a plain value over frames by
// Time.deltaTime, with delay, easing and loops, sends its callbacks by name and removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    // easeOutExpo is what a tween without "easetype" uses.
    public enum EaseType { linear, easeOutExpo, easeInBack, easeOutBack, easeInOutSine, easeOutQuint }

    public enum LoopType { none, loop, pingPong }

    // What a tween drives; when one starts, a running tween of the same kind on its object stops.
    enum Kind { Position, Scale, Rotation, Value }

    enum Motion { To, By, Punch, Shake }

    Hashtable args;
    Kind kind;
    Motion motion;
    float duration, delay, elapsed;
    EaseType ease;
    LoopType loop;
    bool isLocal, running, stopped;
    Vector3 from, to;
    Vector3[] path;
    Quaternion baseRotation;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0) Debug.LogError("iTween.Hash needs an even number of arguments");
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    // "position" (or "path", the points to pass through), "islocal".
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Position, Motion.To); }

    // "scale": the local scale to reach.
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Motion.To); }

    // "amount": multiplies the local scale, axis by axis.
    public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Motion.By); }

    // "from", "to": numbers; "onupdate" receives the current value each frame.
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value, Motion.To); }

    // The scale jumps out by amount and swings back to where it was, dying away over time.
    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Hash("amount", amount, "time", time), Kind.Scale, Motion.Punch);
    }

    // "amount": the largest random turn, in degrees per axis, shrinking to none at the end.
    public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotation, Motion.Shake); }

    // Stops every tween on the object where it stands, without its callbacks.
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) tween.Halt();
    }

    static void Launch(GameObject target, Hashtable args, Kind kind, Motion motion)
    {
        var tween = target.AddComponent<iTween>();
        tween.args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
        tween.kind = kind;
        tween.motion = motion;
        tween.duration = tween.Number("time", 1f);
        tween.delay = tween.Number("delay", 0f);
        tween.ease = tween.args.ContainsKey("easetype") ? (EaseType)tween.args["easetype"] : EaseType.easeOutExpo;
        tween.loop = tween.args.ContainsKey("looptype") ? (LoopType)tween.args["looptype"] : LoopType.none;
        tween.isLocal = tween.args.ContainsKey("islocal") && (bool)tween.args["islocal"];
    }

    float Number(string key, float fallback) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback; }

    void Update()
    {
        if (stopped) return;
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (!running) TakeOver();
        float t = duration > 0f ? (elapsed - delay) / duration : 1f;
        if (t < 1f) { Apply(t); return; }

        Apply(1f);
        if (loop == LoopType.none)
        {
            Halt();
        }
        else
        {
            elapsed -= Mathf.Max(duration, Time.deltaTime);
            if (loop == LoopType.pingPong) { Vector3 swap = from; from = to; to = swap; if (path != null) Array.Reverse(path); }
        }
        SendCallback("oncomplete", null);
    }

    void TakeOver()
    {
        running = true;
        foreach (iTween other in GetComponents<iTween>())
            if (other != this && other.running && !other.stopped && other.kind == kind) other.Halt();

        baseRotation = transform.localRotation;
        from = Current();
        if (kind == Kind.Value) { from = new Vector3(Number("from", 0f), 0f, 0f); to = new Vector3(Number("to", 0f), 0f, 0f); }
        else if (motion == Motion.By) to = Vector3.Scale(from, (Vector3)args["amount"]);
        else if (motion != Motion.To) to = (Vector3)args["amount"];
        else if (kind == Kind.Scale) to = (Vector3)args["scale"];
        else if (args.ContainsKey("path")) StartPath((Vector3[])args["path"]);
        else to = (Vector3)args["position"];
    }

    // The path starts where the object stands, then runs straight from point to point.
    void StartPath(Vector3[] points)
    {
        path = points.Length > 0 && points[0] == from ? (Vector3[])points.Clone() : Prepend(from, points);
        to = path[path.Length - 1];
    }

    static Vector3[] Prepend(Vector3 first, Vector3[] rest)
    {
        var all = new Vector3[rest.Length + 1];
        all[0] = first;
        rest.CopyTo(all, 1);
        return all;
    }

    Vector3 Current()
    {
        if (kind == Kind.Position) return isLocal ? transform.localPosition : transform.position;
        if (kind == Kind.Scale) return transform.localScale;
        return Vector3.zero;
    }

    void Apply(float t)
    {
        Vector3 value;
        if (motion == Motion.Punch) value = from + to * Punch(t);
        else if (motion == Motion.Shake) value = t >= 1f ? Vector3.zero : Vector3.Scale(to, RandomUnit()) * (1f - t);
        else if (path != null) value = AlongPath(Ease(ease, t));
        else value = Vector3.LerpUnclamped(from, to, Ease(ease, t));

        if (kind == Kind.Value) SendCallback("onupdate", value.x);
        else if (kind == Kind.Rotation) transform.localRotation = baseRotation * Quaternion.Euler(value);
        else if (kind == Kind.Scale) transform.localScale = value;
        else if (isLocal) transform.localPosition = value;
        else transform.position = value;
    }

    Vector3 AlongPath(float t)
    {
        float length = 0f;
        for (int i = 1; i < path.Length; i++) length += Vector3.Distance(path[i - 1], path[i]);
        float left = t * length;
        for (int i = 1; i < path.Length; i++)
        {
            float part = Vector3.Distance(path[i - 1], path[i]);
            if (left <= part || i == path.Length - 1)
                return part > 0f ? Vector3.LerpUnclamped(path[i - 1], path[i], left / part) : path[i];
            left -= part;
        }
        return path[path.Length - 1];
    }

    static Vector3 RandomUnit()
    {
        return new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
    }

    // A swing that starts and ends at zero, halving every tenth of the time, 0.3 of the time a swing.
    static float Punch(float t)
    {
        if (t <= 0f || t >= 1f) return 0f;
        return Mathf.Pow(2f, -10f * t) * Mathf.Sin(2f * Mathf.PI * t / 0.3f);
    }

    static float Ease(EaseType type, float t)
    {
        const float back = 1.70158f;
        switch (type)
        {
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInBack: return t * t * ((back + 1f) * t - back);
            case EaseType.easeOutBack: t -= 1f; return t * t * ((back + 1f) * t + back) + 1f;
            case EaseType.easeInOutSine: return (1f - Mathf.Cos(Mathf.PI * t)) / 2f;
            case EaseType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
            default: return t;
        }
    }

    // Sends key's method name to key + "target" (or this object), as SendMessage does.
    void SendCallback(string key, object value)
    {
        string method = args[key] as string;
        GameObject receiver = args.ContainsKey(key + "target") ? (GameObject)args[key + "target"] : gameObject;
        if (method != null && receiver != null) receiver.SendMessage(method, value);
    }

    void Halt()
    {
        stopped = true;
        Destroy(this);
    }
}
