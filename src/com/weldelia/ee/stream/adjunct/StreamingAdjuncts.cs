/*
 * Streaming adjuncts that turn subscripts, subsequence() calls, tail expressions, switch
 * expressions and trace wrappers into push-style feeds. The filtering adjuncts build a Filter
 * whose matches(item, position) returns 0, 1 or 2 for a position before, inside or after the
 * wanted range. The switch adjunct chooses its action when a watch is made, by evaluating the
 * subject and looking it up in the case map. It then either inverts a consuming action, caching
 * the inversion per operand, or evaluates the action at once. The trace adjunct wraps each item or
 * streamed parent node in trace listener enter and leave calls.
 */
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.functions;
using net.sf.saxon.value;
using net.sf.saxon.expr.parser;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.sort;
using net.sf.saxon.lib;
using net.sf.saxon.pattern;
using net.sf.saxon.type;
using com.weldelia.ee.optim;
using java.util;
using java.lang;
using net.sf.saxon.trace;
using com.weldelia.ee.stream;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.om;
using com.weldelia.ee.stream.watch;

namespace com.weldelia.ee.stream.adjunct {



  // Class SubscriptExpressionAdjunct

  public class SubscriptExpressionAdjunct : com.weldelia.ee.stream.adjunct.FilteringAdjunct, com.weldelia.ee.stream.feed.FeedMaker {

    public SubscriptExpressionAdjunct() : base() {}

    public override com.weldelia.ee.stream.feed.FilteringFeed.Filter makeFilter(net.sf.saxon.expr.XPathContext context, com.weldelia.ee.stream.feed.ItemFeed @out) {
      SubscriptExpression exp = (SubscriptExpression)this.getExpression();
      NumericValue sub = (NumericValue)exp.getSubscriptExpression().evaluateItem(context);
      // A fractional subscript such as 2.5 selects nothing: -1 becomes both bounds, so any
      // position of 0 or more is past last and gets 2. A whole subscript such as 3 gives the
      // filter (3, 3), where only position 3 gets 1.
      int subInt = sub.isWholeNumber() ? (int)sub.round(0).longValue() : -1;
      return new com.weldelia.ee.stream.adjunct.SubsequenceStreamer.SubsequenceFilter(subInt, subInt);
    }

    public override com.weldelia.ee.stream.feed.FeedMaker getFeedMaker(int arg) {
      // Only operand 0, the sequence being indexed, is streamed through this filter; other
      // operands use the default feed maker.
      return arg == 0 ? this : this.getDefaultFeedMaker(arg);
    }
  }


  // Class SubsequenceStreamer

  public class SubsequenceStreamer : com.weldelia.ee.stream.adjunct.FilteringAdjunct, com.weldelia.ee.stream.feed.FeedMaker {

    public SubsequenceStreamer() : base() {}

    public override com.weldelia.ee.stream.feed.FilteringFeed.Filter makeFilter(net.sf.saxon.expr.XPathContext context, com.weldelia.ee.stream.feed.ItemFeed @out) {
      SystemFunctionCall functionCall = (SystemFunctionCall)this.getExpression();
      SystemFunction targetFunction = functionCall.getTargetFunction();
      NumericValue startVal = (NumericValue)functionCall.getArg(1).evaluateItem(context);
      // The start is rounded before use, so a start of 1.4 is treated as 1.
      int start = (int)startVal.round(0).getDoubleValue();
      int lastPosition;
      // Worked example: subsequence($s, 2, 3) gives start 2 and length 3, so lastPosition = 2 + 3
      // - 1 = 4, and positions 2 to 4 are passed.
      if (targetFunction.getArity() == 3) {
        NumericValue lengthVal = (NumericValue)functionCall.getArg(2).evaluateItem(context);
        double length = lengthVal.round(0).getDoubleValue();
        lastPosition = (int)(start + length - 1);
      } else {
        // The two-argument form has no upper bound, so matches never returns 2 and every item from
        // start onward passes.
        lastPosition = int.MaxValue;
      }
      return new com.weldelia.ee.stream.adjunct.SubsequenceStreamer.SubsequenceFilter(start, lastPosition);
    }

    public override com.weldelia.ee.stream.feed.FeedMaker getFeedMaker(int arg) {
      return arg == 0 ? this : this.getDefaultFeedMaker(arg);
    }

    // Class SubsequenceFilter

    public class SubsequenceFilter : FilteringFeed.Filter {
      /// <summary>
      /// Both bounds are inclusive positions, as compared in matches.
      /// </summary>
      private int first = 0;

      private int last = 0;

      public SubsequenceFilter(int first, int last) : base() {
        this.first = first;
        this.last = last;
      }

      /// <summary>
      /// Returns 0 below first, 1 from first through last, and 2 above last. With first 2 and last
      /// 4, positions 1, 3 and 5 give 0, 1 and 2.
      /// </summary>
      public virtual int matches(Item item, int position) {
        if (position < first) {
          return 0;
        }
        else if (position <= last) {
          return 1;
        }
        else {
          return 2;
        }
      }
    }
  }

