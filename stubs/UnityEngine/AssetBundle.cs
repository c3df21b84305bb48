// Stand-in for Unity's asset bundles and async operations (Unity is not available here): a bundle is a text descriptor.
/*
Asset-bundle descriptor format
==============================
A bundle is the UTF-8 text file Assets/StreamingAssets/gameassets/<bundle> (no extension); LoadFromFile(Async)
reads the path it is given. One declaration a line; blank lines and lines whose first non-blank character is `#`
are comments; indentation is 2 spaces a level (no tabs). NAME is a bare word or "quoted" (for spaces).

Top level (column 0):
  sprite NAME [W H]        blank Sprite of W×H pixels (default 64 64), 100 pixels per unit, with a Texture2D
  clip NAME [SECONDS]      silent AudioClip (default 1)
  font NAME                TMP_FontAsset
  material NAME            Material
                           (one instance per kind and name across all bundles: a second declaration reuses the first)
  manifest NAME            the AssetBundleManifest asset NAME (the gameassets bundle): no bundle depends on another
  include FILE             the declarations of FILE (same folder) as if written here
  object NAME [tag=T] [layer=L] [inactive]   a GameObject asset (prefab or menu canvas); its tree follows
Inside an object (indent = its indent + 2):
  + TYPE                   add component TYPE (short class name, any loaded assembly); `+ RectTransform`
                           replaces the Transform; `+ Transform` only sets transform members
  - NAME [tag=T] [layer=L] [inactive]   a child GameObject, its own content indented below it
Inside a component (indent = its indent + 2):
  MEMBER = VALUE           a field (public or not) or settable property
  MEMBER -> TYPE.METHOD([ARG])   persistent listener on the UnityEvent MEMBER: METHOD of the component TYPE on
                           this object, called with no argument or with the constant ARG
VALUE, converted by the member's type:
  5, -1.5, true, false     number / bool; a bare word is an enum member
  "text"                   string (no escapes); any bare token is also a string for a string member
  (x, y[, z])              Vector2, Vector3 (the type's constructor with that many floats)
  #RRGGBB[AA]              Color
  @NAME                    the sprite, clip, font or material NAME (by the member's type) declared in this bundle or
                           in one loaded before it
  &PATH                    object of the same tree, path from the root (`&` = root, `&a/b`, `&"a b/c"`), as
                           GameObject, Transform or the first such component on it; resolved once the tree is built
  [v, v, ...]              array
LoadAllAssets<T> returns the bundle's own top-level declarations of type T in order. Errors: FormatException
"file:line: message".
*/
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation
    {
        bool done;
        Action<AsyncOperation> onCompleted;

        public AsyncOperation() { done = true; }
        internal AsyncOperation(bool pending) { done = !pending; }

        public bool isDone => done;
        /// <summary>
        /// Jumps straight from 0 to 1 on completion; Unity's loads report progress in between.
        /// </summary>
        public float progress => done ? 1f : 0f;

        public event Action<AsyncOperation> completed
        {
            add { if (done) value?.Invoke(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }

        internal virtual bool Ready() => true;

        internal void Complete(bool raise)
        {
            if (done) return;
            done = true;
            var handlers = onCompleted;
            onCompleted = null;
            if (raise) handlers?.Invoke(this);
        }
    }

    // Operations finish at the start of a later frame; they are dropped on a world reset.
    internal static class FrameQueue
    {
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

        static FrameQueue()
        {
            PlayerLoop.onFrameStart += Tick;
            PlayerLoop.onReset += pending.Clear;
        }

        internal static void Add(AsyncOperation op) => pending.Add(op);

        internal static void Drop(Predicate<AsyncOperation> match)
        {
            foreach (var op in pending.FindAll(match)) { pending.Remove(op); op.Complete(false); }
        }

        static void Tick()
        {
            foreach (var op in pending.ToArray())
                if (pending.Contains(op) && op.Ready()) { pending.Remove(op); op.Complete(true); }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle bundle;
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(true) { this.bundle = bundle; }
        public AssetBundle assetBundle => isDone ? bundle : null;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] assets;
        internal AssetBundleRequest(Object[] assets) : base(true) { this.assets = assets; }
        public Object[] allAssets => isDone ? assets : null;
    }

    public class AssetBundleManifest : Object
    {
        /// <summary>
        /// Always an empty array here, whereas Unity returns every bundle the named one depends on,
        /// as recorded when the bundles were built.
        /// </summary>
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
    }

    public sealed class AssetBundle : Object
    {
        internal readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            // This stub reads a text descriptor, not a built bundle. A malformed descriptor throws
            // FormatException out of this call, where Unity logs an error and returns null.
            // Loading the same file twice builds a second bundle here, while Unity refuses a
            // bundle that is already loaded.
            if (!File.Exists(path)) { Debug.LogError("Unable to open asset bundle " + path); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            new BundleParser(bundle).Parse(Path.GetFullPath(path));
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // The descriptor is parsed at once, during this call; only the request's completion
            // waits for a later frame start. Unity does the loading in the background.
            var request = new AssetBundleCreateRequest(LoadFromFile(path));
            FrameQueue.Add(request);
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            // The assets are gathered at once, during this call; only allAssets waits for
            // completion. Unity does the loading in the background.
            var request = new AssetBundleRequest(LoadAllAssets<T>());
            FrameQueue.Add(request);
            return request;
        }
    }

    // What all bundles share: the placeholder assets by kind and name (dropped on a world reset), component types by name.
    internal static class BundleAssets
    {
        internal static readonly Dictionary<(string kind, string name), Object> named = new Dictionary<(string, string), Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static BundleAssets() { PlayerLoop.onReset += named.Clear; }

        /// <summary>
        /// Unlike Unity, where each bundle holds its own asset objects, here a kind and name maps
        /// to one instance that every bundle shares until a world reset clears the table.
        /// </summary>
        internal static Object Declare(string kind, string name, float[] args)
        {
            if (named.TryGetValue((kind, name), out var asset)) return asset;
            switch (kind)
            {
                case "sprite": asset = args.Length == 0 ? Sprite.Create(name, 64, 64) : Sprite.Create(name, args[0], args[1]); break;
                case "clip": asset = AudioClip.Create(name, args.Length == 0 ? 1 : args[0]); break;
                case "font": asset = new TMP_FontAsset(name); break;
                default: asset = new Material(name); break;
            }
            return named[(kind, name)] = asset;
        }

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            var matches = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .Where(c => c.Name == name && typeof(Component).IsAssignableFrom(c)).ToList();
            if (matches.Count != 1) throw new FormatException((matches.Count == 0 ? "unknown" : "ambiguous") + " component type " + name);
            return types[name] = matches[0];
        }

        static IEnumerable<Type> LoadableTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    // Tokens of one line: words, "strings", and values.
    internal sealed class LineReader
    {
        readonly string s;
        int i;
        public LineReader(string text, int start = 0) { s = text; i = start; Skip(); }

        public bool End => i >= s.Length;
        char Peek => End ? '\0' : s[i];
        void Skip() { while (i < s.Length && s[i] == ' ') i++; }

        public bool TryTake(string token)
        {
            if (string.CompareOrdinal(s, i, token, 0, token.Length) != 0) return false;
            i += token.Length; Skip();
            return true;
        }

        public void Expect(string token) { if (!TryTake(token)) throw new FormatException("expected '" + token + "' at column " + (i + 1)); }

        // A bare word (up to a space or one of stops) or a "quoted" string.
        public string Word(string stops = "") => Token(stops, out _);

        string Token(string stops, out bool quoted)
        {
            quoted = Peek == '"';
            string word;
            if (quoted)
            {
                int close = s.IndexOf('"', i + 1);
                if (close < 0) throw new FormatException("unterminated string");
                word = s.Substring(i + 1, close - i - 1);
                i = close + 1;
            }
            else
            {
                int start = i;
                while (i < s.Length && s[i] != ' ' && stops.IndexOf(s[i]) < 0) i++;
                word = s.Substring(start, i - start);
                if (word.Length == 0) throw new FormatException(End ? "unexpected end of line" : "unexpected '" + s[i] + "' at column " + (i + 1));
            }
            Skip();
            return word;
        }

        public Value ReadValue()
        {
            const string stops = ",)]";
            if (TryTake("(")) return new Value(Value.Kind.Tuple, "(...)", List(")"));
            if (TryTake("[")) return new Value(Value.Kind.Array, "[...]", List("]"));
            if (TryTake("@")) return new Value(Value.Kind.Asset, Word(stops));
            if (Peek == '&')
            {
                i++;
                bool root = End || Peek == ' ' || stops.IndexOf(Peek) >= 0;
                if (root) Skip();
                return new Value(Value.Kind.Path, root ? "" : Word(stops));
            }
            if (Peek == '#') return new Value(Value.Kind.Color, Word(stops));
            string text = Token(stops, out bool quoted);
            if (quoted) return new Value(Value.Kind.String, text);
            bool number = (char.IsDigit(text[0]) || "-+.".IndexOf(text[0]) >= 0) &&
                          double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            return new Value(number ? Value.Kind.Number : Value.Kind.Word, text);
        }

        List<Value> List(string close)
        {
            var items = new List<Value>();
            if (TryTake(close)) return items;
            do items.Add(ReadValue()); while (TryTake(","));
            Expect(close);
            return items;
        }
    }

    internal sealed class Value
    {
        public enum Kind { Number, Word, String, Color, Asset, Path, Tuple, Array }
        public readonly Kind kind;
        public readonly string text;
        public readonly List<Value> items;
        public Value(Kind kind, string text, List<Value> items = null) { this.kind = kind; this.text = text; this.items = items; }
    }

    internal sealed class BundleParser
    {
        sealed class Frame { public int contentIndent; public GameObject go; public Component component; public string path; }

        static readonly object Deferred = new object();
        readonly AssetBundle bundle;
        readonly List<Frame> stack = new List<Frame>();
        readonly List<(string at, Action action)> treeActions = new List<(string, Action)>();
        Dictionary<string, GameObject> treePaths;
        string file, folder, where;
        int includeDepth;

        public BundleParser(AssetBundle bundle) { this.bundle = bundle; }

        public void Parse(string path)
        {
            ParseFile(path);
            EndTree();
        }

        sealed class DescriptorException : FormatException
        {
            public DescriptorException(string message, Exception inner) : base(message, inner) { }
        }

        static Exception Error(string where, string message, Exception inner = null) => new DescriptorException(where + ": " + message, inner);

        static void Run(string where, Action action)
        {
            try { action(); }
            catch (Exception e) when (!(e is DescriptorException)) { throw Error(where, e is FormatException ? e.Message : e.GetType().Name + ": " + e.Message, e); }
        }

        void ParseFile(string path)
        {
            if (++includeDepth > 16) throw Error(where, "include nested too deeply");
            if (!File.Exists(path)) throw Error(where ?? path, "no such file " + path);
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            string outerFile = file, outerFolder = folder;
            file = path; folder = Path.GetDirectoryName(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].TrimEnd(' ', '\r');
                string body = line.TrimStart(' ');
                if (body.Length == 0 || body[0] == '#') continue;
                where = file + ":" + (n + 1);
                int indent = line.Length - body.Length;
                if (body[0] == '\t') throw Error(where, "tab in indentation");
                Run(where, () => Line(indent, new LineReader(line, indent)));
            }
            file = outerFile; folder = outerFolder; includeDepth--;
        }

        void Line(int indent, LineReader r)
        {
            if (indent == 0) { EndTree(); TopLevel(r); return; }
            while (stack.Count > 0 && stack[stack.Count - 1].contentIndent > indent) stack.RemoveAt(stack.Count - 1);
            if (stack.Count == 0 || stack[stack.Count - 1].contentIndent != indent)
                throw new FormatException("unexpected indentation " + indent);
            var top = stack[stack.Count - 1];
            if (top.component != null) { Member(top, r); return; }
            if (r.TryTake("+ ")) AddComponent(top, r.Word(), indent);
            else if (r.TryTake("- ")) Child(top, r, indent);
            else throw new FormatException("expected '+ TYPE' or '- NAME' inside an object");
            End(r);
        }

        void TopLevel(LineReader r)
        {
            string keyword = r.Word();
            if (keyword == "include") { string inc = r.Word(); End(r); ParseFile(Path.Combine(folder, inc)); return; }
            string assetName = r.Word();
            switch (keyword)
            {
                case "sprite": case "clip": case "font": case "material":
                    var args = new List<float>();
                    while (!r.End)
                    {
                        string a = r.Word();
                        args.Add(float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new FormatException("not a number: " + a));
                    }
                    if (args.Count > (keyword == "sprite" ? 2 : keyword == "clip" ? 1 : 0) || (keyword == "sprite" && args.Count == 1))
                        throw new FormatException("wrong number of arguments for " + keyword);
                    bundle.assets.Add(BundleAssets.Declare(keyword, assetName, args.ToArray()));
                    break;
                case "manifest":
                    End(r);
                    bundle.assets.Add(new AssetBundleManifest { name = assetName });
                    break;
                case "object":
                    var go = NewObject(assetName, r);
                    bundle.assets.Add(go);
                    treePaths = new Dictionary<string, GameObject> { [""] = go };
                    stack.Add(new Frame { contentIndent = 2, go = go, path = "" });
                    break;
                default: throw new FormatException("unknown declaration " + keyword);
            }
        }

        static void End(LineReader r) { if (!r.End) throw new FormatException("unexpected text after the declaration"); }

        GameObject NewObject(string name, LineReader r)
        {
            var go = GameObject.CreateAsset(name);
            while (!r.End)
            {
                string option = r.Word("=");
                if (option == "inactive") { go.SetActive(false); continue; }
                r.Expect("=");
                string value = r.Word();
                if (option == "tag") go.tag = value;
                else if (option == "layer") go.layer = LayerMask.NameToLayer(value);
                else throw new FormatException("unknown option " + option);
            }
            return go;
        }

        void Child(Frame parent, LineReader r, int indent)
        {
            string name = r.Word();
            var go = NewObject(name, r);
            go.transform.SetParent(parent.go.transform, false);
            string path = parent.path.Length == 0 ? name : parent.path + "/" + name;
            if (!treePaths.ContainsKey(path)) treePaths[path] = go;
            stack.Add(new Frame { contentIndent = indent + 2, go = go, path = path });
        }

        void AddComponent(Frame owner, string typeName, int indent)
        {
            var c = owner.go.AddComponent(BundleAssets.FindType(typeName));
            stack.Add(new Frame { contentIndent = indent + 2, go = owner.go, component = c, path = owner.path });
        }

        void Member(Frame frame, LineReader r)
        {
            string name = r.Word("=-");
            var target = frame.component;
            var (type, get, set) = FindMember(target.GetType(), name);
            if (r.TryTake("->")) { Listener(frame, name, type, get, r); return; }
            if (set == null) throw new FormatException(target.GetType().Name + "." + name + " cannot be set");
            r.Expect("=");
            var value = r.ReadValue();
            End(r);
            Action<object> assign = v => set(target, v);
            var converted = Convert(value, type, assign);
            if (converted != Deferred) assign(converted);
        }

        // The field or property NAME: its type, getter and setter (null for a property without one).
        static (Type, Func<object, object>, Action<object, object>) FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, flags);
                if (field != null && !field.IsInitOnly) return (field.FieldType, field.GetValue, field.SetValue);
                var property = t.GetProperty(name, flags);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return (property.PropertyType, property.GetValue, property.SetMethod == null ? null : property.SetValue);
            }
            throw new FormatException(type.Name + " has no member " + name);
        }

        void Listener(Frame frame, string member, Type type, Func<object, object> get, LineReader r)
        {
            if (!typeof(UnityEventBase).IsAssignableFrom(type)) throw new FormatException(member + " is not a UnityEvent");
            string call = r.Word("(");
            int dot = call.LastIndexOf('.');
            if (dot <= 0 || dot == call.Length - 1) throw new FormatException("expected TYPE.METHOD, got " + call);
            string typeName = call.Substring(0, dot), methodName = call.Substring(dot + 1);
            Value argument = null;
            r.Expect("(");
            if (!r.TryTake(")")) { argument = r.ReadValue(); r.Expect(")"); }
            End(r);
            var targetType = BundleAssets.FindType(typeName);
            int count = argument == null ? 0 : 1;
            var method = targetType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == count)
                ?? throw new FormatException(typeName + " has no method " + methodName + (count == 0 ? "()" : "(arg)"));
            var args = argument == null ? new object[0] : new[] { Convert(argument, method.GetParameters()[0].ParameterType, null) };
            var ev = (UnityEventBase)get(frame.component);
            var go = frame.go;
            treeActions.Add((where, () =>
                ev.AddPersistentListener(go.GetComponent(targetType) ?? throw new FormatException("no " + typeName + " on " + go.name), method, args)));
        }

        // The value as `type`; a tree reference is filled in later through `set` (then Deferred is returned).
        object Convert(Value v, Type type, Action<object> set)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string) && v.kind <= Value.Kind.Color) return v.text;
            switch (v.kind)
            {
                case Value.Kind.Word when type == typeof(bool):
                    if (v.text == "true" || v.text == "false") return v.text == "true";
                    break;
                case Value.Kind.Word when type.IsEnum:
                    if (Enum.IsDefined(type, v.text)) return Enum.Parse(type, v.text);
                    throw new FormatException(type.Name + " has no member " + v.text);
                case Value.Kind.Number when type.IsPrimitive && type != typeof(bool) && type != typeof(char):
                    try { return System.Convert.ChangeType(v.text, type, inv); }
                    catch (Exception) { throw new FormatException("not a " + type.Name + ": " + v.text); }
                case Value.Kind.Color:
                    return ColorValue(v.text, type);
                case Value.Kind.Tuple:
                    return TupleValue(v, type);
                case Value.Kind.Array:
                    return ArrayValue(v, type);
                case Value.Kind.Asset:
                    return AssetValue(v.text, type);
                case Value.Kind.Path:
                    if (set == null) break;
                    if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                        throw new FormatException("an object reference cannot be a " + type.Name);
                    treeActions.Add((where, () => set(ObjectAs(TreeObject(v.text), type))));
                    return Deferred;
            }
            throw new FormatException("cannot use " + v.text + " as " + type.Name);
        }

        GameObject TreeObject(string path) =>
            treePaths.TryGetValue(path, out var go) ? go : throw new FormatException("no object &" + path + " in this tree");

        static object ObjectAs(GameObject go, Type type)
        {
            if (type == typeof(GameObject)) return go;
            return go.GetComponent(type) ?? throw new FormatException("no " + type.Name + " on " + go.name);
        }

        static object ColorValue(string text, Type type)
        {
            if (type != typeof(Color)) throw new FormatException("a colour cannot be a " + type.Name);
            string hex = text.Substring(1);
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgba))
                throw new FormatException("bad colour " + text);
            if (hex.Length == 6) rgba = rgba << 8 | 0xFF;
            float Channel(int shift) => (rgba >> shift & 0xFF) / 255f;
            return new Color(Channel(24), Channel(16), Channel(8), Channel(0));
        }

        static object TupleValue(Value v, Type type)
        {
            var numbers = v.items.Select(i => i.kind == Value.Kind.Number ? (object)float.Parse(i.text, CultureInfo.InvariantCulture)
                                               : throw new FormatException("not a number: " + i.text)).ToArray();
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == numbers.Length &&
                                                                  c.GetParameters().All(p => p.ParameterType == typeof(float)));
            if (ctor == null) throw new FormatException("a " + numbers.Length + "-tuple cannot be a " + type.Name);
            return ctor.Invoke(numbers);
        }

        object ArrayValue(Value v, Type type)
        {
            if (!type.IsArray) throw new FormatException("a list cannot be a " + type.Name);
            var array = Array.CreateInstance(type.GetElementType(), v.items.Count);
            for (int i = 0; i < v.items.Count; i++)
            {
                int index = i;
                var item = Convert(v.items[i], type.GetElementType(), x => array.SetValue(x, index));
                if (item != Deferred) array.SetValue(item, i);
            }
            return array;
        }

        static object AssetValue(string name, Type type)
        {
            string kind = type == typeof(Sprite) ? "sprite" : type == typeof(AudioClip) ? "clip"
                        : type == typeof(TMP_FontAsset) ? "font" : type == typeof(Material) ? "material"
                        : throw new FormatException("an asset cannot be a " + type.Name);
            return BundleAssets.named.TryGetValue((kind, name), out var asset) ? asset
                : throw new FormatException("no " + kind + " " + name + " declared before");
        }

        void EndTree()
        {
            stack.Clear();
            var actions = treeActions.ToList();
            treeActions.Clear();
            foreach (var (at, action) in actions) Run(at, action);
        }
    }
}
