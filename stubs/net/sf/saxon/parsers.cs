// Stand-in for the host engine's parsers and static contexts (net.sf.saxon.expr.parser, query, pattern, sxpath, style, pull, serialize): plain holders, no parsing.
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;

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

    public abstract class StaticQueryContextFactory
    {
        public abstract StaticQueryContext newStaticQueryContext(Configuration config, bool updating);
    }
}

namespace net.sf.saxon.pattern
{
    public class Pattern
    {
        private readonly type.UType uType;
        public Pattern(type.UType uType) { this.uType = uType; }
        public type.UType getUType() => uType;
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
        public StyleNodeFactory(Configuration config, Compilation compilation) { }
    }
}

namespace net.sf.saxon.pull
{
    public interface PullProvider { }
}

namespace net.sf.saxon.serialize
{
    public class SerializationProperties { }
}

namespace net.sf.saxon.style
{
    public abstract class ExtensionInstruction { }
}
