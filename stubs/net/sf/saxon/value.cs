// Stand-in for the host engine's net.sf.saxon.value package: atomic values, external objects, sequence types and extents.
using System.Collections.Generic;
using System.Globalization;
using java.math;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using BigInteger = System.Numerics.BigInteger;

namespace net.sf.saxon.value
{
    // A value is its own match key: strings and numbers compare by their value.
    public abstract class AtomicValue : Item, ConversionResult, AtomicSequence, expr.sort.AtomicMatchKey
    {
        /// <summary>
        /// Every value is returned as itself whatever the collator. Saxon instead compares strings
        /// through the collator's collation key.
        /// </summary>
        public virtual expr.sort.AtomicMatchKey getXPathComparable(bool ordered, lib.StringCollator collator, int implicitTimezone) => this;
        public abstract string getStringValue();
        public virtual object getSchemaComparable() => getStringValue();
        /// <summary>
        /// Types that don't override this, such as BooleanValue, report item() here. Saxon gives
        /// each atomic value its own atomic type.
        /// </summary>
        public virtual ItemType getItemType() => AnyItemType.getInstance();
        public AtomicValue asAtomic() => this;
        public java.lang.CharSequence getStringValueCS() => java.lang.CharSequence.Cast(getStringValue());
        public override string ToString() => getStringValue();
    }

    public class StringValue : AtomicValue
    {
        private readonly string value;
        public StringValue(java.lang.CharSequence value) { this.value = value.toString() ?? ""; }
        public static StringValue makeStringValue(java.lang.CharSequence value) => new StringValue(value);
        public override string getStringValue() => value;
        public override ItemType getItemType() => BuiltInAtomicType.gtl;
        public override bool Equals(object o) => o is StringValue s && s.GetType() == GetType() && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class QNameValue : AtomicValue
    {
        private readonly StructuredQName name;
        public QNameValue(string prefix, string uri, string localName) { name = new StructuredQName(prefix, uri, localName); }
        public string getPrefix() => name.getPrefix();
        public string getNamespaceURI() => name.getURI();
        public string getLocalName() => name.getLocalPart();
        public override ItemType getItemType() => BuiltInAtomicType.gtz;
        public override string getStringValue() => name.ToString();
    }

    public class UntypedAtomicValue : StringValue
    {
        public UntypedAtomicValue(java.lang.CharSequence value) : base(value) { }
        public override ItemType getItemType() => BuiltInAtomicType.gub;
    }

    public class AnyURIValue : StringValue { public AnyURIValue(string value) : base(java.lang.CharSequence.Cast(value)) { } }

    // The items of a list-typed value.
    public sealed class AtomicArray : AtomicSequence
    {
        private readonly List<Item> values;
        public AtomicArray(IEnumerable<AtomicValue> values) { this.values = new List<Item>(values); }
        public Item head() => itemAt(0);
        public SequenceIterator iterate() => new SequenceExtent(values).iterate();
        public int getLength() => values.Count;
        public Item itemAt(int n) => n >= 0 && n < values.Count ? values[n] : null;
    }

    public sealed class BooleanValue : AtomicValue
    {
        public static readonly BooleanValue TRUE = new BooleanValue(true), FALSE = new BooleanValue(false);
        private readonly bool value;
        private BooleanValue(bool value) { this.value = value; }
        public static BooleanValue get(bool value) => value ? TRUE : FALSE;
        public bool getBooleanValue() => value;
        public override string getStringValue() => value ? "true" : "false";
    }

    public abstract class NumericValue : AtomicValue
    {
        public abstract double getDoubleValue();
        public virtual float getFloatValue() => (float)getDoubleValue();
        public virtual BigDecimal getDecimalValue() => new BigDecimal((decimal)getDoubleValue());
        /// <summary>
        /// The comparison goes through double, so longs beyond 2^53 can compare equal here. Saxon's
        /// integer values compare exactly.
        /// </summary>
        public int compareTo(long other) => getDoubleValue().CompareTo(other);
        public virtual long longValue() => (long)getDoubleValue();
        public bool isWholeNumber() => getDoubleValue() % 1 == 0;

