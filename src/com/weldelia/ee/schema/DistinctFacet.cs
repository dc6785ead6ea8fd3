/*
 * Implements a saxon:distinct facet that requires the items of a list value to be pairwise
 * distinct. The facet has no real parameter: setValue accepts only null or "true", and getValue
 * always reports "true". checkFacetRestriction limits it to list base types, atomic tests always
 * pass, and testListValue does the work by set membership. Its properties are offered to XPath
 * through a function item whose callable forwards to the private getProperty.
 */
using System;
using System.Linq;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;
using java.util;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.type;
using net.sf.saxon.value;
using net.sf.saxon.functions;
using System.Runtime.CompilerServices;

namespace com.weldelia.ee.schema
{
	public class DistinctFacet : com.weldelia.ee.schema.Facet
	{
		[LineNumberTable(new byte[]{159, 166, 104})]
        [MethodImpl(MethodImplOptions.NoInlining)]
		public DistinctFacet() : base()
		{
		}
		
		[LineNumberTable(new byte[]{159, 180, 112, 144})]
		[Throws(new System.String[]{"net.sf.saxon.type.SchemaException"})]
		public virtual void setValue(string value)
		{
			// Null is let through without error, the same as "true"; any other string, including
			// "false", is rejected.
			if (value != null && !java.lang.String.instancehelper_equals(value, "true"))
			{
				throw new net.sf.saxon.type.SchemaException("The only permitted value for saxon:distinct is 'true'");
			}
		}
		
		public override string getName()
		{
			return "distinct";
		}
		
		public override string getValue()
		{
			return "true";
		}

        /// <summary>
        /// This is the property lookup behind the function item. The first item of the first
        /// argument names the property, and an unrecognised name gives an empty sequence.
        /// </summary>
        [LineNumberTable(new byte[]{46, 110, 159, 119, 159, 4, 137, 159, 4, 142})]
		[Throws(new System.String[]{"net.sf.saxon.trans.XPathException"})]
        private net.sf.saxon.om.Sequence getProperty(net.sf.saxon.expr.XPathContext context, net.sf.saxon.om.Sequence[] arguments)
		{
			string arg = arguments[0].head().getStringValue();
			if (java.lang.String.instancehelper_equals("class", arg))
			{
				return new net.sf.saxon.value.StringValue(java.lang.CharSequence.Cast(getName()));
			}
			else if (java.lang.String.instancehelper_equals("implementation", arg))
			{
				return new net.sf.saxon.value.ObjectValue(this);
			}
			else if (java.lang.String.instancehelper_equals("value", arg))
			{
                // Unlike the digit facets, the value here is always the string "true", not a typed
                // number.
                return new net.sf.saxon.value.StringValue(java.lang.CharSequence.Cast(getValue()));
			}
			else if (java.lang.String.instancehelper_equals("fixed", arg))
			{
                return net.sf.saxon.value.BooleanValue.@get(isFixed());
			}
			else
			{
				return net.sf.saxon.value.EmptySequence.getInstance();
			}
		}

        [LineNumberTable(new byte[]{5, 170, 176 })]
		[Throws(new System.String[]{"net.sf.saxon.type.SchemaException"})]
		public override void checkFacetRestriction(UserSimpleType type, net.sf.saxon.type.SimpleType @base, SchemaCompiler compiler)
		{
			// The check is made on the base type; any base that is not a UserListType throws.
			if (!(@base is UserListType))
			{
				throw new net.sf.saxon.type.SchemaException("The saxon:distinct facet is allowed only on list types");
			}
		}
		
		public override bool testAtomicValue(net.sf.saxon.value.AtomicValue value)
		{
			// meaningless for atomic values
			return true;
		}
		
		[LineNumberTable(new byte[]{34, 102, 123, 110, 130, 98})]
		public override bool testListValue(net.sf.saxon.om.AtomicSequence value)
		{
			// Each item's schema-comparable form goes into a hash set, so duplicates are found in
			// one pass using that form's equality. The list (1 2 1) fails at the third item, and
			// an empty list passes.
			java.util.HashSet set = new java.util.HashSet();
			java.util.Iterator iter = value.iterator();
			while (iter.hasNext())
			{
				net.sf.saxon.value.AtomicValue av = (net.sf.saxon.value.AtomicValue)iter.next();
				if (!set.add(av.getSchemaComparable()))
				{
					// it's an error if this cannot be added to the set because an equal value is already there
					return false;
				}
			}
			// no duplicate values found, so the facet is satisfied
			return true;
		}
		
		[LineNumberTable(new byte[]{45, 236, 79})]
		public override net.sf.saxon.om.Function getFacetAsFunctionItem()
		{
			// The callable holds this facet, and the one-argument function sends each call to
			// getProperty.
			net.sf.saxon.expr.Callable callable = new com.weldelia.ee.schema.DistinctFacet.FacetPropertyCallable(this);
			return new net.sf.saxon.functions.CallableFunction(1, callable, net.sf.saxon.type.SchemaComponent.COMPONENT_FUNCTION_TYPE);
		}
		
		/// <summary>
		/// Lets the private getProperty serve as a Callable; it adds no logic of its own.
		/// </summary>
		private sealed class FacetPropertyCallable : net.sf.saxon.expr.Callable
		{
			private readonly com.weldelia.ee.schema.DistinctFacet facet;

			internal FacetPropertyCallable(com.weldelia.ee.schema.DistinctFacet facet)
			{
				this.facet = facet;
			}

			public net.sf.saxon.om.Sequence call(net.sf.saxon.expr.XPathContext context, net.sf.saxon.om.Sequence[] arguments)
			{
				return this.facet.getProperty(context, arguments);
			}
		}
	}
}
