/*
 * Tests how XPath expressions are analysed and evaluated for streaming. Each expression gets a
 * StreamingAdjunct, which computes a posture and sweep, and refusal reasons, from a given context
 * posture. Stream then registers either a watch or a transmission flow with a WatchManager and
 * pushes an XML document through it, collecting the results in a Sink. The assertions check the
 * posture/sweep strings, the recorded reasons, the items produced, and the error codes raised when
 * an expression cannot be streamed or fails during evaluation. The shared context supplies the
 * configuration, the controller and the trace listener for every run.
 */
using System.Collections.Generic;
using System.Linq;
using com.weldelia.ee.stream;
using com.weldelia.ee.stream.adjunct;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.trans;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;
using net.sf.saxon.ma.arrays;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.trace;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;
using static net.sf.saxon.om.AxisInfo;
using static Weldelia.Tests.ConfigurationTests;

namespace Weldelia.Tests
{
    public class StreamingTests
    {
        private readonly XPathContext ctx = NewContext(NewConfig());

        // The output of a streamed evaluation.
        private sealed class Sink : ItemFeed
        {
            /// <summary>
            /// Passes no next feed to the base class and keeps each appended item in the order it
            /// arrives.
            /// </summary>
            internal readonly List<Item> items = new List<Item>();
            internal Sink(XPathContext context) : base(null, context) { }
            public override void append(Item item) => items.Add(item);
        }

        /// <summary>
        /// El makes a name test in the empty namespace. Names joins the local parts of node
        /// results, for example "x,x,x", and would throw on a result that is not a node.
        /// </summary>
        private static NameTest El(string name) => new NameTest(1, "", name);
        private static string Names(IEnumerable<Item> items) => string.Join(",", items.Select(i => ((NodeInfo)i).getLocalPart()));

        // As the engine does: the expression is analysed from a striding context, its watch set, and a document streamed through it.
        private List<Item> Stream(object exp, string xml, Sink sink = null, bool flow = false, bool grouping = false)
        {
            // A test may pass an adjunct it has already built. Otherwise one is made for the
            // expression.
            var adjunct = exp as StreamingAdjunct ?? StreamingAdjunct.makeStreamingAdjunct(ctx.getConfiguration(), (Expression)exp);
            // Streamability is computed from a striding context before a watch or flow is
            // requested. The reasons list is null, so refusals are not recorded here.
            adjunct.computeStreamability(new ContextItemStaticInfoEE(Posture.STRIDING), null);
            // A caller-supplied sink lets a test inspect the output even when the run throws.
            sink ??= new Sink(ctx);
            var wm = new WatchManager(ctx.getController().makePipelineConfiguration());
            // flow selects a transmission flow, which needs the adjunct to be a
            // TransmissionAdjunct, since the cast throws otherwise. grouping is passed to
            // getWatchMaker.
            wm.addTrigger(flow ? ((TransmissionAdjunct)adjunct).makeTransmissionFlow(wm, adjunct.getExpression(), sink, ctx) : adjunct.getWatchMaker(grouping).makeWatch(wm, sink, ctx));
            // Parsing the document drives the watches, so all output is in the sink once send
            // returns.
            Sender.send(XmlSource(xml), wm, new ParseOptions());
            return sink.items;
        }

        /// <summary>
        /// Three x elements, one of them nested inside y, so a descendant step matches three times.
        /// </summary>
        private const string Doc = "<r><x/><y><x/></y><x/></r>";

        [Fact]
        public void AxisStepFollowsThePostureTableAndWatchesEachMatchingNode()
        {
            // Reasons accumulate across every Of call, so index 0 holds the first refusal, the one
            // from the crawling child step.
            var reasons = new java.util.ArrayList();
            string Of(int axis, NodeTest test, Posture p)
            {
                var step = new AxisExpression(axis, test);
                // The location set here is what the refusal reason quotes.
                step.setLocation(new Loc(null, 7, 1));
                var ps = StreamingAdjunct.makeStreamingAdjunct(ctx.getConfiguration(), step).computeStreamability(new ContextItemStaticInfoEE(p), reasons);
                return ps.getPosture() + "/" + ps.getSweep();
            }
            // Expected results in order: a child step from striding is striding and consuming, an
            // ancestor step is climbing and motionless, and a descendant x step is crawling. A
            // following step is grounded, and a child step from crawling is refused as roaming and
            // free-ranging.
            Assert.Equal(new[] { "STRIDING/CONSUMING", "CLIMBING/MOTIONLESS", "STRIDING/CONSUMING", "CRAWLING/CONSUMING", "GROUNDED/MOTIONLESS", "ROAMING/FREE_RANGING" },
                new[] { Of(CHILD, El("x"), Posture.STRIDING), Of(ANCESTOR, El("x"), Posture.CLIMBING), Of(DESCENDANT, new NodeKindTest(3), Posture.STRIDING),
                    Of(DESCENDANT, El("x"), Posture.STRIDING), Of(FOLLOWING, El("x"), Posture.GROUNDED), Of(CHILD, El("x"), Posture.CRAWLING) });
            Assert.Equal("Cannot use the child axis when context posture is CRAWLING (line 7)", reasons.get(0));
            Assert.Equal("x,x,x", Names(Stream(new AxisExpression(DESCENDANT, El("x")), Doc)));
            // From the document node, a child step with any node test yields only the root element
            // r.
            Assert.Equal("r", Names(Stream(new AxisExpression(CHILD, AnyNodeTest.getInstance()), Doc)));
            // With grouping set, the three descendant matches reach the sink as a single item.
            Assert.Single(Stream(new AxisExpression(DESCENDANT, El("x")), Doc, null, false, true));
        }

