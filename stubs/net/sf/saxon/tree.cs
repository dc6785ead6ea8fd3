// Stand-in for the host engine's trees (net.sf.saxon.tree.*): one mutable linked tree, built from document events.
using System.Collections.Generic;
using System.Linq;
using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.tree.iter;
using net.sf.saxon.type;
using CharSequence = java.lang.CharSequence;

namespace net.sf.saxon.tree.linked
{
    // A node of any kind (1 element, 2 attribute, 3 text, 7 processing instruction, 8 comment, 9 document).
    public class NodeImpl : MutableNodeInfo
    {
        internal readonly int kind;
        internal NodeName name;
        internal string value, baseURI;
        internal NodeImpl parent;
        internal readonly List<NodeImpl> children = new List<NodeImpl>(), attributes = new List<NodeImpl>();
        internal NamespaceMap namespaces = NamespaceMap.emptyMap();
        internal SchemaType type;
        internal int properties;
        internal Configuration config;
        private bool deleted;

        internal NodeImpl(int kind, NodeName name, string value) { this.kind = kind; this.name = name; this.value = value; }

        public int getNodeKind() => kind;
        public NodeInfo getParent() => parent;
        public NodeInfo getRoot() => parent == null ? this : parent.getRoot();
        public string getPrefix() => name?.getPrefix() ?? "";
        public string getURI() => name?.getURI() ?? "";
        public string getLocalPart() => name?.getLocalPart() ?? "";
        public string getDisplayName() => name?.getDisplayName() ?? "";
        /// <summary>
        /// The base URI comes only from the system ID stored on the root by the builder; xml:base
        /// attributes are never consulted here, unlike Saxon's linked tree.
        /// </summary>
        public string getBaseURI() => baseURI ?? parent?.getBaseURI();
        public string getStringValue() => kind is 1 or 9 ? string.Concat(descendantsOrSelf().Where(n => n.kind == 3).Select(n => n.value)) : value;
        public string getAttributeValue(string uri, string local) => attributes.FirstOrDefault(a => a.getURI() == uri && a.getLocalPart() == local)?.value;
        public NamespaceMap getAllNamespaces() => kind == 1 ? namespaces : null;
        public SchemaType getSchemaType() => type ?? (kind == 1 ? Untyped.getInstance() : kind == 2 ? BuiltInAtomicType.gub : null);
        public bool isId() => (properties & 2048) != 0;
        public bool isIdref() => (properties & 4096) != 0;
        public bool isDeleted() => deleted || (parent != null && parent.isDeleted());
        public override string ToString() => kind + ":" + getDisplayName();

        private IEnumerable<NodeImpl> descendantsOrSelf() => children.SelectMany(c => c.descendantsOrSelf()).Prepend(this);
        private IEnumerable<NodeImpl> ancestorsOrSelf() => parent == null ? new[] { this } : parent.ancestorsOrSelf().Prepend(this);
        private int siblingIndex() => kind == 2 || parent == null ? -1 : parent.children.IndexOf(this);
        private IEnumerable<NodeImpl> following() => siblingIndex() < 0 ? Enumerable.Empty<NodeImpl>() : parent.children.Skip(siblingIndex() + 1);
        private IEnumerable<NodeImpl> preceding() => siblingIndex() < 0 ? Enumerable.Empty<NodeImpl>() : parent.children.Take(siblingIndex()).Reverse();

