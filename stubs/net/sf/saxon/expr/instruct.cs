// Stand-in for the host engine's net.sf.saxon.expr.instruct package: the compiled executable.
using net.sf.saxon.serialize;

namespace net.sf.saxon.expr.instruct
{
    public class Executable
    {
        private readonly SerializationProperties primarySerializationProperties = new SerializationProperties();
        public SerializationProperties getPrimarySerializationProperties() => primarySerializationProperties;
    }
}
