// Stand-in for the host engine's function libraries (net.sf.saxon.functions and its registry, hof, ma.map and ma.arrays parts).
using System.Collections.Generic;
using System.Reflection;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace net.sf.saxon.functions
{
    public interface FunctionLibrary
    {
        Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext);
    }

    public class FunctionLibraryList : FunctionLibrary
    {
        private readonly List<FunctionLibrary> libraries = new List<FunctionLibrary>();
        public void addFunctionLibrary(FunctionLibrary library) => libraries.Add(library);
        public List<FunctionLibrary> getLibraryList() => libraries;

        public Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            foreach (FunctionLibrary lib in libraries)
                if (lib?.getFunctionItem(functionName, staticContext) is Function f) return f;
            return null;
        }
    }

    public abstract class SystemFunction : Function
    {
        private BuiltInFunctionSet.Entry details;
        private int arity;
        private RetainedStaticContext retainedStaticContext;

        internal void setDetails(BuiltInFunctionSet.Entry details, int arity) { this.details = details; this.arity = arity; }
        public BuiltInFunctionSet.Entry getDetails() => details;
        public int getArity() => arity;
        /// <summary>
        /// Every system function reports the generic function type here, whatever its arity or
        /// signature, whereas Saxon derives a specific function item type from the function's
        /// registered argument and result types.
        /// </summary>
        public FunctionItemType getFunctionItemType() => AnyFunctionType.getInstance();
        public void setRetainedStaticContext(RetainedStaticContext rsc) => retainedStaticContext = rsc;
        public RetainedStaticContext getRetainedStaticContext() => retainedStaticContext;
        public string getStaticBaseUriString() => retainedStaticContext?.getStaticBaseUriString();

        // Java binds a subclass's call with a narrower result type as the override; the engine finds that declaration here.
        public virtual Sequence call(XPathContext context, Sequence[] arguments)
        {
            for (System.Type t = GetType(); t != typeof(SystemFunction); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("call", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, new[] { typeof(XPathContext), typeof(Sequence[]) });
                if (m != null) return (Sequence)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, new object[] { context, arguments }, null);
            }
            throw new XPathException("No implementation of " + details?.name);
        }
    }

    public class CallableFunction : Function
    {
        private readonly int arity;
        private readonly Callable callable;
        private readonly FunctionItemType type;
        public CallableFunction(int arity, Callable callable, FunctionItemType type) { this.arity = arity; this.callable = callable; this.type = type; }
        public int getArity() => arity;
        public FunctionItemType getFunctionItemType() => type;
        public Sequence call(XPathContext context, Sequence[] args) => args.Length == arity ? callable.call(context, args) : throw new XPathException("Function of arity " + arity + " called with " + args.Length + " arguments", "XPTY0004", context);
    }

    // fn:subsequence: only its arity is used here, by the streamed filter that selects the positions.
    public sealed class Subsequence : SystemFunction { }

    public class NotFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) => BooleanValue.get(!effectiveBooleanValue(arguments[0].iterate()));

        private static bool effectiveBooleanValue(SequenceIterator iter) => iter.next() switch
        {
            null => false,
            NodeInfo => true,
            BooleanValue b when iter.next() == null => b.getBooleanValue(),
            StringValue s when iter.next() == null => s.getStringValue().Length > 0,
            NumericValue n when iter.next() == null => n.getDoubleValue() != 0 && !double.IsNaN(n.getDoubleValue()),
            _ => throw new XPathException("Effective boolean value is not defined for this sequence", "FORG0006")
        };
    }

    // The options a function accepts in its options map; others are ignored.
    public class OptionsParameter
    {
        private readonly string[] allowed;
        public OptionsParameter(params string[] allowed) { this.allowed = allowed; }

        /// <summary>
        /// Supplied values are copied as they are, with no check of their types and no defaults
        /// added for absent options, whereas Saxon converts each supplied value to its declared
        /// type and fills in defaults for options not supplied.
        /// </summary>
        public java.util.Map processSuppliedOptions(ma.map.MapItem supplied, XPathContext context)
        {
            var result = new java.util.HashMap();
            foreach (string name in allowed)
                if (supplied.get(new StringValue(java.lang.CharSequence.Cast(name))) is Sequence value) result.put(name, value);
            return result;
        }
    }

    public static class Doc_2
    {
        // Parse options from an options map: "strip-space" is "none" or "ignorable".
        public static ParseOptions setParseOptions(RetainedStaticContext rsc, java.util.Map options, XPathContext context)
        {
            var parseOptions = new ParseOptions();
            switch ((options.get("strip-space") as Sequence)?.head()?.getStringValue())
            {
                case null: break;
                case "none": parseOptions.setSpaceStrippingRule(NoElementsSpaceStrippingRule.getInstance()); break;
                case "ignorable": parseOptions.setSpaceStrippingRule(IgnorableSpaceStrippingRule.getInstance()); break;
                default: throw new XPathException("Unsupported strip-space option", "FOPT0002");
            }
            return parseOptions;
        }
    }

    // A function whose second argument is a regular expression and fourth its flags.
    public abstract class RegexFunction : SystemFunction
    {
        protected internal abstract bool allowRegexMatchingEmptyString();

        protected internal regex.RegularExpression getRegularExpression(Sequence[] args)
        {
            var re = new regex.RegularExpression(args[1].head().getStringValue(), args[3].head().getStringValue());
            if (!allowRegexMatchingEmptyString() && re.matches(""))
                throw new XPathException("The regular expression must not be one that matches a zero-length string", "FORX0003");
            return re;
        }
    }

    /// <summary>
    /// Registers no functions, so makeFunction throws XPST0017 for every name and getFunctionItem
    /// returns null, whereas Saxon's math function set registers the math library, such as
    /// math:sqrt and math:pi.
    /// </summary>
    public sealed class MathFunctionSet : BuiltInFunctionSet
    {
        private static readonly MathFunctionSet instance = new MathFunctionSet();
        public static MathFunctionSet getInstance() => instance;
        public override string getNamespace() => "http://www.w3.org/2005/xpath-functions/math";
    }
}

