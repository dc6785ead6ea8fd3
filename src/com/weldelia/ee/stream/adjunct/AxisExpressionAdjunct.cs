/*
 * Decides how an axis step behaves under streaming and turns the step into watches.
 * computeStreamability maps the context posture and the axis to a result posture and sweep, and
 * records a reason whenever the step would be free-ranging. toStreamingPattern and getWatchMaker
 * turn forward steps into a pattern. A PatternWatchMaker then builds a Trigger on that pattern;
 * for grouping, the trigger's output first passes through a filter that keeps only the item at
 * position 1.
 */
using java.util;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using com.weldelia.ee.stream;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.trans;

namespace com.weldelia.ee.stream.adjunct
{
    public class AxisExpressionAdjunct : StreamingAdjunct
    {
        //@Override - inherit javadoc

        public override Pattern toStreamingPattern(Configuration config)
        {
            AxisExpression exp = (AxisExpression)getExpression();
            int axis = exp.getAxis();
            // Only forward axes become patterns: the step is rewritten as ./step on a copy of the
            // expression and compiled with toPattern; reverse axes, and any XPathException, yield
            // null.
            if (AxisInfo.isForwards[axis])
            {
                try
                {
                    return new SlashExpression(new ContextItemExpression(), exp.copy(new RebindingMap())).toPattern(config);
                }
                catch (XPathException)
                {
                    //shouldn't happen
                }
            }
            return null;
        }

        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Configuration config = getConfiguration();
            List reasons = new ArrayList();
            // The reasons gathered while building the pattern are not passed on; when the pattern
            // is null, no watch maker is made and null is returned.
            Pattern pat = StreamingPatternMaker.makeStreamingPattern(getExpression(), config, reasons);
            if (pat != null)
            {
                return new PatternWatchMaker(forGrouping, pat);
            }
            return null;
        }

        private static Trigger makeTrigger(bool forGrouping, Pattern pattern, WatchManager wm, ItemFeed next, XPathContext context)
        {
            // For grouping, the FilteringFeed with GroupingFilter sits between the trigger and
            // next, so only the item at position 1 reaches next.
            if (forGrouping)
            {
                next = new FilteringFeed(next, context, new GroupingFilter());
            }
            return new Trigger(pattern, next, context);
        }

        //@Override
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, List reasons)
        {
            AxisExpression exp = (AxisExpression)getExpression();
            Posture parentPosture = contextInfo.getContextItemPosture();
            int axis = exp.getAxis();
            NodeTest test = exp.getNodeTest();

            // A grounded context makes the step grounded and motionless whatever the axis, and a
            // roaming context makes it roaming and free-ranging; neither case adds a reason.
            if (parentPosture == Posture.GROUNDED)
            {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }
            else if (parentPosture == Posture.ROAMING)
            {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            else if (parentPosture == Posture.CLIMBING)
            {
                // From a climbing context, only the upward and self axes stay climbing and
                // motionless, attribute and namespace give striding, and any other axis, such as
                // child, is rejected with a reason.
                switch (axis)
                {
                    case AxisInfo.ANCESTOR:
                    case AxisInfo.ANCESTOR_OR_SELF:
                    case AxisInfo.PARENT:
                    case AxisInfo.SELF:
                        return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
                    case AxisInfo.ATTRIBUTE:
                    case AxisInfo.NAMESPACE:
                        return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
                    default:
                        addFreeRangingMessage(exp, axis, parentPosture, reasons);
                        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            else if (parentPosture == Posture.STRIDING)
            {
                // From a striding context, child consumes and stays striding, while descendant and
                // descendant-or-self consume and turn crawling; for example, descendant::* gives
                // CRAWLING and CONSUMING.
                switch (axis)
                {
                    case AxisInfo.ANCESTOR:
                    case AxisInfo.ANCESTOR_OR_SELF:
                    case AxisInfo.PARENT:
                        return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
                    case AxisInfo.ATTRIBUTE:
                    case AxisInfo.NAMESPACE:
                    case AxisInfo.SELF:
                        return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
                    case AxisInfo.CHILD:
                        return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
                    case AxisInfo.DESCENDANT:
                    case AxisInfo.DESCENDANT_OR_SELF:
                        // When Streamability.isChildlessNodeKind accepts the node test, the result
                        // stays striding instead of crawling.
                        if (Streamability.isChildlessNodeKind(test))
                        {
                            return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
                        }
                        else
                        {
                            return new PostureAndSweep(Posture.CRAWLING, Sweep.CONSUMING);
                        }
                    default:
                        addFreeRangingMessage(exp, axis, parentPosture, reasons);
                        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            else if (parentPosture == Posture.CRAWLING)
            {
                // From a crawling context, the downward axes are allowed only when the node test
                // passes isChildlessNodeKind; otherwise the break falls through to the
                // free-ranging result, as do all axes not listed.
                switch (axis)
                {
                    case AxisInfo.ANCESTOR:
                    case AxisInfo.ANCESTOR_OR_SELF:
                    case AxisInfo.PARENT:
                        return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
                    case AxisInfo.ATTRIBUTE:
                    case AxisInfo.NAMESPACE:
                        return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
                    case AxisInfo.SELF:
                        return new PostureAndSweep(Posture.CRAWLING, Sweep.MOTIONLESS);
                    case AxisInfo.CHILD:
                    case AxisInfo.DESCENDANT:
                    case AxisInfo.DESCENDANT_OR_SELF:
                        if (Streamability.isChildlessNodeKind(test))
                        {
                            return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
                        }
                        break;
                }
                addFreeRangingMessage(exp, axis, parentPosture, reasons);
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            else
            {
                // how did you get here?
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }

        private static void addFreeRangingMessage(Expression exp, int axis, Posture parentPosture, List reasons)
        {
            // A null reasons list is allowed; the message is then dropped, and the caller gets
            // only the posture and sweep.
            if (reasons != null)
            {
                // The message names the axis, the context posture and the source line, for example
                // the child axis under a crawling context.
                reasons.add("Cannot use the " + AxisInfo.axisName[axis]
                    + " axis when context posture is " + parentPosture
                    + " (line " + exp.getLocation().getLineNumber() + ')');
            }
        }

        /// <summary>
        /// Holds the grouping flag and the pattern chosen in getWatchMaker, so that each makeWatch
        /// call can build a fresh Trigger through makeTrigger.
        /// </summary>
        private sealed class PatternWatchMaker : WatchMaker
        {
            private readonly bool forGrouping;
            private readonly Pattern pattern;

            public PatternWatchMaker(bool forGrouping, Pattern pat)
            {
                this.forGrouping = forGrouping;
                this.pattern = pat;
            }

            public /*@NotNull*/ Trigger makeWatch(/*@NotNull*/ WatchManager wm, /*@NotNull*/ ItemFeed next, /*@NotNull*/ XPathContext context)
            {
                return makeTrigger(forGrouping, pattern, wm, next, context);
            }
        }

        private sealed class GroupingFilter : FilteringFeed.Filter
        {
            public int matches(Item item, int position)
            {
                // Only the item at position 1 is selected (1), and every later position is past the end (2).
                return position != 1 ? 2 : 1;
            }
        }
    }
}
