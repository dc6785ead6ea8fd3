using net.sf.saxon.@event;

namespace com.weldelia.ee.validate
{
    // Passes the events on without validating them, so the nodes they build carry no schema types.
    public class SkipValidator : TypeStrippingFilter
    {
        public SkipValidator(Receiver next) : base(next) { }
    }
}
