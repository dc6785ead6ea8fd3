/*
 * Holds the logic shared by facets that limit the digits of a decimal value, with the limit stored
 * as an int. checkFacetRestriction refuses non-atomic bases and any base whose primitive type is
 * not one of two accepted codes. testAtomicValue counts digits in the value's string form and
 * compares the count with the limit. Whether it counts total or fraction digits depends on whether
 * this is a TotalDigitsFacet. Subclasses supply setValue. getFacetAsFunctionItem exposes the
 * facet's properties to XPath through a callable that reads the same limit.
 */
using System;
using System.Linq;
using System.Text;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.om;
using net.sf.saxon.type;
using net.sf.saxon.value;
using System.Runtime.CompilerServices;

namespace com.weldelia.ee.schema
{
	public abstract class DigitsFacet : com.weldelia.ee.schema.Facet
	{
		/// <summary>
		/// The digit limit, set through setNumericValue; getValue, getNumericValue, testAtomicValue
		/// and the function item all read this one field.
		/// </summary>
		private int requiredValue;
		
		[LineNumberTable(16)]
        [MethodImpl(MethodImplOptions.NoInlining)]
		public DigitsFacet() : base()
		{
		}
		
		[LineNumberTable(new byte[]{25, 104, 159, 6, 186, 140, 178, 159, 6, 154})]
		[Throws(new System.String[]{"net.sf.saxon.type.SchemaException", "net.sf.saxon.type.ValidationException"})]
		public override void checkFacetRestriction(com.weldelia.ee.schema.UserSimpleType type, net.sf.saxon.type.SimpleType @base, com.weldelia.ee.schema.SchemaCompiler compiler)
		{
			// List and union bases are refused before the primitive type is read, which the
			// AtomicType cast below relies on.
			if (!@base.isAtomicType())
			{
				throw new net.sf.saxon.type.SchemaException("The " + getName() + " facet is not available on the non-atomic type " + type.getDescription());
			}

			switch (((net.sf.saxon.type.AtomicType)@base).getPrimitiveType())
			{
				// Only these two primitive type codes pass; any other base raises a
				// SchemaException naming the base type.
				case 515: case 533: 
					// no action OK
					break;
				default: 
					throw new net.sf.saxon.type.SchemaException("The " + getName() + " facet is not allowed on a type derived from the type " + @base.getDescription());
			}
		}

        [LineNumberTable(new byte[]{55, 104, 162, 103, 107, 168, 105, 100, 103, 107, 132, 132, 98, 107, 107, 164, 104, 143}), MethodImpl(MethodImplOptions.NoInlining)]
		public override bool testAtomicValue(net.sf.saxon.value.AtomicValue value)
		{
			// To use this facet, the value must be numeric
            if (!(value is net.sf.saxon.value.DecimalValue))
                return false;

            // A leading minus sign is dropped so it is not counted as a digit; charAt(0) here and
            // below requires a non-empty string.
            string valueString = value.getStringValue();
            if (java.lang.String.instancehelper_charAt(valueString, 0) == '-')
            {
                valueString = java.lang.String.instancehelper_substring(valueString, 1);
            }

            // Value space is the set of decimal values with integer part I, strip out leading zeroes, and fraction part F, strip out trailing zeroes.  We assume that any decimals will be in canonical form as per rules of this type.
            int positionOfDecimalPoint = java.lang.String.instancehelper_indexOf(valueString, '.');
            int wholePart;
            int fractionPart;
            // Without a point, every character is an integer digit, less one for a leading zero:
            // "0" counts 0 digits and "120" counts 3.
            if (positionOfDecimalPoint < 0)
            {
                wholePart = java.lang.String.instancehelper_length(valueString);
                if (java.lang.String.instancehelper_charAt(valueString, 0) == '0')
                {
                    wholePart--;
                }
                fractionPart = 0;
            }
            else
            {
                // With a point, the characters before it are integer digits and those after it are
                // fraction digits. For "12.5" the point is at 2, so whole is 2 and fraction is
                // 4-2-1 = 1. For "0.25" the leading zero is discounted, giving whole 0 and
                // fraction 2.
                wholePart = positionOfDecimalPoint;
                fractionPart = java.lang.String.instancehelper_length(valueString) - wholePart - 1;
                if (java.lang.String.instancehelper_charAt(valueString, 0) == '0')
                {
                    wholePart--;
                }
            }

            // totalDigits counts both parts, while any other subclass limits fraction digits only.
            // For example, 12.5 has 3 total digits and 1 fraction digit, so it passes a
            // totalDigits limit of 3 and a fraction limit of 1.
            if (this is TotalDigitsFacet)
            {
                return (wholePart + fractionPart <= requiredValue);
            }
            else
            {
                return fractionPart <= requiredValue;
            }
		}

