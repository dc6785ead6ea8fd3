/*
 * Evaluates an action expression for each item of a focus iterator on a pool of worker threads,
 * while still delivering the results in input order. The constructor submits up to three tasks per
 * thread, each holding a snapshot of the current item and position, and each submitted future
 * joins a first-in, first-out queue. next() takes the oldest future, waits for it and streams its
 * materialized sequence. For each future it takes, it submits one more input item, so the number
 * of tasks in flight stays roughly constant. End of input and failures close the base iterator and
 * shut the executor down.
 */
using System;
using com.weldelia.config;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.tree.iter;

namespace com.weldelia.ee.optim;

public sealed class MultithreadedContextMappingIterator : SequenceIterator
{
	/// <summary>
	/// Input iterator taken from the context; only the calling thread advances it, in the
	/// constructor and in next().
	/// </summary>
	private FocusIterator @base;

	private Expression action;

	private XPathContextMinor context;

	private SequenceIterator stepIterator = null;

	/// <summary>
	/// Shared by every task's ManualIterator, so last() is answered from the outer context rather
	/// than from a one-item snapshot.
	/// </summary>
	private LastPositionFinder lastPositionFinder;

	private java.util.concurrent.ExecutorService service;

	/// <summary>
	/// Futures in submission order; taking them from the head keeps the output in input order,
	/// whatever order the threads finish in.
	/// </summary>
	private java.util.concurrent.BlockingQueue resultQueue = new java.util.concurrent.LinkedBlockingQueue();

	/// <summary>
	/// Copies the focus's current item and position into a ManualIterator on a fresh thread
	/// context, so the task keeps seeing this item after the base iterator moves on. A rejected
	/// submission is retried after sleeps of 2, 4, … 1024 ms, because retries is incremented before
	/// the shift. After ten retries, or if a sleep is interrupted, the iterator is closed and the
	/// rejection is rethrown. If the executor is already shut down, the item is dropped and no task
	/// is queued.
	/// </summary>
	private void mapOneItem(XPathContextMinor context)
	{
		XPathContextMajor threadContext = XPathContextMajor.newThreadContext(context);
		FocusIterator focus = context.getCurrentIterator();
		ManualIterator manual = new ManualIterator(focus.current(), focus.position());
		manual.setLastPositionFinder(lastPositionFinder);
		threadContext.setCurrentIterator(manual);
		PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
		pipe.setXPathContext(context);
		java.util.concurrent.Future task = null;
		int retries = 0;
		while (true)
		{
			try
			{
				task = service.submit(new MappingTask(this, threadContext));
			}
			catch (java.util.concurrent.RejectedExecutionException reject)
			{
				if (service.isShutdown())
				{
					return;
				}
				if (retries++ < 10)
				{
					try
					{
						java.lang.Thread.sleep(1L << retries);
						continue;
					}
					catch (java.lang.InterruptedException)
					{
					}
				}
				close();
				throw reject;
			}
			break;
		}
		resultQueue.add(task);
	}

	/// <summary>
	/// Shutting the executor down stops it accepting new tasks, while tasks already submitted still
	/// run; called when the queue runs dry and when submission or evaluation fails.
	/// </summary>
	public void close()
	{
		@base.close();
		service.shutdown();
	}

	/// <summary>
	/// Runs on a worker thread: materializing forces the whole action result to be computed there
	/// rather than lazily on the consuming thread. An XPathException closes the iterator and then
	/// reaches next() wrapped by the Future.
	/// </summary>
	private Sequence evaluateAction(XPathContext context)
	{
		try
		{
			return action.iterate(context).materialize();
		}
		catch (XPathException e)
		{
			close();
			throw e;
		}
	}

	/// <summary>
	/// Primes the pipeline: with threads = 4 the loop submits at most 12 items (fetch 13 exceeds 3
	/// * 4), or fewer if the base runs out first.
	/// </summary>
	public MultithreadedContextMappingIterator(Expression action, XPathContextMinor context, int threads)
	{
		@base = context.getCurrentIterator();
		this.action = action;
		this.context = context;
		lastPositionFinder = new ContextLastPositionFinder(context);
		EnterpriseConfiguration config = (EnterpriseConfiguration)context.getConfiguration();
		service = config.getMultithreadingFactory().makeExecutorService(threads);
		int fetch = 0;
		while (true)
		{
			try
			{
				fetch++;
				if (fetch > 3 * threads)
				{
					break;
				}
				Item item = @base.next();
				if (item == null)
				{
					return;
				}
				mapOneItem(context);
			}
			catch (XPathException e)
			{
				close();
				throw e;
			}
		}
	}

	/// <summary>
	/// Finishes the current result sequence before touching the queue; a null from poll means no
	/// tasks remain, which ends the iteration.
	/// </summary>
	public Item next()
	{
		while (true)
		{
			if (stepIterator != null)
			{
				Item item = stepIterator.next();
				if (item != null)
				{
					return item;
				}
				stepIterator = null;
			}
			java.util.concurrent.Future task = (java.util.concurrent.Future)resultQueue.poll();
			if (task == null)
			{
				close();
				return null;
			}
			try
			{
				// get() blocks until this item's task finishes; an exception thrown by the action
				// arrives as an ExecutionException and is unwrapped below when its cause is an
				// XPathException.
				stepIterator = ((Sequence)task.get()).iterate();
			}
			catch (java.lang.InterruptedException ex)
			{
				throw new XPathException(ex);
			}
			catch (java.util.concurrent.ExecutionException ex)
			{
				close();
				if (ex.getCause() is XPathException)
				{
					throw (XPathException)ex.getCause();
				}
				throw new XPathException(ex);
			}
			if (stepIterator == null)
			{
				return null;
			}
			// Each future taken is replaced by submitting the next input item, which keeps about 3
			// * threads tasks in flight until the base runs out.
			if (@base.current() != null)
			{
				Item next = @base.next();
				if (next != null)
				{
					mapOneItem(context);
				}
			}
			Item result = stepIterator.next();
			if (result != null)
			{
				return result;
			}
			stepIterator = null;
		}
	}

	public java.util.EnumSet getProperties()
	{
		return SequenceIterator.__DefaultMethods.getProperties(this);
	}

	public void forEachOrFail(ItemConsumer consumer)
	{
		SequenceIterator.__DefaultMethods.forEachOrFail(this, consumer);
	}

	public GroundedValue materialize()
	{
		return SequenceIterator.__DefaultMethods.materialize(this);
	}

	void global::System.IDisposable.Dispose()
	{
		this.close();
	}

	/// <summary>
	/// Gives last() the value the outer context reports at the moment an action asks for it.
	/// </summary>
	private sealed class ContextLastPositionFinder : LastPositionFinder
	{
		private readonly XPathContextMinor context;

		internal ContextLastPositionFinder(XPathContextMinor context)
		{
			this.context = context;
		}

		public int getLength()
		{
			return context.getLast();
		}
	}

	/// <summary>
	/// The unit of work the executor runs: it evaluates the action against its own thread context,
	/// and the materialized sequence it returns is what next() reads through the Future.
	/// </summary>
	private sealed class MappingTask : java.util.concurrent.Callable
	{
		private readonly MultithreadedContextMappingIterator owner;

		private readonly XPathContext context;

		internal MappingTask(MultithreadedContextMappingIterator owner, XPathContext context)
		{
			this.owner = owner;
			this.context = context;
		}

		public object call()
		{
			return owner.evaluateAction(context);
		}
	}
}
