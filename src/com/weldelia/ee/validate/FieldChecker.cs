/*
 * Turns the nodes selected for one identity-constraint field into typed atomic values and stores
 * each in one column of a row through the parent SelectorWatch. Attribute fields come in through
 * notifySelectedAttribute and are converted at once. Element fields gather their text between
 * startElement and endElement while depth is 1, and that text is typed against the element's
 * schema type when the element ends. depth tracks nesting, so a child element inside a field
 * element raises a cvc-identity-constraint failure. Text that fails conversion is dropped, and the
 * resolver set through setNamespaceResolver is used for namespace-sensitive types.
 */
namespace com.weldelia.ee.validate
{
	public class FieldChecker : net.sf.saxon.@event.AbstractReceiver
	{
		static FieldChecker()
		{
			assertionsDisabled = !ikvm.@internal.ClassLiteral<com.weldelia.ee.validate.FieldChecker>.Value.desiredAssertionStatus();
		}

		/// <summary>
		/// Receives every converted value through addFieldValue, together with currentRow and
		/// column, which name the cell being filled.
		/// </summary>
		private com.weldelia.ee.validate.SelectorWatch parentWatch;

		private net.sf.saxon.om.NamespaceResolver namespaceResolver = null;

		private net.sf.saxon.om.AtomicSequence[] currentRow;

		private int column;

		/// <summary>
		/// Fixed in the constructor. When false, element events only move depth and gather no text,
		/// so only attribute notifications produce values.
		/// </summary>
		private bool matchElements;

		private bool active = false;

		/// <summary>
		/// Taken from the properties of the latest text event and passed along with the element's
		/// value. Each startElement resets it, so an element with no text reports false.
		/// </summary>
		private bool nillableElement = false;

		private net.sf.saxon.om.NodeName elementName;

		private net.sf.saxon.type.SchemaType elementType;

		private net.sf.saxon.tree.util.FastStringBuffer buffer = new net.sf.saxon.tree.util.FastStringBuffer(64);

		private net.sf.saxon.s9api.Location textLocationId = null;

		internal static bool assertionsDisabled;

		/// <summary>
		/// 0 outside any element and 1 while directly inside the field element; each end tag brings
		/// it back down.
		/// </summary>
		internal int depth = 0;
		
		public FieldChecker(com.weldelia.ee.validate.SelectorWatch parentWatch, net.sf.saxon.pattern.Pattern selection, net.sf.saxon.om.AtomicSequence[] currentRow, int column) 
		{
			this.parentWatch = parentWatch;
			this.currentRow = currentRow;
			this.column = column;
			// Element handling is switched on only when the selection pattern's UType overlaps
			// UType.hcp.
			matchElements = selection.getUType().overlaps(net.sf.saxon.type.UType.hcp);
		}
		
		public virtual void  setNamespaceResolver(net.sf.saxon.om.NamespaceResolver resolver)
		{
			namespaceResolver = resolver;
		}
		
		public override void  startElement(net.sf.saxon.om.NodeName elemName, net.sf.saxon.type.SchemaType type, net.sf.saxon.om.AttributeMap attributes, net.sf.saxon.om.NamespaceMap namespaces, net.sf.saxon.s9api.Location location, int properties) 
		{
			nillableElement = false;
			if (matchElements)
			{
				// A positive depth means an element is already open, so this one is its child. For
				// example, the field element raises depth from 0 to 1, and a child then arrives
				// with depth 1 and fails.
				if (depth > 0)
				{
					net.sf.saxon.type.ValidationFailure ve = new net.sf.saxon.type.ValidationFailure("An element participating as a field in a constraint cannot have child elements");
					ve.setConstraintReference(1, "cvc-identity-constraint", "3");
					throw ve.makeException();
				}
				elementType = type;
				elementName = elemName;
				active = true;
				// Clearing the buffer keeps text from an earlier field element out of this value.
				buffer.setLength(0);
			}
			depth++;
		}
		
