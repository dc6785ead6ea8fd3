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
        public s9api.HostLanguage getHostLanguage() => s9api.HostLanguage.XQUERY;
    }

    public abstract class Expression
    {
        public virtual Item evaluateItem(XPathContext context) => iterate(context).next();

        public virtual SequenceIterator iterate(XPathContext context) => (Sequence)evaluateItem(context) is Sequence s ? s.iterate() : EmptySequence.getInstance().iterate();

        private s9api.Location location = parser.Loc.NONE;
        public s9api.Location getLocation() => location;
        public void setLocation(s9api.Location location) => this.location = location;
        public PackageData getPackageData() => new PackageData();
        public virtual type.ItemType getItemType() => type.AnyItemType.getInstance();
        public virtual string getExpressionName() => GetType().Name;
        public virtual java.lang.Iterable operands() => operandList();

        protected static java.lang.Iterable operandList(params Operand[] operands)
        {
            var list = new java.util.ArrayList();
            foreach (Operand o in operands) list.add(o);
            return list;
        }

        protected void typeCheckChildren(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            for (var it = operands().iterator(); it.hasNext();)
                if (it.next() is Operand o) o.setChildExpression(o.getChildExpression().typeCheck(visitor, contextInfo));
        }

        public virtual Expression typeCheck(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            return this;
        }

        // A shallow copy: a whole copy of an expression that has no operands.
        public virtual Expression copy(parser.RebindingMap rebindings) => (Expression)MemberwiseClone();

        public virtual void export(trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.endElement();
        }

        // An expression that updates nothing adds nothing to the list.
        public virtual void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul) { }
    }

    public class Operand
    {
        private Expression child;
        public Operand(Expression parent, Expression child, OperandRole role) { this.child = child; }
        public Expression getChildExpression() => child;
        public void setChildExpression(Expression child) => this.child = child;
    }

    // dqk: the operand that selects the node an update targets; dqq: an operand whose value the update uses.
    public sealed class OperandRole
    {
        public static readonly OperandRole dqq = new OperandRole(), dqk = new OperandRole();
    }

    public interface PendingUpdateList { }

    public class Literal : Expression
    {
        private readonly GroundedValue value;
        public Literal(GroundedValue value) { this.value = value; }
        public GroundedValue getValue() => value;
        public override SequenceIterator iterate(XPathContext context) => value.iterate();
        public override type.ItemType getItemType() => value.getLength() == 1 && value.head() is AtomicValue a ? a.getItemType() : base.getItemType();
    }
}

namespace net.sf.saxon.expr
{
    using java.math;
    using net.sf.saxon.trans;
    using B = net.sf.saxon.type.BuiltInAtomicType;

    // Numeric arithmetic only: the operands are promoted to the wider of decimal (integers kept where XPath keeps them), float and double.
    public class Calculator
    {
        public const int PLUS = 0, MINUS = 1, TIMES = 2, DIV = 3, IDIV = 4, MOD = 5;
        private readonly int op, rank;
        private Calculator(int op, int rank) { this.op = op; this.rank = rank; }

        private static int rankOf(int t) => t == B.DOUBLE.getPrimitiveType() ? 3 : t == B.FLOAT.getPrimitiveType() ? 2 : t == B.DECIMAL.getPrimitiveType() || t == B.INTEGER.getPrimitiveType() ? 1 : 0;

        public static Calculator getCalculator(int type0, int op, int type1, bool mustResolve) =>
            rankOf(type0) == 0 || rankOf(type1) == 0 ? null : new Calculator(op, System.Math.Max(rankOf(type0), rankOf(type1)));

        public static NumericValue decimalDivide(NumericValue a, NumericValue b)
        {
            decimal q = b.getDecimalValue().v;
            return q == 0 ? throw new XPathException("Decimal divide by zero", "FOAR0001") : new BigDecimalValue(new BigDecimal(a.getDecimalValue().v / q));
        }

        public virtual AtomicValue compute(AtomicValue a, AtomicValue b, XPathContext context)
        {
            NumericValue x = (NumericValue)a, y = (NumericValue)b;
            if (rank > 1)
            {
                double p = rank == 2 ? x.getFloatValue() : x.getDoubleValue(), q = rank == 2 ? y.getFloatValue() : y.getDoubleValue();
                double r = op == PLUS ? p + q : op == MINUS ? p - q : op == TIMES ? p * q : op == MOD ? p % q : p / q;
                if (rank == 2) r = (float)r;
                if (op == IDIV)
                    return q == 0 ? throw new XPathException("Integer division by zero", "FOAR0001")
                        : !double.IsFinite(p) || double.IsNaN(q) ? throw new XPathException("Operand of idiv is NaN or infinity", "FOAR0002")
                        : IntegerValue.make(new System.Numerics.BigInteger(r));
                return rank == 2 ? new FloatValue((float)r) : new DoubleValue(r);
            }
            if (op == DIV) return decimalDivide(x, y);
            if (x is IntegerValue i && y is IntegerValue j)
                return op == PLUS ? i.plus(j) : op == MINUS ? i.minus(j) : op == TIMES ? i.times(j) : op == IDIV ? i.idiv(j) : i.mod(j);
            BigDecimal d = x.getDecimalValue(), e = y.getDecimalValue();
            if (op >= IDIV && e.signum() == 0) throw new XPathException("Decimal division by zero", "FOAR0001");
            return op == IDIV ? BigIntegerValue.makeIntegerValue(d.divideToIntegralValue(e).toBigInteger())
                : new BigDecimalValue(op == PLUS ? d.add(e) : op == MINUS ? d.subtract(e) : op == TIMES ? d.multiply(e) : d.remainder(e));
        }
    }
}
