/*
 * Maps each item from a base iterator through a mapping function on a thread pool while still
 * returning results in input order. The constructor creates the pool and submits a first batch of
 * items. Each later call to next submits one more base item, then waits on the oldest pending
 * future. Null mapping results come back as a marker item and are skipped. The iterator ends, and
 * shuts the pool down, once no futures are left.
 */
using System;
using com.weldelia.ee.config;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using Object = java.lang.Object;
using ObjectValue = net.sf.saxon.value.ObjectValue;

namespace com.weldelia.ee.optim {
public class MultithreadedItemMappingIterator : ItemMappingIterator {
	public MultithreadedItemMappingIterator(SequenceIterator @base, ItemMappingFunction action,
			MultithreadingFactory factory) : base(@base, action) {
		resultQueue = new java.util.concurrent.LinkedBlockingQueue();
		int availableProcessors = getMaxThreads();
		service = factory.makeExecutorService(availableProcessors);
		int count = 0;
		// Pre-submits up to limit-1 items: with 4 processors, limit is 12 and 11 items are queued before
		// the first call to next.
		int limit = availableProcessors * 3;
		while (true) {
			count++;
			if (count >= limit) {
				return;
			}
			Item next = @base.next();
			if (next == null) {
				break;
			}
			mapOneItem(next);
		}
	}

	protected internal virtual int getMaxThreads() {
		// Reports at least 1, so the pool and the pre-submit limit never drop to zero.
		int availableProcessors = java.lang.Runtime.getRuntime().availableProcessors();
		return availableProcessors <= 0 ? 1 : availableProcessors;
	}

	private void mapOneItem(Item item) {
		resultQueue.add(service.submit(new CallableAction(this, getMappingFunction(), item)));
	}

	public override Item next() {
		while (true) {
			// Pulling one new item per result keeps the number of pending tasks steady until the
			// base iterator runs dry.
			Item next = getBaseIterator().next();
			try {
				if (next != null) {
					mapOneItem(next);
				}

				java.util.concurrent.Future future =
					(java.util.concurrent.Future)resultQueue.poll();
				if (future == null) {
					service.shutdown();
					break;
				}

				// Blocks until this item's task is done.
				Item item = (Item)future.get();
				if (!(item is NullItem)) {
					return item;
				}
			}
			catch (java.lang.InterruptedException e) {
				throw new XPathException(e);
			}
			catch (java.util.concurrent.ExecutionException e) {
				if (java.lang.Throwable.instancehelper_getCause(e) is XPathException) {
					throw (XPathException)java.lang.
						Throwable.instancehelper_getCause(e);
				}

				// Failures whose message contains "Shutting down" are skipped and the loop moves
				// on; any other failure is raised as an XPathException.
				if (!java.lang.String.instancehelper_contains(
					java.lang.Throwable.instancehelper_getMessage(e),
					"Shutting down"))
					throw new XPathException(e);
			}
			catch (java.util.concurrent.RejectedExecutionException e) {
				if (java.lang.Throwable.instancehelper_getCause(e) is XPathException) {
					throw (XPathException)java.lang.
						Throwable.instancehelper_getCause(e);
				}

				if (!java.lang.String.instancehelper_contains(
					java.lang.Throwable.instancehelper_getMessage(e),
					"Shutting down"))
					throw new XPathException(e);
			}
		}

		return null;
	}

	public override void close() {
		base.close();
		service.shutdown();
	}

	internal class CallableAction : Object, java.util.concurrent.Callable {
		private ItemMappingFunction action;

		private Item input;

		internal MultithreadedItemMappingIterator outer;

		public virtual Item call() {
			try {
				Item item = action.mapItem(input);
				if (item == null) {
					// A null return is wrapped in the marker so that next can tell it apart and
					// skip it.
					return new NullItem(java.lang.Boolean.valueOf(true));
				}

				return item;
			}
			catch (XPathException) {
				// Shuts the pool down on a mapping error, so that later submissions are rejected.
				outer.service.shutdown();
				throw;
			}
		}

		public CallableAction(MultithreadedItemMappingIterator outer, ItemMappingFunction itemMappingFunction,
				Item item) {
			this.outer = outer;
			action = itemMappingFunction;
			input = item;
		}

		object java.util.concurrent.Callable.call() {
			return call();
		}
	}

	private java.util.concurrent.BlockingQueue resultQueue;

	internal class NullItem : ObjectValue {
		public NullItem(java.lang.Boolean obj) : base(obj) {
		}
	}

	private java.util.concurrent.ExecutorService service;
}
}