		public virtual void  notifySelectedAttribute(com.weldelia.ee.stream.om.FleetingNode attribute, net.sf.saxon.s9api.Location locationId) 
		{
			net.sf.saxon.Configuration config = getConfiguration();
			net.sf.saxon.lib.ConversionRules rules = config.getConversionRules();
			net.sf.saxon.type.SimpleType ss = (net.sf.saxon.type.SimpleType) attribute.getSchemaType();
			string stringValue = attribute.getStringValue();
			// Attributes whose type equals BuiltInAtomicType.gub add nothing to the row.
			if (ss.Equals(net.sf.saxon.type.BuiltInAtomicType.gub))
			{
				return;
			}
			net.sf.saxon.om.AtomicSequence value;
			try
			{
				// Namespace-sensitive types are tested first, because their conversion needs the
				// namespace resolver, which the plain string converter below is not given.
				if (ss.isNamespaceSensitive())
				{
					try
					{
						value = ss.getTypedValue(java.lang.CharSequence.Cast(stringValue), namespaceResolver, rules);
					}
					catch (net.sf.saxon.type.ValidationException)
					{
						// A lexical failure leaves value null, so nothing is added for this
						// attribute and no error is raised.
						value = null;
					}
				}
				else if (ss.isAtomicType())
				{
					net.sf.saxon.type.AtomicType primitiveType = ((net.sf.saxon.type.AtomicType) ss).getPrimitiveItemType();
					net.sf.saxon.type.StringConverter converter = primitiveType.getStringConverter(getConfiguration().getConversionRules());
					net.sf.saxon.type.ConversionResult val = converter.convertString(java.lang.CharSequence.Cast(stringValue));
					if (val is net.sf.saxon.type.ValidationFailure)
					{
						value = null;
					}
					else
					{
						value = val.asAtomic();
					}
					/*
					if there is an enumeration facet, ensure that the atomic value returned
					is the shared instance.
					*/
					if (ss is com.weldelia.ee.schema.UserAtomicType)
					{
						com.weldelia.ee.schema.EnumerationFacetSet facets = (com.weldelia.ee.schema.EnumerationFacetSet) ((com.weldelia.ee.schema.UserAtomicType) ss).getFacet(ikvm.@internal.ClassLiteral<com.weldelia.ee.schema.EnumerationFacetSet>.Value);
						if (facets != null)
						{
							value = facets.getSharedInstance((net.sf.saxon.value.AtomicValue) value);
						}
					}
				}
				else
				{
					try
					{
						value = ss.getTypedValue(java.lang.CharSequence.Cast(stringValue), namespaceResolver, rules);
					}
					catch (net.sf.saxon.type.ValidationException)
					{
						value = null;
					}
				}
			}
			catch (net.sf.saxon.trans.XPathException e)
			{
				// Other XPath errors from conversion are rethrown wrapped as a
				// ValidationException.
				throw new net.sf.saxon.type.ValidationException(e);
			}
			if (value != null)
			{
				parentWatch.addFieldValue(currentRow, column, value, false, locationId);
			}
		}

		public override void  characters(java.lang.CharSequence chars, net.sf.saxon.s9api.Location locationId, int properties) 
		{
			// Only text directly inside the field element is gathered. When matchElements is
			// false, active never becomes true.
			if (active && matchElements && depth == 1)
			{
				buffer.cat(chars);
			}
			nillableElement = net.sf.saxon.@event.ReceiverOption.contains(properties, 512);
			// endElement reports the location of the last text event rather than the location of
			// the start tag.
			textLocationId = locationId;
		}

