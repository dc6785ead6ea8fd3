/*
 * Wraps a Wildcard as a schema component of its own, so that an attribute wildcard can be
 * validated, serialized and exposed as a function item. Most of the work is passed to the wrapped
 * wildcard. Either constructor leaves the wrapper and the wildcard sharing one configuration.
 * setWildcard swaps the wildcard later without changing the wrapper's configuration.
 */
using System;
using IKVM.Attributes;
using System.Runtime.CompilerServices;

namespace com.weldelia.ee.schema
{
	
	
	[Implements(new System.String[]{"com.weldelia.ee.schema.UserSchemaComponent"})]
	public class AttributeWildcard : SchemaStructure, com.weldelia.ee.schema.UserSchemaComponent
	{
		// The wrapped wildcard; both constructors leave it set, and every method below reads it.
		private com.weldelia.ee.schema.Wildcard wildcard;
		
		public virtual net.sf.saxon.om.Function getComponentAsFunction()
		{
            return wildcard.getComponentAsFunction();
		}
		
		public virtual com.weldelia.ee.schema.Wildcard getWildcard()
		{
			return wildcard;
		}
		
		
		[LineNumberTable(new byte[]{159, 164, 104, 103, 110})]
        public AttributeWildcard(com.weldelia.ee.schema.Wildcard wc)
        {
            this.wildcard = wc;
            // The wrapper takes the wildcard's configuration, so both use the same one.
            base.setConfiguration(wc.getConfiguration());
        }
		
		
		
		
		[Throws(new System.String[]{"net.sf.saxon.type.SchemaException"})]
		public virtual bool validate(com.weldelia.ee.schema.SchemaCompiler compiler)
		{
            // The wildcard's own checks run first, and a failure there returns false before the
            // inexpressibility test, so that error is reported only for an otherwise valid
            // wildcard.
            if (!this.wildcard.validate(compiler)) {
                return false;
            }
            if (this.wildcard.isInexpressible()) {
                compiler.error("The intersection or union of this wildcard with other wildcards is inexpressible", this);
                return false;
            }
            return true;
		}
		
		
		[LineNumberTable(new byte[]{15, 110, 107, 108, 104})]
		[Throws(new System.String[]{"net.sf.saxon.trans.XPathException"})]
		public virtual void serialize(com.weldelia.ee.schema.SchemaModelSerializer serializer)
		{
			// The wildcard is written by reference: getId supplies its identifier, and the element
			// carries only a ref attribute, not the wildcard's content.
			string temp = serializer.getId(wildcard, false);
			serializer.startElement("attributeWildcard");
			serializer.emitAttribute("ref", temp);
			serializer.endElement();
		}
		
		[LineNumberTable(new byte[]{159, 158, 104, 107, 108, 105})]
		public AttributeWildcard(com.weldelia.config.EnterpriseConfiguration config)
		{
			this.wildcard = new com.weldelia.ee.schema.Wildcard();
			this.wildcard.setConfiguration(config);
			setConfiguration(config);
		}
		
		public virtual void setWildcard(com.weldelia.ee.schema.Wildcard wildcard)
		{
			this.wildcard = wildcard;
		}
		
		[LineNumberTable(94)]
		public override net.sf.saxon.type.SchemaComponent.ValidationStatus getValidationStatus()
		{
			// This always reports VALIDATED, whatever validate returned.
			return net.sf.saxon.type.SchemaComponent.ValidationStatus.VALIDATED;
		}
	}
}