        // Rounds half up, at the given number of decimal places.
        public NumericValue round(int scale)
        {
            double factor = System.Math.Pow(10, scale);
            // This always returns a DoubleValue, whereas Saxon keeps the operand's numeric type.
            return new DoubleValue(System.Math.Floor(getDoubleValue() * factor + 0.5) / factor);
        }
        public override bool Equals(object o) => o is NumericValue n && n.getDoubleValue() == getDoubleValue();
        public override int GetHashCode() => getDoubleValue().GetHashCode();
        public override object getSchemaComparable() => getDoubleValue();
    }

    // Decimals, integers among them, compare exactly.
    public abstract class DecimalValue : NumericValue
    {
        public override object getSchemaComparable() => getDecimalValue().v;
    }

    public abstract class IntegerValue : DecimalValue
    {
        public abstract override long longValue();
        internal virtual BigInteger big() => longValue();
        public override ItemType getItemType() => BuiltInAtomicType.INTEGER;
        public override BigDecimal getDecimalValue() => new BigDecimal((decimal)big());
        public override object getSchemaComparable() => BigInteger.Abs(big()) <= (BigInteger)decimal.MaxValue ? base.getSchemaComparable() : big();
        public IntegerValue plus(IntegerValue o) => make(big() + o.big());
        public IntegerValue minus(IntegerValue o) => make(big() - o.big());
        public IntegerValue times(IntegerValue o) => make(big() * o.big());
        public NumericValue div(IntegerValue o, Location l) => Calculator.decimalDivide(this, o);
        public IntegerValue idiv(IntegerValue o) => idiv(o, null);
        public IntegerValue idiv(IntegerValue o, Location l) => make(BigInteger.Divide(big(), nonZero(o)));
        public IntegerValue mod(IntegerValue o) => mod(o, null);
        public IntegerValue mod(IntegerValue o, Location l) => make(BigInteger.Remainder(big(), nonZero(o)));
        private static BigInteger nonZero(IntegerValue o) => !o.big().IsZero ? o.big() : throw new XPathException("Integer division by zero", "FOAR0001");
        internal static IntegerValue make(BigInteger b) => b >= long.MinValue && b <= long.MaxValue ? new Int64Value((long)b) : new BigIntegerValue(b);
    }

    public sealed class BigIntegerValue : IntegerValue
    {
        private readonly BigInteger value;
        internal BigIntegerValue(BigInteger value) { this.value = value; }
        public static IntegerValue makeIntegerValue(java.math.BigInteger value) => make(value.v);
        internal override BigInteger big() => value;
        public override long longValue() => (long)value;
        public override double getDoubleValue() => (double)value;
        public override string getStringValue() => value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class BigDecimalValue : DecimalValue
    {
        private readonly BigDecimal value;
        public BigDecimalValue(BigDecimal value) { this.value = value; }
        public override ItemType getItemType() => BuiltInAtomicType.DECIMAL;
        public override BigDecimal getDecimalValue() => value;
        public override double getDoubleValue() => (double)value.v;
        public override string getStringValue() => value.v.ToString("0.############################", CultureInfo.InvariantCulture);
    }

    public sealed class FloatValue : NumericValue
    {
        private readonly float value;
        public FloatValue(float value) { this.value = value; }
        public override ItemType getItemType() => BuiltInAtomicType.FLOAT;
        public override double getDoubleValue() => value;
        /// <summary>
        /// This uses .NET round-trip formatting rather than the XPath canonical form that Saxon
        /// produces.
        /// </summary>
        public override string getStringValue() => value.ToString("R", CultureInfo.InvariantCulture);
    }

