// Stand-in for the host engine's parsers and static contexts (net.sf.saxon.expr.parser, query, pattern, sxpath, style, pull, serialize): plain holders, no parsing; static type checks; QueryResult writes a tree as XML.
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using System.Xml;

namespace net.sf.saxon.expr.parser
{
    public class XPathParser
    {
        public enum ParsedLanguage { XPATH, XSLT_PATTERN, SEQUENCE_TYPE, XQUERY }

        private ParsedLanguage language = ParsedLanguage.XPATH;
        private int languageVersion = 31;
        private ParserExtension parserExtension = new ParserExtension();

        public void setLanguage(ParsedLanguage language, int version) { this.language = language; languageVersion = version; }
        public ParsedLanguage getLanguage() => language;
        public int getLanguageVersion() => languageVersion;
        public void setParserExtension(ParserExtension extension) => parserExtension = extension;
        public ParserExtension getParserExtension() => parserExtension;
    }

    public class ParserExtension { }

    public sealed class Loc : s9api.Location
    {
        public static readonly Loc NONE = new Loc(null, -1, -1);
        private readonly string systemId;
        private readonly int lineNumber, columnNumber;
        public Loc(string systemId, int lineNumber, int columnNumber) { this.systemId = systemId; this.lineNumber = lineNumber; this.columnNumber = columnNumber; }
        public string getSystemId() => systemId;
        public int getLineNumber() => lineNumber;
    }

    public class ExpressionVisitor
    {
        private readonly Configuration config;
        public ExpressionVisitor(Configuration config) { this.config = config; }
        public Configuration getConfiguration() => config;
    }

    public class ContextItemStaticInfo { }

    public class RebindingMap { }

    public static class ExpressionTool
    {
        // The stand-in's expressions keep no variable references to look for, so any binding may be read.
        public static bool dependsOnVariable(Expression e, Binding[] bindingList) => true;
        public static void copyLocationInfo(Expression from, Expression to) => to.setLocation(from.getLocation());
    }

    // What a checked operand is for: the error code and wording of a failed check.
    public class RoleDiagnostic
    {
        private readonly string operation;
        private readonly int operand;
        private string errorCode = "XPTY0004";
        /// <summary>
        /// The kind argument is ignored, so every message reads "operand N of operation", while
        /// Saxon words the message by kind, for example as a function argument or a variable.
        /// </summary>
        public RoleDiagnostic(int kind, string operation, int operand) { this.operation = operation; this.operand = operand; }
        public void setErrorCode(string code) => errorCode = code;
        public string getErrorCode() => errorCode;
        public string getMessage() => "operand " + operand + " of " + operation;
    }

    public class TypeChecker
    {
        // A literal's value is checked now; any other operand is checked each time it is evaluated.
        public Expression staticTypeCheck(Expression exp, value.SequenceType required, RoleDiagnostic role, ExpressionVisitor visitor)
        {
            if (exp is not Literal literal) return new CheckedExpression(exp, required, role);
            check(literal.getValue(), required, role, exp);
            return exp;
        }

        private static om.GroundedValue check(om.GroundedValue value, value.SequenceType required, RoleDiagnostic role, Expression exp)
        {
            if (required.matches(value)) return value;
            var e = new trans.XPathException("The supplied value does not match the required type of " + role.getMessage(), role.getErrorCode());
            e.setLocation(exp.getLocation());
            throw e;
        }

        private sealed class CheckedExpression : Expression
        {
            private readonly Expression exp;
            private readonly value.SequenceType required;
            private readonly RoleDiagnostic role;
            internal CheckedExpression(Expression exp, value.SequenceType required, RoleDiagnostic role) { this.exp = exp; this.required = required; this.role = role; }
            /// <summary>
            /// Reads the operand's whole result before checking it and only then yields any item,
            /// while Saxon checks items and cardinality as they are read.
            /// </summary>
            public override om.SequenceIterator iterate(XPathContext context) => check(value.SequenceExtent.makeSequenceExtent(exp.iterate(context)), required, role, this).iterate();
            public override void export(trace.ExpressionPresenter @out) => exp.export(@out);
        }
    }