		[Throws(new System.String[]{"net.sf.saxon.type.SchemaException"})]
        public abstract void setValue(string value);
		
		[LineNumberTable(41)]
		public override string getValue()
		{
			// The limit is returned as decimal text, so a limit of 5 gives "5".
			java.lang.StringBuilder temp = new java.lang.StringBuilder();
			temp.append(requiredValue);
			temp.append("");
			return temp.ToString();
		}
		
		public virtual int getNumericValue()
		{
			return requiredValue;
		}
		
		public virtual void setNumericValue(int value)
		{
			this.requiredValue = value;
		}
		
		[LineNumberTable(new byte[]{88, 231, 84})]
		public override net.sf.saxon.om.Function getFacetAsFunctionItem()
		{
			// The callable keeps a reference to this facet, so later changes to the limit show in
			// the returned function; its one argument is the property name.
			net.sf.saxon.expr.Callable callable = new com.weldelia.ee.schema.DigitsFacet.FacetPropertyCallable(this);
			return new net.sf.saxon.functions.CallableFunction(1, callable, net.sf.saxon.type.SchemaComponent.COMPONENT_FUNCTION_TYPE);
		}

		/// <summary>
		/// Answers the one-argument property lookup for a digits facet, reading the shared limit
		/// from the facet it holds.
		/// </summary>
		internal class FacetPropertyCallable : java.lang.Object, net.sf.saxon.expr.Callable
		{
			internal DigitsFacet facet;

			[LineNumberTable(138)]
			internal FacetPropertyCallable(DigitsFacet facet)
			{
				this.facet = facet;
			}

			[LineNumberTable(new byte[]{91, 110, 159, 122, 159, 9, 142, 155, 156, 147})]
			[Throws(new System.String[]{"net.sf.saxon.trans.XPathException"})]
			public virtual net.sf.saxon.om.Sequence call(net.sf.saxon.expr.XPathContext context, net.sf.saxon.om.Sequence[] arguments)
			{
				// The first item of the first argument names the property, and an unrecognised
				// name gives an empty sequence.
				string property = arguments[0].head().getStringValue();
				if (java.lang.String.instancehelper_equals("class", property))
				{
					return new net.sf.saxon.value.StringValue(java.lang.CharSequence.Cast(facet.getName()));
				}
				else if (java.lang.String.instancehelper_equals("implementation", property))
				{
					return new net.sf.saxon.value.ObjectValue(facet);
				}
				else if (java.lang.String.instancehelper_equals("value", property))
				{
					// The typed value uses positiveInteger for totalDigits and nonNegativeInteger
					// for any other digit facet.
					net.sf.saxon.type.BuiltInAtomicType type = (facet is TotalDigitsFacet) ? net.sf.saxon.type.BuiltInAtomicType.POSITIVE_INTEGER : net.sf.saxon.type.BuiltInAtomicType.NON_NEGATIVE_INTEGER;
					return new net.sf.saxon.value.Int64Value((long)facet.requiredValue, type, false);
				}
				else if (java.lang.String.instancehelper_equals("fixed", property))
				{
					return net.sf.saxon.value.BooleanValue.@get(facet.isFixed());
				}
				return net.sf.saxon.value.EmptySequence.getInstance();
			}
		}
	}
}
