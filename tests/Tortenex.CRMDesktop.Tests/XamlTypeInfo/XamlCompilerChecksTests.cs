using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.XamlTypeInfo
{
    /// <summary>
    /// What the WinUI XAML compiler (Windows only) would refuse in the parts' .xaml, checked against the built assembly:
    /// an element of no built type, an attribute that names no member of its element's type, an event attribute whose
    /// handler the x:Class lacks (or holds with parameters that
    /// the event's delegate does not take), an x:Bind path whose first step
    /// is no member of the x:Class (in a template: of its x:DataType), an x:Name that the x:Class declares itself beside
    /// the field the compiler writes for it (here the stand-in writes it). Paths that start with a cast, a function
    /// call, an attached property or a type are not followed.
    /// And what fails on Windows as the XAML loads: a {StaticResource}/{ThemeResource} key that is not defined in scope.
    /// </summary>
    public class XamlCompilerChecksTests
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
        private static readonly string[] DefaultNamespaces = {
            "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml.Controls.Primitives", "Microsoft.UI.Xaml.Shapes",
            "Microsoft.UI.Xaml.Documents", "Microsoft.UI.Xaml.Media", "Microsoft.UI.Xaml", "Microsoft.UI.Xaml.Media.Animation",
            "Microsoft.UI.Xaml.Media.Imaging", "Microsoft.UI.Xaml.Data", "Microsoft.UI.Xaml.Navigation", "Microsoft.UI.Xaml.Input" };
        private static readonly Type Unknown = typeof(void);      // an x:DataType that names no built type (reported once)
        private static readonly string[] Templates = { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate" };

        private readonly Assembly[] _assemblies;

        public XamlCompilerChecksTests()
        {
            var app = typeof(App).Assembly;
            foreach (var name in app.GetReferencedAssemblies())
                try { Assembly.Load(name); } catch (Exception) { /* not loadable here: its types stay unresolved */ }
            _assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        [Fact]
        public void ElementsHandlersXBindPathsAndNames_AreWhatTheXamlCompilerAccepts()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Tortenex.CRMDesktop.csproj"))) root = Path.GetDirectoryName(root);
            var notBuilding = File.ReadAllLines(Path.Combine(root, "build/not-yet-building.txt")).Select(l => l.Trim()).ToHashSet();
            var problems = new List<string>();
            int files = 0;
            foreach (var path in Directory.GetFiles(Path.Combine(root, "src"), "*.xaml", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(root, path).Replace('\\', '/');
                var doc = XDocument.Load(path, LoadOptions.SetLineInfo);
                string xClass = (string)doc.Root.Attribute(XName.Get("Class", XamlNs));
                if (xClass == null || notBuilding.Contains(rel + ".cs")) continue;
                files++;
                var cls = typeof(App).Assembly.GetType(xClass.Trim());
                if (cls == null) problems.Add($"{rel}: x:Class {xClass} is not built");
                else Check(doc.Root, cls, cls, false, rel, problems);
            }
            Assert.True(files > 0);
            Assert.True(problems.Count == 0, string.Join("\n", problems));
        }

        /// <summary>
        /// Each {Binding} path (positional or Path=) of the .xaml files starts at a property that some type declares: the app's, the
        /// stubs', or the framework's, WinUI's and the libraries' (so Count or Text pass). A name that no type has binds nothing.
        /// </summary>
        [Fact]
        public void BindingPaths_StartAtAPropertySomeTypeDeclares()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Tortenex.CRMDesktop.csproj"))) root = Path.GetDirectoryName(root);
            var notBuilding = File.ReadAllLines(Path.Combine(root, "build/not-yet-building.txt")).Select(l => l.Trim()).ToHashSet();
            var declared = _assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => { try { return t.GetProperties(Any); } catch (Exception) { return Array.Empty<PropertyInfo>(); } })
                .Select(p => p.Name.Substring(p.Name.LastIndexOf('.') + 1)).ToHashSet();
            var problems = new List<string>();
            foreach (var path in Directory.GetFiles(Path.Combine(root, "src"), "*.xaml", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(root, path).Replace('\\', '/');
                if (notBuilding.Contains(rel + ".cs")) continue;
                foreach (var a in XDocument.Load(path, LoadOptions.SetLineInfo).Descendants().Attributes())
                    if (a.Value.Trim() is var v && Regex.IsMatch(v, @"^\{Binding[\s}]") && FirstStep(v.Substring(8, v.Length - 9)) is string first
                            && !declared.Contains(first))
                        problems.Add($"{rel}({((System.Xml.IXmlLineInfo)a).LineNumber}): {a.Name.LocalName}=\"{v}\": no type declares a property {first}");
            }
            Assert.True(problems.Count == 0, string.Join("\n", problems));
        }

        private static readonly Regex ResourceRef = new(@"\{\{?(?:StaticResource|ThemeResource)\s+(?:ResourceKey=)?([\w.]+)\s*\}");
        private static readonly Regex CodeKey = new(@"x:Key=[\\""']*([\w.]+)|""Key"",\s*""([\w.]+)""");
        private static readonly Regex CodeWrite = new(@"Current\.Resources\[\s*""([^""]+)""\s*\]\s*=[^=]");
        private static readonly Regex AppResourcesRead = new(@"Current\.Resources\[((?:[^\[\]]|\[[^\]]*\])*)\]");

        /// <summary>
        /// Each {StaticResource K}/{ThemeResource K} of the .xaml files and of the XAML strings that code builds (XamlReader.Load),
        /// and each key that code reads with Application.Current.Resources[K] (a literal, nameof, a const), is defined in scope:
        /// the element's own or its ancestors' resources (in code: an x:Key of the XAML strings of the file or of its base
        /// classes' files), the dictionaries that App.xaml merges (and keys that code puts there), or WinUI's theme resources
        /// (generic.xaml of the package, which XamlControlsResources brings).
        /// </summary>
        [Fact]
        public void ResourceKeys_AreDefinedInScope()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Tortenex.CRMDesktop.csproj"))) root = Path.GetDirectoryName(root);
            var notBuilding = File.ReadAllLines(Path.Combine(root, "build/not-yet-building.txt")).Select(l => l.Trim()).ToHashSet();
            string Rel(string path) => Path.GetRelativePath(root, path).Replace('\\', '/');
            var sources = Directory.GetFiles(Path.Combine(root, "src"), "*.*", SearchOption.AllDirectories);
            var xamls = sources.Where(p => p.EndsWith(".xaml") && !notBuilding.Contains(Rel(p) + ".cs"))
                .ToDictionary(Rel, p => XDocument.Load(p, LoadOptions.SetLineInfo));

            using var assets = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, "obj/project.assets.json")));
            string winui = assets.RootElement.GetProperty("libraries").EnumerateObject()
                .First(l => l.Name.StartsWith("Microsoft.WindowsAppSDK.WinUI/", StringComparison.OrdinalIgnoreCase)).Value.GetProperty("path").GetString();
            string generic = assets.RootElement.GetProperty("packageFolders").EnumerateObject()
                .Select(f => Path.Combine(f.Name, winui, "lib/native/Microsoft.UI/Themes/generic.xaml")).First(File.Exists);
            var appWide = Keys(XDocument.Load(generic).Root).ToHashSet();
            foreach (var merged in xamls["src/Tortenex/CrmDesktop/App.xaml"].Descendants()
                         .Where(e => e.Name.LocalName == "ResourceDictionary.MergedDictionaries").Elements())
            {
                string source = (string)merged.Attribute("Source"), type = merged.Name.NamespaceName.Replace("using:", "") + "." + merged.Name.LocalName;
                var dict = source != null ? xamls[source.Replace("ms-appx:///", "")]
                    : xamls.Values.FirstOrDefault(d => (string)d.Root.Attribute(XName.Get("Class", XamlNs)) == type);
                if (dict != null) appWide.UnionWith(Keys(dict.Root));
                else Assert.Equal("XamlControlsResources", merged.Name.LocalName);
            }

            var problems = new List<string>();
            foreach (var (rel, doc) in xamls)
                foreach (var e in doc.Descendants())
                {
                    var refs = e.Attributes().SelectMany(a => ResourceRef.Matches(a.Value).Select(m => m.Groups[1].Value));
                    if (e.Name.LocalName is "StaticResource" or "ThemeResource") refs = refs.Append((string)e.Attribute("ResourceKey"));
                    foreach (var key in refs.Where(k => !appWide.Contains(k) && !e.AncestorsAndSelf().Any(a => LocalKeys(a).Contains(k))))
                        problems.Add($"{rel}({((System.Xml.IXmlLineInfo)e).LineNumber}): {key} is defined nowhere in scope");
                }
            Type[] appTypes;
            try { appTypes = typeof(App).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { appTypes = ex.Types.Where(t => t != null).ToArray(); /* WPF's types do not load here */ }
            var code = sources.Where(p => p.EndsWith(".cs") && !notBuilding.Contains(Rel(p))).ToDictionary(p => p, File.ReadAllText);
            appWide.UnionWith(code.Values.SelectMany(t => CodeWrite.Matches(t).Select(m => m.Groups[1].Value)));     // put there by code
            var classFiles = code.SelectMany(c => Regex.Matches(c.Value, @"\bclass\s+(\w+)").Select(m => (Class: m.Groups[1].Value, File: c.Key)))
                .ToLookup(c => c.Class, c => c.File);
            HashSet<string> StringKeys(string file, HashSet<string> seen)      // x:Keys of the XAML strings of a file and of its base classes' files
            {
                var keys = CodeKey.Matches(code[file]).Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToHashSet();
                foreach (Match m in Regex.Matches(code[file], @"\bclass\s+\w+\s*:\s*(?:\w+\.)*(\w+)"))
                    foreach (var b in classFiles[m.Groups[1].Value].Where(seen.Add)) keys.UnionWith(StringKeys(b, seen));
                return keys;
            }
            foreach (var (path, text) in code)
            {
                var lines = text.Split('\n');
                var fileKeys = StringKeys(path, new HashSet<string> { path });
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("//") || line.StartsWith("*") || line.StartsWith("/*")) continue;
                    foreach (Match m in ResourceRef.Matches(line))
                        if (!appWide.Contains(m.Groups[1].Value) && !fileKeys.Contains(m.Groups[1].Value))
                            problems.Add($"{Rel(path)}({i + 1}): XAML string: {m.Groups[1].Value} is defined nowhere in scope");
                    foreach (Match m in AppResourcesRead.Matches(line))
                        foreach (var key in CodeKeys(m.Groups[1].Value.Trim(), text, appTypes).Where(k => !appWide.Contains(k)))
                            problems.Add($"{Rel(path)}({i + 1}): Application.Current.Resources[{key}] is defined nowhere");
                }
            }
            Assert.True(problems.Count == 0, string.Join("\n", problems.Distinct()));
        }

        /// <summary>The keys of a dictionary element (with its theme and merged dictionaries written inline).</summary>
        private static IEnumerable<string> Keys(XElement dict) => dict.Elements().SelectMany(c =>
            c.Name.LocalName.StartsWith("ResourceDictionary", StringComparison.Ordinal) ? Keys(c)
                : new[] { (string)c.Attribute(XName.Get("Key", XamlNs)) ?? (string)c.Attribute(XName.Get("Name", XamlNs)) }.Where(k => k != null));

        /// <summary>The keys that an element defines for itself and its children: its own resources (or itself as a dictionary).</summary>
        private static IEnumerable<string> LocalKeys(XElement e) =>
            (e.Name.LocalName == "ResourceDictionary" ? Keys(e) : Enumerable.Empty<string>())
                .Concat(e.Elements().Where(c => c.Name.LocalName == e.Name.LocalName + ".Resources").SelectMany(Keys));

        /// <summary>The keys that the index of Application.Current.Resources[...] names: its literals, a nameof, a const or the literals
        /// a variable of the file is given; none where it is computed.</summary>
        private static IEnumerable<string> CodeKeys(string index, string fileText, Type[] types)
        {
            if (index.Contains('+') || index.Contains('$')) return Array.Empty<string>();
            if (index.Contains('"')) return Regex.Matches(index, @"""([^""]*)""").Select(m => m.Groups[1].Value);
            if (index.StartsWith("nameof(")) return new[] { index.Substring(7).TrimEnd(')').Split('.').Last() };
            if (!Regex.IsMatch(index, @"^[\w.]+$")) return Array.Empty<string>();
            var names = index.Split('.');
            if (names.Length == 1)
                return Regex.Matches(fileText, @"\b" + index + @"\s*=\s*""([^""]*)""").Select(m => m.Groups[1].Value);     // a const or a variable
            return types.Where(t => t.Name == names[^2]).Select(t => t.GetField(names[^1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .Where(f => f is { IsLiteral: true }).Select(f => (string)f.GetRawConstantValue()).Take(1);
        }

        /// <summary>One element and its children: <paramref name="scope"/> is the type x:Bind paths start at.</summary>
        private void Check(XElement e, Type cls, Type scope, bool inTemplate, string file, List<string> problems)
        {
            string at = $"{file}({((System.Xml.IXmlLineInfo)e).LineNumber})";
            bool isProperty = e.Name.LocalName.Contains('.');
            if (Templates.Contains(e.Name.LocalName)) { scope = null; inTemplate = true; }
            string dataType = (string)e.Attribute(XName.Get("DataType", XamlNs));
            if (dataType != null)
            {
                scope = ResolveQName(e, dataType.Trim());
                if (scope == null) problems.Add($"{at}: x:DataType {dataType} is no built type");
                scope ??= Unknown;
            }
            var type = isProperty ? null : Resolve(e.Name.NamespaceName, e.Name.LocalName);
            if (!isProperty && type == null) problems.Add($"{at}: <{e.Name.LocalName}> of {e.Name.NamespaceName} is no built type");
            string name = (string)e.Attribute(XName.Get("Name", XamlNs))
                ?? (typeof(Microsoft.UI.Xaml.FrameworkElement).IsAssignableFrom(type) ? (string)e.Attribute("Name") : null);
            if (name != null && !inTemplate && e.Parent != null && cls.GetMember(name.Trim(), Any)
                    .Any(m => m.GetCustomAttribute<System.CodeDom.Compiler.GeneratedCodeAttribute>()?.Tool != "XamlStandIn"))
                problems.Add($"{at}: x:Name {name}: {cls.FullName} declares a {name} of its own beside the compiler's field");
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XamlNs))
            {
                string value = a.Value.Trim();
                if (value.StartsWith("{x:Bind", StringComparison.Ordinal))
                {
                    string first = FirstStep(value.Substring(7, value.Length - 8));
                    if (first == null || scope == Unknown) continue;
                    if (scope == null) problems.Add($"{at}: {{x:Bind {first}…}} in a template without x:DataType");
                    else if (!HasMember(scope, first)) problems.Add($"{at}: {{x:Bind {first}…}}: {scope.FullName} has no member {first}");
                }
                else if (type != null && a.Name.NamespaceName.Length == 0 && !a.Name.LocalName.Contains('.') && Event(type, a.Name.LocalName) is Type handler
                         && !HasMethod(cls, value, handler.GetMethod("Invoke")))
                    problems.Add($"{at}: {a.Name.LocalName}=\"{value}\": {cls.FullName} has no method {value} that {handler.Name} takes");
                else if (type != null && a.Name.NamespaceName.Length == 0 && !a.Name.LocalName.Contains('.') && !HasMember(type, a.Name.LocalName))
                    problems.Add($"{at}: <{e.Name.LocalName} {a.Name.LocalName}=…>: {type.FullName} has no member {a.Name.LocalName}");
            }
            foreach (var child in e.Elements()) Check(child, cls, scope, inTemplate, file, problems);
        }

        /// <summary>The first step of an x:Bind or {Binding} path (positional or Path=), or null where it is none to follow
        /// (none, cast, call, attached, type, indexer, the source itself).</summary>
        private static string FirstStep(string args)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= args.Length; i++)
            {
                char c = i < args.Length ? args[i] : ',';
                if (c == '{' || c == '(') depth++;
                else if (c == '}' || c == ')') depth--;
                else if (c == '\'') i = args.IndexOf('\'', i + 1) is int q && q > 0 ? q : args.Length - 1;
                else if (c == ',' && depth == 0) { parts.Add(args.Substring(start, i - start).Trim()); start = i + 1; }
            }
            string path = parts[0].Contains('=') ? parts.FirstOrDefault(a => a.StartsWith("Path=", StringComparison.Ordinal))?.Substring(5).Trim() : parts[0];
            if (path == null) return null;      // only named arguments: {x:Bind Mode=OneWay} binds the scope itself
            string first = new string(path.TakeWhile(c => c != '.' && c != '[' && c != '(').ToArray()).Trim();
            bool call = path.Length > first.Length && path[first.Length] == '(';
            return first.Length == 0 || call || first.Contains(':') ? null : first;
        }

        private static bool HasMember(Type t, string name)
        {
            for (var s = t; s != null; s = s.BaseType)
                if (s.GetMember(name, Any).Length > 0) return true;
            return t.IsInterface && t.GetInterfaces().Any(i => HasMember(i, name));
        }

        /// <summary>A method that the handler delegate takes (as `element.Event += this.Method` does).</summary>
        private static bool HasMethod(Type t, string name, MethodInfo invoke)
        {
            var args = invoke.GetParameters();
            for (var s = t; s != null; s = s.BaseType)
                if (s.GetMethods(Any).Any(m => m.Name == name && m.ReturnType == invoke.ReturnType && m.GetParameters().Length == args.Length
                        && m.GetParameters().Zip(args, (p, a) => p.ParameterType.IsAssignableFrom(a.ParameterType)).All(ok => ok)))
                    return true;
            return false;
        }

        private static Type Event(Type t, string name)
        {
            try { return t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)?.EventHandlerType; }
            catch (Exception) { return null; }
        }

        private Type ResolveQName(XElement e, string qname)
        {
            int colon = qname.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(qname.Substring(0, colon));
            return ns == null ? null : Resolve(ns.NamespaceName, qname.Substring(colon + 1));
        }

        /// <summary>The type an element names: the WinUI namespaces for the default xmlns, X for using:X / clr-namespace:X.</summary>
        private Type Resolve(string xmlns, string name)
        {
            if (xmlns == XamlNs) return Type.GetType("System." + name);
            IEnumerable<string> namespaces = xmlns == PresentationNs ? DefaultNamespaces
                : xmlns.StartsWith("using:", StringComparison.Ordinal) ? new[] { xmlns.Substring(6) }
                : xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) ? new[] { xmlns.Substring(14).Split(';')[0] }
                : Array.Empty<string>();
            foreach (var ns in namespaces)
                foreach (var a in _assemblies)
                    try { if (a.GetType(ns.Trim() + "." + name) is Type t) return t; } catch (Exception) { /* a forwarder to an absent assembly */ }
            return null;
        }
    }
}
