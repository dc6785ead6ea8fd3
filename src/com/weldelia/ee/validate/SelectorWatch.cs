/*
 * Validates one unique, key or keyref constraint while a document streams, fed by an Events feed
 * on a Trigger that matches every node. Parallel stacks hold the open nodes and their types. Each
 * open owner element has a Scope, and each node the selector picks inside it gets a Row whose
 * FieldCheckers fill its cells. A row closes when its node ends, and a scope is checked when its
 * owner ends. A keyref runs a non-checking watch for its key and forwards every event to it first.
 */
using System.Collections.Generic;
using System.Linq;
using com.weldelia.ee.schema;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.om;
using com.weldelia.ee.stream.watch;
using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace com.weldelia.ee.validate;

// Checks an identity constraint on a streamed document. Within each element of the constraint, each node its selector selects
// opens a row, with one FieldChecker for each field; the rows are checked when the element ends. The constraint's element and
// the elements and attributes below it take the types their declarations give them.
public class SelectorWatch : Trigger
{
    private readonly IdentityConstraint constraint;
    private readonly PipelineConfiguration pipe;
    /// <summary>
    /// Set only for a keyref: a watch over the referenced constraint that records completed rows
    /// but never checks scopes.
    /// </summary>
    private readonly SelectorWatch keys;
    private readonly bool checks;
    /// <summary>
    /// Open document and element nodes, indexed by depth with the document at 0; types holds each
    /// one's type at the same index.
    /// </summary>
    private readonly List<NodeInfo> open = new List<NodeInfo>();
    private readonly List<SchemaType> types = new List<SchemaType>();
    /// <summary>
    /// Owner elements still open, outermost first, so only the last one can end next.
    /// </summary>
    private readonly List<Scope> scopes = new List<Scope>();
    /// <summary>
    /// Rows whose selected node is still open.
    /// </summary>
    private readonly List<Row> rows = new List<Row>();
    /// <summary>
    /// Every row with all cells filled, in the order their nodes ended, across the whole document;
    /// a keyref reads these from its keys watch.
    /// </summary>
    private readonly List<AtomicSequence[]> done = new List<AtomicSequence[]>();

    public SelectorWatch(IdentityConstraint constraint, PipelineConfiguration pipe) : this(constraint, pipe, new Events(), true) { }

    // A keyref's watch gathers the rows of the key it refers to with a watch of its own that checks nothing.
    private SelectorWatch(IdentityConstraint constraint, PipelineConfiguration pipe, Events events, bool check) : base(new NodeTestPattern(AnyNodeTest.getInstance()), events, null)
    {
        // Events is created before this object, so the back link is set here. The base pattern
        // matches any node, so every start, end and item reaches Events.
        events.watch = this;
        (this.constraint, this.pipe, checks) = (constraint, pipe, check);
        if (constraint is KeyRef k) keys = new SelectorWatch(k.target, pipe, new Events(), false);
    }

    private sealed class Scope
    {
        /// <summary>
        /// depth is the owner's index in open. firstKey is how many key rows were done when the
        /// owner started, so a keyref only compares with key rows finished after that point.
        /// </summary>
        internal int depth, firstKey;
        internal readonly List<AtomicSequence[]> rows = new List<AtomicSequence[]>();
    }

    /// <summary>
    /// cells is shared with the row's FieldCheckers; checker i is built with cells and index i.
    /// </summary>
    private sealed record Row(int depth, Scope scope, AtomicSequence[] cells, FieldChecker[] fields);