namespace net.sf.saxon.functions.registry
{
    public abstract class BuiltInFunctionSet : FunctionLibrary
    {
        public class Entry
        {
            public string name;
            public System.Type implementationClass;
            public OptionsParameter defaults;
        }

        private readonly Dictionary<string, Entry> functionTable = new Dictionary<string, Entry>();

        protected Entry register(string name, int arity, System.Type implementationClass) =>
            functionTable[name + "#" + arity] = new Entry { name = name, implementationClass = implementationClass };

        public abstract string getNamespace();

        public virtual SystemFunction makeFunction(string name, int arity)
        {
            if (!functionTable.TryGetValue(name + "#" + arity, out Entry entry))
                throw new XPathException("Function " + name + "#" + arity + " is not available", "XPST0017");
            var f = (SystemFunction)System.Activator.CreateInstance(entry.implementationClass);
            f.setDetails(entry, arity);
            return f;
        }

        public Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            StructuredQName q = functionName.getComponentName();
            return q.getURI() == getNamespace() && functionTable.ContainsKey(q.getLocalPart() + "#" + functionName.getArity())
                ? makeFunction(q.getLocalPart(), functionName.getArity()) : null;
        }
    }

    public sealed class XPath31FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath31FunctionSet instance = new XPath31FunctionSet();
        /// <summary>
        /// Only not#1 and subsequence#2 and #3 are registered, so any other fn name fails with
        /// XPST0017, whereas Saxon's XPath 3.1 set registers the whole core function library.
        /// </summary>
        private XPath31FunctionSet()
        {
            register("not", 1, typeof(NotFn));
            register("subsequence", 2, typeof(Subsequence));
            register("subsequence", 3, typeof(Subsequence));
        }
        public static XPath31FunctionSet getInstance() => instance;
        public override string getNamespace() => NamespaceConstant.FN;
    }

    /// <summary>
    /// Registers no functions, so every lookup in the EXSLT common namespace finds nothing, whereas
    /// Saxon's set provides functions such as exsltCommon:node-set.
    /// </summary>
    public sealed class ExsltCommonFunctionSet : BuiltInFunctionSet
    {
        private static readonly ExsltCommonFunctionSet instance = new ExsltCommonFunctionSet();
        public static ExsltCommonFunctionSet getInstance() => instance;
        public override string getNamespace() => "http://exslt.org/common";
    }

    // Loads the function set that serves a namespace only when a function of that namespace is first asked for.
    public class OnDemandFunctionSet : FunctionLibrary
    {
        private readonly Configuration config;
        private readonly string ns, libraryClass;
        private FunctionLibrary library;

        public OnDemandFunctionSet(Configuration config, string ns, string libraryClass) { this.config = config; this.ns = ns; this.libraryClass = libraryClass; }

        public Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            if (functionName.getComponentName().getURI() != ns) return null;
            library ??= (FunctionLibrary)config.getInstance(libraryClass, null);
            return library.getFunctionItem(functionName, staticContext);
        }
    }

    public class ConstructorFunctionLibrary : FunctionLibrary
    {
        public ConstructorFunctionLibrary(Configuration config) { }
        /// <summary>
        /// Always returns null, so no constructor function such as xs:integer#1 is ever found,
        /// whereas Saxon's constructor library returns a cast function for each atomic type name.
        /// </summary>
        public Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) => null;
    }
}

