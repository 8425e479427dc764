// Stand-in for the Unity engine: Resources reads the game's assets from the XML files under <output>/Assets/Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml;
using System.Xml.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const BindingFlags Declared = AnyInstance | BindingFlags.DeclaredOnly;
        const int MaxDepth = 7;
        static readonly string s_root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static SortedDictionary<string, string> s_files;
        static bool s_dllsLoaded;

        public static Object Load(string path)
        {
            string key = Normalize(path);
            key = Files.ContainsKey(key) ? key : Files.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            Object asset;
            return key == null ? null : s_cache.TryGetValue(key, out asset) ? asset : Read(key);
        }

        public static Object Load(string path, Type type)
        {
            return Match(Load(path), type);
        }

        public static Object[] LoadAll(string folder, Type type)
        {
            string prefix = Normalize(folder);
            var result = new List<Object>();
            foreach (KeyValuePair<string, string> file in Files)
            {
                if (prefix != "" && !file.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                    continue;
                Type root;
                using (XmlReader reader = XmlReader.Create(file.Value))
                {
                    reader.MoveToContent();
                    root = FindType(reader.LocalName, file.Value);
                }
                Object asset = type.IsAssignableFrom(root) || (root == typeof(GameObject) && typeof(Component).IsAssignableFrom(type))
                    ? Match(Load(file.Key), type) : null;
                if (asset != null)
                    result.Add(asset);
            }
            return result.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Assets stay cached: a later Load returns the same object, as Unity's reload of an unloaded asset does.
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
            s_files = null;
        }

        static SortedDictionary<string, string> Files
        {
            get
            {
                if (s_files == null)
                {
                    string[] files = Directory.Exists(s_root) ? Directory.GetFiles(s_root, "*.xml", SearchOption.AllDirectories) : new string[0];
                    s_files = new SortedDictionary<string, string>(
                        files.ToDictionary(f => Normalize(Path.ChangeExtension(Path.GetRelativePath(s_root, f), null))), StringComparer.Ordinal);
                }
                return s_files;
            }
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        static Object Match(Object asset, Type type)
        {
            if (asset is GameObject && typeof(Component).IsAssignableFrom(type))
                return ((GameObject)asset).GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object Read(string key)
        {
            string file = Files[key];
            Object asset = null;
            try
            {
                XElement root = XDocument.Load(file, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo).Root;
                string name = (string)root.Attribute("name") ?? Path.GetFileNameWithoutExtension(file);
                Type type = FindType(root.Name.LocalName, file);
                if (type == typeof(GameObject))
                    asset = ReadObject(root, name, file, key);
                else
                {
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                    s_cache[key] = asset;
                    Fill(asset, root, file, 0);
                }
            }
            catch (Exception e)
            {
                s_cache.Remove(key);
                throw e is InvalidDataException ? e : new InvalidDataException(file + ": " + e.Message, e);
            }
            if (asset is ScriptableObject)
            {
                Call(asset, "Awake");
                Call(asset, "OnEnable");
            }
            return asset;
        }

        static GameObject ReadObject(XElement e, string name, string file, string key)
        {
            GameObject go = GameObject.CreatePrefab(name);
            if (key != null)
                s_cache[key] = go;
            go.tag = (string)e.Attribute("tag") ?? go.tag;
            go.layer = (int?)e.Attribute("layer") ?? go.layer;
            var filled = new HashSet<Component>();
            foreach (XElement child in e.Elements())
            {
                string type = child.Name.LocalName;
                if (type == "GameObject")
                {
                    Transform ct = ReadObject(child, (string)child.Attribute("name") ?? "GameObject", file, null).transform;
                    Vector3 position = ct.localPosition, scale = ct.localScale;
                    Quaternion rotation = ct.localRotation;
                    ct.parent = go.transform;
                    ct.localPosition = position;
                    ct.localRotation = rotation;
                    ct.localScale = scale;
                    continue;
                }
                Type t = type == "Transform" ? typeof(Transform) : FindType(type, file);
                if (!typeof(Component).IsAssignableFrom(t))
                    throw Error(file, child, type + " is neither a component nor a GameObject");
                Component c = go.GetComponents<Component>().FirstOrDefault(k => k.GetType() == t && !filled.Contains(k)) ?? go.AddComponent(t);
                filled.Add(c);
                Fill(c, child, file, 0);
            }
            foreach (Component c in go.GetComponents<Component>().Where(k => !filled.Contains(k)))
                Fill(c, null, file, 0);
            if (e.Attribute("active") != null)
                go.SetActive((bool)e.Attribute("active"));
            return go;
        }

        static Exception Error(string file, XElement e, string message)
        {
            return new InvalidDataException(file + " line " + ((IXmlLineInfo)e).LineNumber + ": " + message);
        }

        static Type FindType(string name, string file)
        {
            Type type;
            if (!s_types.TryGetValue(name, out type))
            {
                type = SearchType(name);
                if (type == null && !s_dllsLoaded)
                {
                    s_dllsLoaded = true;
                    foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Where(ReferencesEngine))
                        Assembly.Load(AssemblyName.GetAssemblyName(dll));
                    type = SearchType(name);
                }
                if (type == null)
                    throw new InvalidDataException(file + ": no class named " + name);
                s_types[name] = type;
            }
            return type;
        }

        static Type SearchType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(Resources).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).FirstOrDefault(t => t != null);
        }

        static bool ReferencesEngine(string dll)
        {
            using (var pe = new PEReader(File.OpenRead(dll)))
            {
                MetadataReader md = pe.HasMetadata ? pe.GetMetadataReader() : null;
                return md != null && md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "UnityEngine");
            }
        }

        static IEnumerable<Type> Hierarchy(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                yield return t;
        }

        static void Call(object target, string method)
        {
            MethodInfo m = Hierarchy(target.GetType())
                .Select(t => t.GetMethod(method, Declared, null, Type.EmptyTypes, null)).FirstOrDefault(k => k != null);
            if (m != null)
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            return Hierarchy(type).SelectMany(t => t.GetFields(Declared)).Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
                && (f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeFieldAttribute")));
        }

        static MemberInfo Member(Type type, string name)
        {
            return (MemberInfo)Fields(type).FirstOrDefault(f => f.Name == name) ?? type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(p => p.Name == name && p.SetMethod != null && p.GetIndexParameters().Length == 0
                    && p.DeclaringType.Assembly == typeof(Resources).Assembly);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsNested(Type t)
        {
            // Any struct outside the System namespaces is read and filled here, while Unity
            // serializes custom structs only when they are marked Serializable.
            return !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsAbstract && !t.IsInterface && !IsList(t) && !typeof(Object).IsAssignableFrom(t)
                && (t.Namespace == null || !t.Namespace.StartsWith("System")) && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false));
        }

        static void Fill(object target, XElement e, string file, int depth)
        {
            var given = new HashSet<string>();
            foreach (IGrouping<string, XElement> g in (e == null ? new XElement[0] : e.Elements()).GroupBy(c => c.Name.LocalName))
            {
                MemberInfo m = Member(target.GetType(), g.Key);
                // An element naming no serialized field or settable property stops the load with
                // an error, while Unity drops serialized data for fields it does not know.
                if (m == null)
                    throw Error(file, g.First(), target.GetType().Name + " has no field '" + g.Key + "'");
                var f = m as FieldInfo;
                var p = m as PropertyInfo;
                Type type = f != null ? f.FieldType : p.PropertyType;
                try
                {
                    object value = Read(type, g.ToList(), !IsNested(type) ? null : f != null ? f.GetValue(target) : p.GetValue(target), file, depth);
                    if (f != null)
                        f.SetValue(target, value);
                    else
                        p.SetValue(target, value);
                }
                catch (Exception x) when (!(x is InvalidDataException))
                {
                    throw Error(file, g.First(), "<" + g.Key + ">: " + x.Message);
                }
                given.Add(g.Key);
            }
            foreach (FieldInfo f in Fields(target.GetType()).Where(k => depth < MaxDepth && !given.Contains(k.Name)))
            {
                object value = Default(f.FieldType, f.GetValue(target), file, depth);
                if (value != null)
                    f.SetValue(target, value);
            }
        }

        static object Default(Type t, object value, string file, int depth)
        {
            if (t == typeof(string) || t.IsArray || IsList(t))
                return value ?? (t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
            if (!IsNested(t) || (value == null && t.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) == null))
                return null;
            value = value ?? Activator.CreateInstance(t, true);
            Fill(value, null, file, depth + 1);
            return value;
        }

        static object Read(Type type, List<XElement> elements, object existing, string file, int depth)
        {
            if (type.IsArray || IsList(type))
            {
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                object[] items = elements.Select(x => ReadValue(item, x, null, file, depth)).ToArray();
                Array array = Array.CreateInstance(item, items.Length);
                Array.Copy(items, array, items.Length);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            if (elements.Count > 1)
                throw new FormatException("given " + elements.Count + " times for a single value");
            return ReadValue(type, elements[0], existing, file, depth);
        }

        static object ReadValue(Type type, XElement e, object existing, string file, int depth)
        {
            string text = e.Value;
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Trim());
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type))
            {
                string path = text.Trim();
                Object asset = path == "" ? null : Load(path, type);
                if (path != "" && asset == null)
                    throw Error(file, e, "no asset '" + path + "' of type " + type.Name);
                return asset;
            }
            if (!IsNested(type))
                throw Error(file, e, "fields of type " + type + " cannot be read from assets");
            object value = existing ?? Activator.CreateInstance(type, true);
            Fill(value, e, file, depth + 1);
            return value;
        }
    }
}