  // Class SwitchAdjunct

  public class SwitchAdjunct : TransmissionAdjunct {

    // <summary>
    // The actionInversions map stores the inversion of each action expression. This is done lazily because
    // the action expressions frequently need runtime information to be evaluated. The keys are of class
    // Operand, rather than Expression, which is important because some action expressions might occur in
    // more than once place in the SwitchExpression (e.g. the action of several different-valued "cases".
    // The same computation can returns an answer different each time, so each use needs to be considered
    // independently.
    // </summary>

    private Map actionInversions = null;

    public SwitchAdjunct() : base() {}

    /// <summary>
    /// The returned maker holds this adjunct, so the inversion cache is shared by every watch it
    /// makes.
    /// </summary>
    public override WatchMaker getWatchMaker(bool forGrouping) {
      SwitchExpression expr = (SwitchExpression)this.getExpression();
      return new com.weldelia.ee.stream.adjunct.SwitchAdjunct.ValueWatchMaker(this, expr, forGrouping);
    }


    /// <summary>
    /// Picks one action per call from the runtime subject value. The outputter is opened here, and
    /// all action output then goes through quieter, which wraps it.
    /// </summary>
    private Trigger makeValueWatch(SwitchExpression expr, bool forGrouping, WatchManager watchManager, ItemFeed outputter, XPathContext context) {
      outputter.open(new Terminator());
      NoOpenFeed quieter = new NoOpenFeed(outputter, context);
      AtomicValue key = (AtomicValue)expr.getSubjectExpression().evaluateItem(context);
      Operand actionOperand;
      // An empty subject matches no case and falls through to the otherwise action.
      if (key == null) {
        actionOperand = expr.getOtherwiseOperand();
      } else {
        // The key is put in comparable form using the switch's collation and the context's
        // implicit timezone, so it can be looked up in the case map. The value found there is the
        // index of the action.
        AtomicMatchKey comparableKey = key.getXPathComparable(false, expr.getCollation(), context.getImplicitTimezone());
        Map caseMap = expr.getCaseMap();
        Integer hit = (Integer)caseMap.get(comparableKey);
        if (hit == null) {
          actionOperand = expr.getOtherwiseOperand();
        }
        else {
          actionOperand = expr.getAction(hit.intValue());
        }
      }
      Expression action = actionOperand.getChildExpression();
      Sweep actionSweep = Streamability.getSweep(action);
      // Only a consuming action has to be inverted into a watch; any other action is evaluated
      // straight away in the else branch.
      if (actionSweep == Sweep.CONSUMING) {
        // actionInversions is created in setExpression, so that must run before any watch is made.
        // Keys are operands, so one action expression used by several cases gets its own inversion
        // for each use.
        Inversion actionInversion = (Inversion)this.actionInversions.get(actionOperand);
        if (actionInversion == null) {
          actionInversion = Inversion.invertExpression(action, forGrouping, this.getConfiguration());
          this.actionInversions.put(actionOperand, actionInversion);
        }
        return actionInversion.getWatch(watchManager, quieter, context);
      } else {
        // The non-consuming action's whole result is written to quieter now. The returned trigger
        // uses an ErrorType node test and a SwallowingFeed, so anything that reaches it is
        // discarded.
        action.iterate(context).forEachOrFail(new SwitchAdjunct.AppendingConsumer(quieter));
        return new Trigger(new NodeTestPattern(ErrorType.getInstance()), new SwitchAdjunct.SwallowingFeed(quieter, context), context);
      }
    }


    internal class SwallowingFeed : com.weldelia.ee.stream.feed.ItemFeed
    {

      internal SwallowingFeed(ItemFeed nextFeed, XPathContext context) : base(nextFeed, context) {
      }

      public override void append(Item item) {
        // no action. This is used to swallow uncaptured items in the value of the switch expression.
      }

    }


    /// <summary>
    /// Defers to makeValueWatch, so the subject is evaluated for each watch with the context
    /// supplied at that time.
    /// </summary>
    private sealed class ValueWatchMaker : com.weldelia.ee.stream.watch.WatchMaker
    {

      private readonly SwitchAdjunct adjunct;

      private readonly SwitchExpression expression;

      private readonly bool forGrouping;

      internal ValueWatchMaker(SwitchAdjunct adjunct, SwitchExpression expression, bool forGrouping) : base() {
        this.adjunct = adjunct;
        this.expression = expression;
        this.forGrouping = forGrouping;
      }

      public Trigger makeWatch(WatchManager watchManager, ItemFeed outputter, XPathContext context) {
          return this.adjunct.makeValueWatch(this.expression, this.forGrouping, watchManager, outputter, context);
      }

    }


    /// <summary>
    /// Adapts forEachOrFail to a feed by appending each item it is given.
    /// </summary>
    private sealed class AppendingConsumer : net.sf.saxon.om.ItemConsumer
    {

      private readonly ItemFeed feed;

      internal AppendingConsumer(ItemFeed feed) {
        this.feed = feed;
      }

