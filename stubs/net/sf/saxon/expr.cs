// Stand-in for the host engine's net.sf.saxon.expr package: expressions, dynamic contexts and callables.
using net.sf.saxon.om;
using net.sf.saxon.value;

namespace net.sf.saxon.expr
{
    public interface XPathContext
    {
        Configuration getConfiguration();
        Controller getController();
    }

    public class XPathContextMinor : XPathContext
    {
        protected readonly Controller controller;
        internal XPathContextMinor(Controller controller) { this.controller = controller; }
        public Configuration getConfiguration() => controller.getConfiguration();
        public Controller getController() => controller;
    }

    public class XPathContextMajor : XPathContextMinor
    {
        public XPathContextMajor(Controller controller) : base(controller) { }
    }

    public interface Callable
    {
        Sequence call(XPathContext context, Sequence[] arguments);
    }

    public interface StaticContext
    {
        Configuration getConfiguration();
    }

    public class PackageData
    {
        private int localLicenseId = -1;
        public int getLocalLicenseId() => localLicenseId;
        public void setLocalLicenseId(int id) => localLicenseId = id;
    }

    public abstract class Expression
    {
        public virtual Item evaluateItem(XPathContext context) => iterate(context).next();

        public virtual SequenceIterator iterate(XPathContext context) => (Sequence)evaluateItem(context) is Sequence s ? s.iterate() : EmptySequence.getInstance().iterate();
    }

    public class Literal : Expression
    {
        private readonly GroundedValue value;
        public Literal(GroundedValue value) { this.value = value; }
        public GroundedValue getValue() => value;
        public override SequenceIterator iterate(XPathContext context) => value.iterate();
    }
}
