// Stand-in for the host engine's net.sf.saxon.type package: item types, function types and the type hierarchy.
using net.sf.saxon.value;

namespace net.sf.saxon.type
{
    public interface ItemType
    {
        int getPrimitiveType() => 0;
        bool matches(om.Item item) => true;
    }

    // Atomic types by the fingerprint of their primitive type; integer keeps its own, as the facets expect.
    public sealed class BuiltInAtomicType : ItemType, SimpleType
    {
        public static readonly BuiltInAtomicType DECIMAL = new BuiltInAtomicType(515), INTEGER = new BuiltInAtomicType(533), FLOAT = new BuiltInAtomicType(516), DOUBLE = new BuiltInAtomicType(517);
        // gtl: xs:string; gub: xs:untypedAtomic, the type of untyped attributes; gtz: xs:QName; ANY_ATOMIC takes every atomic value.
        public static readonly BuiltInAtomicType gtl = new BuiltInAtomicType(0, "xs:string"), gub = new BuiltInAtomicType(0, "xs:untypedAtomic"),
            gtz = new BuiltInAtomicType(0, "xs:QName"), ANY_ATOMIC = new BuiltInAtomicType(0, "xs:anyAtomicType");
        private readonly int primitiveType;
        private readonly string name;
        private BuiltInAtomicType(int primitiveType, string name = null) { this.primitiveType = primitiveType; this.name = name; }
        public int getPrimitiveType() => primitiveType;
        public string getDescription() => name;
        public bool matches(om.Item item) => item is AtomicValue a && (this == ANY_ATOMIC || a.getItemType() == this);
    }

    // How two item types relate; gsm: disjoint, no item is of both.
    public sealed class Affinity
    {
        public static readonly Affinity gsm = new Affinity(), OVERLAPS = new Affinity(), SUBSUMED_BY = new Affinity();
    }

    public interface ConversionResult
    {
        AtomicValue asAtomic();
    }

    public abstract class Converter
    {
        public abstract ConversionResult convert(AtomicValue input);

        public sealed class FloatToInteger : Converter
        {
            public static readonly FloatToInteger INSTANCE = new FloatToInteger();
            public override ConversionResult convert(AtomicValue input) => IntegerValue.make(new System.Numerics.BigInteger(((NumericValue)input).getFloatValue()));
        }
    }

    public interface FunctionItemType : ItemType
    {
        SequenceType getResultType();
        SequenceType[] getArgumentTypes();
    }

    public class SpecificFunctionType : FunctionItemType
    {
        private readonly SequenceType[] argumentTypes;
        private readonly SequenceType resultType;
        public SpecificFunctionType(SequenceType[] argumentTypes, SequenceType resultType) { this.argumentTypes = argumentTypes; this.resultType = resultType; }
        public SequenceType getResultType() => resultType;
        public SequenceType[] getArgumentTypes() => argumentTypes;
    }

    public sealed class AnyFunctionType : FunctionItemType
    {
        private static readonly AnyFunctionType instance = new AnyFunctionType();
        public static AnyFunctionType getInstance() => instance;
        public SequenceType getResultType() => null;
        public SequenceType[] getArgumentTypes() => null;
    }

    public class JavaExternalObjectType : ItemType
    {
        private readonly java.lang.Class javaClass;
        public JavaExternalObjectType(Configuration config, java.lang.Class javaClass) { this.javaClass = javaClass; }
        public java.lang.Class getJavaClass() => javaClass;
    }

    public class TypeHierarchy
    {
        private readonly Configuration config;
        public TypeHierarchy(Configuration config) { this.config = config; }

        public Affinity relationship(ItemType t1, ItemType t2) => t1 != t2 && covers(t2, t1) ? Affinity.SUBSUMED_BY : covers(t1, t2) ? Affinity.OVERLAPS : Affinity.gsm;

        // Whether every item of type b is of type a; integer is the one built-in atomic type here under another (decimal).
        private static bool covers(ItemType a, ItemType b) => a == b || a is AnyItemType || a == BuiltInAtomicType.ANY_ATOMIC && b is BuiltInAtomicType
            || a == BuiltInAtomicType.DECIMAL && b == BuiltInAtomicType.INTEGER || a is pattern.AnyNodeTest && b is pattern.NodeTest;
    }
}

namespace net.sf.saxon.type
{
    // The type of no item: a node test that nothing passes.
    public sealed class ErrorType : pattern.NodeTest
    {
        private static readonly ErrorType instance = new ErrorType();
        public static ErrorType getInstance() => instance;
        public override bool matches(om.Item item) => false;
    }

    public sealed class AnyItemType : ItemType
    {
        private static readonly AnyItemType instance = new AnyItemType();
        public static AnyItemType getInstance() => instance;
    }
}
