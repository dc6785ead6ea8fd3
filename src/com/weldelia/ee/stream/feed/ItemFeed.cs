/*
 * A chain of feeds that carries items through a streamed evaluation: each ItemFeed holds the next
 * and by default forwards items, tree events and open and close down the chain. Subclasses filter
 * by position, map each item, or atomize; NoOpenFeed joins a chain that is already open. A
 * selected element or document arrives through startSelectedParentNode, its content goes to
 * whatever Receiver that call returns, and endSelectedParentNode follows, so a feed that keeps a
 * node must forward both calls as a pair. Errors met while streaming are held by dynamicError and
 * thrown only when the feed closes.
 */
using com.weldelia.ee.stream.om;
using com.weldelia.ee.stream.watch;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using CharSequence = java.lang.CharSequence;

namespace com.weldelia.ee.stream.feed
{
    /// <summary>
    /// Builds the feed for one expression; out is the feed it passes its results to.
    /// </summary>
    public interface FeedMaker
    {
        ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context);
    }

    // A stage of a streamed evaluation: it takes the items and selected nodes of an expression and passes what it makes of them on.
    public class ItemFeed : Outputter
    {
        private readonly Expression expression;
        private readonly ItemFeed next;
        private readonly XPathContext context;
        private XPathException failure;

        protected internal ItemFeed(Expression expression, ItemFeed next, XPathContext context) { this.expression = expression; this.next = next; this.context = context; }
        protected ItemFeed(ItemFeed next, XPathContext context) : this(null, next, context) { }

        public Expression getExpression() => expression;
        public XPathContext getContext() => context;
        public ItemFeed getResult() => next;
        public Outputter getNextOutputter() => next;
        public virtual void open(Terminator terminator) => next?.open(terminator);
        public override void append(Item item) => next.append(item);

        // A failure recorded by dynamicError is thrown when the feed closes.
        public override void close()
        {
            if (failure != null) throw failure;
            next?.close();
        }

        // A selected element or document node is passed on as an item; a stage that reads its content returns the Receiver
        // that the text below it goes to.
        public virtual Receiver startSelectedParentNode(FleetingParentNode node, Location location)
        {
            // By default the node goes on as an item and null is returned, so this stage does not
            // read the node's content.
            append(node);
            return null;
        }

        public virtual void endSelectedParentNode(Location location) { }
        /// <summary>
        /// A later error replaces an earlier one; hasFailed reports whether any has been recorded.
        /// </summary>
        public void dynamicError(XPathException error) => failure = error;
        public bool hasFailed() => failure != null;
        /// <summary>
        /// Tree events are forwarded unchanged, so a feed that does not override them passes node
        /// construction straight through.
        /// </summary>
        public virtual void startDocument(int properties) => next.startDocument(properties);
        public virtual void startElement(NodeName elemName, SchemaType type, Location location, int properties) => next.startElement(elemName, type, location, properties);
        public virtual void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) =>
            next.startElement(elemName, type, attributes, namespaces, location, properties);
        public virtual void endDocument() => next.endDocument();
        public virtual void @namespace(string prefix, string uri, int properties) => next.@namespace(prefix, uri, properties);
        public virtual void attribute(NodeName attName, SimpleType type, CharSequence value, Location location, int properties) => next.attribute(attName, type, value, location, properties);
        public virtual void endElement() => next.endElement();
        public virtual void characters(CharSequence chars, Location location, int properties) => next.characters(chars, location, properties);
        public virtual void processingInstruction(string name, CharSequence data, Location location, int properties) => next.processingInstruction(name, data, location, properties);
        public virtual void comment(CharSequence chars, Location location, int properties) => next.comment(chars, location, properties);
    }

    /// <summary>
    /// Passes on only the items and selected nodes the filter accepts; items judged before the
    /// selection (0) or past its end (2) are dropped alike.
    /// </summary>
    public class FilteringFeed : ItemFeed
    {
        // 0: the item comes before the selection, 1: it is selected, 2: it is past the end.
        public interface Filter
        {
            int matches(Item item, int position);
        }

        private readonly System.Func<Filter> makeFilter;
        private Filter filter;
        /// <summary>
        /// Counts every item and selected node offered, kept or not, so positions run 1, 2, 3 over
        /// the input.
        /// </summary>
        private int position;
        /// <summary>
        /// One entry per open selected node, recording whether it was passed on, so that its end is
        /// forwarded only when its start was.
        /// </summary>
        private readonly System.Collections.Generic.Stack<bool> kept = new System.Collections.Generic.Stack<bool>();
        public FilteringFeed(ItemFeed next, XPathContext context, Filter filter) : this(next, context, () => filter) { }
        public FilteringFeed(ItemFeed next, XPathContext context, System.Func<Filter> makeFilter) : base(next, context) { this.makeFilter = makeFilter; }

        // The filter is made once the feeds after it are open, and with them the variables it reads bound.
        public override void open(Terminator terminator)
        {
            base.open(terminator);
            filter = makeFilter();
        }

        public override void append(Item item)
        {
            if (filter.matches(item, ++position) == 1) base.append(item);
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location location)
        {
            kept.Push(filter.matches(node, ++position) == 1);
            // A rejected node gets null back, so nothing below it is read by this chain.
            return kept.Peek() ? getResult().startSelectedParentNode(node, location) : null;
        }

        public override void endSelectedParentNode(Location location)
        {
            if (kept.Pop()) getResult().endSelectedParentNode(location);
        }
    }

    public class ItemMappingFeed : ItemFeed
    {
        private readonly ItemMappingFunction function;
        public ItemMappingFeed(Expression expression, ItemFeed next, XPathContext context, ItemMappingFunction function) : base(expression, next, context) { this.function = function; }

        public override void append(Item item)
        {
            // A null result drops the item, so the mapping function can filter as well as
            // transform.
            if (function.mapItem(item) is Item result) base.append(result);
        }
    }

    // Atomizes each item: a node gives its string value, untyped except for comments and processing instructions; a
    // selected element or document gives the text below it, at its end.
    public class TypedValueFeed : ItemFeed
    {
        /// <summary>
        /// A stack matched by endSelectedParentNode, which pops the collector of the node that is
        /// ending.
        /// </summary>
        private readonly System.Collections.Generic.Stack<TextCollector> selected = new System.Collections.Generic.Stack<TextCollector>();
        public TypedValueFeed(ItemFeed next, XPathContext context) : base(next, context) { }

        /// <summary>
        /// Atomic items pass unchanged; a node's string value is taken as it stands, with no type
        /// annotation consulted.
        /// </summary>
        public override void append(Item item) =>
            base.append(item is NodeInfo node ? node.getNodeKind() is 7 or 8 ? new StringValue(node.getStringValueCS()) : new UntypedAtomicValue(node.getStringValueCS()) : item);

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location location)
        {
            selected.Push(new TextCollector());
            return selected.Peek();
        }

        /// <summary>
        /// All text gathered since the matching start becomes one untypedAtomic value; an element
        /// with no text gives a zero-length value.
        /// </summary>
        public override void endSelectedParentNode(Location location) => base.append(new UntypedAtomicValue(CharSequence.Cast(selected.Pop().text.ToString())));

        /// <summary>
        /// Keeps character data only: element starts and ends are ignored, so the text of all
        /// descendants is joined with nothing between, and &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;&lt;/a&gt;
        /// gives "xy".
        /// </summary>
        private sealed class TextCollector : AbstractReceiver
        {
            internal readonly System.Text.StringBuilder text = new System.Text.StringBuilder();
            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) { }
            public override void endElement() { }
            public override void characters(CharSequence chars, Location location, int properties) => text.Append(chars.toString());
            public override void close() { }
            public override bool usesTypeAnnotations() => false;
        }
    }

    // Passes items and selected nodes on to a feed that is already open.
    public class NoOpenFeed : ItemFeed
    {
        public NoOpenFeed(ItemFeed next, XPathContext context) : base(next, context) { }
        /// <summary>
        /// open is not passed on, so the feeds after this one are not opened a second time; items,
        /// events and close still pass through.
        /// </summary>
        public override void open(Terminator terminator) { }
        /// <summary>
        /// Selected nodes go straight to the next feed, which reads their content itself, instead
        /// of being passed on as items.
        /// </summary>
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location location) => getResult().startSelectedParentNode(node, location);
        public override void endSelectedParentNode(Location location) => getResult().endSelectedParentNode(location);
    }
}
