using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.weldelia.ee.stream.adjunct;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.trans;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.oper;
using net.sf.saxon.pattern;
using net.sf.saxon.trans;

namespace com.weldelia.ee.stream
{
    public enum Posture { GROUNDED, CLIMBING, STRIDING, CRAWLING, ROAMING, FREE_CONSUMPTION }

    // In increasing order; an inspected node is looked at (name, attributes) without reading its content.
    public enum Sweep { MOTIONLESS, INSPECTION, CONSUMING, FREE_RANGING }

    public class PostureAndSweep
    {
        public static readonly PostureAndSweep ROAMING_AND_FREE_RANGING = new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING),
            GROUNDED_AND_MOTIONLESS = new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
        private readonly Posture posture;
        private readonly Sweep sweep;
        public PostureAndSweep(Posture posture, Sweep sweep) { this.posture = posture; this.sweep = sweep; }
        public Posture getPosture() => posture;
        public Sweep getSweep() => sweep;
    }

    public static class Streamability
    {
        // The sweep each operand was given when its parent expression was analysed.
        private static readonly ConditionalWeakTable<Expression, PostureAndSweep> analysed = new ConditionalWeakTable<Expression, PostureAndSweep>();

        public static Sweep getSweep(Expression exp) => analysed.TryGetValue(exp, out PostureAndSweep ps) ? ps.getSweep() : Sweep.MOTIONLESS;

        public static bool isChildlessNodeKind(NodeTest test) => test is NodeKindTest k && k.getNodeKind() != 1 && k.getNodeKind() != 9;

        // Each operand is analysed in the same context; a streamed node that is absorbed is consumed, one navigated from or
        // atomized while crawling or climbing is free-ranging, one inspected is not read. The expression is grounded unless
        // it inspects a streamed node, whose posture it then has, and it consumes if one operand does; two cannot both read
        // the one pass over the input, but only one of a switch's actions runs.
        public static PostureAndSweep generalStreamabilityRules(Expression exp, OperandArray operands, ContextItemStaticInfoEE contextInfo, java.util.List reasons, Configuration config = null)
        {
            Posture posture = Posture.GROUNDED;
            Sweep sweep = Sweep.MOTIONLESS;
            int consumer = -1;
            for (int i = 0; i < operands.getNumberOfOperands(); i++)
            {
                Operand op = operands.getOperand(i);
                PostureAndSweep ps = StreamingAdjunct.makeStreamingAdjunct(config, op.getChildExpression(), true).computeStreamability(contextInfo, reasons);
                Sweep s = ps.getPosture() == Posture.GROUNDED ? ps.getSweep()
                    : ps.getPosture() == Posture.ROAMING || op.getUsage() == OperandUsage.NAVIGATION ? Sweep.FREE_RANGING
                    : (Sweep)System.Math.Max((int)ps.getSweep(), (int)(op.getUsage() == OperandUsage.INSPECTION ? Sweep.INSPECTION : Sweep.CONSUMING));
                if (exp is Atomizer && ps.getPosture() is Posture.CRAWLING or Posture.CLIMBING)
                {
                    reasons?.add("Cannot atomize an operand whose posture is " + ps.getPosture() + " (line " + exp.getLocation().getLineNumber() + ')');
                    s = Sweep.FREE_RANGING;
                }
                analysed.AddOrUpdate(op.getChildExpression(), new PostureAndSweep(ps.getPosture(), s));
                if (s == Sweep.FREE_RANGING) return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                int group = exp is SwitchExpression && i > 0 ? 1 : i;
                if (s == Sweep.CONSUMING && consumer >= 0 && consumer != group)
                {
                    reasons?.add("Two operands of " + exp.getExpressionName() + " consume the streamed input (line " + exp.getLocation().getLineNumber() + ')');
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
                if (s == Sweep.CONSUMING) { sweep = s; consumer = group; }
                if (s == Sweep.INSPECTION && posture == Posture.GROUNDED) posture = ps.getPosture();
            }
            return new PostureAndSweep(posture, sweep);
        }
    }

    public static class StreamingPatternMaker
    {
        public static Pattern makeStreamingPattern(Expression exp, Configuration config, java.util.List reasons) =>
            StreamingAdjunct.makeStreamingAdjunct(config, exp).toStreamingPattern(config);
    }

    // The push form of an expression: the watch for the streamed nodes it selects, and the feeds that take them to the output.
    public class Inversion
    {
        private readonly WatchMaker watch;
        private List<PushAction> actions = new List<PushAction>();
        private Inversion(WatchMaker watch) { this.watch = watch; }

        public static Inversion invertExpression(Expression exp, bool forGrouping, Configuration config = null) =>
            new Inversion(StreamingAdjunct.makeStreamingAdjunct(config, exp, true).getWatchMaker(forGrouping) ?? throw new XPathException(exp.getExpressionName() + " cannot be streamed", "XTSE3430"));

        public Inversion copy() => new Inversion(watch) { actions = new List<PushAction>(actions) };
        public void prepend(PushAction action) => actions.Insert(0, action);

        // The first action is the outermost: its feed writes to the output, and each later one feeds the one before.
        public Trigger getWatch(WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            foreach (PushAction action in actions) output = action.feedMaker.makeItemFeed(watchManager, output, context);
            return watch.makeWatch(watchManager, output, context);
        }

        public class PushAction
        {
            public FeedMaker feedMaker;
            public int pushMethod;
            public int streamingChildSequence;
        }
    }

    // Handed to each feed as it opens.
    public class Terminator { }
}
