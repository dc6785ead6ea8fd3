// Stand-in for the host engine's net.sf.saxon.om package: items, sequences, iterators, names and function items.
using System.Collections.Generic;
using net.sf.saxon.expr;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace net.sf.saxon.om
{
    public interface Sequence
    {
        Item head();
        SequenceIterator iterate();

        static GroundedValue __Materialize(Sequence s) => SequenceExtent.makeSequenceExtent(s.iterate());
        static Sequence __MakeRepeatable(Sequence s) => __Materialize(s);
    }

    public interface GroundedValue : Sequence
    {
        int getLength();
        Item itemAt(int n);
    }

    public interface Item : GroundedValue
    {
        string getStringValue();
        java.lang.CharSequence getStringValueCS() => java.lang.CharSequence.Cast(getStringValue());
        Item Sequence.head() => this;
        SequenceIterator Sequence.iterate() => new SingletonIterator(this);
        int GroundedValue.getLength() => 1;
        Item GroundedValue.itemAt(int n) => n == 0 ? this : null;
    }

    public interface SequenceIterator : System.IDisposable
    {
        Item next();
        void close() { }
        void System.IDisposable.Dispose() => close();
        java.util.EnumSet getProperties() => __DefaultMethods.getProperties(this);
        void forEachOrFail(ItemConsumer consumer) => __DefaultMethods.forEachOrFail(this, consumer);
        GroundedValue materialize() => __DefaultMethods.materialize(this);

        public static class __DefaultMethods
        {
            public static java.util.EnumSet getProperties(SequenceIterator iter) => new java.util.EnumSet();
            public static void forEachOrFail(SequenceIterator iter, ItemConsumer consumer) { for (Item item; (item = iter.next()) != null;) consumer.accept(item); }
            public static GroundedValue materialize(SequenceIterator iter) => SequenceExtent.makeSequenceExtent(iter);
        }
    }

    public interface ItemConsumer
    {
        void accept(Item item);
    }

    public interface FocusIterator : SequenceIterator, LastPositionFinder
    {
        Item current();
        int position();
    }

    // Tracks the current item and position of the iterator it wraps; last() reads the rest ahead into a buffer.
    public class FocusTrackingIterator : FocusIterator
    {
        private readonly SequenceIterator @base;
        private readonly Queue<Item> ahead = new Queue<Item>();
        private Item item;
        private int pos;
        public FocusTrackingIterator(SequenceIterator @base) { this.@base = @base; }
        public virtual SequenceIterator getUnderlyingIterator() => @base;

        public virtual Item next()
        {
            item = ahead.Count > 0 ? ahead.Dequeue() : @base.next();
            if (item != null) pos++;
            return item;
        }

        public virtual Item current() => item;
        public virtual int position() => pos;
        public virtual int getLength() => pos + readAhead(int.MaxValue);
        public virtual bool hasNext() => readAhead(1) > 0;
        public virtual GroundedValue materialize() => SequenceTool.toGroundedValue(this);
        public virtual GroundedValue getResidue() { readAhead(int.MaxValue); return new SequenceExtent(new List<Item>(ahead)); }
        public virtual void close() => @base.close();
        public virtual java.util.EnumSet getProperties() => @base.getProperties();
        public virtual int getSiblingPosition(NodeInfo node, pattern.NodeTest nodeTest, int max) => throw new System.NotSupportedException("The stand-in tree has no sibling axis");

        private int readAhead(int count)
        {
            for (Item next; ahead.Count < count && (next = @base.next()) != null;) ahead.Enqueue(next);
            return ahead.Count;
        }
    }

    internal sealed class FocusTrackerFactory : java.util.function.Function
    {
        public object apply(object iter) => new FocusTrackingIterator((SequenceIterator)iter);
    }

    public static class SequenceTool
    {
        public static GroundedValue toGroundedValue(SequenceIterator iter) => SequenceExtent.makeSequenceExtent(iter);
    }

    internal sealed class SingletonIterator : SequenceIterator
    {
        private Item item;
        internal SingletonIterator(Item item) { this.item = item; }
        public Item next() { Item i = item; item = null; return i; }
    }

    public interface Function : Item
    {
        int getArity();
        FunctionItemType getFunctionItemType();
        Sequence call(XPathContext context, Sequence[] args);
        string Item.getStringValue() => throw new trans.XPathException("A function item has no string value", "FOTY0014");
    }

    public sealed class StructuredQName
    {
        private readonly string prefix, uri, localName;

        public StructuredQName(string prefix, string uri, string localName)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? "";
            this.localName = localName;
        }

        public string getPrefix() => prefix;
        public string getURI() => uri;
        public string getLocalPart() => localName;
        public string getEQName() => "Q{" + uri + "}" + localName;
        public override bool Equals(object o) => o is StructuredQName q && q.uri == uri && q.localName == localName;
        public override int GetHashCode() => (uri + "}" + localName).GetHashCode();
        public override string ToString() => prefix.Length == 0 ? localName : prefix + ":" + localName;
    }
}

namespace net.sf.saxon.om
{
    public interface NodeName
    {
        string getPrefix();
        string getURI();
        string getLocalPart();
        string getDisplayName();
    }

    public interface AttributeMap { }

    public class NamespaceMap { }

    public interface NodeInfo : Item { }
}

namespace net.sf.saxon.type
{
    public interface SchemaType { }
}
