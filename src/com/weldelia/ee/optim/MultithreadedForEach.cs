/*
 * Implements a for-each whose action runs on several threads when the threads expression evaluates
 * to more than one. Push evaluation (processLeavingTail) and pull evaluation (iterate) both hand
 * the select iterator and the action to MultithreadedContextMappingIterator, which keeps results
 * in input order. With one thread or fewer, the inherited sequential ForEach code runs instead.
 * Optimization also forces eager evaluation of enclosing let variables that the action uses.
 */
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.trace;
using net.sf.saxon.trans;

namespace com.weldelia.ee.optim;

public class MultithreadedForEach : ForEach
{
	/// <summary>
	/// The containsTailCall argument is not passed on; the base constructor always receives false.
	/// </summary>
	public MultithreadedForEach(Expression select, Expression action, bool containsTailCall, Expression threads)
		: base(select, action, false, threads)
	{
	}

	/// <summary>
	/// A missing threads expression means 1; otherwise the string value must parse as a Java int.
	/// For example, "4" gives 4, while "four" raises an XPathException carrying the location and
	/// context. Values of 0 or below parse and make callers fall back to the sequential code.
	/// </summary>
	private int evaluateThreads(XPathContext context)
	{
		if (threadsOp == null)
		{
			return 1;
		}
		java.lang.CharSequence threadsStr = getThreads().evaluateAsString(context);
		try
		{
			return java.lang.Integer.parseInt(threadsStr.toString());
		}
		catch (java.lang.NumberFormatException)
		{
		}
		XPathException err = new XPathException("Value of 'threads' is not an integer (" + threadsStr + ")");
		err.setLocation(getLocation());
		err.setXPathContext(context);
		throw err;
	}

	public override bool isMultiThreaded(Configuration config)
	{
		return true;
	}

	public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
	{
		Expression ret = base.optimize(visitor, contextInfo);
		if (ret != this)
		{
			return ret;
		}
		Expression parent = getParentExpression();
		while (parent != null)
		{
			// Marks each enclosing let whose variable the action reads, so its value is computed
			// before the loop instead of on first use, which could happen on a worker thread.
			if (parent is LetExpression && ExpressionTool.dependsOnVariable(getAction(), new Binding[] { (LetExpression)parent }))
			{
				((LetExpression)parent).setNeedsEagerEvaluation(true);
			}
			parent = parent.getParentExpression();
		}
		return this;
	}

	public override Expression copy(RebindingMap rebindings)
	{
		MultithreadedForEach mfe = new MultithreadedForEach(getSelect().copy(rebindings), getAction().copy(rebindings), containsTailCall, getThreads());
		mfe.setInstruction(this.isInstruction());
		return mfe;
	}

	public override int getImplementationMethod()
	{
		return 4;
	}

	public override TailCall processLeavingTail(Outputter output, XPathContext context)
	{
		XPathContextMajor newContext = context.newContext();
		// The select sequence is iterated before the thread count is evaluated; the sequential
		// fallback ignores this iterator and the base class starts again from the original
		// context.
		FocusIterator it = (FocusIterator)newContext.getController().getFocusTrackerFactory(true).apply(getSelect().iterate(context));
		newContext.setCurrentIterator(it);
		int numberOfThreads = evaluateThreads(context);
		if (numberOfThreads <= 1)
		{
			return base.processLeavingTail(output, context);
		}
		MultithreadedContextMappingIterator mapper = new MultithreadedContextMappingIterator(getAction(), newContext, numberOfThreads);
		try
		{
			// Pulls every result through the mapper and appends it to the output in input order;
			// the finally block shuts the executor down even if an item fails.
			mapper.forEachOrFail(new AppendToOutput(output));
		}
		finally
		{
			mapper.close();
		}
		// Null means no tail call is left for the caller to run.
		return null;
	}

	public override SequenceIterator iterate(XPathContext context)
	{
		int numberOfThreads = evaluateThreads(context);
		XPathContextMinor newContext = context.newMinorContext();
		newContext.trackFocus(getSelect().iterate(context));
		// The returned iterator owns an executor, which shuts down when next() reaches the end or
		// when the caller closes the iterator.
		return numberOfThreads <= 1 ? base.iterate(context) : new MultithreadedContextMappingIterator(getAction(), newContext, numberOfThreads);
	}

	public override string getExpressionName()
	{
		return "multithreadedForEach";
	}

	protected internal override void explainThreads(ExpressionPresenter @out)
	{
		@out.setChildRole("threads");
		getThreads().export(@out);
	}

	private sealed class AppendToOutput : ItemConsumer
	{
		private readonly Outputter output;

		internal AppendToOutput(Outputter output)
		{
			this.output = output;
		}

		public void accept(Item item)
		{
			output.append(item);
		}
	}
}
