// Stand-in for the host engine's net.sf.saxon.om package: items, sequences, iterators, names and function items.
using System.Collections.Generic;
using net.sf.saxon.expr;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace net.sf.saxon.om
{
    public interface Sequence
    {
        Item head();
        SequenceIterator iterate();

        static GroundedValue __Materialize(Sequence s) => SequenceExtent.makeSequenceExtent(s.iterate());
        static Sequence __MakeRepeatable(Sequence s) => __Materialize(s);
    }

    public interface GroundedValue : Sequence
    {
        int getLength();
        Item itemAt(int n);
    }

    public interface Item : GroundedValue
    {
        string getStringValue();
        java.lang.CharSequence getStringValueCS() => java.lang.CharSequence.Cast(getStringValue());
        Item Sequence.head() => this;
        SequenceIterator Sequence.iterate() => new SingletonIterator(this);
        int GroundedValue.getLength() => 1;
        Item GroundedValue.itemAt(int n) => n == 0 ? this : null;
    }

    public interface SequenceIterator : System.IDisposable
    {
        Item next();
        void close() { }
        void System.IDisposable.Dispose() => close();
        java.util.EnumSet getProperties() => __DefaultMethods.getProperties(this);
        void forEachOrFail(ItemConsumer consumer) => __DefaultMethods.forEachOrFail(this, consumer);
        GroundedValue materialize() => __DefaultMethods.materialize(this);

        public static class __DefaultMethods
        {
            public static java.util.EnumSet getProperties(SequenceIterator iter) => new java.util.EnumSet();
            public static void forEachOrFail(SequenceIterator iter, ItemConsumer consumer) { for (Item item; (item = iter.next()) != null;) consumer.accept(item); }
            public static GroundedValue materialize(SequenceIterator iter) => SequenceExtent.makeSequenceExtent(iter);
        }
    }

    public interface ItemConsumer
    {
        void accept(Item item);
    }

    public interface FocusIterator : SequenceIterator, LastPositionFinder
    {
        Item current();
        int position();
    }

    // Tracks the current item and position of the iterator it wraps; last() reads the rest ahead into a buffer.
    public class FocusTrackingIterator : FocusIterator
    {
        private readonly SequenceIterator @base;
        private readonly Queue<Item> ahead = new Queue<Item>();
        private Item item;
        private int pos;
        public FocusTrackingIterator(SequenceIterator @base) { this.@base = @base; }
        public virtual SequenceIterator getUnderlyingIterator() => @base;

        public virtual Item next()
        {
            item = ahead.Count > 0 ? ahead.Dequeue() : @base.next();
            if (item != null) pos++;
            return item;
        }

        public virtual Item current() => item;
        public virtual int position() => pos;
        public virtual int getLength() => pos + readAhead(int.MaxValue);
        public virtual bool hasNext() => readAhead(1) > 0;
        public virtual GroundedValue materialize() => SequenceTool.toGroundedValue(this);
        public virtual GroundedValue getResidue() { readAhead(int.MaxValue); return new SequenceExtent(new List<Item>(ahead)); }
        public virtual void close() => @base.close();
        public virtual java.util.EnumSet getProperties() => @base.getProperties();
        public virtual int getSiblingPosition(NodeInfo node, pattern.NodeTest nodeTest, int max) => throw new System.NotSupportedException("The stand-in tree has no sibling axis");

        private int readAhead(int count)
        {
            for (Item next; ahead.Count < count && (next = @base.next()) != null;) ahead.Enqueue(next);
            return ahead.Count;
        }
    }

    internal sealed class FocusTrackerFactory : java.util.function.Function
    {
        public object apply(object iter) => new FocusTrackingIterator((SequenceIterator)iter);
    }

    public static class SequenceTool
    {
        public static GroundedValue toGroundedValue(SequenceIterator iter) => SequenceExtent.makeSequenceExtent(iter);
    }

    internal sealed class SingletonIterator : SequenceIterator
    {
        private Item item;
        internal SingletonIterator(Item item) { this.item = item; }
        public Item next() { Item i = item; item = null; return i; }
    }

    public interface Function : Item
    {
        int getArity();
        FunctionItemType getFunctionItemType();
        Sequence call(XPathContext context, Sequence[] args);
        string Item.getStringValue() => throw new trans.XPathException("A function item has no string value", "FOTY0014");
    }

    public sealed class StructuredQName
    {
        private readonly string prefix, uri, localName;

        public StructuredQName(string prefix, string uri, string localName)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? "";
            this.localName = localName;
        }

        public string getPrefix() => prefix;
        public string getURI() => uri;
        public string getLocalPart() => localName;
        public string getEQName() => "Q{" + uri + "}" + localName;
        public override bool Equals(object o) => o is StructuredQName q && q.uri == uri && q.localName == localName;
        public override int GetHashCode() => (uri + "}" + localName).GetHashCode();
        public override string ToString() => prefix.Length == 0 ? localName : prefix + ":" + localName;
    }
}

