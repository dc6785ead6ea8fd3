// Stand-in for the host engine's net.sf.saxon.tree.iter package: iterators over held items.
using net.sf.saxon.om;

namespace net.sf.saxon.tree.iter
{
    public class ListIterator : SequenceIterator
    {
        private readonly java.util.Iterator items;
        public ListIterator(java.util.List list) { items = list.iterator(); }
        public Item next() => items.hasNext() ? (Item)items.next() : null;
    }
}
