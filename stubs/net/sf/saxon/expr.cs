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

        public virtual bool isCallOn(java.lang.Class function) => false;
    }

    public class Literal : Expression
    {
        private readonly GroundedValue value;
        public Literal(GroundedValue value) { this.value = value; }
        public GroundedValue getValue() => value;
        public override SequenceIterator iterate(XPathContext context) => value.iterate();
    }

    public class StringLiteral : Literal
    {
        public StringLiteral(string value) : base(new StringValue(java.lang.CharSequence.Cast(value))) { }
        public string getStringValue() => getValue().head().getStringValue();
    }

    public class ContextItemExpression : Expression { }

    // An operator between two operands; comparisons give the operator's token code.
    public abstract class BinaryExpression : Expression
    {
        private readonly Expression lhs, rhs;
        private readonly int op;
        protected BinaryExpression(Expression lhs, int op, Expression rhs) { this.lhs = lhs; this.op = op; this.rhs = rhs; }
        public Expression getLhsExpression() => lhs;
        public Expression getRhsExpression() => rhs;
        public int getOperator() => op;
    }

    public class AndExpression : BinaryExpression { public AndExpression(Expression lhs, Expression rhs) : base(lhs, 0, rhs) { } }

    public class OrExpression : BinaryExpression { public OrExpression(Expression lhs, Expression rhs) : base(lhs, 0, rhs) { } }

    public class ValueComparison : BinaryExpression { public ValueComparison(Expression lhs, int op, Expression rhs) : base(lhs, op, rhs) { } }

    public class LookupExpression : BinaryExpression { public LookupExpression(Expression lhs, Expression rhs) : base(lhs, 0, rhs) { } }

    public class SystemFunctionCall : Expression
    {
        private readonly functions.SystemFunction target;
        private readonly Expression[] arguments;
        public SystemFunctionCall(functions.SystemFunction target, Expression[] arguments) { this.target = target; this.arguments = arguments; }
        public Expression getArg(int i) => arguments[i];
        public override bool isCallOn(java.lang.Class function) => function.isInstance(target);
    }
}