    private sealed class Events : ItemFeed
    {
        internal SelectorWatch watch;
        internal Events() : base(null, null) { }
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location location)
        {
            watch.start(node, location);
            // Returning null means Trigger.select passes text to no receiver; text reaches the
            // watch through append instead.
            return null;
        }
        public override void endSelectedParentNode(Location location) => watch.end();
        public override void append(Item item) => watch.text(item);
    }

    /// <summary>
    /// Field checkers of open rows whose depth is above zero; only these receive the element, text
    /// and end events.
    /// </summary>
    private IEnumerable<FieldChecker> inField() => rows.SelectMany(r => r.fields).Where(f => f.depth > 0);

    private void start(FleetingParentNode node, Location location)
    {
        // The key watch handles every event before this one, so its rows are complete when this
        // watch checks a scope.
        keys?.start(node, location);
        // Index the node will take in open, for example 1 for the root element under the document
        // node.
        int depth = open.Count;
        bool owner = node.getNodeKind() == 1 && constraint.owner.declares(node);
        // The type comes from the parent's UserComplexType if it gives one, else the constraint's
        // type for an owner element, else the node's own annotation.
        SchemaType type = (types.LastOrDefault() as UserComplexType)?.typeOf(node) ?? (owner ? constraint.type : null) ?? node.getSchemaType();
        open.Add(node);
        types.Add(type);
        var name = new FingerprintedQName(node.getPrefix(), node.getURI(), node.getLocalPart());
        // Checkers already inside a field see the element with an empty attribute map; attributes
        // are offered separately below.
        foreach (FieldChecker f in inField()) f.startElement(name, type, EmptyAttributeMap.getInstance(), node.getAllNamespaces(), location, 0);
        // The scope is opened before the selector test so the loop below also sees it. The
        // selector is tested on open from the index after the owner: for an owner at depth 1 and
        // this node at depth 3, on open[2..3].
        if (owner) scopes.Add(new Scope { depth = depth, firstKey = keys?.done.Count ?? 0 });
        foreach (Scope s in scopes.Where(s => constraint.selector.selects(open, s.depth + 1)))
        {
            // One cell per field, null until a value arrives; checker i gets an element or
            // attribute pattern according to whether field i selects elements.
            var cells = new AtomicSequence[constraint.fields.Count];
            rows.Add(new Row(depth, s, cells, constraint.fields.Select((p, i) =>
            {
                var f = new FieldChecker(this, new Pattern(p.selectsElements() ? UType.hcp : UType.ATTRIBUTE), cells, i);
                f.setPipelineConfiguration(pipe);
                return f;
            }).ToArray()));
        }
        // Also runs for rows just created. Each field is tested on the open path below the row's
        // node. Matching attributes of this node are retyped by this element's UserComplexType
        // when it gives a type, otherwise passed as they are.
        foreach (Row r in rows)
            for (int i = 0; i < r.fields.Length; i++)
            {
                if (constraint.fields[i].selects(open, r.depth + 1)) r.fields[i].startElement(name, type, EmptyAttributeMap.getInstance(), node.getAllNamespaces(), location, 0);
                foreach (FleetingNode a in node.attributeNodes().Cast<FleetingNode>().Where(a => constraint.fields[i].selects(open, r.depth + 1, a)))
                    r.fields[i].notifySelectedAttribute((type as UserComplexType)?.typeOf(a) is SchemaType t
                        ? new FleetingNode(2, new FingerprintedQName(a.getPrefix(), a.getURI(), a.getLocalPart()), t, a.getStringValue(), node) : a, location);
            }
    }

    private void text(Item item)
    {
        keys?.text(item);
        // Only text nodes go to the checkers; comments and processing instructions also arrive
        // here but are skipped.
        if (((NodeInfo)item).getNodeKind() == 3)
            foreach (FieldChecker f in inField()) f.characters(item.getStringValueCS(), null, 0);
    }

    private void end()
    {
        keys?.end();
        // Index of the ending node, always the last in open.
        int depth = open.Count - 1;
        // Field checkers see the end before the rows at this depth are closed.
        foreach (FieldChecker f in inField()) f.endElement();
        // Every closing row goes into its scope, so a Key can see incomplete rows; only full rows
        // go to done for keyref lookups.
        foreach (Row r in rows.Where(r => r.depth == depth))
        {
            r.scope.rows.Add(r.cells);
            if (r.cells.All(c => c != null)) done.Add(r.cells);
        }
        rows.RemoveAll(r => r.depth == depth);
        // Only the innermost scope can end here. Its check runs after rows at its own depth were
        // added, and only when this watch checks.
        if (scopes.LastOrDefault()?.depth == depth)
        {
            if (checks) check(scopes[^1]);
            scopes.RemoveAt(scopes.Count - 1);
        }
        open.RemoveAt(depth);
        types.RemoveAt(depth);
    }

    // A key needs every field of every row; rows of a unique or key differ; each row of a keyref with all its fields is a row of its key.
    private void check(Scope s)
    {
        // Rows with any null cell are left out of the duplicate and keyref comparisons.
        var full = s.rows.Where(r => r.All(c => c != null)).ToList();
        if (constraint is KeyRef)
        {
            // Each full keyref row must equal some key row completed since the scope opened; the
            // first one that does not fails clause 4.3.
            if (full.FirstOrDefault(r => !keys.done.Skip(s.firstKey).Any(k => same(k, r))) is AtomicSequence[] lost)
                fail("No row of the " + keys.constraint.getDescription() + " has the values " + show(lost) + " of the " + constraint.getDescription(), "4.3");
            return;
        }
        // Key only: a single incomplete row fails clause 4.2.1, while a unique constraint accepts
        // missing fields.
        if (constraint is Key && full.Count < s.rows.Count) fail("A node selected by the " + constraint.getDescription() + " has no value for one of its fields", "4.2.1");
        // Each full row is compared with every earlier one; the first duplicate fails clause 4.2.2
        // for a key or 4.1 for unique.
        if (full.Where((r, i) => full.Take(i).Any(o => same(o, r))).FirstOrDefault() is AtomicSequence[] twice)
            fail("Two nodes selected by the " + constraint.getDescription() + " have the values " + show(twice), constraint is Key ? "4.2.2" : "4.1");
    }

    /// <summary>
    /// Maps each atomic value in a cell to its schema comparable form, which same compares by
    /// equality.
    /// </summary>
    private static IEnumerable<object> values(AtomicSequence s) => Enumerable.Range(0, s.getLength()).Select(i => ((AtomicValue)s.itemAt(i)).getSchemaComparable());
    /// <summary>
    /// Rows are equal when every column has the same number of values, pairwise equal; cells (1)
    /// and (1, 2) differ.
    /// </summary>
    private static bool same(AtomicSequence[] a, AtomicSequence[] b) => a.Zip(b, (x, y) => values(x).SequenceEqual(values(y))).All(e => e);
    /// <summary>
    /// Shows only the first value of each cell, for example (A1, 7).
    /// </summary>
    private static string show(AtomicSequence[] row) => "(" + string.Join(", ", row.Select(c => c.head().getStringValue())) + ")";

    private static void fail(string message, string clause)
    {
        var failure = new ValidationFailure(message);
        failure.setConstraintReference(1, "cvc-identity-constraint", clause);
        throw failure.makeException();
    }

    public virtual void addFieldValue(AtomicSequence[] row, int column, AtomicSequence value, bool nillable, Location location)
    {
        // A second value for the same cell fails clause 3, so a field that gives two values in one
        // row is rejected as soon as the second arrives.
        if (row[column] != null) fail("The field " + constraint.fields[column].text + " of the " + constraint.getDescription() + " selects more than one value", "3");
        row[column] = value;
    }
}