        /// <summary>
        /// Any axis not listed here, including the namespace axis, gives an empty sequence in this
        /// stub; Saxon yields the in-scope namespace nodes for the namespace axis of an element.
        /// </summary>
        public AxisIterator iterateAxis(int axisNumber) => new NodeListIterator(axisNumber switch
        {
            AxisInfo.ANCESTOR => parent?.ancestorsOrSelf() ?? Enumerable.Empty<NodeImpl>(),
            AxisInfo.ANCESTOR_OR_SELF => ancestorsOrSelf(),
            AxisInfo.ATTRIBUTE => attributes,
            AxisInfo.CHILD => children,
            AxisInfo.DESCENDANT => descendantsOrSelf().Skip(1),
            AxisInfo.DESCENDANT_OR_SELF => descendantsOrSelf(),
            AxisInfo.FOLLOWING => ancestorsOrSelf().SelectMany(n => n.following()).SelectMany(n => n.descendantsOrSelf()),
            AxisInfo.FOLLOWING_SIBLING => following(),
            AxisInfo.PARENT => parent == null ? Enumerable.Empty<NodeImpl>() : new[] { parent },
            AxisInfo.PRECEDING => ancestorsOrSelf().SelectMany(n => n.preceding()).SelectMany(n => n.descendantsOrSelf().Reverse()),
            AxisInfo.PRECEDING_SIBLING => preceding(),
            AxisInfo.SELF => new[] { this },
            _ => Enumerable.Empty<NodeImpl>()
        });

        /// <summary>
        /// copyOptions is ignored, so namespaces and type annotations are always copied; Saxon's
        /// copy keeps them only when the copy options ask for them.
        /// </summary>
        public void copy(Receiver output, int copyOptions, Location location)
        {
            switch (kind)
            {
                case 9:
                    output.startDocument(0);
                    children.ForEach(c => c.copy(output, copyOptions, location));
                    output.endDocument();
                    break;
                case 1:
                    AttributeMap atts = EmptyAttributeMap.getInstance();
                    foreach (NodeImpl a in attributes) atts = atts.put(new AttributeInfo(a.name, (SimpleType)a.type, a.value, location, a.properties));
                    output.startElement(name, type, atts, namespaces, location, 0);
                    children.ForEach(c => c.copy(output, copyOptions, location));
                    output.endElement();
                    break;
                case 3: output.characters(CharSequence.Cast(value), location, 0); break;
                case 7: output.processingInstruction(getLocalPart(), CharSequence.Cast(value), location, 0); break;
                case 8: output.comment(CharSequence.Cast(value), location, 0); break;
                default: throw new trans.XPathException("Cannot copy a node of kind " + kind + " on its own", "XPTY0004");
            }
        }

        // With inherit, the descendants that leave the new name's prefix unbound take its binding too.
        public void rename(NodeName newName, bool inherit)
        {
            name = newName;
            NodeImpl element = kind == 2 ? parent : this;
            element?.bind(newName, kind == 1);
            if (inherit && element != null && newName.getPrefix().Length > 0)
                foreach (NodeImpl d in element.descendantsOrSelf().Where(d => d.kind == 1 && d.namespaces.getURIForPrefix(newName.getPrefix(), true) == null))
                    d.namespaces = d.namespaces.put(newName.getPrefix(), newName.getURI());
        }

        // Adds to the in-scope namespaces the binding that a new element name, or prefixed attribute name, uses.
        private void bind(NodeName n, bool element)
        {
            if (kind == 1 && (element || n.getPrefix().Length > 0) && n.getURI() != namespaces.getURIForPrefix(n.getPrefix(), true))
                namespaces = namespaces.put(n.getPrefix(), n.getURI());
        }

        public void removeTypeAnnotation() => type = null;

        public void removeAttribute(NodeInfo attribute)
        {
            if (attributes.Remove((NodeImpl)attribute)) ((NodeImpl)attribute).deleted = true;
        }

        public void addAttribute(NodeName name, SimpleType type, CharSequence value, int properties, bool inheritNamespaces)
        {
            attributes.Add(new NodeImpl(2, name, value.toString()) { parent = this, type = type, properties = properties });
            bind(name, false);
        }

