/*
 * Builds a light node view over streaming events. FleetingNode holds a kind, a name, a type, an
 * optional string value and a link to its parent. FleetingParentNode adds the attribute map,
 * namespace map and base URI known at a start tag. The parent links form the only tree, so root,
 * base URI and the ancestor axis are found by walking up them. Anything that needs descendants or
 * later content raises an XPathException.
 */
using System.Collections.Generic;
using System.Linq;
using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.tree.iter;
using net.sf.saxon.type;

namespace com.weldelia.ee.stream.om
{
    // A node of a streamed document, seen only while its events pass: it knows its kind, name, type and
    // ancestors, and its string value where the events have given it (text, comment, processing
    // instruction, attribute). Axes other than self, parent, ancestor and attribute are not available.
    public class FleetingNode : NodeInfo
    {
        /// <summary>
        /// Node kind as a number, as the callers in the watch code use it: 1 element, 2 attribute,
        /// 3 text, 7 processing instruction, 8 comment, 9 document.
        /// </summary>
        private readonly int kind;
        private readonly NodeName name;
        private readonly SchemaType type;
        /// <summary>
        /// Null where the events give no string value, as for elements and documents;
        /// getStringValue then fails rather than returning a partial value.
        /// </summary>
        private readonly string stringValue;
        /// <summary>
        /// Null only for a root; typed as FleetingParentNode because only elements and documents
        /// are given children here.
        /// </summary>
        protected internal readonly FleetingParentNode parent;

        public FleetingNode(int kind, NodeName name, SchemaType type, string stringValue, FleetingParentNode parent)
        {
            this.kind = kind;
            this.name = name;
            this.type = type;
            this.stringValue = stringValue;
            this.parent = parent;
        }

        public virtual int getNodeKind() => this.kind;
        public virtual NodeInfo getParent() => this.parent;
        /// <summary>
        /// Walks the parent chain recursively; a node with no parent is its own root.
        /// </summary>
        public virtual NodeInfo getRoot() => this.parent == null ? this : this.parent.getRoot();
        /// <summary>
        /// A null name, as on text, comment and document nodes, yields empty strings here and in
        /// the next three methods, never null.
        /// </summary>
        public virtual string getPrefix() => this.name?.getPrefix() ?? "";
        public virtual string getURI() => this.name?.getURI() ?? "";
        public virtual string getLocalPart() => this.name?.getLocalPart() ?? "";
        public virtual string getDisplayName() => this.name?.getDisplayName() ?? "";
        /// <summary>
        /// A plain node has no base URI of its own and asks its parent; a node without a parent
        /// yields null.
        /// </summary>
        public virtual string getBaseURI() => this.parent?.getBaseURI();
        /// <summary>
        /// Fails with XTDE3430 instead of building the value from descendants, whose events have
        /// not been seen yet.
        /// </summary>
        public virtual string getStringValue() => this.stringValue ?? throw new net.sf.saxon.trans.XPathException("The string value of a streamed " + this.getDisplayName() + " is not available", "XTDE3430");
        /// <summary>
        /// Without an annotation, elements default to Untyped, attributes to BuiltInAtomicType.gub
        /// and all other kinds to null.
        /// </summary>
        public virtual SchemaType getSchemaType() => this.type ?? (this.kind == 1 ? Untyped.getInstance() : this.kind == 2 ? BuiltInAtomicType.gub : null);
        /// <summary>
        /// Only FleetingParentNode knows attributes; on other nodes every lookup finds nothing.
        /// </summary>
        public virtual string getAttributeValue(string uri, string local) => null;
        public virtual NamespaceMap getAllNamespaces() => null;
        public virtual bool isId() => false;
        public virtual bool isIdref() => false;
        /// <summary>
        /// Source for the attribute axis; empty here and overridden by FleetingParentNode.
        /// </summary>
        protected internal virtual IEnumerable<Item> attributeNodes() => Enumerable.Empty<Item>();

        public virtual AxisIterator iterateAxis(int axisNumber)
        {
            // Zero or one node, shared by the parent and ancestor cases.
            IEnumerable<NodeInfo> up = this.parent == null ? Enumerable.Empty<NodeInfo>() : new NodeInfo[] { this.parent };
            // Ancestors come nearest first: the parent, then whatever the parent's own ancestor
            // axis yields, concatenated lazily. For example, a text node inside b inside a inside
            // the document gives b, a, document. Any other axis, such as child or following,
            // throws XTSE3430 naming the axis.
            IEnumerable<Item> nodes = axisNumber switch
            {
                AxisInfo.SELF => new Item[] { this },
                AxisInfo.PARENT => up,
                AxisInfo.ANCESTOR => this.parent == null ? up : up.Concat(Axis(this.parent, AxisInfo.ANCESTOR)),
                AxisInfo.ATTRIBUTE => this.attributeNodes(),
                _ => throw new net.sf.saxon.trans.XPathException("The " + AxisInfo.axisName[axisNumber] + " axis is not available on a streamed node", "XTSE3430")
            };
            return new NodeListIterator(nodes);
        }

        /// <summary>
        /// Adapts a Saxon AxisIterator to a lazy IEnumerable, stopping at the first null from
        /// next().
        /// </summary>
        private static IEnumerable<Item> Axis(NodeInfo node, int axis)
        {
            AxisIterator it = node.iterateAxis(axis);
            for (Item i; (i = it.next()) != null;)
                yield return i;
        }

        /// <summary>
        /// Always throws, because copying needs content that has already streamed past.
        /// </summary>
        public virtual void copy(Receiver output, int copyOptions, Location location)
        {
            throw new net.sf.saxon.trans.XPathException("A streamed node cannot be copied after its events have passed", "XTDE3430");
        }
    }

    // A streamed element or document node: its attributes and namespaces are known at its start tag.
    public class FleetingParentNode : FleetingNode
    {
        /// <summary>
        /// May be null, as for a document node; attributeInfos then yields nothing.
        /// </summary>
        private readonly AttributeMap attributes;
        private readonly NamespaceMap namespaces;
        private readonly string baseURI;

        public FleetingParentNode(int kind, NodeName name, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, string baseURI, FleetingParentNode parent)
            : base(kind, name, type, null, parent)
        {
            this.attributes = attributes;
            this.namespaces = namespaces;
            this.baseURI = baseURI;
        }

        /// <summary>
        /// Own base URI first, otherwise the nearest ancestor's.
        /// </summary>
        public override string getBaseURI() => this.baseURI ?? base.getBaseURI();
        public override NamespaceMap getAllNamespaces() => this.namespaces;

        /// <summary>
        /// Matches on namespace URI and local part, ignoring the prefix; returns null when no
        /// attribute matches.
        /// </summary>
        public override string getAttributeValue(string uri, string local) =>
            this.attributeInfos().FirstOrDefault(a => a.getNodeName().getURI() == uri && a.getNodeName().getLocalPart() == local)?.getValue();

        /// <summary>
        /// Builds fresh attribute nodes on each call, each with this node as parent, so two calls
        /// give distinct node objects; ToList fixes the set for one call.
        /// </summary>
        protected internal override IEnumerable<Item> attributeNodes() =>
            this.attributeInfos().Select(a => new FleetingNode(2, a.getNodeName(), a.getType(), a.getValue(), this)).ToList();

        private IEnumerable<AttributeInfo> attributeInfos()
        {
            // Walks the Java iterator of the attribute map; a null map ends the loop at once.
            for (java.util.Iterator it = this.attributes?.iterator(); it != null && it.hasNext();)
                yield return (AttributeInfo)it.next();
        }
    }
}
