/*
 * Turns schema documents into schema components. Locations are resolved to sources by the
 * configured resolver and parsed into trees. Each tree's xs:schema element is then read into an
 * XSDSchema, either a new one for its target namespace or the including schema. A document whose
 * root is in the compiled-schema namespace is returned without being read. A separate transformer
 * runs a stylesheet stored as an assembly resource over a schema tree: it serializes the tree to
 * text, transforms it, and parses the output back into a tree.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using com.weldelia.config;
using javax.xml.transform;
using javax.xml.transform.sax;
using net.sf.saxon.@event;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.parser;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.type;
using XPathException = net.sf.saxon.trans.XPathException;

namespace com.weldelia.ee.schema.sdoc;

// Resolves schema locations against the base URI (or the current directory) to sources that read the files.
public class StandardSchemaResolver : SchemaURIResolver
{
    /// <summary>
    /// Each location is made absolute against the base URI, or against the current directory when
    /// there is none; the trailing slash makes that directory the base, so "a.xsd" resolves inside
    /// it. The source carries only the system ID.
    /// </summary>
    public Source[] resolve(string targetNamespace, string baseURI, string[] locations) => locations.Select(location =>
    {
        var source = new SAXSource(new org.xml.sax.InputSource(null));
        source.setSystemId(new System.Uri(new System.Uri(baseURI ?? Directory.GetCurrentDirectory() + "/"), location).AbsoluteUri);
        return (Source)source;
    }).ToArray();
}

// Reads schema documents into linked trees and the trees into XSDSchemas.
public static class SchemaReader
{
    /// <summary>
    /// A null location gives null, which include reports as a missing schemaLocation; otherwise the
    /// single resolved source is returned.
    /// </summary>
    public static Source getSource(string baseURI, string location, PipelineConfiguration pipe, string expected) =>
        location == null ? null : getSources(baseURI, new[] { location }, pipe, expected)[0];
    /// <summary>
    /// The cast requires the configuration to be an EnterpriseConfiguration; expected is passed on
    /// as the target namespace.
    /// </summary>
    public static Source[] getSources(string baseURI, string[] locations, PipelineConfiguration pipe, string expected) =>
        ((EnterpriseConfiguration)pipe.getConfiguration()).getSchemaURIResolver().resolve(expected, baseURI, locations);
    /// <summary>
    /// Builds a tree with a builder from a new controller and returns its root. Read failures
    /// become SchemaExceptions naming the document, other XPath exceptions are wrapped, and
    /// SchemaExceptions pass through unchanged.
    /// </summary>
    internal static NodeInfo parse(Source source, PipelineConfiguration pipe)
    {
        var builder = new net.sf.saxon.Controller(pipe.getConfiguration()).makeBuilder();
        try { Sender.send(source, builder, new ParseOptions()); }
        catch (IOException e) { throw new SchemaException("Cannot read the schema document " + source.getSystemId() + ": " + e.Message, new java.io.IOException(e.Message)); }
        catch (XPathException e) when (!(e is SchemaException)) { throw new SchemaException(e); }
        return builder.getCurrentRoot();
    }
    public static SchemaDocument read(Source source, SchemaCompiler compiler, PipelineConfiguration pipe, XSDSchema into) => read(parse(source, pipe), compiler, pipe, into);
    // Reads a schema document (or an xs:schema element) into a new XSDSchema, or, for an included document, into the including one.
    public static SchemaDocument read(NodeInfo root, SchemaCompiler compiler, PipelineConfiguration pipe, XSDSchema into)
    {
        // The pipeline is stored on the compiler first, since XSDSchema.include reads it back from
        // there.
        compiler.setPipelineConfiguration(pipe);
        var doc = new SchemaDocument(root);
        // A compiled schema document is returned with no XSDSchema attached.
        if (doc.isCompiledSchemaDocument()) return doc;
        NodeInfo schema = SchemaDocument.element(root);
        // A missing targetNamespace counts as "", the same value XSDSchema uses for no namespace;
        // the base URI identifies the document in messages and in the compiler's record of what
        // has been read.
        string ns = schema.getAttributeValue("", "targetNamespace") ?? "", id = root.getBaseURI();
        doc.xsd = into ?? new XSDSchema(compiler, ns);
        // A document read into an existing schema must have that schema's namespace; otherwise the
        // error is reported and none of its content is read.
        if (ns != doc.xsd.getTargetNamespace())
            doc.xsd.error("The document " + id + " has target namespace \"" + ns + "\", not \"" + doc.xsd.getTargetNamespace() + "\"", schema);
        else
        {
            // The document is marked as being read before its content is, so an include chain
            // leading back to it is skipped; afterwards it is recorded with the schema it went
            // into.
            compiler.setBeingRead(id);
            doc.xsd.read(schema);
            compiler.markAsRead(id, doc.xsd);
        }
        return doc;
    }
}

/// <summary>
/// Holds a parsed schema tree and, once read, the XSDSchema it went into.
/// </summary>
public class SchemaDocument
{
    private readonly NodeInfo document;
    internal XSDSchema xsd;
    public SchemaDocument(NodeInfo document) { this.document = document; }
    /// <summary>
    /// A document node, kind 9, gives its first child element; any other node is taken to be the
    /// schema element itself.
    /// </summary>
    internal static NodeInfo element(NodeInfo node) => node.getNodeKind() == 9 ? XSDSchema.elements(node).First() : node;
    public bool isCompiledSchemaDocument() => element(document).getURI() == SchemaModelSerializer.NAMESPACE;
    public TreeInfo getDocument() => new TreeInfo(document.getRoot());
    public XSDSchema getXSDSchema() => xsd;
    /// <summary>
    /// Depends on read having set xsd, which stays null for a compiled schema document.
    /// </summary>
    public string getTargetNamespace() => xsd.getTargetNamespace();
}

// An element of a schema document, with the schema it is read into.
public class SchemaElement : Item
{
    internal readonly NodeInfo node;
    private readonly XSDSchema schema;
    public SchemaElement(NodeInfo node, XSDSchema schema) { this.node = node; this.schema = schema; }
    public XSDSchema getXSDSchema() => schema;
    public string getStringValue() => node.getStringValue();
}

// Runs a stylesheet shipped with the schema reader over a schema document; its messages are reported as warnings.
public class SchemaDocumentTransformer
{
    private readonly string stylesheet;
    private readonly XslCompiledTransform xslt = new XslCompiledTransform();
    public SchemaDocumentTransformer(EnterpriseConfiguration config, string stylesheet)
    {
        // The stylesheet name is both the resource name and the location attached to warnings
        // raised from its messages.
        this.stylesheet = stylesheet;
        using Stream s = typeof(SchemaDocumentTransformer).Assembly.GetManifestResourceStream(stylesheet);
        xslt.Load(XmlReader.Create(s));
    }
    public NodeInfo transform(SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement referrer, NodeInfo input, GlobalParameterSet parameters)
    {
        var args = new XsltArgumentList();
        // Parameters keep their expanded names; a SchemaElement value is passed as a navigator
        // over a copy of its element, any other value as the string value of its first item.
        foreach (var p in parameters)
            args.AddParam(p.Key.getLocalPart(), p.Key.getURI(), p.Value is SchemaElement e ? navigator(e.node) : p.Value.head().getStringValue());
        // Messages from the stylesheet become compiler warnings placed at the stylesheet, with no
        // line or column.
        args.XsltMessageEncountered += (sender, m) => compiler.warning(m.Message, new Loc(stylesheet, -1, -1));
        var output = new StringWriter();
        // The input tree is serialized and reparsed for the .NET processor; the output text is
        // parsed back with the input's base URI, so relative locations in it resolve as they did
        // before.
        xslt.Transform(XmlReader.Create(new StringReader(serialize(input))), args, output);
        var result = new SAXSource(new org.xml.sax.InputSource(new java.io.StringReader(output.ToString())));
        result.setSystemId(input.getBaseURI());
        return SchemaReader.parse(result, pipe);
    }
    private static XPathNavigator navigator(NodeInfo node)
    {
        // The navigator moves from the document root to its first child, which is the copied
        // element.
        XPathNavigator n = new XPathDocument(new StringReader(serialize(node))).CreateNavigator();
        n.MoveToFirstChild();
        return n;
    }
    private static string serialize(NodeInfo node)
    {
        var s = new StringWriter();
        using (var w = XmlWriter.Create(s, new XmlWriterSettings { OmitXmlDeclaration = true })) write(node, w);
        return s.ToString();
    }
    /// <summary>
    /// Writes text nodes (kind 3) and elements (kind 1) with their namespaces and attributes, and
    /// recurses into the children of every node; other kinds write nothing of their own, so
    /// comments and processing instructions are left out.
    /// </summary>
    private static void write(NodeInfo n, XmlWriter w)
    {
        if (n.getNodeKind() == 3) w.WriteString(n.getStringValue());
        if (n.getNodeKind() == 1)
        {
            w.WriteStartElement(n.getPrefix(), n.getLocalPart(), n.getURI());
            NamespaceMap ns = n.getAllNamespaces();
            // Every in-scope namespace is written as a declaration, not only those declared here,
            // so the copied element keeps all its bindings on its own; the empty prefix gives the
            // default namespace declaration.
            foreach (string p in ns.getPrefixes())
                w.WriteAttributeString(p == "" ? "" : "xmlns", p == "" ? "xmlns" : p, "http://www.w3.org/2000/xmlns/", ns.getURIForPrefix(p, true));
            foreach (NodeInfo a in XSDSchema.axis(n, AxisInfo.ATTRIBUTE)) w.WriteAttributeString(a.getPrefix(), a.getLocalPart(), a.getURI(), a.getStringValue());
        }
        foreach (NodeInfo c in XSDSchema.axis(n, AxisInfo.CHILD)) write(c, w);
        if (n.getNodeKind() == 1) w.WriteEndElement();
    }
}
