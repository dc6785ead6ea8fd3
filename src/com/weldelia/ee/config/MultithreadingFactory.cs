/*
 * Creates a new fixed pool of the given number of threads on each call.
 */
namespace com.weldelia.ee.config
{
    public class MultithreadingFactory
    {
        public virtual java.util.concurrent.ExecutorService makeExecutorService(int threads) => java.util.concurrent.Executors.newFixedThreadPool(threads);
    }
}
