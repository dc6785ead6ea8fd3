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
        public s9api.HostLanguage getHostLanguage() => s9api.HostLanguage.XQUERY;
    }

    public abstract class Expression
    {
        public virtual Item evaluateItem(XPathContext context) => iterate(context).next();

        public virtual SequenceIterator iterate(XPathContext context) => (Sequence)evaluateItem(context) is Sequence s ? s.iterate() : EmptySequence.getInstance().iterate();
        public virtual bool isCallOn(java.lang.Class function) => false;
        internal Expression parentExpression;
        public Expression getParentExpression() => parentExpression;
        public virtual java.lang.CharSequence evaluateAsString(XPathContext context) => java.lang.CharSequence.Cast(evaluateItem(context)?.getStringValue() ?? "");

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

    // dqk: an operand that selects the node an update targets; dqq: an operand whose value is used.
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
