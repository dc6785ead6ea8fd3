// Stand-in for the host engine's net.sf.saxon.tree.iter package: iterators over held items, and a focus fixed on one item.
using net.sf.saxon.expr;
using net.sf.saxon.om;

namespace net.sf.saxon.tree.iter
{
    public class ListIterator : SequenceIterator
    {
        private readonly java.util.Iterator items;
        public ListIterator(java.util.List list) { items = list.iterator(); }
        public Item next() => items.hasNext() ? (Item)items.next() : null;
    }

    public class ManualIterator : FocusIterator
    {
        private readonly Item item;
        private readonly int pos;
        private LastPositionFinder lastPositionFinder;
        public ManualIterator(Item item, int position) { this.item = item; pos = position; }
        public void setLastPositionFinder(LastPositionFinder finder) => lastPositionFinder = finder;
        public Item next() => null;
        public Item current() => item;
        public int position() => pos;
        public int getLength() => lastPositionFinder.getLength();
    }
}
