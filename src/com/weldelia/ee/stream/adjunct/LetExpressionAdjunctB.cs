/*
 * Streams a let expression by inverting its action and evaluating the variable up front instead of
 * streaming it. getWatchMaker prepends a push action whose SelfFeedMaker routes back to this
 * adjunct's makeItemFeed, then wraps the result in an InversionWatchMaker. The LetEvaluatingFeed
 * that makeItemFeed returns binds the variable in open, before any streamed event reaches it.
 * After that it passes selected nodes and items on to the next feed unless evaluation has failed.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.om;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.trans;
using java.lang;
using net.sf.saxon.expr;
using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.trans;
using Console = System.Console;
using Exception = System.Exception;

namespace com.weldelia.ee.stream.adjunct
{

	/// <summary>
	/// Transmission adjunct for a LetExpression; as in the streaming variant, getExpression is
	/// always cast to LetExpression.
	/// </summary>
	public class LetExpressionAdjunctB : TransmissionAdjunct
	{
		[LineNumberTable(new byte[]{159, 135, 98, 113, 104, 103, 103, 237, 70, 105, 104, 104})]
		[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			Expression action = ((LetExpression) getExpression()).getAction();
			// The action is inverted here, while the streaming adjunct inverts the sequence; this
			// feed evaluates the let's value itself instead of capturing it from the stream.
			Inversion inversion = Inversion.invertExpression(action, forGrouping, getConfiguration());
			Inversion copy = inversion.copy();
			Inversion.PushAction pushAction = new Inversion.PushAction();
			// SelfFeedMaker calls this adjunct's own makeItemFeed, so the feed at the head of the
			// inversion is a LetEvaluatingFeed.
			pushAction.feedMaker = new SelfFeedMaker(this);
			pushAction.pushMethod = 16;
			pushAction.streamingChildSequence = 0;
			copy.prepend(pushAction);
			return new InversionWatchMaker(this,copy);
		}

		[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
		[LineNumberTable(53)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			// Each call builds a new feed over the let expression that writes to out.
			return new LetEvaluatingFeed(this, getExpression(), @out, context);
		}

		[LineNumberTable(24)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LetExpressionAdjunctB()
		{
		}

		[EnclosingMethod(null, "getWatchMaker", "(Z)Lcom.weldelia.ee.stream.watch.WatchMaker;")]
		[SpecialName]
		internal class SelfFeedMaker : Object, FeedMaker
		{
			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal LetExpressionAdjunctB outer;

			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[LineNumberTable(36)]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public virtual ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
			{
				return outer.makeItemFeed(watchManager, @out, context);
			}

			[LineNumberTable(33)]
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal SelfFeedMaker(LetExpressionAdjunctB outer)
			{
				this.outer = outer;
			}
		}

		[EnclosingMethod(null, "getWatchMaker", "(Z)Lcom.weldelia.ee.stream.watch.WatchMaker;")]
		[SpecialName]
		internal class InversionWatchMaker : Object, WatchMaker
		{
			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal Inversion inversion;

			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal LetExpressionAdjunctB outer;

			[LineNumberTable(42)]
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal InversionWatchMaker(LetExpressionAdjunctB outer, Inversion inversion)
			{
				this.outer = outer;
				this.inversion = inversion;
			}

			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[LineNumberTable(45)]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public virtual Trigger makeWatch(WatchManager watchman, ItemFeed output, XPathContext context)
			{
				return inversion.getWatch(watchman, output, context);
			}
		}

		[SpecialName]
		[EnclosingMethod(null, "makeItemFeed", "(Lcom.weldelia.ee.stream.watch.WatchManager;Lcom.weldelia.ee.stream.feed.ItemFeed;Lnet.sf.saxon.expr.XPathContext;)Lcom.weldelia.ee.stream.feed.ItemFeed;")]
		internal class LetEvaluatingFeed : ItemFeed
		{
			private XPathContext context;

			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal LetExpressionAdjunctB outer;

			[LineNumberTable(new byte[]{3, 147})]
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal LetEvaluatingFeed(LetExpressionAdjunctB outer, Expression parent, ItemFeed output, XPathContext context) : base(parent, output, context)
			{
				this.outer = outer;
				// The field holds what getContext returns after the base constructor has run, so
				// open binds the variable in that context.
				this.context = getContext();
			}

			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[MethodImpl(MethodImplOptions.NoInlining)]
			[LineNumberTable(new byte[]
			{
				9,
				135,
				119,
				191,
				15,
				2,
				97,
				135
			})]
			public override void open(Terminator term)
			{
				// base.open runs first, and then the value returned by eval on the let expression
				// is stored in its local slot, so the variable is bound before any node or item
				// arrives.
				base.open(term);
				try
				{
					Sequence value = ((LetExpression) getExpression()).eval(context);
					context.setLocalVariable(((LetExpression) getExpression()).getLocalSlotNumber(), value);
				}
				catch (XPathException exception)
				{
					// An XPathException is reported through dynamicError instead of being thrown
					// out of open; the event methods below check hasFailed and drop their input.
					dynamicError(exception);
				}
			}

			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[LineNumberTable(new byte[]
			{
				20,
				104,
				144
			})]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override Receiver startSelectedParentNode(FleetingParentNode node, Location loc)
			{
				// While the feed is in the failed state, nothing is forwarded and null is returned
				// in place of a receiver for the node's content.
				return !hasFailed() ? getResult().startSelectedParentNode(node, loc) : null;
			}

			[LineNumberTable(new byte[]{28, 104, 142})]
			[MethodImpl(MethodImplOptions.NoInlining)]
			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			public override void append(Item item)
			{
				// Items go to getNextOutputter, while the start and end of selected nodes go to
				// getResult.
				if (!hasFailed())
				{
					getNextOutputter().append(item);
				}
			}

			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[MethodImpl(MethodImplOptions.NoInlining)]
			[LineNumberTable(new byte[]
			{
				35,
				104,
				142
			})]
			public override void endSelectedParentNode(Location loc)
			{
				// Skipped under the same failure check as startSelectedParentNode.
				if (!hasFailed())
				{
					getResult().endSelectedParentNode(loc);
				}
			}
		}
	}
}
