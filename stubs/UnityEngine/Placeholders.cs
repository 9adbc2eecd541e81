// What a scene file would hold, made blank: each null serialized field of a UnityEngine.Object
// type gets a placeholder (a GameObject, or a component of the field's type on a new child, filled
// the same way; a game component the scene already holds is reused, as a scene's
// cross-references are). Sprites, clips and other assets are blank objects of their type. What the
// scene files hold beyond that (array sizes, objects held closed, components of their own, values)
// is scene data: the Player's scenes/*.txt files, read into Arrays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine {
  public static class Placeholders {
    const int MaxDepth = 8;
    /// <summary>What a scene holds: "Type.field" -> count [component type [field=value|i|^rootField]...] for an array
    /// or list (others start empty), a value for a string or number field, "new [off] [nested] [field=value]..." for a component of its own (nested: inside a panel of its own), "off" for an object held
    /// closed, "self" for the component on the owner's own object; "Type.field[i]" -> values of element i; "RootType+" -> the components the scene holds beside its
    /// root's references ("=Type": on the root itself).</summary>
    public static readonly Dictionary<string, string[]> Arrays = new Dictionary<string, string[]>();

    internal static bool CanCreate(Type t) {
      return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
        && t != typeof(Transform) && t != typeof(RectTransform) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
    }

    /// <summary>Fills the null serialized fields of a component as its scene would.</summary>
    public static void Fill(Component c) {
      filling++;
      var parts = Held(c);
      Fill(c, c.GetType().Assembly, 0);
      foreach (var x in c.GetComponentsInChildren<Component>(true)) if (x != c && parts != null && parts.Any(p => p.TrimStart('=') == x.GetType().FullName)) Fill(x, c.GetType().Assembly, 1);
      // Only the outermost fill (a scene root's, a persistent system's) resolves them: a component a fill adds on the way waits.
      if (--filling > 0) return;
      foreach (var r in refs) {
        // A UnityEvent given "^path.Method": that method of the object there (a component of it that has the method; no path: the
        // scene root's) listens, as a scene's persistent listener does; "Method(ARG)" with that fixed argument in place of the event's.
        bool ev = typeof(Events.UnityEventBase).IsAssignableFrom(r.Item2.FieldType);
        var call = r.Item3.Split('(', ')');
        var path = ev ? call[0].Substring(0, Math.Max(0, call[0].LastIndexOf('.'))) : r.Item3;
        var v = Walk(c, path) ?? Walk(r.Item1, path);
        // Else a field of a component above the owner (e.g. an area's route naming the area's stages).
        for (var up = (r.Item1 as Component)?.transform.parent; v == null && up != null; up = up.parent)
          v = up.gameObject.GetComponents<Component>().Select(x => Walk(x, path)).FirstOrDefault(x => x != null);
        if (ev) {
          var e = r.Item2.GetValue(r.Item1); var add = e.GetType().GetMethod("AddListener"); var dt = add.GetParameters()[0].ParameterType;
          var name = call[0].Substring(call[0].LastIndexOf('.') + 1);
          // A component without the method: the one beside it that has it (e.g. the scene root's tab switcher).
          if (v is GameObject || v.GetType().GetMethod(name) == null) v = (v as GameObject ?? ((Component)v).gameObject).GetComponents<Component>().First(x => x.GetType().GetMethod(name) != null);
          var m = v.GetType().GetMethod(name);
          var pt = call.Length == 1 ? null : m.GetParameters()[0].ParameterType;
          // "Method(^path)": a scene object as the fixed argument (e.g. a tab button passing itself).
          add.Invoke(e, new object[] { call.Length == 1 ? Delegate.CreateDelegate(dt, v, name) : Expression.Lambda(dt, Expression.Call(Expression.Constant(v), m,
            Expression.Constant(call[1].StartsWith("^") ? Walk(c, call[1].Substring(1)) : Convert.ChangeType(call[1], pt, System.Globalization.CultureInfo.InvariantCulture), pt)),
            dt.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType))).Compile() });
          ((Events.UnityEventBase)e).persistent++;
          continue;
        }
        if (v is Component vc && r.Item2.FieldType == typeof(GameObject)) v = vc.gameObject;
        else if (v is Component vt && r.Item2.FieldType == typeof(Transform)) v = vt.transform;
        else if (v is GameObject vo && r.Item2.FieldType == typeof(Transform)) v = vo.transform;
        // An object given an array's elements holds them (e.g. a scroll view's content its pages), as the scene does.
        else if (v is IList vp && typeof(Transform).IsAssignableFrom(r.Item2.FieldType)) {
          var holder = r.Item2.GetValue(r.Item1) as Transform ?? Child((Component)r.Item1, r.Item2.Name);
          foreach (Component x in vp) x.transform.SetParent(holder, false);
          v = holder;
        }
        // A list of the components an object's children carry (e.g. the racers under their group).
        else if (v is GameObject va && typeof(IList).IsAssignableFrom(r.Item2.FieldType)) {
          var l = (IList)Activator.CreateInstance(r.Item2.FieldType);
          foreach (var x in va.GetComponentsInChildren(r.Item2.FieldType.GetGenericArguments()[0], true)) l.Add(x);
          v = l;
        }
        // A component of the object there (e.g. a toggle's group on the scene root).
        else if ((v is GameObject || v is Component) && typeof(Component).IsAssignableFrom(r.Item2.FieldType) && !r.Item2.FieldType.IsInstanceOfType(v))
          v = (v as GameObject ?? ((Component)v).gameObject).GetComponent(r.Item2.FieldType);
        if (v != null && r.Item2.FieldType.IsInstanceOfType(v)) r.Item2.SetValue(r.Item1, v);
      }
      refs.Clear();
    }

    /// <summary>Fills a scene root: the game components its fields name sit right under it (as in the scene; "off": held
    /// closed), then everything is filled.</summary>
    public static void FillRoot(Component root) {
      var made = new List<Component>();
      foreach (var f in Object.SerializedFields(root.GetType(), false)) {
        string[] spec;
        bool held = Arrays.TryGetValue(f.DeclaringType.Name + "." + f.Name, out spec);
        if (f.GetValue(root) == null && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == root.GetType().Assembly
          && CanCreate(f.FieldType) && (!held || spec[0] == "off") && root.GetComponentInChildren(f.FieldType, true) == null) {
          var go = Child(root, f.Name).gameObject;
          if (held) go.SetActive(false);
          var c = go.AddComponent(f.FieldType);
          f.SetValue(root, c);
          made.Add(c);
        }
      }
      filling++;
      foreach (var c in made) Fill(c, root.GetType().Assembly, 1);
      filling--;
      Fill(root);
    }

    /// <summary>Values "^field" of the scene data: the scene root's field (or "^field.field" a field of it; else the owner's own), set once the scene is filled.</summary>
    static readonly List<Tuple<object, FieldInfo, string>> refs = new List<Tuple<object, FieldInfo, string>>();
    /// <summary>A "^" path's value: its fields one after another from o, "field[i]" an element (the Player's click resolves its argument so too).</summary>
    public static object Walk(object o, string path) {
      foreach (var n in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)) {
        var k = n.Split('[', ']');
        o = o?.GetType().GetField(k[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(o);
        if (k.Length > 1) o = o is IList l && int.Parse(k[1]) < l.Count ? l[int.Parse(k[1])] : null;
      }
      return o;
    }
    /// <summary>Fills under way: a component filled inside another's fill (a required one) leaves the refs to the outer.</summary>
    static int filling;

    /// <summary>The components the scene holds beside a component's references ("Type+"), e.g. a number view's digit images.</summary>
    static string[] Held(Component c) {
      string[] parts;
      if (Arrays.TryGetValue(c.GetType().Name + "+", out parts))
        foreach (var p in parts) {
          var t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Engine.SafeTypes).First(x => x.FullName == p.TrimStart('='));
          if (p[0] != '=') Child(c, p).gameObject.AddComponent(t); else if (!c.GetComponent(t)) c.gameObject.AddComponent(t);
        }
      return parts;
    }

    static void Fill(Component c, Assembly shared, int depth) {
      if (depth > MaxDepth) return;
      if (depth > 0) Held(c);
      bool engine = c.GetType().Assembly == typeof(Object).Assembly;
      var fields = Object.SerializedFields(c.GetType(), false).ToList();
      foreach (var f in fields) {
        if (engine && !f.IsPublic || refs.Exists(r => r.Item1 == c && r.Item2 == f)) continue;
        string[] to;
        if (Arrays.TryGetValue(f.DeclaringType.Name + "." + f.Name, out to) && to[0][0] == '^') { refs.Add(Tuple.Create((object)c, f, to[0].Substring(1))); continue; }
        var v = f.GetValue(c);
        // Two fields of one type in a component are two objects of the scene, not one shared.
        var nv = Make(f.FieldType, f.Name, v, c, shared, depth, f.DeclaringType, fields.Count(g => g.FieldType == f.FieldType) == 1);
        if (!ReferenceEquals(nv, v)) f.SetValue(c, nv);
      }
    }

    static object Make(Type t, string name, object current, Component owner, Assembly shared, int depth, Type holder = null, bool reuse = true) {
      if (current is Object o && o) return current;
      string[] spec = null;
      if (holder != null && !Arrays.TryGetValue(holder.Name + "." + name, out spec) && holder.IsInstanceOfType(owner)) Arrays.TryGetValue(owner.GetType().Name + "." + name, out spec);
      bool off = spec != null && spec[0] == "off";
      if (spec != null && (t == typeof(string) || t.IsPrimitive)) return Convert.ChangeType(spec[0], t, System.Globalization.CultureInfo.InvariantCulture);
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && (current == null || ((IList)current).Count == 0)) {
        // A list the scene fills (or the code sizes with a capacity): that many entries; the scene's texts are not
        // known, so a text list's entries read as the field's name and index.
        var l = (IList)(current ?? Activator.CreateInstance(t));
        var e = t.GetGenericArguments()[0];
        int n = spec != null && !off && spec[0] != "new" ? int.Parse(spec[0]) : current == null || !(typeof(Object).IsAssignableFrom(e)) ? 0 : (int)t.GetProperty("Capacity").GetValue(current);
        for (int i = 0; i < n; i++) {
          var x = e == typeof(string) ? name + i : e.IsValueType ? Activator.CreateInstance(e) : Make(e, name + i, null, owner, shared, depth, null, false);
          if (x is Component xc) elements.Add(xc.gameObject); else if (x is GameObject xg) elements.Add(xg);
          if (spec != null && spec.Length > 1 && x is Component xe) Element(xe.gameObject, spec, i, shared, depth);
          l.Add(x);
        }
        return l;
      }
      // The scene's array replaces the one the code starts the field with.
      if (current is Array ca && spec != null && !off && spec[0] != "new" && ca.Length != int.Parse(spec[0])) current = null;
      if (current != null && !(current is Object)) {
        if (current is Array arr) for (int i = 0; i < arr.Length; i++) arr.SetValue(Make(t.GetElementType(), name + i, arr.GetValue(i), owner, shared, depth, null, false), i);
        else if (!(current is IList)) FillPlain(current, owner, shared, depth + 1);
        return current;
      }
      if (t == typeof(string)) return current ?? "";
      if (t == typeof(UI.Graphic)) t = typeof(UI.Image);
      if (t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform)) {
        // An object the scene fills ("N Type"): N children carrying that component, e.g. a scroll view's pages.
        // "nested": inside a panel of its own, as a stamp in its mask.
        // A prefab the scene makes ("new"): an asset, held apart under a closed holder (its copies open), as below.
        var apart = spec != null && spec[0] == "new" && name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) ? Child(owner, name + "Asset") : null;
        if (apart != null) apart.gameObject.SetActive(false);
        var tr = Child(apart ?? (spec != null && spec.Contains("nested") ? Child(owner, name + "Panel") : (Component)owner), name);
        if (off) tr.gameObject.SetActive(false);
        if (spec != null && spec[0] == "new") Element(tr.gameObject, spec.Where(x => x != "nested").ToArray(), 0, shared, depth);
        else for (int i = 0; spec != null && spec.Length > 1 && i < int.Parse(spec[0]); i++) { var e = Child(tr, name + i).gameObject; elements.Add(e); Element(e, spec, i, shared, depth); }
        return t == typeof(GameObject) ? (object)tr.gameObject : tr;
      }
      if (typeof(Component).IsAssignableFrom(t)) {
        // "self": the component of that type on the owner's own object, as a prefab's root refers to its own parts.
        if (spec != null && spec[0] == "self") return owner.GetComponent(t) ?? owner.gameObject.AddComponent(t);
        if (spec != null && spec[0] == "new" && CanCreate(t)) {
          var fresh = Child(spec.Contains("nested") ? Child(owner, name + "Panel") : owner.transform, name).gameObject.AddComponent(t);
          elements.Add(fresh.gameObject);
          Set(fresh, spec.Skip(1).Where(x => x != "off" && x != "nested"), 0);
          foreach (var x in fresh.gameObject.GetComponents<Component>()) if (!(x is Transform)) Fill(x, shared, depth + 1);
          if (spec.Contains("off")) fresh.gameObject.SetActive(false);
          return fresh;
        }
        if (reuse && typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == shared) {
          var existing = owner.transform.root.gameObject.GetComponentsInChildren(t, true)
            .FirstOrDefault(x => { var e = ElementOf(x.transform); return e == null || e == ElementOf(owner.transform); });
          if (existing != null) return existing;
        }
        if (!CanCreate(t)) return current;
        // A prefab the scene references is an asset: held apart, closed, so no search of the scene's open objects finds it.
        var asset = spec == null && name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) ? Child(owner, name + "Asset") : null;
        if (asset != null) asset.gameObject.SetActive(false);
        var go = Child(asset ?? owner.transform, name).gameObject;
        // Held closed while it is filled: as a scene loads, its fields are set before its Awake.
        go.SetActive(false);
        if (!reuse) elements.Add(go);
        var c = go.AddComponent(t);
        if (c is Camera && name == "mainCamera") go.tag = "MainCamera";
        foreach (var x in go.GetComponents<Component>()) if (!(x is Transform)) Fill(x, shared, depth + 1);
        if (!off) go.SetActive(true);
        return c;
      }
      if (typeof(Object).IsAssignableFrom(t)) {
        if (t.IsAbstract) return current;
        var a = (Object)Activator.CreateInstance(t, true);
        a.name = name;
        return a;
      }
      if (t.IsArray) {
        var a = Array.CreateInstance(t.GetElementType(), spec == null || off ? 0 : int.Parse(spec[0]));
        for (int i = 0; i < a.Length; i++) {
          var e = Make(t.GetElementType(), name + i, null, owner, shared, depth);
          if (e is Component ce) elements.Add(ce.gameObject); else if (e is GameObject ge) elements.Add(ge);
          if (spec.Length > 1 && e is Component ec) Element(ec.gameObject, spec, i, shared, depth);
          string[] one;
          if (e != null && Arrays.TryGetValue(holder.Name + "." + name + "[" + i + "]", out one)) Set(e, one, i);
          a.SetValue(e, i);
        }
        return a;
      }
      if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
        && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null && depth < MaxDepth) {
        var plain = Activator.CreateInstance(t);
        FillPlain(plain, owner, shared, depth + 1);
        return plain;
      }
      return current;
    }

    /// <summary>The objects that are elements of an array: each holds its own parts, as a prefab instance does.</summary>
    static readonly HashSet<GameObject> elements = new HashSet<GameObject>();
    static GameObject ElementOf(Transform t) {
      for (; t != null; t = t.parent) if (elements.Contains(t.gameObject)) return t.gameObject;
      return null;
    }

    /// <summary>The component an array's elements carry, with the values the scene gives it (i: the element's index).</summary>
    static void Element(GameObject go, string[] spec, int index, Assembly shared, int depth) {
      var type = shared.GetTypes().Concat(typeof(Object).Assembly.GetTypes()).FirstOrDefault(x => x.FullName == spec[1] || x.Name == spec[1]) ?? Type.GetType(spec[1], true);
      var c = go.GetComponent(type) ?? go.AddComponent(type);
      Set(c, spec.Skip(2), index);
      Fill(c, shared, depth + 1);
    }

    static void Set(object o, IEnumerable<string> values, int index) {
      foreach (var kv in values.Select(x => x.Split('='))) {
        var on = o;
        int dot = kv[0].LastIndexOf('.');
        // "Type.field": a field of another component the same object holds (added if it has none; "GameObject.tag": the object's own).
        if (dot > 0 && o is Component oc) {
          var ct = o.GetType().Assembly.GetTypes().Concat(typeof(Object).Assembly.GetTypes()).First(x => x.Name == kv[0].Substring(0, dot));
          on = ct == typeof(GameObject) ? oc.gameObject : oc.gameObject.GetComponentRaw(ct) ?? (object)oc.gameObject.AddComponent(ct);
          kv[0] = kv[0].Substring(dot + 1);
        }
        var f = on.GetType().GetField(kv[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (kv[1].StartsWith("^")) { refs.Add(Tuple.Create(on, f, kv[1].Substring(1).Replace("(i)", "(" + index + ")"))); continue; }
        var v = kv[1] == "i" ? (object)index : kv[1];
        // A position ("Transform.localPosition=x,y,z"): where the scene places the object.
        if (f.FieldType == typeof(Vector3)) { var xyz = kv[1].Split(',').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray(); f.SetValue(on, new Vector3(xyz[0], xyz[1], xyz[2])); continue; }
        f.SetValue(on, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, Convert.ToInt32(v)) : Convert.ChangeType(v, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
      }
    }

    static void FillPlain(object plain, Component owner, Assembly shared, int depth) {
      if (depth > MaxDepth) return;
      var t = plain.GetType();
      if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return;
      foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || refs.Exists(r => r.Item1 == plain && r.Item2 == f)) continue;
        if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
        var v = f.GetValue(plain);
        var nv = Make(f.FieldType, f.Name, v, owner, shared, depth, f.DeclaringType);
        if (!ReferenceEquals(nv, v)) f.SetValue(plain, nv);
      }
    }

    static Transform Child(Component owner, string name) {
      var go = new GameObject(name, true);
      go.placeholder = true;
      go.transform.SetParentRaw(owner.transform);
      if (owner.gameObject.activeInHierarchy) Engine.Propagate(go, true);
      return go.transform;
    }

    /// <summary>A blank placeholder object of the asked type (a prefab, sprite, clip...).</summary>
    public static T Blank<T>(string name) where T : Object {
      if (typeof(T) == typeof(GameObject)) {
        var go = new GameObject(name, true) { placeholder = true };
        go.activeSelfRaw = true;
        return go as T;
      }
      if (typeof(Component).IsAssignableFrom(typeof(T))) {
        var go = new GameObject(name, true) { placeholder = true };
        return go.GetComponent(typeof(T)) as T;
      }
      var a = (T)Activator.CreateInstance(typeof(T), true);
      a.name = name;
      return a;
    }
  }
}