namespace net.sf.saxon.om
{
    using System.Linq;
    using net.sf.saxon.@event;
    using net.sf.saxon.s9api;
    using net.sf.saxon.tree.iter;
    using CharSequence = java.lang.CharSequence;

    public interface NodeName
    {
        string getPrefix();
        string getURI();
        string getLocalPart();
        string getDisplayName();
    }

    public sealed class FingerprintedQName : NodeName
    {
        private readonly string prefix, uri, localName;
        public FingerprintedQName(string prefix, string uri, string localName) { this.prefix = prefix ?? ""; this.uri = uri ?? ""; this.localName = localName; }
        public string getPrefix() => prefix;
        public string getURI() => uri;
        public string getLocalPart() => localName;
        public string getDisplayName() => prefix.Length == 0 ? localName : prefix + ":" + localName;
        public override string ToString() => getDisplayName();
    }

    public static class NameChecker
    {
        // The prefix ("" if none) and local part of a lexical QName.
        public static string[] getQNameParts(CharSequence qname)
        {
            string s = qname.toString();
            int colon = s.IndexOf(':');
            string[] parts = { colon < 0 ? "" : s.Substring(0, colon), s.Substring(colon + 1) };
            if (colon == 0 || !isNCName(parts[1]) || colon > 0 && !isNCName(parts[0])) throw new QNameException("'" + s + "' is not a valid QName");
            return parts;
        }

        private static bool isNCName(string s)
        {
            try { return System.Xml.XmlConvert.VerifyNCName(s) != null; }
            catch (System.Exception) { return false; }
        }
    }

    public class QNameException : java.lang.Exception
    {
        public QNameException(string message) : base(message) { }
    }

    public static class NameOfNode
    {
        public static NodeName makeName(NodeInfo node) => new FingerprintedQName(node.getPrefix(), node.getURI(), node.getLocalPart());
    }

    public interface NamespaceResolver
    {
        string getURIForPrefix(string prefix, bool useDefault);
    }

    // An immutable set of prefix-to-URI bindings; put gives a new map.
    public sealed class NamespaceMap : NamespaceResolver
    {
        private static readonly NamespaceMap empty = new NamespaceMap(new Dictionary<string, string>());
        private readonly Dictionary<string, string> bindings;
        private NamespaceMap(Dictionary<string, string> bindings) { this.bindings = bindings; }
        public static NamespaceMap emptyMap() => empty;
        public NamespaceMap put(string prefix, string uri) => new NamespaceMap(new Dictionary<string, string>(bindings) { [prefix ?? ""] = uri ?? "" });
        public IEnumerable<string> getPrefixes() => bindings.Keys;

        public string getURIForPrefix(string prefix, bool useDefault) => prefix == "xml" ? "http://www.w3.org/XML/1998/namespace"
            : prefix.Length == 0 && !useDefault ? "" : bindings.TryGetValue(prefix, out string uri) ? uri : prefix.Length == 0 ? "" : null;
    }

    public sealed class AttributeInfo
    {
        private readonly NodeName nodeName;
        private readonly type.SimpleType type;
        private readonly string value;
        private readonly Location location;
        private readonly int properties;

        public AttributeInfo(NodeName nodeName, type.SimpleType type, string value, Location location, int properties)
        {
            this.nodeName = nodeName; this.type = type; this.value = value; this.location = location; this.properties = properties;
        }

        public NodeName getNodeName() => nodeName;
        public type.SimpleType getType() => type;
        public string getValue() => value;
        public int getProperties() => properties;
    }

    // An immutable list of attributes; put gives a new map, replacing an attribute of the same name.
    public interface AttributeMap
    {
        int size();
        java.util.Iterator iterator();
        AttributeMap put(AttributeInfo attribute);
    }

    public class AttributeList : AttributeMap
    {
        internal readonly List<AttributeInfo> list;
        internal AttributeList(List<AttributeInfo> list) { this.list = list; }
        public int size() => list.Count;
        public java.util.Iterator iterator() => new java.util.IteratorImpl(list);

        public AttributeMap put(AttributeInfo attribute) => new AttributeList(list.Where(a => a.getNodeName().getURI() != attribute.getNodeName().getURI()
            || a.getNodeName().getLocalPart() != attribute.getNodeName().getLocalPart()).Append(attribute).ToList());
    }

    public sealed class EmptyAttributeMap : AttributeList
    {
        private static readonly EmptyAttributeMap instance = new EmptyAttributeMap();
        private EmptyAttributeMap() : base(new List<AttributeInfo>()) { }
        public static AttributeMap getInstance() => instance;
    }

