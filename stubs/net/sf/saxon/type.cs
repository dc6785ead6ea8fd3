// Stand-in for the host engine's net.sf.saxon.type package: item types, function types and the type hierarchy.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using net.sf.saxon.value;
using CharSequence = java.lang.CharSequence;

namespace net.sf.saxon.type
{
    public interface ItemType
    {
        /// <summary>
        /// A type that does not override matches accepts every item in this stub, whereas in Saxon
        /// each item type tests the item against itself.
        /// </summary>
        int getPrimitiveType() => 0;
        bool matches(om.Item item) => true;
    }

    // Atomic types by the fingerprint of their primitive type; integer keeps its own, as the facets expect.
    public sealed class BuiltInAtomicType : ItemType, AtomicType
    {
        private static readonly Dictionary<string, BuiltInAtomicType> byName = new Dictionary<string, BuiltInAtomicType>();
        public static readonly BuiltInAtomicType DECIMAL = new BuiltInAtomicType(515, "decimal"), INTEGER = new BuiltInAtomicType(533, "integer"),
            FLOAT = new BuiltInAtomicType(516, "float"), DOUBLE = new BuiltInAtomicType(517, "double"), STRING = new BuiltInAtomicType(513, "string"),
            BOOLEAN = new BuiltInAtomicType(514, "boolean"), NON_NEGATIVE_INTEGER = new BuiltInAtomicType(533, "nonNegativeInteger", 534),
            POSITIVE_INTEGER = new BuiltInAtomicType(533, "positiveInteger", 535);
        // gtl: xs:string; gub: xs:untypedAtomic, the type of untyped attributes; gtz: xs:QName; ANY_ATOMIC takes every atomic value.
        public static readonly BuiltInAtomicType gtl = STRING, gub = new BuiltInAtomicType(631, "untypedAtomic"), gtz = new BuiltInAtomicType(530, "QName"),
            ANY_ATOMIC = new BuiltInAtomicType(632, "anyAtomicType");
        private readonly int primitiveType, fingerprint;
        private readonly string name;

        private BuiltInAtomicType(int primitiveType, string name, int fingerprint = 0)
        {
            this.primitiveType = primitiveType;
            this.name = name;
            this.fingerprint = fingerprint == 0 ? primitiveType : fingerprint;
            byName[name] = this;
        }

        public int getPrimitiveType() => primitiveType;
        public static BuiltInAtomicType getSchemaType(string localName) => byName.GetValueOrDefault(localName);
        public int getFingerprint() => fingerprint;
        public bool isAtomicType() => true;
        public string getDescription() => "xs:" + name;
        public bool matches(om.Item item) => item is AtomicValue a && (this == ANY_ATOMIC || a.getItemType() == this);
        public AtomicType getPrimitiveItemType() => fingerprint == primitiveType ? this : INTEGER;
        public StringConverter getStringConverter(lib.ConversionRules rules) => new StringConverter(this);
        public om.AtomicSequence getTypedValue(CharSequence value, om.NamespaceResolver resolver, lib.ConversionRules rules) => getStringConverter(rules).convertString(value).asAtomic();
    }

    // How two item types relate; gsm: disjoint, no item is of both.
    public sealed class Affinity
    {
        public static readonly Affinity gsm = new Affinity(), OVERLAPS = new Affinity(), SUBSUMED_BY = new Affinity();
    }

    // Converts a lexical form to a value of a built-in atomic type.
    public class StringConverter
    {
        private readonly BuiltInAtomicType target;
        public StringConverter(BuiltInAtomicType target) { this.target = target; }

