/*
 * Turns the Receiver event stream of a document into fleeting nodes and fans each event out to a
 * list of triggers. WatchManager keeps the innermost open element or document as the parent for
 * each node it creates. A start event replaces it; an end event restores its parent after the
 * triggers have seen the end. Each Trigger keeps its own stack, parallel to the open nodes,
 * recording which ones its pattern selected, and forwards matches and text to an ItemFeed.
 */
using System.Collections.Generic;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.om;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using CharSequence = java.lang.CharSequence;

namespace com.weldelia.ee.stream.watch
{
    public interface WatchMaker
    {
        /// <summary>
        /// Builds a Trigger tied to a WatchManager, the feed it delivers to and a dynamic context.
        /// </summary>
        Trigger makeWatch(WatchManager watchManager, ItemFeed next, XPathContext context);
    }

    // Takes the events of a streamed document and hands each node but attributes and namespaces, as a fleeting node, to the triggers.
    public class WatchManager : Receiver
    {
        private PipelineConfiguration pipe;
        /// <summary>
        /// Every event reaches each trigger in the order they were added.
        /// </summary>
        private readonly List<Trigger> triggers = new List<Trigger>();
        /// <summary>
        /// Innermost open element or document node, or null outside the document; new nodes take it
        /// as parent.
        /// </summary>
        private FleetingParentNode current;
        public WatchManager(PipelineConfiguration pipe) { this.pipe = pipe; }
        public void addTrigger(Trigger trigger) => triggers.Add(trigger);
        public void setPipelineConfiguration(PipelineConfiguration pipe) => this.pipe = pipe;
        public PipelineConfiguration getPipelineConfiguration() => pipe;
        /// <summary>
        /// open and close only reach the triggers, which open and close their feeds.
        /// </summary>
        public void open() => triggers.ForEach(t => t.open());
        public void close() => triggers.ForEach(t => t.close());
        public bool usesTypeAnnotations() => false;
        public void startDocument(int properties) => start(new FleetingParentNode(9, null, Untyped.getInstance(), null, null, null, null), Loc.NONE);
        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) =>
            start(new FleetingParentNode(1, elemName, type, attributes, namespaces, null, current), location);
        public void endDocument() => end();
        public void endElement() => end();
        /// <summary>
        /// Each characters event becomes its own text node, so adjacent chunks reach the triggers
        /// as separate nodes.
        /// </summary>
        public void characters(CharSequence chars, Location location, int properties) => append(new FleetingNode(3, null, null, chars.toString(), current), location, properties);
        public void processingInstruction(string name, CharSequence data, Location location, int properties) =>
            append(new FleetingNode(7, new FingerprintedQName("", "", name), null, data.toString(), current), location, properties);
        public void comment(CharSequence content, Location location, int properties) => append(new FleetingNode(8, null, null, content.toString(), current), location, properties);
        /// <summary>
        /// Leaf nodes and other items go straight to every trigger's select without changing
        /// current.
        /// </summary>
        public void append(Item item, Location location, int properties) => triggers.ForEach(t => t.select(item));

        private void start(FleetingParentNode node, Location location)
        {
            // Must be set before later events arrive so that children created by them get this
            // node as parent.
            current = node;
            triggers.ForEach(t => t.startNode(node, location));
        }

        private void end()
        {
            // Triggers see the end while the ending node is still current; current then moves to
            // its parent, which is null after the document node ends.
            triggers.ForEach(t => t.endNode());
            current = (FleetingParentNode)current.getParent();
        }
    }

    // Sends the nodes that match its pattern to its feed; a selected element or document stays selected until its end, and
    // the text below it goes to the Receiver its feed returned.
    public class Trigger
    {
        private readonly Pattern pattern;
        private readonly ItemFeed feed;
        /// <summary>
        /// One entry per open element or document, pushed in startNode and popped in endNode. A
        /// null location marks a node the pattern did not select; for a selected node the receiver
        /// is whatever the feed returned, which may be null.
        /// </summary>
        private readonly Stack<(Location, Receiver)> selected = new Stack<(Location, Receiver)>();
        public Trigger(Pattern pattern, ItemFeed feed, XPathContext context) { this.pattern = pattern; this.feed = feed; }
        internal void open() => feed.open(new Terminator());
        internal void close() => feed.close();

        internal void select(Item item)
        {
            // A matching item goes to the feed. Separately, a text node's string goes to the
            // receiver of every selected ancestor still open, innermost first as the stack
            // enumerates.
            if (pattern.matches(item)) feed.append(item);
            if (item is NodeInfo node && node.getNodeKind() == 3)
                foreach (var (_, receiver) in selected) receiver?.characters(item.getStringValueCS(), Loc.NONE, 0);
        }

        internal void startNode(FleetingParentNode node, Location location)
        {
            bool hit = pattern.matches(node);
            // Pushes whether or not the node matched, so the stack depth always equals the number
            // of open nodes.
            selected.Push(hit ? (location, feed.startSelectedParentNode(node, location)) : (null, null));
        }

        internal void endNode()
        {
            // Only selected nodes get an end call, using the location saved at their start.
            if (selected.Pop().Item1 is Location location) feed.endSelectedParentNode(location);
        }
    }
}
