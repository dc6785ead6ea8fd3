/*
 * Tests the XQuery Update primitives rename, replace node, replace value of and put. Each test
 * wraps nodes and names as literals, collects the pending updates of several expressions into one
 * list, applies that list to a parsed document and compares the serialized tree. Every test shares
 * one configuration, one dynamic context and a static namespace map that binds p to urn:other.
 * Error tests compare only the local part of the error code, raised at type-check or while the
 * list is built. Conflict tests show that clashing primitives fail when the list is applied and
 * leave the document unchanged.
 */
using System.IO;
using com.weldelia.config;
using com.weldelia.ee.stream.om;
using com.weldelia.ee.update;
using com.weldelia.functions.registry;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.trace;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;
using static Weldelia.Tests.ConfigurationTests;
using static Weldelia.Tests.ExtensionFunctionTests;

namespace Weldelia.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so each test gets its own configuration and
        /// context.
        /// </summary>
        private readonly ProfessionalConfiguration config = NewConfig();
        private readonly XPathContext context;
        /// <summary>
        /// These static bindings are passed to every RenameExpression, so a name like "p:b"
        /// resolves to urn:other even where a parsed document binds p to another URI.
        /// </summary>
        private readonly NamespaceMap ns = NamespaceMap.emptyMap().put("p", "urn:other");
        public UpdateTests() { context = NewContext(config); }

        /// <summary>
        /// Parses with the controller's own builder, so the nodes belong to the context the updates
        /// are applied in; returns the document node, whose outermost element is Child(doc, 0).
        /// </summary>
        private NodeInfo Doc(string xml)
        {
            var b = context.getController().makeBuilder();
            Sender.send(XmlSource(xml), b, new ParseOptions());
            return b.getCurrentRoot();
        }

        /// <summary>
        /// Index i counts every child node, including text, comments and processing instructions,
        /// not only elements.
        /// </summary>
        private static NodeInfo Child(NodeInfo n, int i) => Axis(n, AxisInfo.CHILD)[i];
        private static Literal L(Sequence v) => new Literal((GroundedValue)v);
        /// <summary>
        /// Asserts that the action throws XPathException and returns just the local part of its
        /// error code, such as "XUDY0027".
        /// </summary>
        private static string Code(System.Action a) => Assert.Throws<XPathException>(a).getErrorCodeLocalPart();
        private Expression Rename(NodeInfo target, Sequence name) => new RenameExpression(L(target), L(name), ns, "", true);
        private static Expression Replace(Sequence target, Sequence by) => new ReplaceNodeExpression(L(target), L(by), 0, false);

        /// <summary>
        /// Every expression adds its primitives to one list before any is applied, so all of them
        /// see the original tree; apply must report doc among the documents it changed.
        /// </summary>
        private string Run(NodeInfo doc, params Expression[] updates)
        {
            var pul = new PendingUpdateListImpl();
            foreach (Expression e in updates) e.evaluatePendingUpdates(context, pul);
            Assert.True(pul.apply(context).contains(doc));
            return Show(doc);
        }

        [Fact]
        public void RenameElementAttributeAndInstruction()
        {
            var doc = Doc("<a x='1' xmlns:q='urn:q'><?pi data?></a>");
            NodeInfo a = Child(doc, 0);
            Expression rename = Rename(a, Str("p:b"));
            // Type checking must return the very same instance when there is nothing to rewrite.
            Assert.Same(rename, rename.typeCheck(new ExpressionVisitor(config), null));
            var w = new StringWriter();
            // The exported copy keeps the rename flag and both literal operands.
            rename.copy(new RebindingMap()).export(new ExpressionPresenter(w));
            Assert.Equal("<rename flags=\"i\"><Literal /><Literal /></rename>", w.ToString());
            // The element takes prefix p from the static map, the attribute takes a QName value
            // that carries its own prefix and URI, and the processing instruction gets a plain
            // name as its new target; q:y keeps the q prefix already declared on a.
            Assert.Equal("<p:b q:y=1><?target data?></p:b>", Run(doc, rename, Rename(Axis(a, AxisInfo.ATTRIBUTE)[0], new QNameValue("q", "urn:q", "y")), Rename(Child(a, 0), Str("target"))));
            // The same node object now reports the new URI and binding, so rename changes the node
            // in place.
            Assert.Equal("urn:other", a.getURI());
            Assert.Equal("urn:other", a.getAllNamespaces().getURIForPrefix("p", false));
            a = Child(doc = Doc("<a><c/></a>"), 0);
            // Same rename with the flag false; afterwards the child c has no binding for p.
            Run(doc, new RenameExpression(L(a), L(Str("p:b")), ns, "", false));
            Assert.Null(Child(a, 0).getAllNamespaces().getURIForPrefix("p", false));
        }

        [Fact]
        public void RenameRefusesWrongTargetsAndNames()
        {
            NodeInfo a = Child(Doc("<a xmlns:p='urn:p'>t<?pi?></a>"), 0);
            string Error(NodeInfo target, string name) => Code(() => Rename(target, Str(name)).evaluatePendingUpdates(context, new PendingUpdateListImpl()));
            // Child 0 is the text node "t", which cannot be renamed.
            Assert.Equal("XUTY0012", Error(Child(a, 0), "b"));
            // "1b" is not a valid name and z is not bound, so both fail with XQDY0074.
            Assert.Equal("XQDY0074", Error(a, "1b"));
            Assert.Equal("XQDY0074", Error(a, "z:b"));
            // p is already bound to urn:p on a, which clashes with urn:other from the static map.
            Assert.Equal("XUDY0023", Error(a, "p:b"));
            // Child 1 is the processing instruction, whose new name may not have a prefix.
            Assert.Equal("XUDY0025", Error(Child(a, 1), "p:b"));
            // A node built directly instead of parsed into a tree is refused with SXUP0081.
            Assert.Equal("SXUP0081", Error(new FleetingNode(1, new FingerprintedQName("", "", "s"), null, "", null), "b"));
            var visitor = new ExpressionVisitor(config);
            // These targets and names are rejected by type checking alone, before any evaluation.
            Assert.Equal("XUTY0012", Code(() => new RenameExpression(L(Str("a")), L(Str("b")), ns, "", false).typeCheck(visitor, null)));
            Assert.Equal("XPTY0004", Code(() => Rename(a, new Int64Value(1)).typeCheck(visitor, null)));
            // The for-each yields nothing, but this is only found at evaluation, which raises
            // XUDY0027.
            var none = new net.sf.saxon.expr.instruct.ForEach(L(EmptySequence.getInstance()), L(Str("x")), false, null);
            Assert.Equal("XUDY0027", Code(() => new RenameExpression(none, L(Str("b")), ns, "", false).typeCheck(visitor, null).evaluatePendingUpdates(context, new PendingUpdateListImpl())));
        }

        [Fact]
        public void ReplaceElementAttributeAndDelete()
        {
            var doc = Doc("<a x='1' y='2'><b/><c/><f/></a>");
            NodeInfo a = Child(doc, 0), src = Child(Doc("<n z='3'><d/>text</n>"), 0);
            var atts = Axis(a, AxisInfo.ATTRIBUTE);
            // b becomes d plus a text node taken from another tree, x becomes z, y is deleted, c
            // becomes e from the document node's content, and f is deleted by an empty
            // replacement.
            Assert.Equal("<a z=3><d></d>text<e></e></a>", Run(doc, Replace(Child(a, 0), new SequenceExtent(src.iterateAxis(AxisInfo.CHILD))), Replace(atts[0], new SequenceExtent(src.iterateAxis(AxisInfo.ATTRIBUTE))),
                Replace(atts[1], EmptySequence.getInstance()), Replace(Child(a, 1), Doc("<e/>")), Replace(Child(a, 2), EmptySequence.getInstance())));
            // After replacement, position 2 holds the inserted e, an element node of kind 1.
            Assert.Equal(1, Child(a, 2).getNodeKind());
            Assert.Same(BuiltInAtomicType.gub, Axis(a, AxisInfo.ATTRIBUTE)[0].getSchemaType());
            // The inserted copy has a as its parent.
            Assert.Same(a, Child(a, 0).getParent());
        }

        [Fact]
        public void ReplaceRefusesWrongTargetsAndReplacements()
        {
            var doc = Doc("<a x='1' y='2'><b/></a>");
            NodeInfo a = Child(doc, 0), x = Axis(a, AxisInfo.ATTRIBUTE)[0], y = Axis(a, AxisInfo.ATTRIBUTE)[1];
            string Error(Sequence target, Sequence by) => Code(() => Replace(target, by).evaluatePendingUpdates(context, new PendingUpdateListImpl()));
            // The five cases are an empty target, a document node, a directly built node, an
            // element replaced by an attribute, and an attribute replaced by an element.
            Assert.Equal("XUDY0027", Error(EmptySequence.getInstance(), a));
            Assert.Equal("XUTY0008", Error(doc, a));
            Assert.Equal("XUDY0009", Error(new FleetingNode(1, new FingerprintedQName("", "", "s"), null, "", null), a));
            Assert.Equal("XUTY0010", Error(Child(a, 0), x));
            Assert.Equal("XUTY0011", Error(x, a));
            Assert.Equal("XUDY0027", Code(() => Replace(EmptySequence.getInstance(), a).typeCheck(new ExpressionVisitor(config), null)));
            // Replacing x by y, a sibling attribute on the same element, must throw while building
            // or applying the list.
            Assert.Throws<XPathException>(() => Run(doc, Replace(x, y)));
        }

        [Fact]
        public void ReplaceValueOfElementAndAttribute()
        {
            var doc = Doc("<a x='1'><b>old</b></a>");
            NodeInfo a = Child(doc, 0);
            // The two replacement elements give their string values joined by a space, "new 3",
            // and the old child b is removed.
            Assert.Equal("<a x=2>new 3</a>", Run(doc, new ReplaceValueExpression(L(a), L(new SequenceExtent(Child(Doc("<v><i>new</i><i>3</i></v>"), 0).iterateAxis(AxisInfo.CHILD)))),
                new ReplaceValueExpression(L(Axis(a, AxisInfo.ATTRIBUTE)[0]), L(Str("2")))));
            doc = Doc("<d><l>L</l><r>R</r></d>");
            var original = new ReplaceValueExpression(L(Child(Child(doc, 0), 0)), L(Str("L2")));
            Expression copy = original.copy(new RebindingMap());
            ((Operand)copy.operands().iterator().next()).setChildExpression(L(Child(Child(doc, 0), 1)));
            Assert.Equal("<d><l>L2</l><r>L2</r></d>", Run(doc, original, copy));
        }

        [Fact]
        public void ReplaceValueRefusesWrongTargetsAndValues()
        {
            var doc = Doc("<a><!--c--><?p d?></a>");
            NodeInfo a = Child(doc, 0);
            string Error(Sequence target, string value) => Code(() => new ReplaceValueExpression(L(target), L(Str(value))).evaluatePendingUpdates(context, new PendingUpdateListImpl()));
            Assert.Equal("XUDY0027", Error(EmptySequence.getInstance(), "v"));
            // A sequence of two nodes, the comment and the processing instruction, is refused just
            // like a document node.
            Assert.Equal("XUTY0008", Error(new SequenceExtent(a.iterateAxis(AxisInfo.CHILD)), "v"));
            Assert.Equal("XUTY0008", Error(doc, "v"));
            // A comment value may not contain "--" or end with "-", and a processing instruction
            // value may not contain "?>".
            Assert.Equal("XQDY0072", Error(Child(a, 0), "x--y"));
            Assert.Equal("XQDY0072", Error(Child(a, 0), "x-"));
            Assert.Equal("XQDY0026", Error(Child(a, 1), "x?>"));
        }

        [Fact]
        public void PutWritesTheUpdatedDocument()
        {
            var doc = Doc("<a xmlns:p='urn:p'><p:b x='1'/></a>");
            string file = Path.GetTempFileName();
            var put = (PutFn)config.getXQueryUpdateFunctionSet().makeFunction("put", 2);
            // The static base URI is the temp file's URI, so the bare file name passed to put
            // resolves to that file.
            put.setRetainedStaticContext(new RetainedStaticContext(new PackageData(), new System.Uri(file).AbsoluteUri));
            // Leaves out the XML declaration, so the file starts with the element.
            context.getController().getExecutable().getPrimarySerializationProperties().getProperties().setProperty("omit-xml-declaration", "yes");
            // put and rename share one list, and the file holds the renamed c, so put writes the
            // tree after the other updates.
            Run(doc, put.makeFunctionCall(L(doc), L(Str(Path.GetFileName(file)))), Rename(Child(doc, 0), Str("c")));
            Assert.Equal("<c xmlns:p=\"urn:p\"><p:b x=\"1\" /></c>", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void BadPutsAndConflictingUpdatesFailBeforeAnythingIsApplied()
        {
            var doc = Doc("<a x='1'>t</a>");
            NodeInfo a = Child(doc, 0), x = Axis(a, AxisInfo.ATTRIBUTE)[0];
            var put = (PutFn)config.getXQueryUpdateFunctionSet().makeFunction("put", 2);
            Expression Put(Sequence node, string uri) => put.makeFunctionCall(L(node), L(Str(uri)));
            string Error(Expression e) => Code(() => e.evaluatePendingUpdates(context, new PendingUpdateListImpl()));
            // put refuses an attribute with FOUP0001 and an empty node with XPTY0004. This put has
            // no static context set, and both the malformed URI and the relative one fail with
            // FOUP0002.
            Assert.Equal("FOUP0001", Error(Put(x, "http://example.com/o.xml")));
            Assert.Equal("XPTY0004", Error(Put(EmptySequence.getInstance(), "http://example.com/o.xml")));
            Assert.Equal("FOUP0002", Error(Put(doc, "http://[bad")));
            Assert.Equal("FOUP0002", Error(Put(doc, "relative.xml")));
            // Adding the same expression twice gives duplicate primitives: a rename, a node
            // replacement or a value replacement on one target, or two puts to one URI, each with
            // its own error code.
            string Conflict(Expression e) => Code(() => Run(doc, e, e));
            Assert.Equal("XUDY0015", Conflict(Rename(a, Str("b"))));
            Assert.Equal("XUDY0016", Conflict(Replace(Child(a, 0), EmptySequence.getInstance())));
            Assert.Equal("XUDY0016", Conflict(Replace(x, EmptySequence.getInstance())));
            Assert.Equal("XUDY0017", Conflict(new ReplaceValueExpression(L(x), L(Str("2")))));
            Assert.Equal("XUDY0031", Conflict(Put(doc, "http://example.com/o.xml")));
            // None of the conflicting lists changed anything, so conflicts are found before any
            // primitive is applied.
            Assert.Equal("<a x=1>t</a>", Show(doc));
        }
    }
}