namespace net.sf.saxon.functions.hof
{
    // A function with some arguments bound; the null entries of the bound values are the open arguments, filled in order.
    public class CurriedFunction : Function
    {
        private readonly Function target;
        private readonly Sequence[] boundValues;

        public CurriedFunction(Function target, Sequence[] boundValues) { this.target = target; this.boundValues = boundValues; }

        public int getArity() => System.Array.FindAll(boundValues, v => v == null).Length;
        public FunctionItemType getFunctionItemType() => target.getFunctionItemType();

        public Sequence call(XPathContext context, Sequence[] args)
        {
            var full = (Sequence[])boundValues.Clone();
            for (int i = 0, j = 0; i < full.Length; i++)
                if (full[i] == null) full[i] = args[j++];
            return target.call(context, full);
        }
    }
}

namespace net.sf.saxon.ma.map
{
    public sealed class MapType : ItemType
    {
        public static readonly SequenceType ANY_MAP_TYPE = SequenceType.makeSequenceType(new MapType(), 57344);
    }

    public interface MapItem : Item
    {
        Sequence get(AtomicValue key);
        int size();
        SequenceIterator keys();
        string Item.getStringValue() => throw new XPathException("A map has no string value", "FOTY0013");
    }

    public class DictionaryMap : MapItem
    {
        private readonly Dictionary<string, Sequence> entries = new Dictionary<string, Sequence>();
        public void initialPut(string key, Sequence value) => entries[key] = value;
        public Sequence get(AtomicValue key) => key is StringValue && entries.TryGetValue(key.getStringValue(), out Sequence v) ? v : null;
        public int size() => entries.Count;

        public SequenceIterator keys()
        {
            var list = new java.util.ArrayList();
            foreach (string k in entries.Keys) list.add(new StringValue(java.lang.CharSequence.Cast(k)));
            return SequenceExtent.makeSequenceExtent(list).iterate();
        }
    }

    /// <summary>
    /// Like the array set below, registers no functions, so map and array function names are never
    /// resolved, whereas Saxon registers functions such as map:get and array:size.
    /// </summary>
    public sealed class MapFunctionSet : BuiltInFunctionSet
    {
        private static readonly MapFunctionSet instance = new MapFunctionSet();
        public static MapFunctionSet getInstance() => instance;
        public override string getNamespace() => "http://www.w3.org/2005/xpath-functions/map";
    }
}

namespace net.sf.saxon.ma.arrays
{
    public sealed class ArrayFunctionSet : BuiltInFunctionSet
    {
        private static readonly ArrayFunctionSet instance = new ArrayFunctionSet();
        public static ArrayFunctionSet getInstance() => instance;
        public override string getNamespace() => "http://www.w3.org/2005/xpath-functions/array";
    }

    // [a, b, ...]: each operand gives one member.
    public class SquareArrayConstructor : ExpressionWithOperands
    {
        public SquareArrayConstructor(params Expression[] members) : base(members) { }
    }

