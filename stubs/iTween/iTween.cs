// Stand-in for iTween (the tweening library): one iTween component is added to the tweened object
// per tween and moves it in its Update with easing, from the hash keys the game passes (keys in
// any case, ints taken as floats). On completion it sends "oncomplete" to "oncompletetarget"
// (default: the tweened object) with "oncompleteparams". Punch and shake end where they started.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Unity's iTween has many more ease types, such as quart, quint, back, elastic and spring; in
    /// this stub a string "easetype" naming any of those makes Enum.Parse in Launch throw.
    /// </summary>
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInSine, easeOutSine,
        easeOutExpo, linear, easeOutBounce
    }

    // What the tween drives and how: "move"/"scale"/"rotate"/"color"/"punch"/"shake", and
    // "to"/"add"/"by"/"position"/"rotation"/"scale".
    string type, method;
    Hashtable args;
    float time, delay, elapsed;
    EaseType easeType;
    bool isLocal, begun, finished;

    Vector3 from, to, last;
    Vector3[] path;
    List<Component> colorTargets;
    List<Color> colorStarts;
    Color colorTo;

    // Static API -----------------------------------------------------------------------------

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        for (int i = 0; i < args.Length - 1; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
    public static void MoveAdd(GameObject target, Hashtable args) { Launch(target, args, "move", "add"); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
    public static void RotateTo(GameObject target, Vector3 rotation, float time) { RotateTo(target, Hash("rotation", rotation, "time", time)); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
    public static void ColorTo(GameObject target, Color color, float time) { Launch(target, Hash("color", color, "time", time), "color", "to"); }
    public static void PunchPosition(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "punch", "position"); }
    public static void PunchRotation(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "punch", "rotation"); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "punch", "scale"); }
    public static void ShakeScale(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "shake", "scale"); }

    /// <summary>Removes the tweens of the object (and of its children if asked).</summary>
    public static void Stop(GameObject target) { Stop(target, false); }
    public static void Stop(GameObject target, bool includechildren)
    {
        if (!target) return;
        foreach (iTween tween in target.GetComponents<iTween>()) tween.Dispose();
        if (includechildren)
            foreach (Transform child in target.transform) Stop(child.gameObject, true);
    }

    /// <summary>Number of tweens still running on the object.</summary>
    public static int Count(GameObject target)
    {
        return target ? target.GetComponents<iTween>().Count(t => !t.finished) : 0;
    }

    static void Launch(GameObject target, Hashtable raw, string type, string method)
    {
        if (!target || raw == null) return;
        var args = new Hashtable();
        foreach (DictionaryEntry e in raw) args[e.Key is string s ? s.ToLowerInvariant() : e.Key] = e.Value;
        iTween tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.method = method;
        tween.args = args;
        tween.time = args.ContainsKey("time") ? ToFloat(args["time"]) : 1f;
        tween.delay = args.ContainsKey("delay") ? ToFloat(args["delay"]) : 0f;
        tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
        tween.easeType = EaseType.easeOutExpo;
        if (args["easetype"] is EaseType ease) tween.easeType = ease;
        else if (args["easetype"] is string name) tween.easeType = (EaseType)Enum.Parse(typeof(EaseType), name, true);
        if (type == "punch" || type == "shake") tween.easeType = EaseType.linear;
    }

    static float ToFloat(object value) { return Convert.ToSingle(value); }

    // Running --------------------------------------------------------------------------------

    void Update()
    {
        if (finished || args == null) return;
        // Time here is always scaled; the library's "ignoretimescale", "looptype", "onstart",
        // "onupdate" and "orienttopath" keys are read nowhere in this stub, so every tween runs
        // once and ends.
        elapsed += Time.deltaTime;
        if (!begun)
        {
            if (elapsed < delay) return;
            elapsed -= delay;
            Begin();
            if (finished) return;
        }
        float p = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
        Apply(p);
        if (p >= 1f) Complete();
    }

    /// <summary>Reads the start values (after the delay) and ends a running tween of the same kind.</summary>
    void Begin()
    {
        begun = true;
        foreach (iTween other in GetComponents<iTween>())
            if (other != this && other.begun && !other.finished && other.type == type && other.method == method) other.Dispose();

        Transform t = transform;
        switch (type)
        {
            case "move":
                from = isLocal ? t.localPosition : t.position;
                if (method == "to")
                {
                    // Only a Vector3[] path is taken; the library also accepts a Transform[] path,
                    // which here falls through to the "position" key instead.
                    if (args["path"] is Vector3[] points)
                    {
                        path = new[] { from }.Concat(points).ToArray();
                        to = path[path.Length - 1];
                    }
                    else to = Target(from, "position");
                }
                else
                {
                    to = Target(Vector3.zero, "amount");
                    last = Vector3.zero;
                }
                break;
            case "scale":
                from = t.localScale;
                to = Target(from, "scale");
                break;
            case "rotate":
                from = isLocal ? t.localEulerAngles : t.eulerAngles;
                Vector3 end = Target(from, "rotation");
                to = new Vector3(from.x + Mathf.DeltaAngle(from.x, end.x), from.y + Mathf.DeltaAngle(from.y, end.y), from.z + Mathf.DeltaAngle(from.z, end.z));
                break;
            case "punch":
                from = method == "position" ? t.localPosition : method == "rotation" ? t.localEulerAngles : t.localScale;
                to = (Vector3)args["amount"];
                break;
            case "shake":
                from = t.localScale;
                to = (Vector3)args["amount"];
                break;
            case "color":
                colorTo = (Color)args["color"];
                colorTargets = new List<Component>();
                colorStarts = new List<Color>();
                // The library's "includechildren" key is not read, so children, inactive ones too,
                // are always recoloured.
                foreach (Component c in GetComponentsInChildren<Component>(true))
                {
                    Color? start = GetColor(c);
                    if (start == null) continue;
                    colorTargets.Add(c);
                    colorStarts.Add(start.Value);
                }
                break;
        }
        if (args.ContainsKey("speed"))
        {
            float speed = ToFloat(args["speed"]);
            float distance = path != null ? PathLength() : method == "to" ? Vector3.Distance(from, to) : to.magnitude;
            time = speed == 0f ? 0f : Mathf.Abs(distance / speed);
        }
    }

    /// <summary>The end value from a Vector3 key, or from "x", "y", "z" keys over the start value.</summary>
    Vector3 Target(Vector3 start, string key)
    {
        // The library also accepts a Transform for these keys and uses its position, scale or
        // angles; in this stub a Transform is not a Vector3, so the start value is kept.
        Vector3 v = args[key] is Vector3 given ? given : start;
        if (args.ContainsKey("x")) v.x = ToFloat(args["x"]);
        if (args.ContainsKey("y")) v.y = ToFloat(args["y"]);
        if (args.ContainsKey("z")) v.z = ToFloat(args["z"]);
        return v;
    }

    void Apply(float p)
    {
        float e = Ease(easeType, p);
        Transform t = transform;
        switch (type)
        {
            case "move":
                if (method == "to")
                {
                    Vector3 pos = path != null ? PathPoint(e) : Vector3.LerpUnclamped(from, to, e);
                    if (isLocal) t.localPosition = pos;
                    else t.position = pos;
                }
                else
                {
                    // By and add move by the amount in the object's own axes, added frame by frame.
                    Vector3 now = to * e;
                    // The "space" key that the library reads for these moves is ignored here.
                    t.Translate(now - last, Space.Self);
                    last = now;
                }
                break;
            case "scale":
                t.localScale = Vector3.LerpUnclamped(from, to, e);
                break;
            case "rotate":
                Vector3 euler = Vector3.LerpUnclamped(from, to, e);
                if (isLocal) t.localEulerAngles = euler;
                else t.eulerAngles = euler;
                break;
            case "punch":
                Vector3 punched = from + to * Punch(p);
                if (method == "position") t.localPosition = punched;
                else if (method == "rotation") t.localEulerAngles = punched;
                else t.localScale = punched;
                break;
            case "shake":
                float left = 1f - p;
                t.localScale = p >= 1f ? from : from + new Vector3(
                    UnityEngine.Random.Range(-to.x * left, to.x * left), UnityEngine.Random.Range(-to.y * left, to.y * left),
                    UnityEngine.Random.Range(-to.z * left, to.z * left));
                break;
            case "color":
                for (int i = 0; i < colorTargets.Count; i++)
                    if (colorTargets[i]) SetColor(colorTargets[i], Color.Lerp(colorStarts[i], colorTo, e));
                break;
        }
    }

    void Complete()
    {
        finished = true;
        Destroy(this);
        if (!(args["oncomplete"] is string message)) return;
        GameObject receiver = args.ContainsKey("oncompletetarget") ? args["oncompletetarget"] as GameObject : gameObject;
        if (receiver) receiver.SendMessage(message, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
    }

    void Dispose()
    {
        finished = true;
        Destroy(this);
    }

    // Paths: a Catmull-Rom curve through the start and the given points, evenly split per segment.

    Vector3 PathPoint(float e)
    {
        int segments = path.Length - 1;
        float u = Mathf.Clamp01(e) * segments;
        int i = Mathf.Min((int)u, segments - 1);
        u -= i;
        Vector3 p1 = path[i], p2 = path[i + 1];
        Vector3 p0 = i > 0 ? path[i - 1] : 2f * p1 - p2;
        Vector3 p3 = i + 2 < path.Length ? path[i + 2] : 2f * p2 - p1;
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
    }

    float PathLength()
    {
        float length = 0f;
        Vector3 prev = path[0];
        int samples = (path.Length - 1) * 20;
        for (int i = 1; i <= samples; i++)
        {
            Vector3 next = PathPoint((float)i / samples);
            length += Vector3.Distance(prev, next);
            prev = next;
        }
        return length;
    }

    // Colours: a "color" member of the component (sprites, UI graphics), or its material's colour.

    static Color? GetColor(Component c)
    {
        object owner = ColorOwner(c, out MemberInfo member);
        return owner == null ? (Color?)null : (Color)GetValue(member, owner);
    }

    static void SetColor(Component c, Color color)
    {
        object owner = ColorOwner(c, out MemberInfo member);
        if (owner != null) SetValue(member, owner, color);
    }

    static object ColorOwner(Component c, out MemberInfo member)
    {
        member = ColorMember(c.GetType());
        if (member != null) return c;
        MemberInfo material = c.GetType().GetProperty("material", BindingFlags.Public | BindingFlags.Instance);
        object mat = material == null ? null : GetValue(material, c);
        member = mat == null ? null : ColorMember(mat.GetType());
        return member == null ? null : mat;
    }

    static MemberInfo ColorMember(Type t)
    {
        PropertyInfo prop = t.GetProperty("color", BindingFlags.Public | BindingFlags.Instance);
        if (prop != null && prop.PropertyType == typeof(Color) && prop.CanWrite) return prop;
        FieldInfo field = t.GetField("color", BindingFlags.Public | BindingFlags.Instance);
        return field != null && field.FieldType == typeof(Color) ? field : null;
    }

    static object GetValue(MemberInfo m, object o) { return m is PropertyInfo p ? p.GetValue(o) : ((FieldInfo)m).GetValue(o); }
    static void SetValue(MemberInfo m, object o, object v)
    {
        if (m is PropertyInfo p) p.SetValue(o, v);
        else ((FieldInfo)m).SetValue(o, v);
    }

    // Easing -----------------------------------------------------------------------------------

    static float Ease(EaseType ease, float p)
    {
        switch (ease)
        {
            case EaseType.easeInQuad: return p * p;
            case EaseType.easeOutQuad: return 1f - (1f - p) * (1f - p);
            case EaseType.easeInOutQuad: return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
            case EaseType.easeInCubic: return p * p * p;
            case EaseType.easeOutCubic: return 1f - (1f - p) * (1f - p) * (1f - p);
            case EaseType.easeInSine: return 1f - Mathf.Cos(p * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(p * Mathf.PI / 2f);
            case EaseType.easeOutExpo: return p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
            case EaseType.easeOutBounce:
                if (p < 1f / 2.75f) return 7.5625f * p * p;
                if (p < 2f / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
                if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
                p -= 2.625f / 2.75f; return 7.5625f * p * p + 0.984375f;
            default: return p;
        }
    }

    /// <summary>A damped swing of the amount: 0 at the start and at the end.</summary>
    static float Punch(float p)
    {
        if (p <= 0f || p >= 1f) return 0f;
        const float period = 0.3f;
        return Mathf.Pow(2f, -10f * p) * Mathf.Sin(p * 2f * Mathf.PI / period);
    }
}