      public void accept(Item item) {
        this.feed.append(item);
      }

    }

    public override void setExpression(Expression expression) {
      base.setExpression(expression);
      // The map is sized by the number of cases. Setting a new expression replaces the map and
      // drops all cached inversions.
      this.actionInversions = new HashMap(((SwitchExpression)this.getExpression()).getCaseMap().size());
    }

    public override Trigger makeTransmissionFlow(WatchManager watchManager, Expression exp, ItemFeed @out, XPathContext context) {
      // Transmission uses the non-grouping form of the watch.
      WatchMaker watch = this.getWatchMaker(false);
      if (watch != null) {
        return watch.makeWatch(watchManager, @out, context);
      }
      else {
        throw new XPathException("Choose expression too complex for streaming", "XTSE3430");
      }
    }


    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
      // Delegates to the feed maker for argument -1.
      return this.getFeedMaker(-1).makeItemFeed(watchManager, @out, context);
    }
  }


  // Class TailExpressionAdjunct

  public class TailExpressionAdjunct : com.weldelia.ee.stream.adjunct.FilteringAdjunct {

    public TailExpressionAdjunct() : base() {}

    public override com.weldelia.ee.stream.feed.FilteringFeed.Filter makeFilter(net.sf.saxon.expr.XPathContext context, com.weldelia.ee.stream.feed.ItemFeed @out) {
      TailExpression exp = (TailExpression)this.getExpression();
      // Items before this start position are skipped and every later item passes.
      int start = exp.getStart();
      return new com.weldelia.ee.stream.adjunct.TailExpressionAdjunct.TailFilter(start);
    }


    private sealed class TailFilter : com.weldelia.ee.stream.feed.FilteringFeed.Filter
    {

      private readonly int start;

      internal TailFilter(int start) : base() {
        this.start = start;
      }

      /// <summary>
      /// Never returns 2, so the filter keeps passing items to the end of the input. With start 2,
      /// position 1 gives 0 and positions 2 and later give 1.
      /// </summary>
      public int matches(Item item, int position) {
          return com.weldelia.ee.stream.adjunct.TailExpressionAdjunct.matchesFrom(this.start, item, position);
      }

    }


    private static int matchesFrom(int start, Item item, int position) {
        return position >= start ? 1 : 0;
    }
  }

  // Class TraceExprAdjunct

  public class TraceExprAdjunct : com.weldelia.ee.stream.adjunct.TransmissionAdjunct, com.weldelia.ee.stream.feed.FeedMaker {

    public TraceExprAdjunct() : base() {}

    public override com.weldelia.ee.stream.feed.FeedMaker getFeedMaker(int arg) {
      // Operand 0 is traced through TraceFeed; other operands use the base feed maker.
      return arg == 0 ? this : base.getFeedMaker(arg);
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
      return new TraceExprAdjunct.TraceFeed(this.getExpression(), @out, context);
    }


    internal class TraceFeed : ItemFeed {
      internal Traceable info = null;

      internal TraceListener listener = null;

      internal TraceFeed(Expression expr, ItemFeed nextFeed, XPathContext context) : base(expr, nextFeed, context) {}

      /// <summary>
      /// Works out the traced component and the listener once, at open. A null listener means
      /// tracing is off, and the feed then only forwards.
      /// </summary>
      public override void open(Terminator terminator) {
        base.open(terminator);
        Expression expr = this.getExpression();
        if (expr is TraceExpression) {
          this.info = (Traceable)((TraceExpression)expr).getChild();
        } else if (expr is ComponentTracer) {
          this.info = (Traceable)((ComponentTracer)expr).getChild();
        } else {
          // Only a TraceExpression or a ComponentTracer can supply the Traceable reported to the
          // listener.
          throw new IllegalStateException();
        }
        if (this.getContext().getController().isTracing()) {
          this.listener = this.getContext().getController().getTraceListener();
        }
      }

      /// <summary>
      /// Each item gets its own enter and leave pair around being passed downstream.
      /// </summary>
      public override void append(Item item) {
        if (this.listener != null) {
          this.listener.enter(this.info, Collections.emptyMap(), this.getContext());
        }
        this.getNextOutputter().append(item);
        if (this.listener != null) {
          this.listener.leave(this.info);
        }
      }

      /// <summary>
      /// Unlike append, enter happens here and leave in endSelectedParentNode, so a single trace
      /// event spans the whole streamed node, including its content.
      /// </summary>
      public override net.sf.saxon.@event.Receiver startSelectedParentNode(FleetingParentNode node, net.sf.saxon.s9api.Location loc) {
        if (this.listener != null) {
          this.listener.enter(this.info, Collections.emptyMap(), this.getContext());
        }
        return this.getResult().startSelectedParentNode(node, loc);
      }

      public override void endSelectedParentNode(net.sf.saxon.s9api.Location loc) {
        if (this.listener != null) {
          this.listener.leave(this.info);
        }
        this.getResult().endSelectedParentNode(loc);
      }
    }
  }
}
