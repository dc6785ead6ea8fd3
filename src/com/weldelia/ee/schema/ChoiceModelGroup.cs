/*
 * Implements the choice compositor of a content model, where one child particle is taken per
 * occurrence. The group's rules follow from that: it is emptiable if any branch is, it counts as
 * pointless when it has at most one particle or sits inside another choice, and repetition makes
 * every branch vulnerable. validate adds the ban on nested all groups before passing on to the
 * base checks.
 */
using System;
using IKVM.Attributes;
using IKVM.Runtime;
using java.util;
using System.Runtime.CompilerServices;

namespace com.weldelia.ee.schema
{
	public class ChoiceModelGroup : com.weldelia.ee.schema.ModelGroup
	{
		[LineNumberTable(10)]
		public ChoiceModelGroup() : base()
		{
		}
		
		[LineNumberTable(new byte[]{159, 163, 127, 1, 104, 130, 98})]
		[Throws(new System.String[]{"net.sf.saxon.type.MissingComponentException"})]
		public override bool isEmptiable()
		{
            // One emptiable branch is enough, since the choice can take that branch; an empty
            // content model finds none and returns false.
            java.util.Iterator i = base.contentModel.iterator();
            while (i.hasNext())
            {
                com.weldelia.ee.schema.Particle p = (com.weldelia.ee.schema.Particle)i.next();
                if (p.isEmptiable())
                {
                    return true;
                }
            }
            return false;
		}
		
		
		public override bool isPointless(com.weldelia.ee.schema.ModelGroup container)
		{
			// A group is pointless when it adds no structure: it is empty, it holds one particle
			// (choice(a) matches like a alone), or it is nested in another choice, where its
			// branches act as branches of the container.
			return (base.contentModel.isEmpty() || base.contentModel.size() == 1 || container is com.weldelia.ee.schema.ChoiceModelGroup) ? true : false;
		}
		
		
		
		[LineNumberTable(new byte[]{159, 129, 66, 99, 127, 1, 103, 130, 127, 1, 104, 134, 98})]
		[Throws(new System.String[]{"net.sf.saxon.type.MissingComponentException"})]
		public override void markVulnerableSubParticles(bool isRepeatable)
		{
            // When the group repeats, any branch may follow any other, so every particle is marked
            // vulnerable.
            if (isRepeatable)
            {
                java.util.Iterator i = base.contentModel.iterator();
                while (i.hasNext())
                {
                    com.weldelia.ee.schema.Particle p = (com.weldelia.ee.schema.Particle)i.next();
                    p.setVulnerable(true);
                }
            }
            // Nested model groups are always visited, whether or not this group repeats, so they
            // can mark their own sub-particles.
            java.util.Iterator j = base.contentModel.iterator();
            while (j.hasNext())
            {
                com.weldelia.ee.schema.Particle p = (com.weldelia.ee.schema.Particle)j.next();
                if (p is com.weldelia.ee.schema.ModelGroupParticle)
                {
                    p.markVulnerableSubParticles();
                }
            }
		}
		
		[Throws(new System.String[]{"net.sf.saxon.type.SchemaException"})]
		public override bool validate(com.weldelia.ee.schema.SchemaCompiler compiler)
		{
			// This is checked before base.validate, so a nested all group fails with this message
			// and the base checks never run.
			if (containsAll(false))
			{
				compiler.error("An <xs:choice> model group must not contain an <xs:all> model group", this);
				return false;
			}
			return base.validate(compiler);
		}
		
		public override string getCompositorName()
		{
			return "choice";
		}
	}
}