    public sealed class Int64Value : IntegerValue
    {
        private readonly long value;
        public Int64Value(long value) { this.value = value; }
        /// <summary>
        /// The type label and the check flag are ignored, so the value always reports xs:integer.
        /// Saxon labels it with the given subtype and, when check is true, validates its range.
        /// </summary>
        public Int64Value(long value, BuiltInAtomicType type, bool check) : this(value) { }
        public static IntegerValue makeIntegerValue(long value) => new Int64Value(value);
        public override long longValue() => value;
        public override double getDoubleValue() => value;
        public override string getStringValue() => value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class DoubleValue : NumericValue
    {
        private readonly double value;
        public DoubleValue(double value) { this.value = value; }
        public override ItemType getItemType() => BuiltInAtomicType.DOUBLE;
        public override double getDoubleValue() => value;
        /// <summary>
        /// This uses .NET round-trip formatting, so 1e20 prints as 1E+20 here rather than as
        /// XPath's 1.0E20, as Saxon gives it.
        /// </summary>
        public override string getStringValue() => value.ToString("R", CultureInfo.InvariantCulture);
    }

    public class ObjectValue : Item
    {
        private readonly object value;
        public ObjectValue(object value) { this.value = value; }
        public object getObject() => value;
        public string getStringValue() => value.ToString();
    }

    public sealed class EmptySequence : GroundedValue
    {
        private static readonly EmptySequence instance = new EmptySequence();
        public static EmptySequence getInstance() => instance;
        public Item head() => null;
        public SequenceIterator iterate() => new SequenceExtent(new List<Item>()).iterate();
        public int getLength() => 0;
        public Item itemAt(int n) => null;
    }

    public sealed class SequenceExtent : GroundedValue
    {
        private readonly List<Item> items;
        internal SequenceExtent(List<Item> items) { this.items = items; }
        public SequenceExtent(SequenceIterator iter) : this(((SequenceExtent)makeSequenceExtent(iter)).items) { }

        public static GroundedValue makeSequenceExtent(SequenceIterator iter)
        {
            var items = new List<Item>();
            for (Item i; (i = iter.next()) != null;) items.Add(i);
            return new SequenceExtent(items);
        }

        public static GroundedValue makeSequenceExtent(java.util.List list)
        {
            var items = new List<Item>();
            for (var it = list.iterator(); it.hasNext();) items.Add((Item)it.next());
            return new SequenceExtent(items);
        }

        public Item head() => items.Count == 0 ? null : items[0];
        public SequenceIterator iterate() => new ListIterator(items);
        public int getLength() => items.Count;
        public Item itemAt(int n) => n >= 0 && n < items.Count ? items[n] : null;

        private sealed class ListIterator : SequenceIterator
        {
            private readonly List<Item> items;
            private int next1;
            internal ListIterator(List<Item> items) { this.items = items; }
            public Item next() => next1 < items.Count ? items[next1++] : null;
        }
    }

    public sealed class SequenceType
    {
        private readonly ItemType primaryType;
        private readonly int cardinality;
        private SequenceType(ItemType primaryType, int cardinality) { this.primaryType = primaryType; this.cardinality = cardinality; }
        // Cardinality bits: 8192 allows no item, 16384 one, 32768 more. hjb: item()+; his: exactly one node; hhf: exactly one atomic value.
        public static readonly SequenceType hjb = new SequenceType(AnyItemType.getInstance(), 49152), his = new SequenceType(pattern.AnyNodeTest.getInstance(), 16384),
            hhf = new SequenceType(BuiltInAtomicType.ANY_ATOMIC, 16384);

        public bool matches(GroundedValue value)
        {
            for (int i = 0; i < value.getLength(); i++) if (!primaryType.matches(value.itemAt(i))) return false;
            return (cardinality & (value.getLength() == 0 ? 8192 : value.getLength() == 1 ? 16384 : 32768)) != 0;
        }
        public static SequenceType makeSequenceType(ItemType primaryType, int cardinality) => new SequenceType(primaryType, cardinality);
        public ItemType getPrimaryType() => primaryType;
    }
}
