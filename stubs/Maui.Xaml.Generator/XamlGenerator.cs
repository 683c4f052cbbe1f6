// Stands in for MAUI's XAML compiler: turns each .xaml into its partial class (x:Name fields, InitializeComponent with Shell items and resources,
// and the bindings and behaviors of the elements it creates).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace Maui.Xaml.Generator
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => new KeyValuePair<string, string>(t.Path, t.GetText(ct)?.ToString() ?? ""))
                .Collect();
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, p) => new Emitter(spc, p.Right, p.Left).Run());
        }
    }

    internal sealed class Doc
    {
        public string Path;
        public XElement Root;
    }

    internal sealed class TypeRef
    {
        public ITypeSymbol Sym;
        public string Code;
    }

    internal sealed class Emitter
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml", Ctl = "global::Microsoft.Maui.Controls.";
        static readonly XNamespace X = XNs;
        static readonly string[][] ShellTypes = { new[] { "ShellItem", "FlyoutItem", "TabBar" }, new[] { "ShellSection", "Tab" }, new[] { "ShellContent" } };
        static readonly string[] MauiNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Controls.Maps", "Microsoft.Maui.Graphics", "Microsoft.Maui" };
        static DiagnosticDescriptor Rule(string id, string title, DiagnosticSeverity sev) =>
            new DiagnosticDescriptor(id, title, "{0}", "MauiXaml", sev, true);
        static readonly DiagnosticDescriptor BadXaml = Rule("MXG001", "XAML cannot be read", DiagnosticSeverity.Error),
            NoType = Rule("MXG002", "XAML type not found", DiagnosticSeverity.Warning),
            NoSource = Rule("MXG003", "Resource dictionary source not found", DiagnosticSeverity.Warning),
            Duplicate = Rule("MXG004", "Duplicate x:Class", DiagnosticSeverity.Warning),
            Failed = Rule("MXG005", "XAML generator failed", DiagnosticSeverity.Error);

        readonly SourceProductionContext _spc;
        readonly Compilation _comp;
        readonly ImmutableArray<KeyValuePair<string, string>> _files;
        readonly List<Doc> _docs = new List<Doc>();
        readonly Dictionary<string, List<INamedTypeSymbol>> _vendorTypes = new Dictionary<string, List<INamedTypeSymbol>>();
        Doc _doc;
        StringBuilder _body;
        int _n;

        public Emitter(SourceProductionContext spc, Compilation comp, ImmutableArray<KeyValuePair<string, string>> files)
        {
            _spc = spc; _comp = comp; _files = files;
        }

        public void Run()
        {
            foreach (var f in _files.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                try { _docs.Add(new Doc { Path = f.Key.Replace('\\', '/'), Root = XDocument.Parse(f.Value, LoadOptions.SetLineInfo).Root }); }
                catch (XmlException e)
                {
                    var pos = new LinePosition(Math.Max(0, e.LineNumber - 1), Math.Max(0, e.LinePosition - 1));
                    _spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.Create(f.Key, default, new LinePositionSpan(pos, pos)), f.Key + ": " + e.Message));
                }
            }
            var done = new HashSet<string>();
            foreach (var d in _docs)
            {
                var cls = (string)d.Root.Attribute(X + "Class");
                if (string.IsNullOrWhiteSpace(cls)) continue;
                _doc = d;
                if (!done.Add(cls.Trim())) { Report(Duplicate, d.Root, $"x:Class {cls} is declared again in {d.Path}; this file is ignored"); continue; }
                try { _spc.AddSource(cls.Trim() + ".xaml.g.cs", GenerateClass(cls.Trim())); }
                catch (Exception e) { Report(Failed, d.Root, $"{d.Path}: {e.GetType().Name}: {e.Message}"); }
            }
        }

        void Report(DiagnosticDescriptor rule, XObject at, string msg)
        {
            var li = (IXmlLineInfo)at;
            var pos = new LinePosition(Math.Max(0, li.LineNumber - 1), Math.Max(0, li.LinePosition - 1));
            var path = _docs.FirstOrDefault(d => d.Root.Document == at.Document)?.Path ?? _doc.Path;
            _spc.ReportDiagnostic(Diagnostic.Create(rule, Location.Create(path, default, new LinePositionSpan(pos, pos)), msg));
        }

        // ---------- the class ----------

        string GenerateClass(string cls)
        {
            var root = _doc.Root;
            int dot = cls.LastIndexOf('.');
            string ns = dot > 0 ? cls.Substring(0, dot) : null, name = cls.Substring(dot + 1);
            var sym = _comp.Assembly.GetTypeByMetadataName(cls);
            bool needBase = sym == null || sym.BaseType == null || sym.BaseType.SpecialType == SpecialType.System_Object;
            var rootType = Resolve(root.Name, (string)root.Attribute(X + "TypeArguments"), root, needBase);
            bool hasInit = sym != null && sym.GetMembers("InitializeComponent").OfType<IMethodSymbol>().Any(m => m.Parameters.Length == 0);
            var fields = new StringBuilder();
            _body = new StringBuilder();
            _n = 0;
            var seen = new HashSet<string>();
            var created = new Dictionary<XElement, ITypeSymbol>();

            void Named(XElement e, string expr, TypeRef t)
            {
                var fieldName = (string)e.Attribute(X + "Name");
                if (fieldName == null || !SyntaxFacts.IsValidIdentifier(fieldName) || !seen.Add(fieldName) || (sym != null && sym.GetMembers(fieldName).Any())) return;
                var modifier = ((string)e.Attribute(X + "FieldModifier"))?.ToLowerInvariant() ?? "private";
                fields.Append($"        {(modifier == "notpublic" ? "internal" : modifier)} {t.Code} {Id(fieldName)};\n");
                Line($"{Id(fieldName)} = {expr};");
                created[e] = t.Sym;
            }
            Named(root, "this", new TypeRef { Sym = sym, Code = "global::" + cls });
            WireEvents(root, "this", rootType.Sym, sym);
            foreach (var e in NamedElements(root))
            {
                var t = Resolve(e.Name, (string)e.Attribute(X + "TypeArguments"), e, true);
                Named(e, $"new {t.Code}()", t);
                WireEvents(e, Id((string)e.Attribute(X + "Name")), t.Sym, sym);
            }
            var names = new HashSet<string>(created.Keys.Select(e => (string)e.Attribute(X + "Name")));
            Bind(root, "this", rootType.Sym, names);
            foreach (var c in created.Where(c => c.Key != root))
                Bind(c.Key, Id((string)c.Key.Attribute(X + "Name")), c.Value, names);

            if (DerivesFrom(rootType.Sym, "Microsoft.Maui.Controls.ResourceDictionary"))
            {
                Line("{ var __rd = this;");
                FillDictionary(root, _doc, new HashSet<string> { _doc.Path });
                Line("}");
            }
            foreach (var res in root.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")))
            {
                Line($"{{ var __rd = Resources ?? (Resources = new {Ctl}ResourceDictionary());");
                var kids = res.Elements().ToList();
                var dict = kids.Count == 1 && kids[0].Name.LocalName == "ResourceDictionary" && kids[0].Attribute(X + "Key") == null ? kids[0] : res;
                FillDictionary(dict, _doc, new HashSet<string> { _doc.Path });
                Line("}");
            }
            if (DerivesFrom(rootType.Sym, "Microsoft.Maui.Controls.Shell") || (rootType.Sym == null && root.Name.LocalName == "Shell"))
                foreach (var e in TypeChildren(root))
                    ShellChild(e, "Items", 0);

            var sb = new StringBuilder();
            sb.Append($"// <auto-generated/> by the XAML compiler stand-in from {_doc.Path.Substring(_doc.Path.LastIndexOf('/') + 1)}\n#nullable disable\n#pragma warning disable\n");
            if (ns != null) sb.Append($"namespace {ns}\n{{\n");
            sb.Append($"    {(sym == null ? "public " : "")}partial class {Id(name)}{(needBase ? " : " + rootType.Code : "")}\n    {{\n").Append(fields);
            if (sym == null && !hasInit) sb.Append($"        public {Id(name)}() => InitializeComponent();\n");
            if (!hasInit)
            {
                sb.Append("        private void InitializeComponent()\n        {\n").Append(_body);
                if (_body.ToString().Contains("__sr<"))
                    sb.Append($"            static T __sr<T>({Ctl}ResourceDictionary d, string k) => d != null && d.TryGetValue(k, out var v) && v is T t ? t\n" +
                              $"                : {Ctl}Application.Current?.Resources is {{ }} a && a.TryGetValue(k, out var w) && w is T u ? u : default;\n");
                sb.Append("        }\n");
            }
            sb.Append("    }\n");
            if (ns != null) sb.Append("}\n");
            return sb.ToString();
        }

        void Line(string s) => _body.Append("            ").Append(s).Append('\n');
        string Fresh() => "__v" + (++_n);
        static string Id(string s) => SyntaxFacts.GetKeywordKind(s) != SyntaxKind.None ? "@" + s : s;
        static string Lit(string s) => SymbolDisplay.FormatLiteral(s, true);

        static bool IsTemplate(XElement e) => e.Name.LocalName == "DataTemplate" || e.Name.LocalName == "ControlTemplate";

        // x:Name'd elements of the page's own name scope: templates open a scope of their own.
        static IEnumerable<XElement> NamedElements(XElement e)
        {
            foreach (var c in e.Elements())
            {
                if (IsTemplate(c)) continue;
                if (c.Attribute(X + "Name") != null && !c.Name.LocalName.Contains(".")) yield return c;
                foreach (var d in NamedElements(c)) yield return d;
            }
        }

        static IEnumerable<XElement> TypeChildren(XElement e) => e.Elements().Where(c => !c.Name.LocalName.Contains("."));

        void WireEvents(XElement e, string target, ITypeSymbol type, INamedTypeSymbol cls)
        {
            if (type == null || cls == null) return;
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == XNamespace.None && !a.Value.StartsWith("{")))
            {
                var ev = Members(type, a.Name.LocalName).OfType<IEventSymbol>().FirstOrDefault();
                var invoke = (ev?.Type as INamedTypeSymbol)?.DelegateInvokeMethod;
                if (invoke == null) continue;
                bool Fits(IMethodSymbol m) => m.Parameters.Length == invoke.Parameters.Length &&
                    m.Parameters.Zip(invoke.Parameters, (mp, ip) => _comp.ClassifyCommonConversion(ip.Type, mp.Type).IsImplicit).All(ok => ok);
                if (Members(cls, a.Value).OfType<IMethodSymbol>().Any(Fits))
                    Line($"{target}.{ev.Name} += {a.Value};");
            }
        }

        // The {Binding} attributes (Path, Mode, Source={x:Reference name}) and Behaviors of a created element. Named elements and
        // behaviors are created without their parents: a binding of theirs without Source reads the page's BindingContext.
        void Bind(XElement e, string target, ITypeSymbol type, HashSet<string> names)
        {
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == XNamespace.None))
            {
                var m = Markup(a.Value);
                var bp = Members(type, a.Name.LocalName + "Property").OfType<IFieldSymbol>().FirstOrDefault(f => f.IsStatic);
                if (m?.Item1 != "Binding" || bp == null) continue;
                string Arg(string key) => m.Item2.FirstOrDefault(x => x.Key == key).Value;
                var reference = Markup(Arg("Source") ?? "");
                var name = reference?.Item1 == "x:Reference" ? reference.Item2.FirstOrDefault().Value : null;
                if (Arg("Source") != null && !names.Contains(name)) continue;
                var path = Arg(null) ?? Arg("Path") ?? "";
                var source = name != null ? Id(name) : target == "this" ? null : "this";
                if (source == "this") path = path.Length == 0 ? "BindingContext" : "BindingContext." + path;
                Line($"{target}.SetBinding({bp.ContainingType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}.{bp.Name}, " +
                     $"new {Ctl}Binding({Lit(path)}, {Ctl}BindingMode.{Arg("Mode") ?? "Default"}{(source != null ? ", source: " + source : "")}));");
            }
            if (!Members(type, "Behaviors").Any()) return;
            foreach (var b in e.Elements().Where(c => c.Name.LocalName.EndsWith(".Behaviors")).SelectMany(TypeChildren))
            {
                var t = Resolve(b.Name, (string)b.Attribute(X + "TypeArguments"), b, true);
                var v = Fresh();
                Line($"var {v} = new {t.Code}();");
                foreach (var a in b.Attributes().Where(a => a.Name.Namespace == XNamespace.None))
                    SetSimple(v, t.Sym, a, "null");
                Bind(b, v, t.Sym, names);
                Line($"{target}.Behaviors.Add({v});");
            }
        }

        // ---------- Shell ----------

        // level 0: Shell.Items (ShellItem), 1: ShellItem.Items (ShellSection), 2: ShellSection.Items (ShellContent)
        void ShellChild(XElement e, string parentItems, int level)
        {
            var t = Resolve(e.Name, null, e);
            int kind = t.Sym != null ? Array.FindIndex(ShellTypes, n => DerivesFrom(t.Sym, "Microsoft.Maui.Controls." + n[0]))
                : Array.FindIndex(ShellTypes, n => n.Contains(e.Name.LocalName));
            if (kind < level) return;
            for (; level < kind; level++)
            {
                var wrap = Fresh();
                Line($"var {wrap} = new {Ctl}{(level == 0 ? "FlyoutItem" : "Tab")}();");
                Line($"{parentItems}.Add({wrap});");
                parentItems = wrap + ".Items";
            }
            var name = (string)e.Attribute(X + "Name");
            var v = name != null ? Id(name) : Fresh();
            if (name == null) Line($"var {v} = new {t.Code}();");
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains(".")))
            {
                if ((a.Name.LocalName == "Route" || a.Name.LocalName == "Title") && !a.Value.StartsWith("{"))
                    Line($"{v}.{a.Name.LocalName} = {Lit(a.Value)};");
                else if (a.Name.LocalName == "ContentTemplate")
                {
                    var m = Markup(a.Value);
                    if (m != null && m.Item1 == "DataTemplate" && m.Item2.Count > 0)
                        Line($"{v}.ContentTemplate = new {Ctl}DataTemplate(typeof({Resolve(TypeName(m.Item2[0].Value, e), null, e, true).Code}));");
                }
                else SetSimple(v, t.Sym, a, "null");
            }
            foreach (var c in e.Elements())
            {
                var ln = c.Name.LocalName;
                if (kind == 2)
                {
                    var page = ln.EndsWith(".ContentTemplate") ? c.Elements().FirstOrDefault()?.Elements().FirstOrDefault()
                        : ln.EndsWith(".Content") ? c.Elements().FirstOrDefault() : ln.Contains(".") ? null : c;
                    if (page != null)
                        Line($"{v}.ContentTemplate = new {Ctl}DataTemplate(typeof({Resolve(page.Name, (string)page.Attribute(X + "TypeArguments"), page, true).Code}));");
                }
                else
                    foreach (var k in ln.EndsWith(".Items") ? TypeChildren(c) : ln.Contains(".") ? Enumerable.Empty<XElement>() : new[] { c })
                        ShellChild(k, v + ".Items", kind + 1);
            }
            Line($"{parentItems}.Add({v});");
        }

        // ---------- resources ----------

        void FillDictionary(XElement dict, Doc doc, HashSet<string> visiting)
        {
            var src = (string)dict.Attribute("Source");
            if (src != null) MergeSource(src, dict, doc, visiting);
            foreach (var e in dict.Elements())
            {
                if (e.Name.LocalName.EndsWith(".MergedDictionaries"))
                {
                    foreach (var m in e.Elements())
                    {
                        if (m.Name.LocalName == "ResourceDictionary") FillDictionary(m, doc, visiting);
                        else { var v = Value(m, "__rd"); if (v != null) Line($"__rd.MergedDictionaries.Add({v});"); }
                    }
                    continue;
                }
                if (e.Name.LocalName.Contains(".")) continue;
                var key = (string)e.Attribute(X + "Key");
                if (key == null && (e.Name.LocalName != "Style" || e.Attribute("TargetType") == null)) continue;
                var value = Value(e, "__rd");
                if (value == null) continue;
                var keyExpr = key != null ? Lit(key) : $"typeof({Resolve(TypeName((string)e.Attribute("TargetType"), e), null, e, true).Code}).FullName";
                Line($"__rd[{keyExpr}] = {value};");
            }
        }

        void MergeSource(string src, XElement at, Doc from, HashSet<string> visiting)
        {
            var rel = src.Split(';')[0].Trim().Replace('\\', '/');
            var target = _docs.FirstOrDefault(d => d.Path == Normalize(rel.StartsWith("/") ? rel : from.Path.Substring(0, from.Path.LastIndexOf('/') + 1) + rel))
                ?? _docs.Where(d => d.Path.EndsWith("/" + rel.TrimStart('/'), StringComparison.OrdinalIgnoreCase)).OrderBy(d => d.Path.Length).FirstOrDefault()
                ?? _docs.Where(d => d.Path.EndsWith("/" + rel.Substring(rel.LastIndexOf('/') + 1), StringComparison.OrdinalIgnoreCase)).OrderBy(d => d.Path.Length).FirstOrDefault();
            if (target == null) { Report(NoSource, at, $"ResourceDictionary Source=\"{src}\" (from {from.Path}) matches no .xaml of the project; its resources are left out"); return; }
            if (!visiting.Add(target.Path)) return;
            var cls = (string)target.Root.Attribute(X + "Class");
            if (cls != null) Line($"__rd.MergedDictionaries.Add(new global::{cls.Trim()}());");
            else FillDictionary(target.Root, target, visiting);
            visiting.Remove(target.Path);
        }

        static string Normalize(string path)
        {
            var parts = new List<string>();
            foreach (var p in path.Split('/'))
                if (p == ".." && parts.Count > 0 && parts[parts.Count - 1] != "..") parts.RemoveAt(parts.Count - 1);
                else if (p != ".") parts.Add(p);
            return string.Join("/", parts);
        }

        // The value a resource element stands for, as an expression (statements building it go to the body); null when not realisable.
        string Value(XElement e, string dict)
        {
            if (e.Name.LocalName == "OnPlatform" && e.Attribute(X + "TypeArguments") != null)
            {
                var on = e.Elements().FirstOrDefault(o => ((string)o.Attribute("Platform") ?? "").Contains("Android"));
                var val = (string)on?.Attribute("Value") ?? (string)e.Attribute("Default");
                return val == null ? null : Convert(Resolve(TypeName((string)e.Attribute(X + "TypeArguments"), e), null, e).Sym, val, e, dict);
            }
            var t = Resolve(e.Name, (string)e.Attribute(X + "TypeArguments"), e, true);
            bool textOnly = !e.HasElements && !e.Attributes().Any(a => a.Name.Namespace == XNamespace.None);
            if (textOnly && (!string.IsNullOrWhiteSpace(e.Value) || t.Sym?.SpecialType == SpecialType.System_String)) return Convert(t.Sym, e.Value.Trim(), e, dict);
            if (e.Name.LocalName == "DataTemplate")
            {
                var content = TypeChildren(e).FirstOrDefault();
                return content == null ? $"new {Ctl}DataTemplate()"
                    : $"new {Ctl}DataTemplate(typeof({Resolve(content.Name, (string)content.Attribute(X + "TypeArguments"), content, true).Code}))";
            }
            var v = Fresh();
            if (e.Name.LocalName == "Style")
            {
                var target = Resolve(TypeName((string)e.Attribute("TargetType"), e), null, e, true);
                Line($"var {v} = new {Ctl}Style(typeof({target.Code}));");
                var setters = e.Elements().Where(c => c.Name.LocalName == "Setter")
                    .Concat(e.Elements().Where(c => c.Name.LocalName.EndsWith(".Setters")).SelectMany(c => c.Elements()));
                foreach (var s in setters)
                {
                    string prop = (string)s.Attribute("Property"), val = (string)s.Attribute("Value");
                    if (prop == null || val == null || s.Attribute("TargetName") != null || prop.Contains(".")) continue;
                    var bp = Members(target.Sym, prop + "Property").OfType<IFieldSymbol>().FirstOrDefault(f => f.IsStatic);
                    var clr = Members(target.Sym, prop).OfType<IPropertySymbol>().FirstOrDefault();
                    var conv = bp == null || clr == null ? null : Convert(clr.Type, val, s, dict);
                    if (conv != null)
                        Line($"{v}.Setters.Add(new {Ctl}Setter {{ Property = {bp.ContainingType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}.{bp.Name}, Value = {conv} }});");
                }
                foreach (var a in e.Attributes().Where(a => a.Name.Namespace == XNamespace.None && a.Name.LocalName != "TargetType"))
                    SetSimple(v, t.Sym, a, dict);
                return v;
            }
            Line($"var {v} = new {t.Code}();");
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == XNamespace.None))
                SetSimple(v, t.Sym, a, dict);
            return v;
        }

        void SetSimple(string target, ITypeSymbol type, XAttribute a, string dict)
        {
            if (a.Name.LocalName.Contains(".")) return;
            var p = Members(type, a.Name.LocalName).OfType<IPropertySymbol>().FirstOrDefault(x => x.SetMethod != null && !x.IsStatic && x.SetMethod.DeclaredAccessibility == Accessibility.Public);
            var conv = p == null ? null : Convert(p.Type, a.Value, a.Parent, dict);
            if (conv != null) Line($"{target}.{p.Name} = {conv};");
        }

        // A XAML string as a C# expression of type t (type converters for the simple cases); null when not realisable.
        string Convert(ITypeSymbol t, string s, XElement ctx, string dict)
        {
            if (t is INamedTypeSymbol nt && nt.OriginalDefinition.SpecialType == SpecialType.System_Nullable_T) t = nt.TypeArguments[0];
            var code = t?.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
            var m = s.StartsWith("{}") ? null : Markup(s);
            if (s.StartsWith("{}")) s = s.Substring(2);
            else if (m != null)
            {
                var arg0 = m.Item2.Select(x => x.Value).FirstOrDefault();
                switch (m.Item1)
                {
                    case "StaticResource":
                        return arg0 == null ? null : $"__sr<{code ?? "object"}>({dict}, {Lit(arg0)})";
                    case "x:Null":
                        return t == null || !t.IsValueType ? "null" : null;
                    case "x:Type":
                        return arg0 == null ? null : $"typeof({Resolve(TypeName(arg0, ctx), null, ctx, true).Code})";
                    case "x:Static":
                        int dot = arg0?.LastIndexOf('.') ?? -1;
                        if (dot <= 0) return null;
                        var owner = Resolve(TypeName(arg0.Substring(0, dot), ctx), null, ctx);
                        var member = arg0.Substring(dot + 1);
                        return owner.Sym != null && Members(owner.Sym, member).Any(x => x.IsStatic) ? owner.Code + "." + member : null;
                    case "AppThemeBinding":
                        var light = m.Item2.FirstOrDefault(x => x.Key == "Light" || x.Key == "Default");
                        return light.Value == null ? null : Convert(t, light.Value, ctx, dict);
                    default:
                        return null;
                }
            }
            if (t == null) return null;
            var inv = CultureInfo.InvariantCulture;
            switch (t.SpecialType)
            {
                case SpecialType.System_String:
                case SpecialType.System_Object: return Lit(s);
                case SpecialType.System_Boolean: return bool.TryParse(s, out var b) ? (b ? "true" : "false") : null;
                case SpecialType.System_Double: case SpecialType.System_Single: case SpecialType.System_Decimal:
                    return double.TryParse(s, NumberStyles.Float, inv, out var d)
                        ? d.ToString("R", inv) + (t.SpecialType == SpecialType.System_Double ? "d" : t.SpecialType == SpecialType.System_Single ? "f" : "m") : null;
                case SpecialType.System_Int32: case SpecialType.System_Int64: case SpecialType.System_Int16: case SpecialType.System_Byte:
                    return long.TryParse(s, NumberStyles.Integer, inv, out var l) ? $"({code}){l}" : null;
            }
            if (t.TypeKind == TypeKind.Enum)
            {
                var names = s.Split(',').Select(x => x.Trim()).ToList();
                var found = names.Select(x => t.GetMembers().OfType<IFieldSymbol>().FirstOrDefault(f => string.Equals(f.Name, x, StringComparison.OrdinalIgnoreCase))).ToList();
                return found.All(f => f != null) ? string.Join(" | ", found.Select(f => code + "." + f.Name)) : null;
            }
            var full = t.ToDisplayString();
            if (full == "Microsoft.Maui.Graphics.Color") return ColorExpr(s);
            if (full == "System.Type") return $"typeof({Resolve(TypeName(s, ctx), null, ctx, true).Code})";
            if (full == "System.TimeSpan") return TimeSpan.TryParse(s, inv, out _) ? $"global::System.TimeSpan.Parse({Lit(s)}, global::System.Globalization.CultureInfo.InvariantCulture)" : null;
            if (full == "Microsoft.Maui.Thickness" || full == "Microsoft.Maui.CornerRadius")
            {
                var parts = s.Split(',').Select(x => double.TryParse(x.Trim(), NumberStyles.Float, inv, out var v) ? v.ToString("R", inv) + "d" : null).ToList();
                return parts.All(x => x != null) && (parts.Count == 1 || parts.Count == 4 || (parts.Count == 2 && full.EndsWith("Thickness")))
                    ? $"new {code}({string.Join(", ", parts)})" : null;
            }
            if (full == "Microsoft.Maui.Controls.Brush" || full == "Microsoft.Maui.Controls.SolidColorBrush")
            {
                var color = ColorExpr(s);
                return color != null && _comp.GetTypeByMetadataName("Microsoft.Maui.Controls.SolidColorBrush") != null ? $"new {Ctl}SolidColorBrush({color})" : null;
            }
            var named = t.GetMembers(s).FirstOrDefault(x => x.IsStatic && x.DeclaredAccessibility == Accessibility.Public &&
                SymbolEqualityComparer.Default.Equals((x as IFieldSymbol)?.Type ?? (x as IPropertySymbol)?.Type, t));
            return named != null ? code + "." + named.Name : null;
        }

        string ColorExpr(string s)
        {
            const string c = "global::Microsoft.Maui.Graphics.";
            if (s.StartsWith("#")) return new[] { 4, 5, 7, 9 }.Contains(s.Length) && s.Skip(1).All(Uri.IsHexDigit) ? $"{c}Color.FromArgb({Lit(s)})" : null;
            var colors = _comp.GetTypeByMetadataName("Microsoft.Maui.Graphics.Colors");
            var f = colors?.GetMembers().FirstOrDefault(x => x.IsStatic && string.Equals(x.Name, s, StringComparison.OrdinalIgnoreCase));
            return f != null ? $"{c}Colors.{f.Name}" : null;
        }

        // "{Name a, K=v, ...}" → (Name, args); nested braces are kept whole in values.
        static Tuple<string, List<KeyValuePair<string, string>>> Markup(string s)
        {
            s = s.Trim();
            if (!s.StartsWith("{") || !s.EndsWith("}")) return null;
            s = s.Substring(1, s.Length - 2).Trim();
            int sp = 0;
            while (sp < s.Length && !char.IsWhiteSpace(s[sp]) && s[sp] != ',') sp++;
            var args = new List<KeyValuePair<string, string>>();
            int depth = 0, start = sp;
            for (int i = sp; i <= s.Length; i++)
            {
                if (i < s.Length && s[i] == '{') depth++;
                else if (i < s.Length && s[i] == '}') depth--;
                else if (i == s.Length || (s[i] == ',' && depth == 0))
                {
                    var part = s.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (part.Length == 0) continue;
                    int eq = part.IndexOf('=');
                    int br = part.IndexOf('{');
                    bool keyed = eq > 0 && (br < 0 || br > eq);
                    args.Add(keyed ? new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()) : new KeyValuePair<string, string>(null, part));
                }
            }
            return Tuple.Create(s.Substring(0, sp), args);
        }

        // ---------- types ----------

        static XName TypeName(string s, XElement ctx)
        {
            s = s?.Trim() ?? "";
            int colon = s.IndexOf(':');
            try { return colon < 0 ? ctx.GetDefaultNamespace() + s : (ctx.GetNamespaceOfPrefix(s.Substring(0, colon)) ?? XNamespace.None) + s.Substring(colon + 1); }
            catch (Exception) { return X + "Object"; }
        }

        static bool DerivesFrom(ITypeSymbol t, string fullName)
        {
            for (; t != null; t = t.BaseType)
                if (t.ToDisplayString() == fullName) return true;
            return false;
        }

        // The members of a type and of its base classes; a class whose base class only its .xaml names goes on with that one.
        IEnumerable<ISymbol> Members(ITypeSymbol t, string name)
        {
            for (; t != null; t = t.BaseType?.SpecialType == SpecialType.System_Object ? XamlBase(t) : t.BaseType)
                foreach (var m in t.GetMembers(name)) yield return m;
        }

        ITypeSymbol XamlBase(ITypeSymbol t)
        {
            var root = _docs.FirstOrDefault(d => ((string)d.Root.Attribute(X + "Class"))?.Trim() == t.ToDisplayString())?.Root;
            return root == null ? t.BaseType : Resolve(root.Name, (string)root.Attribute(X + "TypeArguments"), root).Sym ?? t.BaseType;
        }

        static List<string> SplitArgs(string s)
        {
            var list = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= s.Length; i++)
            {
                if (i < s.Length && s[i] == '(') depth++;
                else if (i < s.Length && s[i] == ')') depth--;
                else if (i == s.Length || (s[i] == ',' && depth == 0))
                {
                    if (s.Substring(start, i - start).Trim().Length > 0) list.Add(s.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            return list;
        }

        // XML name (+ x:TypeArguments) → CLR type through the compilation; unresolved → a best-guess name (and a warning when asked).
        TypeRef Resolve(XName name, string typeArgs, XElement ctx, bool warn = false)
        {
            var args = typeArgs == null ? new List<TypeRef>() : SplitArgs(typeArgs).Select(a => Resolve(TypeName(a, ctx), null, ctx, warn)).ToList();
            string uri = name.NamespaceName, local = name.LocalName, suffix = args.Count > 0 ? "`" + args.Count : "";
            var candidates = new List<string>();
            if (uri == XNs) candidates.Add("System");
            else if (uri.StartsWith("clr-namespace:") || uri.StartsWith("using:"))
                candidates.Add(uri.Substring(uri.IndexOf(':') + 1).Split(';')[0].Trim());
            else if (uri == "http://schemas.microsoft.com/dotnet/2021/maui" || uri == "http://xamarin.com/schemas/2014/forms" || uri == "")
                candidates.AddRange(MauiNamespaces);
            INamedTypeSymbol sym = null;
            foreach (var ns in candidates)
                if ((sym = _comp.GetTypeByMetadataName(ns + "." + local + suffix)) != null) break;
            string guessNs = candidates.FirstOrDefault();
            if (sym == null && candidates.Count == 0)
            {
                var root = VendorRoot(uri);
                sym = VendorTypes(root).FirstOrDefault(x => x.MetadataName == local + suffix);
                guessNs = root.Length > 0 ? root : "Microsoft.Maui.Controls";
            }
            if (sym != null && args.Count > 0 && args.All(a => a.Sym != null) && sym.Arity == args.Count)
                return new TypeRef { Sym = sym.Construct(args.Select(a => a.Sym).ToArray()), Code = sym.Construct(args.Select(a => a.Sym).ToArray()).ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) };
            if (sym != null && args.Count == 0)
                return new TypeRef { Sym = sym, Code = sym.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) };
            var baseCode = sym != null ? "global::" + sym.ContainingNamespace.ToDisplayString() + "." + sym.Name : $"global::{guessNs}.{local}";
            if (sym == null && warn && !_docs.Any(d => (string)d.Root.Attribute(X + "Class") == guessNs + "." + local)) Report(NoType, ctx, $"XAML type {local} (xmlns \"{uri}\") not found in the compilation; using {baseCode}");
            return new TypeRef { Code = baseCode + (args.Count > 0 ? "<" + string.Join(", ", args.Select(a => a.Code)) + ">" : "") };
        }

        static string VendorRoot(string uri)
        {
            var u = uri.ToLowerInvariant();
            return u.Contains("syncfusion") ? "Syncfusion" : u.Contains("maui/toolkit") || u.Contains("communitytoolkit") ? "CommunityToolkit.Maui"
                : u.Contains("zxing") ? "ZXing.Net.Maui" : u.Contains("mopups") ? "Mopups" : "";
        }

        List<INamedTypeSymbol> VendorTypes(string root)
        {
            if (_vendorTypes.TryGetValue(root, out var list)) return list;
            list = _vendorTypes[root] = new List<INamedTypeSymbol>();
            void Walk(INamespaceSymbol ns)
            {
                foreach (var child in ns.GetNamespaceMembers())
                {
                    var full = child.ToDisplayString();
                    if (full.StartsWith(root) || root.StartsWith(full + ".")) Walk(child);
                }
                if (ns.ToDisplayString().StartsWith(root))
                    list.AddRange(ns.GetTypeMembers().Where(t => t.DeclaredAccessibility == Accessibility.Public));
            }
            Walk(_comp.GlobalNamespace);
            list.Sort((a, b) => a.ToDisplayString().Length.CompareTo(b.ToDisplayString().Length));
            return list;
        }
    }
}
