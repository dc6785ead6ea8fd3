// Stand-in for the host engine's net.sf.saxon.tree.iter package: axis iterators, iterators over held items, and a focus fixed on one item.
using System.Collections.Generic;
using System.Linq;
using net.sf.saxon.expr;
using net.sf.saxon.om;

namespace net.sf.saxon.tree.iter
{
    public interface AxisIterator : SequenceIterator { }

    public sealed class NodeListIterator : AxisIterator
    {
        private readonly IEnumerator<Item> e;
        public NodeListIterator(IEnumerable<Item> nodes) { e = nodes.ToList().GetEnumerator(); }
        public Item next() => e.MoveNext() ? e.Current : null;
    }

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
