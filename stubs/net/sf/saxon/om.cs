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
