using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.trans;
using java.util;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.oper;
using net.sf.saxon.functions;
using net.sf.saxon.ma.arrays;
using net.sf.saxon.om;
using net.sf.saxon.pattern;

namespace com.weldelia.ee.stream.adjunct
{
    // What an expression does in a streamed evaluation: its streamability, and the watch or feeds that evaluate it.
    public class StreamingAdjunct
    {
        private Expression expression;
        private Configuration config;

        public Expression getExpression() => expression;
        public virtual void setExpression(Expression expression) => this.expression = expression;
        public Configuration getConfiguration() => config;

        // The engine's own analysis and inversion (byEngine) take LetExpressionAdjunct for a let of the context item; its
        // fallback asks without, and gets LetExpressionAdjunctB.
        public static StreamingAdjunct makeStreamingAdjunct(Configuration config, Expression exp, bool byEngine = false)
        {
            StreamingAdjunct adjunct = exp switch
            {
                AxisExpression => new AxisExpressionAdjunct(),
                LetExpression let when byEngine && let.getSequence() is ContextItemExpression => new LetExpressionAdjunct(),
                LetExpression => new LetExpressionAdjunctB(),
                Atomizer => new AtomizerAdjunct(),
                UserFunctionCall => new AscentFunctionCallAdjunct(),
                SquareArrayConstructor => new ArrayBlockAdjunct(),
                AtomicSequenceConverter => new AtomicSequenceConverterAdjunct(),
                SubscriptExpression => new SubscriptExpressionAdjunct(),
                SystemFunctionCall call when call.getTargetFunction() is Subsequence => new SubsequenceStreamer(),
                TailExpression => new TailExpressionAdjunct(),
                SwitchExpression => new SwitchAdjunct(),
                TraceExpression or ComponentTracer => new TraceExprAdjunct(),
                _ => new StreamingAdjunct()
            };
            adjunct.config = config;
            adjunct.setExpression(exp);
            return adjunct;
        }

        // The context item has the posture of the context; other expressions follow the general rules.
        public virtual PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, List reasons) => expression is ContextItemExpression
            ? new PostureAndSweep(contextInfo.getContextItemPosture(), Sweep.MOTIONLESS)
            : Streamability.generalStreamabilityRules(expression, (expression as ExpressionWithOperands)?.getOperanda() ?? new OperandArray(expression, new Expression[0]), contextInfo, reasons, config);

        // An adjunct that makes feeds streams as its operand's watch followed by its own feed.
        public virtual WatchMaker getWatchMaker(bool forGrouping)
        {
            if (this is FeedMaker) return new FlowMaker(this);
            Pattern pattern = StreamingPatternMaker.makeStreamingPattern(expression, config, null);
            return pattern == null ? null : new PatternWatchMaker(pattern);
        }

        // The context item of a streamed evaluation is the root of the streamed document.
        public virtual Pattern toStreamingPattern(Configuration config) => expression is ContextItemExpression ? new AxisStepPattern(AxisInfo.SELF, AnyNodeTest.getInstance()) : null;

        public virtual FeedMaker getFeedMaker(int arg) => this as FeedMaker ?? getDefaultFeedMaker(arg);
        protected FeedMaker getDefaultFeedMaker(int arg) => new PassingFeedMaker();

        // The streamed operand: the first whose sweep is consuming.
        public static int findConsumingArg(Expression exp, int previous)
        {
            if (previous >= 0) return previous;
            int i = 0;
            for (Iterator it = exp.operands().iterator(); it.hasNext(); i++)
                if (Streamability.getSweep(((Operand)it.next()).getChildExpression()) == Sweep.CONSUMING) return i;
            return -1;
        }

        // The watch for the streamed operand of exp, whose items reach the output through this adjunct's feed.
        public virtual Trigger makeTransmissionFlow(WatchManager watchManager, Expression exp, ItemFeed @out, XPathContext context)
        {
            int arg = findConsumingArg(exp, -1);
            if (arg < 0) throw new net.sf.saxon.trans.XPathException(exp.getExpressionName() + " has no streamed operand", "XTSE3430");
            Expression streamed = ((ExpressionWithOperands)exp).getOperand(arg).getChildExpression();
            return Inversion.invertExpression(streamed, false, context.getConfiguration()).getWatch(watchManager, getFeedMaker(arg).makeItemFeed(watchManager, @out, context), context);
        }

        private sealed class FlowMaker : WatchMaker
        {
            private readonly StreamingAdjunct adjunct;
            internal FlowMaker(StreamingAdjunct adjunct) { this.adjunct = adjunct; }
            public Trigger makeWatch(WatchManager watchManager, ItemFeed next, XPathContext context) => adjunct.makeTransmissionFlow(watchManager, adjunct.getExpression(), next, context);
        }

        private sealed class PatternWatchMaker : WatchMaker
        {
            private readonly Pattern pattern;
            internal PatternWatchMaker(Pattern pattern) { this.pattern = pattern; }
            public Trigger makeWatch(WatchManager watchManager, ItemFeed next, XPathContext context) => new Trigger(pattern, next, context);
        }

        // For an argument whose items the expression passes on unchanged.
        private sealed class PassingFeedMaker : FeedMaker
        {
            public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed next, XPathContext context) => new ItemFeed(null, next, context);
        }
    }

    // An expression that passes on the items of its streamed operand through the feed it makes.
    public abstract class TransmissionAdjunct : StreamingAdjunct
    {
        public abstract ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context);
    }

    // Passes on the items of its streamed operand that its filter selects by position.
    public abstract class FilteringAdjunct : TransmissionAdjunct, FeedMaker
    {
        public abstract FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out);
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) => new FilteringFeed(@out, context, () => makeFilter(context, @out));
    }

    // Applies an action to each item of its streamed operand.
    public abstract class ComposingAdjunct : StreamingAdjunct
    {
        public abstract ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context);
    }
}
