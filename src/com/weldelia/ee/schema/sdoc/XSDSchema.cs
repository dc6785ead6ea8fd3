/*
 * Reads xs:schema elements into components stored in a SingleNamespaceSchema, keyed by kind and
 * expanded name. read walks the top-level children and follows includes and overrides by reading
 * their documents into this same object. Element declarations, complex types and simple types go
 * to recursive readers that build declarations, types, particles, wildcards and facets. The fields
 * root and qualified describe the xs:schema element being read and are restored after each
 * document, so an included document uses its own elementFormDefault. Errors are counted and
 * reported to the compiler while reading carries on, so one pass reports as many as it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using javax.xml.transform;
using net.sf.saxon.expr.parser;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.type;

namespace com.weldelia.ee.schema.sdoc;

// A schema document as read, with the documents it includes: its target namespace ("" for none) and its components.
public class XSDSchema
{
    public const string NS = "http://www.w3.org/2001/XMLSchema";
    private readonly SchemaCompiler compiler;
    private readonly string targetNamespace;
    private readonly SingleNamespaceSchema schema = new SingleNamespaceSchema();
    private readonly java.util.ArrayList globalParams = new java.util.ArrayList();
    private int errorCount;
    private NodeInfo root;
    private bool qualified;
    public XSDSchema(SchemaCompiler compiler, string targetNamespace) { this.compiler = compiler; this.targetNamespace = targetNamespace; }
    public SingleNamespaceSchema getSchema() => schema;
    public int getErrorCount() => errorCount;
    public java.util.Collection getGlobalParams() => globalParams;
    public string getTargetNamespace() => targetNamespace;
    /// <summary>
    /// Each error is counted here and also passed to the compiler, located only by the node's base
    /// URI.
    /// </summary>
    internal void error(string message, NodeInfo where)
    {
        errorCount++;
        compiler.error(message, new Loc(where.getBaseURI(), -1, -1));
    }
    /// <summary>
    /// Turns a Saxon axis iterator, which returns null at the end, into a lazy sequence of nodes.
    /// </summary>
    internal static IEnumerable<NodeInfo> axis(NodeInfo node, int axis)
    {
        var it = node.iterateAxis(axis);
        for (Item i; (i = it.next()) != null;) yield return (NodeInfo)i;
    }
    internal static IEnumerable<NodeInfo> elements(NodeInfo node) => axis(node, AxisInfo.CHILD).Where(e => e.getNodeKind() == 1);
    /// <summary>
    /// Names in the XML Schema namespace compare by local name alone and all others in Q{uri}local
    /// form, so an element "element" from another namespace never matches "element".
    /// </summary>
    private static string name(NodeInfo e) => e.getURI() == NS ? e.getLocalPart() : "Q{" + e.getURI() + "}" + e.getLocalPart();
    /// <summary>
    /// First child element with that name, or null.
    /// </summary>
    private static NodeInfo first(NodeInfo node, string local) => elements(node).FirstOrDefault(e => name(e) == local);
    /// <summary>
    /// Every component gets the configuration and the base URI of the node it was read from before
    /// it is returned.
    /// </summary>
    private T at<T>(T component, NodeInfo node) where T : SchemaStructure
    {
        component.setConfiguration(compiler.getConfiguration());
        component.systemId = node.getBaseURI();
        return component;
    }
    /// <summary>
    /// Resolves a QName-valued attribute against the node's in-scope namespaces, where an
    /// unprefixed name takes the default namespace; an undeclared prefix is reported and a name is
    /// still returned.
    /// </summary>
    private StructuredQName qname(NodeInfo node, string attribute)
    {
        string v = node.getAttributeValue("", attribute)?.Trim();
        if (v == null) return null;
        int colon = v.IndexOf(':');
        string prefix = colon < 0 ? "" : v.Substring(0, colon), uri = node.getAllNamespaces().getURIForPrefix(prefix, true);
        if (uri == null) error("The prefix of " + v + " is not declared", node);
        return new StructuredQName(prefix, uri, v.Substring(colon + 1));
    }
    /// <summary>
    /// Only global components and qualified local ones take the target namespace; an unqualified
    /// local declaration has none, and no name attribute gives null.
    /// </summary>
    private StructuredQName declaredName(NodeInfo node, bool inTargetNamespace) =>
        node.getAttributeValue("", "name") is string n ? new StructuredQName("", inTargetNamespace ? targetNamespace : "", n) : null;
    /// <summary>
    /// Keys combine kind and expanded name, so an element and a type may share a name but a simple
    /// and a complex type may not; a nameless global is reported and left out.
    /// </summary>
    private void add(string kind, SchemaStructure component, NodeInfo node)
    {
        if (component.name == null) error("A global " + kind + " needs a name", node);
        else if (!schema.components.TryAdd(kind + " " + component.name.getEQName(), component)) error("Duplicate definition of the " + kind + " " + component.name.getEQName(), node);
    }
    internal void read(NodeInfo s)
    {
        if (name(s) != "schema")
        {
            error("The root of a schema document must be xs:schema, not " + s.getDisplayName(), s);
            return;
        }
        (NodeInfo outerRoot, bool outerQualified) = (root, qualified);
        (root, qualified) = (s, s.getAttributeValue("", "elementFormDefault") == "qualified");
        // root and qualified have just been set for this element, with the outer document's values
        // saved, because include reads nested documents through this method recursively; they are
        // restored after the loop.
        foreach (NodeInfo c in elements(s))
            switch (name(c))
            {
                // Both take their document's components into this schema; an override first has
                // its document rewritten by the compiler.
                case "include": case "override": include(c); break;
                case "element": add("element", readDeclaration(c, true), c); break;
                case "complexType": add("type", readComplexType(c), c); break;
                case "simpleType": add("type", readSimpleType(c), c); break;
                case "annotation": break;
                default: error(c.getDisplayName() + " is not supported at the top level of a schema", c); break;
            }
        (root, qualified) = (outerRoot, outerQualified);
    }
    // Reads an included or overridden document into this schema; one with no target namespace takes this schema's.
    private void include(NodeInfo c)
    {
        Source source = SchemaReader.getSource(c.getBaseURI(), c.getAttributeValue("", "schemaLocation"), compiler.getPipelineConfiguration(), targetNamespace);
        if (source == null)
        {
            error(c.getDisplayName() + " needs a schemaLocation", c);
            return;
        }
        string id = source.getSystemId();
        // A document that is already being read, or was already read into this schema, is skipped,
        // which stops cycles and repeated includes.
        if (compiler.isBeingRead(id) || compiler.getExistingSchemaDocument(id, targetNamespace) == this) return;
        NodeInfo doc = SchemaReader.parse(source, compiler.getPipelineConfiguration());
        var referrer = new SchemaElement(c, this);
        // The override transformation runs before the namespace check, so an override document
        // with no target namespace goes through both; into a schema with no namespace, no
        // chameleon transformation is needed.
        if (name(c) == "override") doc = compiler.doOverrideTransformation(doc, referrer).getDocument().getRootNode();
        if (SchemaDocument.element(doc).getAttributeValue("", "targetNamespace") == null && targetNamespace != "")
            doc = compiler.doChameleonTransformation(doc, referrer).getDocument().getRootNode();
        // Because the document is read into this schema, SchemaReader.read checks that the
        // transformed document's namespace matches.
        SchemaReader.read(doc, compiler, compiler.getPipelineConfiguration(), this);
    }
    private Declaration readDeclaration(NodeInfo node, bool global)
    {
        var d = at(new Declaration(), node);
        // An explicit form attribute wins; otherwise elementFormDefault applies to local elements
        // only, so local attributes are unqualified unless they say otherwise.
        string form = node.getAttributeValue("", "form") ?? (qualified && name(node) == "element" ? "qualified" : "unqualified");
        d.name = declaredName(node, global || form == "qualified");
        d.refName = qname(node, "ref");
        d.typeName = qname(node, "type");
        // An inline complex type takes precedence over an inline simple type; the ref and type
        // names are kept unresolved.
        if (first(node, "complexType") is NodeInfo ct) d.type = readComplexType(ct);
        else if (first(node, "simpleType") is NodeInfo st) d.type = readSimpleType(st);
        foreach (NodeInfo c in elements(node).Where(c => name(c) is "unique" or "key" or "keyref"))
        {
            // Identity constraints get global names in the target namespace, point back to the
            // declaration that owns them, and are registered both in the schema and on the
            // declaration.
            IdentityConstraint k = name(c) == "keyref" ? new KeyRef { refer = qname(c, "refer") } : name(c) == "key" ? new Key() : new Unique();
            (at(k, c).name, k.owner, k.selector) = (declaredName(c, true), d, path(first(c, "selector")));
            k.fields.AddRange(elements(c).Where(f => name(f) == "field").Select(path));
            add("identity constraint", k, c);
            d.constraints.Add(k);
        }
        return d;
    }
    /// <summary>
    /// A missing selector or field gives an empty path with no namespaces rather than a null.
    /// </summary>
    private static ConstraintPath path(NodeInfo node) => new ConstraintPath(node?.getAttributeValue("", "xpath") ?? "", node?.getAllNamespaces());
    private UserComplexType readComplexType(NodeInfo node)
    {
        var t = at(new UserComplexType(), node);
        t.name = declaredName(node, true);
        readContent(t, node);
        return t;
    }
    /// <summary>
    /// Used for a complex type and, by recursion, for its restriction or extension element, so
    /// particles and attributes from either land on the same type; a later model group replaces an
    /// earlier one.
    /// </summary>
    private void readContent(UserComplexType t, NodeInfo node)
    {
        foreach (NodeInfo c in elements(node))
            switch (name(c))
            {
                case "sequence": case "choice": case "all": t.particle = readParticle(c); break;
                // Prohibited attributes go to a separate list from the allowed ones.
                case "attribute": (c.getAttributeValue("", "use") == "prohibited" ? t.prohibited : t.attributes).Add(readDeclaration(c, false)); break;
                case "anyAttribute":
                    t.attributeWildcard = at(new AttributeWildcard(compiler.getConfiguration()), c);
                    readWildcard(c, t.attributeWildcard.getWildcard());
                    break;
                case "complexContent": case "simpleContent":
                    NodeInfo d = elements(c).FirstOrDefault(e => name(e) is "restriction" or "extension");
                    if (d == null)
                    {
                        error(c.getDisplayName() + " needs xs:restriction or xs:extension", c);
                        break;
                    }
                    (t.simple, t.derivation, t.baseName) = (name(c) == "simpleContent", name(d), qname(d, "base"));
                    // Content kind, derivation method ("restriction" or "extension") and base name
                    // have just been recorded; the derivation element's own children are then read
                    // into the same type.
                    readContent(t, d);
                    break;
                case "annotation": break;
                default: error(c.getDisplayName() + " is not supported in a complex type", c); break;
            }
    }
    /// <summary>
    /// Reports an unsupported child and returns null, which an enclosing group leaves out; every
    /// particle that is made gets minOccurs and maxOccurs read afterwards.
    /// </summary>
    private Particle readParticle(NodeInfo c)
    {
        Particle p;
        switch (name(c))
        {
            case "element": p = new Particle { term = readDeclaration(c, false) }; break;
            case "any": p = new Particle { term = readWildcard(c, new Wildcard()) }; break;
            case "sequence": case "choice": case "all":
                // xs:choice gets its own class, while sequence and all share ModelGroup and keep
                // the compositor name.
                ModelGroup g = at(name(c) == "choice" ? new ChoiceModelGroup() : new ModelGroup { compositor = name(c) }, c);
                foreach (NodeInfo e in elements(c))
                    if (name(e) != "annotation" && readParticle(e) is Particle q) g.contentModel.add(q);
                p = new ModelGroupParticle(g);
                break;
            default:
                error(c.getDisplayName() + " is not supported in a model group", c);
                return null;
        }
        (p.minOccurs, p.maxOccurs) = (occurs(c, "minOccurs"), occurs(c, "maxOccurs"));
        return p;
    }
    /// <summary>
    /// Gives 1 when the attribute is absent, -1 for maxOccurs="unbounded", and the number for a
    /// non-negative integer; anything else, including "unbounded" as minOccurs, is reported and
    /// read as 1.
    /// </summary>
    private int occurs(NodeInfo c, string attribute)
    {
        string v = c.getAttributeValue("", attribute)?.Trim();
        if (v == null) return 1;
        if (v == "unbounded" && attribute == "maxOccurs") return -1;
        if (int.TryParse(v, out int n) && n >= 0) return n;
        error("Invalid " + attribute + ": " + v, c);
        return 1;
    }
    private Wildcard readWildcard(NodeInfo c, Wildcard w)
    {
        at(w, c);
        // The XML Schema defaults apply: namespace ##any and processContents strict.
        string ns = c.getAttributeValue("", "namespace") ?? "##any";
        w.processContents = c.getAttributeValue("", "processContents") ?? "strict";
        // When negated, names lists excluded namespaces: ##any excludes none, and ##other excludes
        // the target namespace and no namespace. Otherwise names lists the allowed ones, with
        // ##targetNamespace and ##local mapped to the target namespace and "". So "##local
        // ##targetNamespace" allows both.
        w.negated = ns is "##any" or "##other";
        if (ns == "##other") w.names.UnionWith(new[] { targetNamespace, "" });
        else if (!w.negated)
            foreach (string u in ns.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                w.names.Add(u == "##targetNamespace" ? targetNamespace : u == "##local" ? "" : u);
        return w;
    }
    /// <summary>
    /// xs:list is tested before xs:restriction; a restriction becomes a list type when isList finds
    /// a list base and an atomic type otherwise, and this choice decides how its values are later
    /// parsed.
    /// </summary>
    private UserSimpleType readSimpleType(NodeInfo node)
    {
        UserSimpleType t;
        if (first(node, "list") is NodeInfo list)
        {
            var l = new UserListType { itemTypeName = qname(list, "itemType") };
            if (first(list, "simpleType") is NodeInfo item) l.itemType = readSimpleType(item);
            t = l;
        }
        else if (first(node, "restriction") is NodeInfo r)
        {
            t = isList(node, 0) ? new UserListType() : new UserAtomicType();
            t.baseName = qname(r, "base");
            if (first(r, "simpleType") is NodeInfo b) t.baseType = readSimpleType(b);
            readFacets(t, r);
        }
        else
        {
            error("A simple type must be a restriction or a list", node);
            t = new UserAtomicType();
        }
        // A named simple type always takes the target namespace; an anonymous one gets null.
        at(t, node).name = declaredName(node, true);
        return t;
    }
    // Whether a simple type definition gives a list: an xs:list, or a restriction of a list type defined before it or in this document.
    private bool isList(NodeInfo st, int depth)
    {
        NodeInfo r = first(st, "restriction");
        if (first(st, "list") != null) return true;
        // The depth limit stops a chain of restrictions that refers back to itself; beyond 20
        // levels the type is taken as not a list.
        if (r == null || depth > 20) return false;
        if (first(r, "simpleType") is NodeInfo b) return isList(b, depth + 1);
        StructuredQName q = qname(r, "base");
        // A named base counts only in the target namespace: either a list type already added to
        // the schema, or a simpleType of that name among the top-level children of the xs:schema
        // being read, checked recursively.
        return q != null && q.getURI() == targetNamespace && (schema.getType(q) is UserListType
            || elements(root).FirstOrDefault(e => name(e) == "simpleType" && e.getAttributeValue("", "name") == q.getLocalPart()) is NodeInfo g && isList(g, depth + 1));
    }
    /// <summary>
    /// Each enumeration joins one shared set in order. Digits and the distinct facet are parsed
    /// now, and a bad value is reported without adding the facet. An inline base simpleType is
    /// skipped here because readSimpleType handled it, and any other facet gets a warning and is
    /// ignored.
    /// </summary>
    private void readFacets(UserSimpleType t, NodeInfo r)
    {
        foreach (NodeInfo f in elements(r))
        {
            string v = f.getAttributeValue("", "value");
            switch (name(f))
            {
                case "enumeration":
                    if (!(t.facets.OfType<EnumerationFacetSet>().FirstOrDefault() is EnumerationFacetSet e)) t.facets.Add(e = new EnumerationFacetSet());
                    e.values.Add(v);
                    break;
                case "totalDigits": case "fractionDigits": case "Q{" + NamespaceConstant.SAXON + "}distinct":
                    try
                    {
                        Facet facet = name(f) == "totalDigits" ? new TotalDigitsFacet() : name(f) == "fractionDigits" ? new FractionDigitsFacet() : new DistinctFacet();
                        if (facet is DigitsFacet d) d.setValue(v);
                        else ((DistinctFacet)facet).setValue(v);
                        facet.@fixed = f.getAttributeValue("", "fixed") == "true";
                        t.facets.Add(facet);
                    }
                    catch (SchemaException x) { error(x.getMessage(), f); }
                    break;
                case "simpleType": case "annotation": break;
                default: compiler.warning("The facet " + f.getDisplayName() + " is not supported and is ignored", new Loc(f.getBaseURI(), -1, -1)); break;
            }
        }
    }
}
