using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.XamlTypeInfo
{
    /// <summary>
    /// What the WinUI XAML compiler (Windows only) would refuse in the parts' .xaml, checked against the built assembly:
    /// an element of no built type, an event attribute whose handler the x:Class lacks (or holds with parameters that
    /// the event's delegate does not take), an x:Bind path whose first step
    /// is no member of the x:Class (in a template: of its x:DataType), an x:Name that the x:Class declares itself beside
    /// the field the compiler writes for it (here the stand-in writes it). Paths that start with a cast, a function
    /// call, an attached property or a type are not followed.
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
            foreach (var dir in Directory.GetDirectories(root, "0*_*"))
                foreach (var path in Directory.GetFiles(Path.Combine(dir, "src"), "*.xaml", SearchOption.AllDirectories))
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
            }
            foreach (var child in e.Elements()) Check(child, cls, scope, inTemplate, file, problems);
        }

        /// <summary>The first step of an x:Bind path, or null where it is none to follow (cast, call, attached, type).</summary>
        private static string FirstStep(string args)
        {
            int depth = 0, end = args.Length;
            for (int i = 0; i < args.Length; i++)
            {
                char c = args[i];
                if (c == '{' || c == '(') depth++;
                else if (c == '}' || c == ')') depth--;
                else if (c == '\'') i = args.IndexOf('\'', i + 1) is int q && q > 0 ? q : args.Length;
                else if (c == ',' && depth == 0) { end = i; break; }
            }
            string path = args.Substring(0, end).Trim();
            if (path.StartsWith("Path=", StringComparison.Ordinal)) path = path.Substring(5).Trim();
            else if (path.Contains('=')) return null;      // only named arguments: {x:Bind Mode=OneWay} binds the scope itself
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