        private string AscentCall(SequenceType result, Posture posture, Expression arg, java.util.List reasons = null, Expression first = null)
        {
            // The first argument is the context item, or first when given, and the second is arg.
            // The call's posture and sweep are reported under the given context posture, and
            // refusals are added to reasons when a list is supplied.
            var call = new UserFunctionCall(new UserFunction(new[] { SequenceType.his, SequenceType.hhf }, result), first ?? new ContextItemExpression(), arg);
            var ps = StreamingAdjunct.makeStreamingAdjunct(ctx.getConfiguration(), call).computeStreamability(new ContextItemStaticInfoEE(posture), reasons);
            return ps.getPosture() + "/" + ps.getSweep();
        }

        [Fact]
        public void AscentCallInspectingTheContextIsClimbingOrGroundedByItsResultType()
        {
            SequenceType x = SequenceType.makeSequenceType(El("x"), 16384);
            // The result type decides the outcome. From a striding context, an hhf result is
            // grounded and a result of x elements is climbing, while a grounded context stays
            // grounded.
            Assert.Equal("GROUNDED/MOTIONLESS", AscentCall(SequenceType.hhf, Posture.STRIDING, new StringLiteral("a")));
            Assert.Equal("CLIMBING/MOTIONLESS", AscentCall(x, Posture.STRIDING, new StringLiteral("a")));
            Assert.Equal("GROUNDED/MOTIONLESS", AscentCall(x, Posture.GROUNDED, new StringLiteral("a")));
            // A nested call of the same kind as the first argument climbs just as the context item
            // does.
            Assert.Equal("CLIMBING/MOTIONLESS", AscentCall(x, Posture.STRIDING, new StringLiteral("k"), null, new UserFunctionCall(new UserFunction(new[] { SequenceType.his, SequenceType.hhf }, x), new ContextItemExpression(), new StringLiteral("k"))));
        }

        [Fact]
        public void LetOfTheInspectedContextRunsItsActionOnTheCapturedNodeAndLetBEvaluatesItsBindingFirst()
        {
            // A let in slot 0 binds the context item, and its action returns the variable.
            // TailExpression(let, 1) passes the single bound node through, and that node's kind is
            // checked.
            var let = new LetExpression(0, new ContextItemExpression());
            let.setAction(new VariableReference(let));
            Assert.Equal(9, ((NodeInfo)Assert.Single(Stream(new TailExpression(let, 1), Doc))).getNodeKind());
            // Analysis marks the binding operand's usage as INSPECTION.
            Assert.Equal(OperandUsage.INSPECTION, let.getSequenceOp().getUsage());
            // This second let uses slot 1. Its array puts the bound "a" in member 0 and the three
            // streamed x nodes in member 1.
            let = new LetExpression(1, new StringLiteral("a"));
            let.setAction(new SquareArrayConstructor(new VariableReference(let), new AxisExpression(DESCENDANT, El("x"))));
            var array = (SimpleArrayItem)Assert.Single(Stream(let, Doc));
            Assert.Equal("a", array.get(0).head().getStringValue());
            Assert.Equal(3, array.get(1).getLength());
        }

