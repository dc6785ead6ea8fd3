using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.type;

namespace com.weldelia.ee.validate
{
    // Passes the events on without validating them: elements are untyped, attributes untypedAtomic.
    public class SkipValidator : ProxyReceiver
    {
        public SkipValidator(Receiver next) : base(next) { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            AttributeMap untyped = EmptyAttributeMap.getInstance();
            for (var it = attributes.iterator(); it.hasNext();)
            {
                var a = (AttributeInfo)it.next();
                untyped = untyped.put(new AttributeInfo(a.getNodeName(), BuiltInAtomicType.gub, a.getValue(), location, a.getProperties()));
            }
            base.startElement(elemName, Untyped.getInstance(), untyped, namespaces, location, properties);
        }
    }
}
