/*
 * Atomizes streamed items by placing a TypedValueFeed in front of the next feed; the same feed is
 * produced whether the expression is used as a composing action or as an ordinary item feed.
 */
using com.weldelia.ee.stream;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace com.weldelia.ee.stream.adjunct
{
    public class AtomizerAdjunct : ComposingAdjunct, FeedMaker
    {
        public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new TypedValueFeed(@out, context);
        }

        public virtual ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new TypedValueFeed(@out, context);
        }
    }
}