        [Fact]
        public void ArrayConstructorPutsTheStreamedMemberInPlace()
        {
            // The streamed operand is the middle member. The array keeps member order 1, then all
            // three x nodes together, then 3.
            var array = (SimpleArrayItem)Assert.Single(Stream(new SquareArrayConstructor(new Literal(new Int64Value(1)), new AxisExpression(DESCENDANT, El("x")), new Literal(new Int64Value(3))), Doc));
            Assert.Equal(3, array.arrayLength());
            Assert.Equal("1 x,x,x 3", array.get(0).head().getStringValue() + " " + Names(Enumerable.Range(0, 3).Select(array.get(1).itemAt)) + " " + array.get(2).head().getStringValue());
            // This part drives an array feed directly, without a document.
            var adjunct = (ArrayBlockAdjunct)StreamingAdjunct.makeStreamingAdjunct(ctx.getConfiguration(), new SquareArrayConstructor(new AxisExpression(DESCENDANT, El("x"))));
            adjunct.computeStreamability(new ContextItemStaticInfoEE(Posture.STRIDING), null);
            var sink = new Sink(ctx);
            ItemFeed feed = adjunct.makeItemFeed(null, sink, ctx);
            // Each open/append/close cycle produces one array. The second array's member holds
            // only "b", so nothing carries over from the first cycle.
            foreach (string item in new[] { "a", "b" })
            {
                feed.open(null);
                feed.append((Item)Str(item));
                feed.close();
            }
            Assert.Equal("b", ((SimpleArrayItem)sink.items[1]).get(0).head().getStringValue());
            Assert.Equal(1, ((SimpleArrayItem)sink.items[1]).get(0).getLength());
        }

