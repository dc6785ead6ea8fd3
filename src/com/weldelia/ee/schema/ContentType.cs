/*
 * A plain holder for a complex type's content: a variety code plus a particle, an open-content
 * wildcard and mode, or a simple type, all set directly by callers.
 */
using System;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.weldelia.ee.schema
{
    public class ContentType : java.lang.Object
    {
        public int variety;
        public com.weldelia.ee.schema.Particle particle;
        public com.weldelia.ee.schema.Wildcard openContentWildcard;
        public string openContentMode;
        public net.sf.saxon.type.SimpleType simpleTypeDefinition;

        [LineNumberTable(8)]
        public ContentType()
        {
        }
    }
}