    public class RetainedStaticContext
    {
        private readonly PackageData packageData;
        private readonly string staticBaseUri;
        public RetainedStaticContext(PackageData packageData, string staticBaseUri) { this.packageData = packageData; this.staticBaseUri = staticBaseUri; }
        public PackageData getPackageData() => packageData;
        public string getStaticBaseUriString() => staticBaseUri;
    }
}

namespace net.sf.saxon.query
{
    public class XQueryParser : XPathParser
    {
        public XQueryParser() { setLanguage(ParsedLanguage.XQUERY, 31); }
    }

    public class StaticQueryContext { }

    public static class QueryResult
    {
        // Writes the node as XML to the file the result names, with the output properties "indent" and "omit-xml-declaration".
        public static void serialize(om.NodeInfo node, javax.xml.transform.stream.StreamResult result, java.util.Properties properties)
        {
            string uri = result.getSystemId();
            // Only "indent" and "omit-xml-declaration" are read, and the output is always UTF-8
            // with no byte-order mark, while Saxon honours the full set of serialization
            // properties.
            var settings = new XmlWriterSettings { Indent = properties?.getProperty("indent") == "yes", OmitXmlDeclaration = properties?.getProperty("omit-xml-declaration") == "yes",
                Encoding = new System.Text.UTF8Encoding(false), ConformanceLevel = ConformanceLevel.Auto };
            using XmlWriter w = XmlWriter.Create(new System.Uri(uri, System.UriKind.RelativeOrAbsolute) is { IsAbsoluteUri: true } u ? u.LocalPath : uri, settings);
            if (!settings.OmitXmlDeclaration) w.WriteStartDocument();
            write(w, node);
        }

        private static void write(XmlWriter w, om.NodeInfo node)
        {
            switch (node.getNodeKind())
            {
                case 1:
                    w.WriteStartElement(node.getPrefix(), node.getLocalPart(), node.getURI());
                    om.NamespaceMap ns = node.getAllNamespaces(), outer = node.getParent()?.getAllNamespaces() ?? om.NamespaceMap.emptyMap();
                    foreach (string p in ns.getPrefixes())
                        if (ns.getURIForPrefix(p, true) is string uri && uri != outer.getURIForPrefix(p, true) && (p.Length == 0 || uri.Length > 0))
                            w.WriteAttributeString(p.Length == 0 ? null : "xmlns", p.Length == 0 ? "xmlns" : p, "http://www.w3.org/2000/xmlns/", uri);
                    for (var it = node.iterateAxis(om.AxisInfo.ATTRIBUTE); it.next() is om.NodeInfo a;) w.WriteAttributeString(a.getPrefix(), a.getLocalPart(), a.getURI(), a.getStringValue());
                    goto case 9;
                case 9:
                    for (var it = node.iterateAxis(om.AxisInfo.CHILD); it.next() is om.NodeInfo c;) write(w, c);
                    if (node.getNodeKind() == 1) w.WriteEndElement();
                    break;
                case 3: w.WriteString(node.getStringValue()); break;
                case 7: w.WriteProcessingInstruction(node.getLocalPart(), node.getStringValue()); break;
                case 8: w.WriteComment(node.getStringValue()); break;
                default: throw new trans.XPathException("Cannot serialize a node of kind " + node.getNodeKind(), "SENR0001");
            }
        }
    }

    public abstract class StaticQueryContextFactory
    {
        public abstract StaticQueryContext newStaticQueryContext(Configuration config, bool updating);
    }
}

namespace net.sf.saxon.pattern
{
    public abstract class NodeTest : type.ItemType
    {
        public abstract bool matches(om.Item item);
    }

    public sealed class AnyNodeTest : NodeTest
    {
        private static readonly AnyNodeTest instance = new AnyNodeTest();
        public static AnyNodeTest getInstance() => instance;
        public override bool matches(om.Item item) => item is om.NodeInfo;
    }