    public interface ArrayItem : Item
    {
        int arrayLength();
        GroundedValue get(int i);
        string Item.getStringValue() => throw new XPathException("An array has no string value", "FOTY0014");
    }

    public class SimpleArrayItem : ArrayItem
    {
        private readonly java.util.List members;
        public SimpleArrayItem(java.util.List members) { this.members = members; }
        public int arrayLength() => members.size();
        public GroundedValue get(int i) => (GroundedValue)members.get(i);
    }
}

namespace net.sf.saxon.regex
{
    using System.Linq;
    using System.Text.RegularExpressions;

    // An XPath regular expression over .NET Regex; flags s, m, i, x and q.
    public sealed class RegularExpression
    {
        private readonly Regex regex;

        // XML name-start and name characters as (first, last) pairs, surrogates standing for the characters above U+FFFF.
        private const string NameStart = "::AZ__az\u00C0\u00D6\u00D8\u00F6\u00F8\u02FF\u0370\u037D\u037F\u1FFF\u200C\u200D\u2070\u218F\u2C00\u2FEF\u3001\uDB7F\uDC00\uDFFF\uF900\uFDCF\uFDF0\uFFFD",
            NameChar = "-.0:AZ__az\u00B7\u00B7\u00C0\u00D6\u00D8\u00F6\u00F8\u037D\u037F\u1FFF\u200C\u200D\u203F\u2040\u2070\u218F\u2C00\u2FEF\u3001\uDB7F\uDC00\uDFFF\uF900\uFDCF\uFDF0\uFFFD";
        private static readonly string[] names = { Ranges(NameStart), Ranges(NameChar), Ranges(Complement(NameStart)), Ranges(Complement(NameChar)) };
        private static string Complement(string pairs) => "\0" + string.Concat(pairs.Select((c, i) => (char)(i % 2 == 0 ? c - 1 : c + 1))) + "\uFFFF";
        private static string Ranges(string pairs) => string.Concat(Enumerable.Range(0, pairs.Length / 2).Select(i => $"\\u{(int)pairs[2 * i]:X4}-\\u{(int)pairs[2 * i + 1]:X4}"));

        public RegularExpression(string pattern, string flags)
        {
            var options = RegexOptions.None;
            foreach (char f in flags)
                options |= f switch
                {
                    's' => RegexOptions.Singleline, 'm' => RegexOptions.Multiline, 'i' => RegexOptions.IgnoreCase,
                    'x' or 'q' => RegexOptions.None,
                    _ => throw new XPathException("Invalid regular expression flag " + f, "FORX0001")
                };
            try { regex = new Regex(flags.Contains('q') ? Regex.Escape(pattern) : Translate(pattern, flags.Contains('m'), flags.Contains('x')), options); }
            catch (System.ArgumentException e) { throw new XPathException(e.Message, "FORX0002"); }
        }

        // Reads the pattern as XPath does: $ only at the very end without m, \i \c \I \C as XML name classes, whitespace outside classes dropped under x.
        private static string Translate(string pattern, bool m, bool x)
        {
            var sb = new System.Text.StringBuilder();
            int depth = 0;
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int k = c == '\\' && i + 1 < pattern.Length ? "icIC".IndexOf(pattern[++i]) : -2;
                if (k >= 0) sb.Append(depth > 0 ? names[k] : "[" + names[k] + "]");
                else if (k == -1) sb.Append(c).Append(pattern[i]);
                else if (!(x && depth == 0 && " \t\n\r".Contains(c))) sb.Append(c == '$' && !m && depth == 0 ? "\\z" : c.ToString());
                depth += k != -2 ? 0 : c == '[' ? 1 : c == ']' ? -1 : 0;
            }
            return sb.ToString();
        }

        public bool matches(string input) => regex.IsMatch(input);

        public java.lang.CharSequence replaceWith(java.lang.CharSequence input, java.util.function.Function replacer) =>
            java.lang.CharSequence.Cast(regex.Replace(input.toString(), m => java.lang.CharSequence.Cast(replacer.apply(m.Value)).toString()));
    }
}
