/*
 * A function object that wraps each SequenceIterator it is given in a new
 * MultithreadedFocusTrackingIterator; any other argument makes the cast throw.
 */
using net.sf.saxon.om;

namespace com.weldelia.ee.optim
{
    public class MultithreadedFocusTrackerFactory : java.util.function.Function
    {
        public object apply(object iter) => new MultithreadedFocusTrackingIterator((SequenceIterator)iter);
    }
}
