/*
 * Streams atomic conversion item by item: each item reaching the feed goes to a mapping function
 * that carries the converter taken from the AtomicSequenceConverter expression, and the mapped
 * results are forwarded to the next feed.
 */
using net.sf.saxon.expr;
using net.sf.saxon.om;
using com.weldelia.ee.stream;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;

namespace com.weldelia.ee.stream.adjunct
{
    public class AtomicSequenceConverterAdjunct : StreamingAdjunct, FeedMaker
    {
        public virtual ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            AtomicSequenceConverter.AtomicSequenceMappingFunction mappingFunction = new AtomicSequenceConverter.AtomicSequenceMappingFunction();
            mappingFunction.setConverter(((AtomicSequenceConverter)getExpression()).getConverter());
            return new ItemMappingFeed(getExpression(), @out, context, mappingFunction);
        }
    }
}
