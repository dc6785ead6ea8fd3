// Stand-in for the host engine's net.sf.saxon.type package: item types, function types and the type hierarchy.
using net.sf.saxon.value;

namespace net.sf.saxon.type
{
    public interface ItemType
    {
        int getPrimitiveType() => 0;
    }

    // Atomic types by the fingerprint of their primitive type; integer keeps its own, as the facets expect.
    public sealed class BuiltInAtomicType : ItemType
    {
        public static readonly BuiltInAtomicType DECIMAL = new BuiltInAtomicType(515), INTEGER = new BuiltInAtomicType(533), FLOAT = new BuiltInAtomicType(516), DOUBLE = new BuiltInAtomicType(517);
        private readonly int primitiveType;
        private BuiltInAtomicType(int primitiveType) { this.primitiveType = primitiveType; }
        public int getPrimitiveType() => primitiveType;
    }

    public interface ConversionResult
    {
        AtomicValue asAtomic();
    }

    public abstract class Converter
    {
        public sealed class FloatToInteger : Converter
        {
            public static readonly FloatToInteger INSTANCE = new FloatToInteger();
            public ConversionResult convert(AtomicValue input) => IntegerValue.make(new System.Numerics.BigInteger(((NumericValue)input).getFloatValue()));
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
    }
}

namespace net.sf.saxon.type
{
    public sealed class AnyItemType : ItemType
    {
        private static readonly AnyItemType instance = new AnyItemType();
        public static AnyItemType getInstance() => instance;
    }
}