		public override void  endElement() 
		{
			if (active && matchElements && depth == 1)
			{
				net.sf.saxon.type.SchemaType st = elementType;
				net.sf.saxon.om.AtomicSequence value;
				// With no type, or with a simple type matched as AnySimpleType, the raw text
				// becomes an untyped atomic value.
				if (st == null || st is net.sf.saxon.type.AnySimpleType)
				{
					value = new net.sf.saxon.value.UntypedAtomicValue(java.lang.CharSequence.Cast(buffer.toString()));
				}
				else
				{
					net.sf.saxon.type.SchemaType @base = st;
					// A complex type is accepted only with simple content, and that content type
					// drives the conversion. Element-only or mixed content is a constraint
					// failure.
					if (st is net.sf.saxon.type.ComplexType)
					{
						if (((net.sf.saxon.type.ComplexType) st).isSimpleContent())
						{
							@base = ((net.sf.saxon.type.ComplexType)st).getSimpleContentType();
						}
						else
						{
							net.sf.saxon.type.ValidationFailure ve = new net.sf.saxon.type.ValidationFailure("The value of a field participating in an identity constraint must have a simple type, or a complex type with simple content. Element " + elementName.getDisplayName() + " has type " + st.getDescription());
							ve.setConstraintReference(1, "cvc-identity-constraint", "3");
							throw ve.makeException();
						}
					}
					if (!assertionsDisabled && @base == null)
					{
						throw new java.lang.AssertionError();
					}
					net.sf.saxon.type.SimpleType content = (net.sf.saxon.type.SimpleType) @base;
					// A base type with fingerprint 513 takes the raw text as a plain string value
					// and skips conversion.
					if (@base.getFingerprint() == 513)
					{
						value = net.sf.saxon.value.StringValue.makeStringValue(java.lang.CharSequence.Cast(buffer.toString()));
					}
					else if (content.isNamespaceSensitive())
					{
						try
						{
							value = content.getTypedValue(java.lang.CharSequence.Cast(buffer), namespaceResolver, getConfiguration().getConversionRules());
						}
						catch (net.sf.saxon.type.ValidationException)
						{
							value = null;
						}
					}
					else if (@base.isAtomicType())
					{
						net.sf.saxon.type.AtomicType primitiveType = ((net.sf.saxon.type.AtomicType) content).getPrimitiveItemType();
						net.sf.saxon.type.StringConverter converter = primitiveType.getStringConverter(getConfiguration().getConversionRules());
						net.sf.saxon.type.ConversionResult val = converter.convertString(java.lang.CharSequence.Cast(buffer));
						if (val is net.sf.saxon.type.ValidationFailure)
						{
							value = null;
						}
						else
						{
							value = (net.sf.saxon.value.AtomicValue) val;
						}
						// As for attributes, an enumeration facet replaces the converted value
						// with its shared instance.
						if (content is com.weldelia.ee.schema.UserAtomicType)
						{
							com.weldelia.ee.schema.EnumerationFacetSet facets = (com.weldelia.ee.schema.EnumerationFacetSet) ((com.weldelia.ee.schema.UserAtomicType) content).getFacet(ikvm.@internal.ClassLiteral<com.weldelia.ee.schema.EnumerationFacetSet>.Value);
							if (facets != null)
							{
								value = facets.getSharedInstance((net.sf.saxon.value.AtomicValue) value);
							}
						}
					}
					else
					{
						value = content.getTypedValue(java.lang.CharSequence.Cast(buffer), namespaceResolver, getConfiguration().getConversionRules());
					}
				}
				if (value != null)
				{
					parentWatch.addFieldValue(currentRow, column, value, nillableElement, textLocationId);
				}
			}
			// Runs for every end tag, whatever matchElements is, which keeps depth paired with the
			// increment in startElement.
			depth--;
		}

		public override void  close() 
		{
			// Stops text gathering. Only a later startElement with matchElements set makes the
			// checker active again.
			active = false;
		}
		
		public override bool usesTypeAnnotations()
		{
			// Tells the event source that this receiver relies on type annotations, which
			// startElement records as elementType and endElement uses for typing.
			return true;
		}
	}
}
