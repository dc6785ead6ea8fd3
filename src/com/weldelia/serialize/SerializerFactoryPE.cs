/*
 * A serializer factory that adds nothing to the base factory.
 */
namespace com.weldelia.serialize
{
    public class SerializerFactoryPE : net.sf.saxon.lib.SerializerFactory
    {
        public SerializerFactoryPE(net.sf.saxon.Configuration config) : base(config)
        {
        }
    }
}