        // Puts the replacement nodes where this node stands (among the attributes for an attribute), and deletes this node.
        public void replace(NodeInfo[] replacement, bool inherit)
        {
            List<NodeImpl> list = kind == 2 ? parent.attributes : parent.children;
            int at = list.IndexOf(this);
            list.RemoveAt(at);
            foreach (NodeImpl n in replacement.Cast<NodeImpl>().Reverse())
            {
                n.parent?.children.Remove(n);
                n.parent = parent;
                if (inherit && n.kind == 1)
                    foreach (string p in parent.namespaces.getPrefixes().Where(p => p.Length > 0 && n.namespaces.getURIForPrefix(p, true) == null))
                        n.namespaces = n.namespaces.put(p, parent.namespaces.getURIForPrefix(p, true));
                list.Insert(at, n);
            }
            deleted = true;
        }

        public void replaceStringValue(CharSequence value)
        {
            if (kind is 1 or 9)
            {
                children.Clear();
                if (value.toString().Length > 0) children.Add(new NodeImpl(3, null, value.toString()) { parent = this });
            }
            else this.value = value.toString();
        }

        public Builder newBuilder() => new LinkedTreeBuilder(new PipelineConfiguration(((NodeImpl)getRoot()).config));
    }

    public class LinkedTreeBuilder : Builder
    {
        private NodeImpl root, current;

        public LinkedTreeBuilder(PipelineConfiguration pipe) { setPipelineConfiguration(pipe); }

        public override NodeInfo getCurrentRoot() => root;
        public override void reset() => root = current = null;

        private void add(NodeImpl node)
        {
            node.parent = current;
            if (current != null) current.children.Add(node);
            else { root = node; node.baseURI = systemId; node.config = pipe?.getConfiguration(); }
        }

        public override void startDocument(int properties) { add(new NodeImpl(9, null, null)); current = root; }
        public override void endDocument() => current = null;

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            var e = new NodeImpl(1, elemName, null) { namespaces = namespaces, type = type == Untyped.getInstance() ? null : type };
            for (var it = attributes.iterator(); it.hasNext();)
            {
                var a = (AttributeInfo)it.next();
                e.attributes.Add(new NodeImpl(2, a.getNodeName(), a.getValue()) { parent = e, type = a.getType(), properties = a.getProperties() });
            }
            add(e);
            current = e;
        }

        public override void endElement() => current = current.parent;

        public override void characters(CharSequence chars, Location location, int properties)
        {
            if (current?.children.LastOrDefault() is NodeImpl { kind: 3 } last) last.value += chars.toString();
            else if (chars.toString().Length > 0) add(new NodeImpl(3, null, chars.toString()));
        }

        public override void processingInstruction(string name, CharSequence data, Location location, int properties) =>
            add(new NodeImpl(7, new FingerprintedQName("", "", name), data.toString()));

        public override void comment(CharSequence content, Location location, int properties) => add(new NodeImpl(8, null, content.toString()));

        public override void append(Item item, Location location, int properties)
        {
            if (item is NodeInfo node) node.copy(this, properties, location);
            else characters(item.getStringValueCS(), location, properties);
        }
    }
}

namespace net.sf.saxon.tree.util
{
    public sealed class FastStringBuffer
    {
        private readonly System.Text.StringBuilder buffer;
        public FastStringBuffer(int capacity) { buffer = new System.Text.StringBuilder(capacity); }
        public void setLength(int length) => buffer.Length = length;
        public FastStringBuffer cat(CharSequence s) { buffer.Append(s.toString()); return this; }
        public string toString() => buffer.ToString();
        public override string ToString() => buffer.ToString();
    }
}

namespace net.sf.saxon.tree.tiny
{
    public sealed class Statistics { }

    public sealed class TreeStatistics
    {
        public readonly Statistics SOURCE_DOCUMENT_STATISTICS = new Statistics();
    }

    // The builder the controller hands out; here it builds the linked tree.
    public class TinyBuilder : linked.LinkedTreeBuilder
    {
        private Statistics statistics;
        public TinyBuilder(PipelineConfiguration pipe) : base(pipe) { }
        /// <summary>
        /// The statistics are stored but never read here; Saxon's builder uses them to size the
        /// tree it allocates.
        /// </summary>
        public void setStatistics(Statistics statistics) => this.statistics = statistics;
    }
}