        private sealed class ToFloat : Converter
        {
            /// <summary>
            /// Parses with the invariant culture, so "-3.5" becomes -3.5 under any locale. "NaN"
            /// parses to a float NaN.
            /// </summary>
            public override ConversionResult convert(AtomicValue v) => new FloatValue(float.Parse(v.getStringValue(), System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void AtomizerGivesStreamedElementsTheirTypedValuesAndConverterConvertsEachItem()
        {
            // The child step from the document matches the root a. Atomizing it gives the
            // concatenated text "-3.5", which spans the nested b, as xs:untypedAtomic.
            var data = new Atomizer(new AxisExpression(CHILD, El("a")));
            Assert.Equal("-3.5:xs:untypedAtomic", string.Join(" ", Stream(data, "<a>-<b>3</b>.5</a>").Select(i => i.getStringValue() + ":" + ((BuiltInAtomicType)((AtomicValue)i).getItemType()).getDescription())));
            // ToFloat turns the untyped value into a float, then FloatToInteger gives -3 for -3.5.
            var toInteger = new AtomicSequenceConverter(new AtomicSequenceConverter(data, new ToFloat()), Converter.FloatToInteger.INSTANCE);
            Assert.Equal(-3, ((IntegerValue)Assert.Single(Stream(toInteger, "<a>-<b>3</b>.5</a>"))).longValue());
            // NaN passes the float conversion but fails the integer one, which raises FOCA0002
            // while the stream runs.
            Assert.Equal("FOCA0002", Assert.Throws<XPathException>(() => Stream(toInteger, "<a>NaN</a>")).getErrorCodeLocalPart());
        }

        [Fact]
        public void TailSubsequenceAndSubscriptPassExactlyThePositionsTheyName()
        {
            Expression N(double d) => new Literal(new DoubleValue(d));
            Expression Subsequence(params Expression[] args) => new SystemFunctionCall(XPath31FunctionSet.getInstance().makeFunction("subsequence", args.Length), args);
            // Run applies a filter to a descendant step over a document holding 1 to 5, then
            // concatenates the string values that pass.
            string Run(System.Func<Expression, Expression> filter) =>
                string.Concat(Stream(filter(new AxisExpression(DESCENDANT, new NodeKindTest(3))), "<r><i>1</i><i>2</i><i>3</i><i>4</i><i>5</i></r>").Select(i => i.getStringValue()));
            // The tail from position 2 gives 2345.
            Assert.Equal("2345", Run(t => new TailExpression(t, 2)));
            // Start 2.6 rounds to 3, giving 345. Start 1.5 rounds to 2 with length 2, which covers
            // positions 2 and 3.
            Assert.Equal("345", Run(t => Subsequence(t, N(2.6))));
            Assert.Equal("23", Run(t => Subsequence(t, N(1.5), N(2))));
            // An infinite length keeps everything from position 4. A start of 4294967297, which is
            // 2^32 + 1, yields nothing; if it were wrapped to 32 bits it would become 1 and pass
            // every item.
            Assert.Equal("45", Run(t => Subsequence(t, N(4), N(double.PositiveInfinity))));
            Assert.Equal("", Run(t => Subsequence(t, N(4294967297))));
            // A subscript passes only its exact position. 1.5 names no position, so nothing
            // passes.
            Assert.Equal("4", Run(t => new SubscriptExpression(t, N(4))));
            Assert.Equal("", Run(t => new SubscriptExpression(t, N(1.5))));
            // In document order the second v is the inner one, and its typed value is "2".
            Assert.Equal("2", Assert.Single(Stream(new Atomizer(new SubscriptExpression(new AxisExpression(DESCENDANT, El("v")), N(2))), "<m><v>1<v>2</v>3</v><v>4</v></m>")).getStringValue());
        }

        [Fact]
        public void SwitchRunsTheMatchingCaseOrElseTheOtherwiseBranch()
        {
            // Switches on subject with cases a and b. a gives "A", b streams the descendant x
            // nodes, and any other value gives "none".
            List<Item> Run(Expression subject, bool flow = false) => Stream(new SwitchExpression(subject, new[] { (AtomicValue)Str("a"), (AtomicValue)Str("b") },
                new Expression[] { new StringLiteral("A"), new AxisExpression(DESCENDANT, El("x")) }, new StringLiteral("none")), Doc, null, flow);
            // Case b under a transmission flow yields all three x nodes.
            Assert.Equal("x,x,x", Names(Run(new StringLiteral("b"), true)));
            // An empty subject matches no case, so it takes the otherwise branch just as "z" does.
            Assert.Equal("A none none", string.Join(" ", new[] { Run(new StringLiteral("a")), Run(new StringLiteral("z")), Run(new Literal(EmptySequence.getInstance())) }.Select(r => Assert.Single(r).getStringValue())));
            // The matching branch streams the i elements, and atomizing gives each i's typed value
            // including the nested b text: "1" and "23".
            Assert.Equal("1 23", string.Join(" ", Stream(new Atomizer(new SwitchExpression(new StringLiteral("p"), new[] { (AtomicValue)Str("p") }, new Expression[] { new AxisExpression(DESCENDANT, El("i")) },
                new StringLiteral("none"))), "<r><i>1</i><i>2<b>3</b></i></r>").Select(i => i.getStringValue())));
        }

        private sealed class TracedStep : AxisExpression, Traceable
        {
            /// <summary>
            /// A descendant step marked Traceable, so that a TraceExpression around it reports to
            /// the listener.
            /// </summary>
            internal TracedStep(NodeTest test) : base(DESCENDANT, test) { }
        }

        // Logs "<" on enter and, on leave, how many items had reached the output and ">".
        private sealed class Listener : TraceListener
        {
            internal string log = "";
            internal Sink sink;
            public void enter(Traceable info, java.util.Map properties, XPathContext context) => log += "<";
            /// <summary>
            /// The count is read at leave time, so it shows how many items had reached the sink by
            /// each leave.
            /// </summary>
            public void leave(Traceable info) => log += sink.items.Count + ">";
        }

        [Fact]
        public void TraceWrapsEachItemAndSelectedNodeInTheListenersEnterAndLeave()
        {
            // The listener's sink is also the stream's sink, so the counts it logs come from the
            // traced run.
            var listener = new Listener { sink = new Sink(ctx) };
            ctx.getController().setTraceListener(listener);
            // Two x elements match, each wrapped in enter and leave, which logs <1><2>.
            Stream(new TraceExpression(new TracedStep(El("x"))), "<r><x>a</x><y/><x/></r>", listener.sink);
            // A fresh sink restarts the count, so the second run also logs <1><2>, and the whole
            // log reads "<1><2><1><2>".
            listener.sink = new Sink(ctx);
            Stream(new TraceExpression(new TracedStep(new NodeKindTest(3))), "<r><x>a</x><y/><x>b</x></r>", listener.sink);
            Assert.Equal("<1><2><1><2>", listener.log);
        }

        [Fact]
        public void RefusedCallsFailedBindingsAndUnstreamableExpressionsStopTheStream()
        {
            var reasons = new java.util.ArrayList();
            // A second argument that moves down from the context makes the call roaming, and the
            // reason blames the function's sweep.
            Assert.Equal("ROAMING/FREE_RANGING", AscentCall(SequenceType.hhf, Posture.STRIDING, new AxisExpression(CHILD, El("x")), reasons));
            Assert.Equal("The sweep of the function is not motionless", reasons.get(0));
            var let = new LetExpression(0, new ContextItemExpression());
            let.setAction(new SquareArrayConstructor(new AxisExpression(DESCENDANT, El("x")), new VariableReference(let)));
            // The adjunct is built directly and given the let, whose action uses the variable
            // after a consuming step. For that action the adjunct chooses an InversionWatchMaker.
            var adjunct = new LetExpressionAdjunct();
            adjunct.setExpression(let);
            adjunct.computeStreamability(new ContextItemStaticInfoEE(Posture.STRIDING), null);
            Assert.IsType<LetExpressionAdjunctB.InversionWatchMaker>(adjunct.getWatchMaker(false));
            // With this action, streaming fails with XPDY0002 before any item reaches the sink.
            let.setAction(new SquareArrayConstructor(new AxisExpression(DESCENDANT, El("x"))));
            var sink = new Sink(ctx);
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => Stream(let, Doc, sink)).getErrorCodeLocalPart());
            Assert.Empty(sink.items);
            // A tail of a string literal is not streamable from a striding context, so Stream
            // raises XTSE3430.
            Assert.Equal("XTSE3430", Assert.Throws<XPathException>(() => Stream(new TailExpression(new StringLiteral("a"), 2), Doc)).getErrorCodeLocalPart());
            var crawling = new Atomizer(new AxisExpression(DESCENDANT, El("x")));
            // Atomizing a crawling descendant step is refused. No location was set, so the reason,
            // stored at index 1, reports -1.
            StreamingAdjunct.makeStreamingAdjunct(ctx.getConfiguration(), crawling).computeStreamability(new ContextItemStaticInfoEE(Posture.STRIDING), reasons);
            Assert.Equal("Cannot atomize an operand whose posture is CRAWLING (line -1)", reasons.get(1));
            Assert.Equal("XTSE3430", Assert.Throws<XPathException>(() => Stream(crawling, Doc)).getErrorCodeLocalPart());
            // A TraceExprAdjunct that was never given an expression throws IllegalStateException
            // when its feed is opened.
            Assert.Throws<java.lang.IllegalStateException>(() => new TraceExprAdjunct().makeItemFeed(null, sink, ctx).open(new Terminator()));
        }

