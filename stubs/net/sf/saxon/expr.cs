// Stand-in for the host engine's net.sf.saxon.expr package: expressions, dynamic contexts and callables.
using net.sf.saxon.om;
using net.sf.saxon.value;

namespace net.sf.saxon.expr
{
    public interface XPathContext
    {
        Configuration getConfiguration();
        Controller getController();
        XPathContextMajor newContext();
        XPathContextMinor newMinorContext();
    }

    public class XPathContextMinor : XPathContext
    {
        protected readonly Controller controller;
        protected FocusIterator currentIterator;
        internal XPathContextMinor(Controller controller) { this.controller = controller; }
        public Configuration getConfiguration() => controller.getConfiguration();
        public Controller getController() => controller;
        public XPathContextMajor newContext() => new XPathContextMajor(controller) { currentIterator = currentIterator };
        public XPathContextMinor newMinorContext() => new XPathContextMinor(controller) { currentIterator = currentIterator };
        public FocusIterator getCurrentIterator() => currentIterator;
        public void setCurrentIterator(FocusIterator iter) => currentIterator = iter;
        // The focus may be read from worker threads (a multithreaded for-each), so the thread-safe tracker is asked for.
        public FocusIterator trackFocus(SequenceIterator iter) => currentIterator = (FocusIterator)controller.getFocusTrackerFactory(true).apply(iter);
        public int getLast() => currentIterator.getLength();
    }

    public class XPathContextMajor : XPathContextMinor
    {
        public XPathContextMajor(Controller controller) : base(controller) { }
        public static XPathContextMajor newThreadContext(XPathContextMinor prev) => prev.newContext();
    }

    public interface LastPositionFinder
    {
        int getLength();
    }

    public interface ItemMappingFunction
    {
        Item mapItem(Item item);
    }

    public class ItemMappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly ItemMappingFunction action;
        public ItemMappingIterator(SequenceIterator @base, ItemMappingFunction action) { this.@base = @base; this.action = action; }
        protected SequenceIterator getBaseIterator() => @base;
        protected ItemMappingFunction getMappingFunction() => action;
        public virtual void close() => @base.close();

        public virtual Item next()
        {
            for (Item item; (item = @base.next()) != null;)
                if (action.mapItem(item) is Item result) return result;
            return null;
        }
    }

    public class Operand
    {
        private readonly Expression child;
        public Operand(Expression child) { this.child = child; }
        public Expression getChildExpression() => child;
    }

    public interface Binding { }

    public class LetExpression : Expression, Binding
    {
        private bool needsEagerEvaluation;
        public void setNeedsEagerEvaluation(bool eager) => needsEagerEvaluation = eager;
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
        internal Expression parentExpression;
        public Expression getParentExpression() => parentExpression;
        public s9api.Location getLocation() => null;
        public virtual java.lang.CharSequence evaluateAsString(XPathContext context) => java.lang.CharSequence.Cast(evaluateItem(context)?.getStringValue() ?? "");
        public virtual Expression copy(parser.RebindingMap rebindings) => (Expression)MemberwiseClone();
        public virtual void export(trace.ExpressionPresenter @out) => @out.emit(GetType().Name);
    }

    public class Literal : Expression
    {
        private readonly GroundedValue value;
        public Literal(GroundedValue value) { this.value = value; }
        public GroundedValue getValue() => value;
        public override SequenceIterator iterate(XPathContext context) => value.iterate();
    }
}