        public ConversionResult convertString(CharSequence input)
        {
            string s = input.toString().Trim();
            var c = CultureInfo.InvariantCulture;
            try
            {
                return target.getFingerprint() switch
                {
                    513 => new StringValue(input),
                    514 => BooleanValue.get(s is "true" or "1" || (s is "false" or "0" ? false : throw new System.FormatException())),
                    515 => new BigDecimalValue(new java.math.BigDecimal(decimal.Parse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, c))),
                    516 => new FloatValue(float.Parse(s.Replace("INF", "Infinity"), NumberStyles.Float, c)),
                    517 => new DoubleValue(double.Parse(s.Replace("INF", "Infinity"), NumberStyles.Float, c)),
                    533 or 534 or 535 => long.Parse(s, NumberStyles.AllowLeadingSign, c) is long n && (n >= (target == BuiltInAtomicType.POSITIVE_INTEGER ? 1 : 0) || target == BuiltInAtomicType.INTEGER)
                        ? new Int64Value(n) : throw new System.FormatException(),
                    _ => new UntypedAtomicValue(input)
                };
            }
            catch (System.Exception e) when (e is System.FormatException or System.OverflowException)
            {
                return new ValidationFailure("The string \"" + s + "\" is not a valid " + target.getDescription());
            }
        }
    }

    // Kinds of item; the callers ask about ELEMENT (hcp) and ATTRIBUTE.
    public sealed class UType
    {
        public static readonly UType hcp = new UType(2), ATTRIBUTE = new UType(4);
        private readonly int kinds;
        private UType(int kinds) { this.kinds = kinds; }
        public bool overlaps(UType other) => (kinds & other.kinds) != 0;
    }

    public interface AtomicType : SimpleType, ItemType
    {
        AtomicType getPrimitiveItemType();
        StringConverter getStringConverter(lib.ConversionRules rules);
    }

    public interface ComplexType : SchemaType
    {
        bool isSimpleContent();
        SchemaType getSimpleContentType();
    }

    public sealed class AnySimpleType : SimpleType
    {
        private static readonly AnySimpleType instance = new AnySimpleType();
        public static AnySimpleType getInstance() => instance;
        public string getDescription() => "xs:anySimpleType";
        public om.AtomicSequence getTypedValue(CharSequence value, om.NamespaceResolver resolver, lib.ConversionRules rules) => new UntypedAtomicValue(value);
    }

    public interface SchemaComponent
    {
        static readonly FunctionItemType COMPONENT_FUNCTION_TYPE = AnyFunctionType.getInstance();
        enum ValidationStatus { UNVALIDATED, VALIDATING, VALIDATED, INVALID }
    }

    public class SchemaException : trans.XPathException
    {
        public SchemaException(string message) : base(message) { }
        public SchemaException(string message, System.Exception cause) : base(message, cause) { }
        public SchemaException(trans.XPathException e) : base(e.getMessage(), e) { setErrorCode(e.getErrorCodeLocalPart()); }
        public java.lang.Throwable getException() => InnerException as java.lang.Throwable;
    }

    public class ValidationException : trans.XPathException
    {
        public ValidationException(trans.XPathException e) : base(e.getMessage(), e.getErrorCodeLocalPart()) { }
    }

    // Why a value is invalid; thrown as a ValidationException when a value is asked of it.
    public class ValidationFailure : ConversionResult
    {
        private readonly string message;
        private string constraint;
        public ValidationFailure(string message) { this.message = message; }
        public void setConstraintReference(int schemaPart, string constraintName, string clause) => constraint = " (" + constraintName + "." + clause + ")";
        public AtomicValue asAtomic() => throw makeException();
        public ValidationException makeException() => new ValidationException(new trans.XPathException(message + constraint, "FORG0001"));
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
            public override ConversionResult convert(AtomicValue input) => float.IsFinite(((NumericValue)input).getFloatValue())
                ? IntegerValue.make(new System.Numerics.BigInteger(((NumericValue)input).getFloatValue())) : throw new trans.XPathException("Cannot convert " + input.getStringValue() + " to an integer", "FOCA0002");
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
        public JavaExternalObjectType(Configuration config, java.lang.Class javaClass) { }
    }

    public class TypeHierarchy
    {
        private readonly Configuration config;
        public TypeHierarchy(Configuration config) { this.config = config; }

        /// <summary>
        /// Only SUBSUMED_BY, OVERLAPS or disjoint are ever returned, never Saxon's SAME_TYPE or
        /// SUBSUMES: relationship(DECIMAL, INTEGER) finds that INTEGER does not cover DECIMAL but
        /// DECIMAL covers INTEGER, so it gives OVERLAPS where Saxon gives SUBSUMES, and two
        /// identical types also give OVERLAPS.
        /// </summary>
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