        [Fact]
        public void PredicateCallsLetBoundPositionsAxesAwayFromTheRootAndTwoConsumersGoTheirOwnWays()
        {
            var reasons = new java.util.ArrayList();
            string Of(Expression exp)
            {
                var ps = StreamingAdjunct.makeStreamingAdjunct(ctx.getConfiguration(), exp).computeStreamability(new ContextItemStaticInfoEE(Posture.STRIDING), reasons);
                return ps.getPosture() + "/" + ps.getSweep();
            }
            var call = new UserFunctionCall(new UserFunction(new[] { SequenceType.his, SequenceType.hhf }, SequenceType.hhf), new ContextItemExpression(), new StringLiteral("a"));
            // A subscript whose position comes from a call that inspects the context makes the
            // filter grounded and consuming.
            Assert.Equal("GROUNDED/CONSUMING", Of(new SubscriptExpression(new AxisExpression(DESCENDANT, El("x")), call)));
            // Both members consume the stream, so the array is refused as roaming and
            // free-ranging, and streaming it anyway throws InvalidOperationException.
            var two = new SquareArrayConstructor(new AxisExpression(DESCENDANT, El("x")), new AxisExpression(DESCENDANT, El("y")));
            Assert.Equal("ROAMING/FREE_RANGING", Of(two));
            Assert.Equal("Two operands of SquareArrayConstructor consume the streamed input (line -1)", reasons.get(0));
            Assert.Throws<System.InvalidOperationException>(() => Stream(two, Doc));
            // A switch runs only one branch, so the same two consuming steps, used as a case and
            // as the otherwise branch, are accepted as grounded and consuming.
            Assert.Equal("GROUNDED/CONSUMING", Of(new SwitchExpression(new StringLiteral("a"), new[] { (AtomicValue)Str("a") }, new[] { two.getOperand(0).getChildExpression() }, two.getOperand(1).getChildExpression())));
            // Skip binds a start position in the given slot and streams subsequence over the
            // descendant x nodes.
            LetExpression Skip(int slot, Expression bound)
            {
                var let = new LetExpression(slot, bound);
                let.setAction(new SystemFunctionCall(XPath31FunctionSet.getInstance().makeFunction("subsequence", 2), new Expression[] { new AxisExpression(DESCENDANT, El("x")), new VariableReference(let) }));
                return let;
            }
            // Binding 2 drops the first x, leaving 2 of the 3.
            Assert.Equal(2, Stream(Skip(1, new Literal(new Int64Value(2))), Doc).Count);
            // Binding the context item as the start position fails with XPDY0002.
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => Stream(Skip(2, new ContextItemExpression()), Doc)).getErrorCodeLocalPart());
        }
    }
}