    public class NodeKindTest : NodeTest
    {
        private readonly int kind;
        public NodeKindTest(int kind) { this.kind = kind; }
        public int getNodeKind() => kind;
        public override bool matches(om.Item item) => item is om.NodeInfo n && n.getNodeKind() == kind;
    }

    public sealed class NameTest : NodeKindTest
    {
        private readonly string uri, localName;
        public NameTest(int kind, string uri, string localName) : base(kind) { this.uri = uri; this.localName = localName; }
        public override bool matches(om.Item item) => base.matches(item) && ((om.NodeInfo)item).getURI() == uri && ((om.NodeInfo)item).getLocalPart() == localName;
    }

    public class NodeTestPattern : Pattern
    {
        private readonly NodeTest test;
        public NodeTestPattern(NodeTest test) { this.test = test; }
        public override bool matches(om.Item item) => test.matches(item);
    }

    // The nodes a forward axis step selects from the root of their tree (the context item of a streamed evaluation): none
    // for the axes that lead away from it.
    public sealed class AxisStepPattern : NodeTestPattern
    {
        private readonly int axis;
        public AxisStepPattern(int axis, NodeTest test) : base(test) { this.axis = axis; }

        public override bool matches(om.Item item)
        {
            int depth = 0;
            for (om.NodeInfo p = (item as om.NodeInfo)?.getParent(); p != null; p = p.getParent()) depth++;
            return base.matches(item) && axis switch
            {
                om.AxisInfo.SELF => depth == 0,
                om.AxisInfo.CHILD => depth == 1,
                om.AxisInfo.DESCENDANT => depth > 0,
                om.AxisInfo.DESCENDANT_OR_SELF => true,
                _ => false
            };
        }
    }

    public class Pattern
    {
        private readonly type.UType uType;
        public Pattern(type.UType uType) { this.uType = uType; }
        protected Pattern() { }
        public type.UType getUType() => uType;
        // Subclasses say which items they match; a pattern known only by the kinds of item it selects is not matched.
        public virtual bool matches(om.Item item) => throw new System.NotSupportedException("This pattern is known only by the kinds of item it selects");
    }

    public class PatternParser30 : XPathParser
    {
        public PatternParser30() { setLanguage(ParsedLanguage.XSLT_PATTERN, 30); }
    }
}

namespace net.sf.saxon.sxpath
{
    public class IndependentContext : StaticContext
    {
        private readonly Configuration config;
        public IndependentContext(Configuration config) { this.config = config; }
        public Configuration getConfiguration() => config;
    }
}

namespace net.sf.saxon.style
{
    public class StylesheetPackage : PackageData
    {
        private readonly om.SpaceStrippingRule spaceStrippingRule;
        private readonly bool stripsTypeAnnotations;
        public StylesheetPackage(om.SpaceStrippingRule spaceStrippingRule, bool stripsTypeAnnotations) { this.spaceStrippingRule = spaceStrippingRule; this.stripsTypeAnnotations = stripsTypeAnnotations; }
        public om.SpaceStrippingRule getSpaceStrippingRule() => spaceStrippingRule;
        public bool isStripsTypeAnnotations() => stripsTypeAnnotations;
    }

    public class Compilation
    {
        private readonly PackageData packageData;
        public Compilation(PackageData packageData) { this.packageData = packageData; }
        public PackageData getPackageData() => packageData;
    }

    public class StyleNodeFactory
    {
        /// <summary>
        /// Keeps neither argument, unlike Saxon's StyleNodeFactory, which holds on to the
        /// configuration and the compilation.
        /// </summary>
        public StyleNodeFactory(Configuration config, Compilation compilation) { }
    }
}

namespace net.sf.saxon.pull
{
    public interface PullProvider { }
}

namespace net.sf.saxon.serialize
{
    public class SerializationProperties
    {
        private readonly java.util.Properties properties = new java.util.Properties();
        public java.util.Properties getProperties() => properties;
    }
}

namespace net.sf.saxon.style
{
    public abstract class ExtensionInstruction { }
}
