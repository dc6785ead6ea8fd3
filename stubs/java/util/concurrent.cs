// Stand-in for java.util.concurrent: a fixed thread pool, futures and a blocking queue over .NET threads.
using System.Collections.Concurrent;
using System.Threading;

namespace java.util.concurrent
{
    public interface Callable
    {
        object call();
    }

    public interface Future
    {
        object get();
    }

    public interface ExecutorService
    {
        Future submit(Callable task);
        void shutdown();
        bool isShutdown();
    }

    public interface BlockingQueue
    {
        bool add(object o);
        object poll();
    }

    public class LinkedBlockingQueue : BlockingQueue
    {
        private readonly ConcurrentQueue<object> items = new ConcurrentQueue<object>();
        public bool add(object o) { items.Enqueue(o); return true; }
        public object poll() => items.TryDequeue(out object o) ? o : null;
    }

    /// <summary>
    /// Its message becomes the cause's Message, not Java's cause.toString().
    /// </summary>
    public class ExecutionException : java.lang.Exception { public ExecutionException(System.Exception cause) : base(cause) { } }

    public class RejectedExecutionException : java.lang.RuntimeException { public RejectedExecutionException(string message) : base(message) { } }

    public static class Executors
    {
        public static ExecutorService newFixedThreadPool(int threads) => new FixedThreadPool(threads);
    }

    // Its threads take tasks in submission order; after shutdown the queued tasks still run and new ones are refused.
    internal sealed class FixedThreadPool : ExecutorService
    {
        private readonly BlockingCollection<FutureTask> tasks = new BlockingCollection<FutureTask>();

        internal FixedThreadPool(int threads)
        {
            if (threads <= 0) throw new java.lang.IllegalArgumentException("threads " + threads);
            for (int i = 0; i < threads; i++)
                new Thread(() => { foreach (FutureTask task in tasks.GetConsumingEnumerable()) task.run(); }) { IsBackground = true }.Start();
        }

        public Future submit(Callable callable)
        {
            var task = new FutureTask(callable);
            lock (tasks)
            {
                if (tasks.IsAddingCompleted) throw new RejectedExecutionException("Task rejected: Shutting down");
                tasks.Add(task);
            }
            return task;
        }

        public void shutdown() { lock (tasks) tasks.CompleteAdding(); }
        public bool isShutdown() => tasks.IsAddingCompleted;
    }

    internal sealed class FutureTask : Future
    {
        private readonly Callable callable;
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        private object result;
        private System.Exception error;
        internal FutureTask(Callable callable) { this.callable = callable; }

        internal void run()
        {
            try { result = callable.call(); }
            catch (System.Exception e) { error = e; }
            done.Set();
        }

        public object get()
        {
            done.Wait();
            return error == null ? result : throw new ExecutionException(error);
        }
    }
}