    public interface NodeInfo : Item
    {
        int getNodeKind();
        NodeInfo getParent();
        NodeInfo getRoot();
        string getPrefix();
        string getURI();
        string getLocalPart();
        string getDisplayName();
        string getBaseURI();
        string getAttributeValue(string uri, string local);
        NamespaceMap getAllNamespaces();
        type.SchemaType getSchemaType();
        bool isId();
        bool isIdref();
        AxisIterator iterateAxis(int axisNumber);
        void copy(Receiver output, int copyOptions, Location location);
    }

    public interface MutableNodeInfo : NodeInfo
    {
        void rename(NodeName newName, bool inherit);
        void removeTypeAnnotation();
        void removeAttribute(NodeInfo attribute);
        void addAttribute(NodeName name, type.SimpleType type, CharSequence value, int properties, bool inheritNamespaces);
        bool isDeleted();
        void replace(NodeInfo[] replacement, bool inherit);
        void replaceStringValue(CharSequence value);
        Builder newBuilder();
    }

    public static class AxisInfo
    {
        public const int ANCESTOR = 0, ANCESTOR_OR_SELF = 1, ATTRIBUTE = 2, CHILD = 3, DESCENDANT = 4, DESCENDANT_OR_SELF = 5, FOLLOWING = 6,
            FOLLOWING_SIBLING = 7, NAMESPACE = 8, PARENT = 9, PRECEDING = 10, PRECEDING_SIBLING = 11, SELF = 12;
        public static readonly bool[] isForwards = { false, false, true, true, true, true, true, true, true, true, false, false, true };
        public static readonly string[] axisName = { "ancestor", "ancestor-or-self", "attribute", "child", "descendant", "descendant-or-self",
            "following", "following-sibling", "namespace", "parent", "preceding", "preceding-sibling", "self" };
    }

    public sealed class TreeInfo
    {
        private readonly NodeInfo root;
        public TreeInfo(NodeInfo root) { this.root = root; }
        public NodeInfo getRootNode() => root;
    }

    /// <summary>
    /// This NamePool holds nothing, unlike Saxon's NamePool, which allocates and looks up the
    /// fingerprints of names.
    /// </summary>
    public sealed class NamePool { }

    public interface AtomicSequence : GroundedValue
    {
        java.util.Iterator iterator() => new java.util.IteratorImpl(Enumerable.Range(0, getLength()).Select(i => (object)itemAt(i)));
    }

    /// <summary>
    /// This interface declares no methods, unlike Saxon's SpaceStrippingRule, which decides for
    /// each element whether its whitespace-only text nodes are kept.
    /// </summary>
    public interface SpaceStrippingRule { }

    // Strips only whitespace that the parser reports as ignorable.
    public sealed class IgnorableSpaceStrippingRule : SpaceStrippingRule
    {
        private static readonly IgnorableSpaceStrippingRule instance = new IgnorableSpaceStrippingRule();
        public static IgnorableSpaceStrippingRule getInstance() => instance;
    }

    public sealed class NoElementsSpaceStrippingRule : SpaceStrippingRule
    {
        private static readonly NoElementsSpaceStrippingRule instance = new NoElementsSpaceStrippingRule();
        public static NoElementsSpaceStrippingRule getInstance() => instance;
    }

    public sealed class ZeroOrOne : GroundedValue
    {
        private static readonly ZeroOrOne emptyInstance = new ZeroOrOne(null);
        private readonly Item item;
        public ZeroOrOne(Item item) { this.item = item; }
        public static ZeroOrOne empty() => emptyInstance;
        public Item head() => item;
        public SequenceIterator iterate() => item == null ? EmptySequence.getInstance().iterate() : item.iterate();
        public int getLength() => item == null ? 0 : 1;
        public Item itemAt(int n) => n == 0 ? item : null;
    }
}

namespace net.sf.saxon.type
{
    public interface SchemaType
    {
        string getDescription();
        /// <summary>
        /// Every type here reports -1 unless it overrides this, while in Saxon the built-in types
        /// each carry their own fingerprint.
        /// </summary>
        int getFingerprint() => -1;
        bool isAtomicType() => false;
    }

    public interface SimpleType : SchemaType
    {
        bool isNamespaceSensitive() => false;
        om.AtomicSequence getTypedValue(java.lang.CharSequence value, om.NamespaceResolver resolver, lib.ConversionRules rules);
    }

    // xs:untyped, the type of elements that were not validated.
    public sealed class Untyped : ComplexType
    {
        public bool isSimpleContent() => false;
        public SchemaType getSimpleContentType() => null;
        private static readonly Untyped instance = new Untyped();
        public static Untyped getInstance() => instance;
        public string getDescription() => "xs:untyped";
        public bool equals(object o) => o == this;
    }
}
