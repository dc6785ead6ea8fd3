/*
 * Decides how a let expression is streamed and builds the watch machinery for it.
 * computeStreamability may relabel the binding's sequence operand as INSPECTION when the sequence
 * is the context item and no reference to the variable uses it in any other way. getWatchMaker
 * reads the sequence's sweep to choose between its own inversion path and a generic adjunct. On
 * the inversion path, SequenceCapturingFeed collects the streamed events of the sequence into an
 * in-memory sequence. When that feed closes, it binds the sequence to the let variable's slot and
 * only then pushes the action's result to the destination.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.om;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.trans;
using java.lang;
using java.util;
using net.sf.saxon.expr;
using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using Console = System.Console;
using Exception = System.Exception;

namespace com.weldelia.ee.stream.adjunct
{

	/// <summary>
	/// Streaming adjunct for a LetExpression: getExpression is cast to LetExpression in every
	/// method, so it has to be attached to one.
	/// </summary>
	public class LetExpressionAdjunct : StreamingAdjunct
	{
		[Signature("(Lcom/weldelia/ee/trans/ContextItemStaticInfoEE;Ljava/util/List<Ljava/lang/String;>;)Lcom/weldelia/ee/stream/PostureAndSweep;")]
		[LineNumberTable(new byte[]{160, 99, 108, 110, 172, 143, 176})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, List reasons)
		{
			LetExpression expr = (LetExpression) getExpression();
			// Three conditions must all hold: the bound sequence is the context item itself, the
			// context item's posture is anything but FREE_CONSUMPTION, and no reference to the
			// variable inside the action has a usage other than INSPECTION. For example, in let $x
			// := . return f($x), the sequence operand is relabelled only if the operand holding $x
			// is marked INSPECTION; if it were ABSORPTION, nothing changes.
			if (expr.getSequence() is ContextItemExpression && contextInfo.getContextItemPosture() != Posture.FREE_CONSUMPTION && !hasNonInspectionUsage(expr, expr.getAction()))
			{
				// The usage is changed before base.computeStreamability is called, so the base
				// computation runs with the new usage already in place.
				expr.getSequenceOp().setUsage(OperandUsage.INSPECTION);
			}
			return base.computeStreamability(contextInfo, reasons);
		}

		[LineNumberTable(new byte[]{159, 135, 162, 113, 113, 141, 104, 104, 103, 238, 160, 85, 105, 104, 105, 235, 74, 97, 43, 135})]
		[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			Expression sequence = ((LetExpression) getExpression()).getSequence();
			Expression action = ((LetExpression) getExpression()).getAction();
			// Only a sequence whose sweep is INSPECTION takes the inversion path below; any other
			// sweep falls through to a generic adjunct.
			if (Streamability.getSweep(sequence) == Sweep.INSPECTION)
			{
      // Here the sequence, not the action, is inverted, because the sequence's streamed output is
      // what the capturing feed collects.
      Inversion inversion = Inversion.invertExpression(sequence, forGrouping, getConfiguration());
      Inversion copy = inversion.copy();
      Inversion.PushAction pushAction = new Inversion.PushAction();
      // The push action is prepended to the copy, not to the inversion returned by
      // invertExpression. Its feed maker carries the action, so the action can be evaluated once
      // the sequence has been captured.
      pushAction.feedMaker = new ActionFeedMaker(this,action);
      pushAction.pushMethod = 16;
      pushAction.streamingChildSequence = 0;
      copy.prepend(pushAction);
      return new InversionWatchMaker(this,copy);
			}
			// Otherwise makeStreamingAdjunct builds another adjunct for the same expression, and
			// its watch maker is returned with forGrouping passed through unchanged.
			StreamingAdjunct adjunct = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), getExpression());
			return adjunct.getWatchMaker(forGrouping);
		}

		/// <summary>
		/// Walks the operand tree of expr depth first and returns true as soon as it meets a
		/// VariableReference bound to var through an operand whose usage is not INSPECTION.
		/// Bindings are compared by reference, so a reference to some other variable never counts.
		/// False is returned only after every operand has been visited, and an expression with no
		/// operands gives false at once.
		/// </summary>
		[LineNumberTable(new byte[]{160, 113, 127, 4, 109, 116, 108, 98, 111, 162, 111, 162, 101})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool hasNonInspectionUsage(LetExpression var, Expression expr)
		{
			
			Iterator iterator = expr.operands().iterator();
			while (true)
			{
				if (!iterator.hasNext())
				{
					break;
				}
      Operand operand = (Operand) iterator.next();
				if (operand.getChildExpression() is VariableReference)
				{
        // A matching reference whose usage is INSPECTION does not end the search; the walk still
        // descends into its children and then moves to the next operand.
        if (((VariableReference) operand.getChildExpression()).getBinding() == var && operand.getUsage() != OperandUsage.INSPECTION)
        {
         return true;
        }
				if (hasNonInspectionUsage(var, operand.getChildExpression()))
				{
					return true;
				}
				}
				else if (hasNonInspectionUsage(var, operand.getChildExpression()))
				{
					return true;
				}
			}
			return false;
		}

		[EnclosingMethod(null, "getWatchMaker", "(Z)Lcom.weldelia.ee.stream.watch.WatchMaker;")]
		[SpecialName]
		internal class ActionFeedMaker : Object, FeedMaker
		{
			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal Expression action;

			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal LetExpressionAdjunct outer;

			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[LineNumberTable(41)]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public virtual ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
			{
				// The let expression is the feed's parent, and the same downstream feed is passed
				// both as the base output and as the destination the action writes to.
				return new SequenceCapturingFeed(this, this.outer.getExpression(), @out, context, watchManager,@out);
			}

			[LineNumberTable(38)]
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal ActionFeedMaker(LetExpressionAdjunct outer, Expression action)
			{
				this.outer = outer;
				this.action = action;
			}

			[SpecialName]
			[EnclosingMethod(null, "makeItemFeed", "(Lcom.weldelia.ee.stream.watch.WatchManager;Lcom.weldelia.ee.stream.feed.ItemFeed;Lnet.sf.saxon.expr.XPathContext;)Lcom.weldelia.ee.stream.feed.ItemFeed;")]
			internal class SequenceCapturingFeed : ItemFeed
			{
				/// <summary>
				/// Collector and writer are created in open, which therefore has to run before any
				/// event method, since all of them write through writer.
				/// </summary>
				private SequenceCollector collector;

				private ComplexContentOutputter writer;

				[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
				internal WatchManager watchManager;

				[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
				internal ItemFeed destination;

				[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
				internal ActionFeedMaker owner;

				[LineNumberTable(41)]
				[MethodImpl(MethodImplOptions.NoInlining)]
				internal SequenceCapturingFeed(ActionFeedMaker outer, Expression parent, ItemFeed output, XPathContext context, WatchManager watchManager, ItemFeed destination) : base(parent, output, context)
				{
					this.owner = outer;
					this.watchManager = watchManager;
					this.destination = destination;
				}

				[LineNumberTable(new byte[]
				{
					159,
					189,
					103,
					118,
					113
				})]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void open(Terminator term)
				{
					base.open(term);
					// A new collector on each open means each pass starts from an empty sequence
					// instead of adding to the items of an earlier one.
					collector = new SequenceCollector(this.watchManager.getPipelineConfiguration());
					writer = new ComplexContentOutputter(collector);
				}

				[LineNumberTable(new byte[]{4, 110})]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void startDocument(int properties)
				{
					// This and the event methods below forward their arguments unchanged to
					// writer, which builds items in collector instead of passing them to the
					// output feed.
					writer.startDocument(properties);
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[LineNumberTable(new byte[]{9, 114})]
				public override void startElement(NodeName nodeName, SchemaType type, Location location, int properties)
				{
					writer.startElement(nodeName, type, location, properties);
				}

				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[LineNumberTable(new byte[]{14, 118})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void startElement(NodeName nodeName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
				{
					writer.startElement(nodeName, type, attributes, namespaces, location, properties);
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[LineNumberTable(new byte[]{19, 109})]
				public override void endDocument()
				{
					writer.endDocument();
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[LineNumberTable(new byte[]{24, 112})]
				public override void @namespace(string prefix, string uri, int properties)
				{
					writer.@namespace(prefix, uri, properties);
				}

				[LineNumberTable(new byte[]
				{
					159,
					123,
					170,
					127,
					11
				})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				public override void attribute(NodeName attName, SimpleType type, CharSequence value, Location location, int properties)
				{
					writer.attribute(attName, type, value, location, properties);
				}

				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				[LineNumberTable(new byte[]{34, 109})]
				public override void endElement()
				{
					writer.endElement();
				}

				[LineNumberTable(new byte[]
				{
					159,
					120,
					106,
					127,
					7
				})]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void characters(CharSequence chars, Location location, int properties)
				{
					writer.characters(chars, location, properties);
				}

				[LineNumberTable(new byte[]
				{
					159,
					119,
					138,
					127,
					9
				})]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void processingInstruction(string name, CharSequence data, Location location, int properties)
				{
					writer.processingInstruction(name, data, location, properties);
				}

				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[LineNumberTable(new byte[]
				{
					159,
					118,
					170,
					127,
					7
				})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void comment(CharSequence chars, Location location, int properties)
				{
					writer.comment(chars, location, properties);
				}

				[LineNumberTable(new byte[]{54, 110})]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				public override void append(Item item)
				{
					writer.append(item);
				}

				[LineNumberTable(new byte[]
				{
					59,
					108,
					103,
					119,
					119,
					104
				})]
				[MethodImpl(MethodImplOptions.NoInlining)]
				[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
				public override void close()
				{
					// The collected items become the let variable's value. They are stored in the
					// expression's local slot before action.process runs, because the action reads
					// the variable from that slot; the other order would run the action before the
					// variable is bound.
					Sequence result = collector.getSequence();
					XPathContext context = this.getContext();
					context.setLocalVariable(((LetExpression) getExpression()).getLocalSlotNumber(), result);
					this.owner.action.process(destination, context);
					// The base close comes last, after the action has pushed its output to
					// destination.
					base.close();
				}
			}
		}

		[LineNumberTable(26)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LetExpressionAdjunct()
		{
		}

		[SpecialName]
		[EnclosingMethod(null, "getWatchMaker", "(Z)Lcom.weldelia.ee.stream.watch.WatchMaker;")]
		internal class InversionWatchMaker : Object, WatchMaker
		{
			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal Inversion inversion;

			[Modifiers(Modifiers.Final | Modifiers.Synthetic)]
			internal LetExpressionAdjunct outer;

			[LineNumberTable(129)]
			[Throws(new string[]{"net.sf.saxon.trans.XPathException"})]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public virtual Trigger makeWatch(WatchManager watchman, ItemFeed output, XPathContext context)
			{
				return inversion.getWatch(watchman, output, context);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[LineNumberTable(126)]
			internal InversionWatchMaker(LetExpressionAdjunct outer, Inversion inversion)
			{
				this.outer = outer;
				this.inversion = inversion;
			}
		}
	}
}
