// Stand-in for the host engine's net.sf.saxon.expr package: expressions, dynamic contexts and callables.
using System.Linq;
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
        void setLocalVariable(int slot, Sequence value);
        Sequence evaluateLocalVariable(int slot);
        int getImplicitTimezone();
    }

    public class XPathContextMinor : XPathContext
    {
        protected readonly Controller controller;
        protected FocusIterator currentIterator;
        private System.Collections.Generic.Dictionary<int, Sequence> locals = new System.Collections.Generic.Dictionary<int, Sequence>();
        internal XPathContextMinor(Controller controller) { this.controller = controller; }
        public Configuration getConfiguration() => controller.getConfiguration();
        public Controller getController() => controller;
        public XPathContextMajor newContext() => new XPathContextMajor(controller) { currentIterator = currentIterator, locals = new System.Collections.Generic.Dictionary<int, Sequence>(locals) };
        public XPathContextMinor newMinorContext() => new XPathContextMinor(controller) { currentIterator = currentIterator, locals = locals };
        public FocusIterator getCurrentIterator() => currentIterator;
        public void setCurrentIterator(FocusIterator iter) => currentIterator = iter;
        // The focus may be read from worker threads (a multithreaded for-each), so the thread-safe tracker is asked for.
        public FocusIterator trackFocus(SequenceIterator iter) => currentIterator = (FocusIterator)controller.getFocusTrackerFactory(true).apply(iter);
        /// <summary>
        /// With no focus this fails with NullReferenceException; Saxon raises XPDY0002 when the
        /// focus is absent.
        /// </summary>
        public int getLast() => currentIterator.getLength();
        public void setLocalVariable(int slot, Sequence value) => locals[slot] = value;
        public Sequence evaluateLocalVariable(int slot) => locals.TryGetValue(slot, out Sequence value) ? value : throw new trans.XPathException("The variable in slot " + slot + " has no value", "XPDY0002");
        /// <summary>
        /// This reads the system clock on every call, so the value can change during a run. Saxon
        /// fixes the implicit timezone once per execution.
        /// </summary>
        public int getImplicitTimezone() => (int)System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).TotalMinutes;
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

    public interface Binding
    {
        int getLocalSlotNumber();
    }

    // let $slot := sequence return action; the action is set once the references to the variable are made.
    public class LetExpression : ExpressionWithOperands, Binding
    {
        private bool needsEagerEvaluation;
        private readonly int slot;
        public LetExpression(int slot, Expression sequence) : base(sequence, null) { this.slot = slot; }
        public void setNeedsEagerEvaluation(bool eager) => needsEagerEvaluation = eager;
        public void setAction(Expression action) => getOperand(1).setChildExpression(action);
        public Operand getSequenceOp() => getOperand(0);
        public Expression getSequence() => getOperand(0).getChildExpression();
        public Expression getAction() => getOperand(1).getChildExpression();
        public int getLocalSlotNumber() => slot;
        /// <summary>
        /// The value is always evaluated eagerly into a SequenceExtent, whatever
        /// setNeedsEagerEvaluation set; Saxon may return a lazily evaluated value instead.
        /// </summary>
        public Sequence eval(XPathContext context) => SequenceExtent.makeSequenceExtent(getSequence().iterate(context));
    }

    public class VariableReference : Expression
    {
        private readonly Binding binding;
        public VariableReference(Binding binding) { this.binding = binding; }
        public Binding getBinding() => binding;
        public override SequenceIterator iterate(XPathContext context) => context.evaluateLocalVariable(binding.getLocalSlotNumber()).iterate();
    }

    public class AxisExpression : Expression
    {
        private readonly int axis;
        private readonly pattern.NodeTest test;
        public AxisExpression(int axis, pattern.NodeTest test) { this.axis = axis; this.test = test; }
        public int getAxis() => axis;
        public pattern.NodeTest getNodeTest() => test;
    }

    public class SlashExpression : ExpressionWithOperands
    {
        public SlashExpression(Expression start, Expression step) : base(start, step) { }

        /// <summary>
        /// Only a single axis step from the context item becomes a pattern here, and any other path
        /// raises XTSE0340. Saxon converts general paths.
        /// </summary>
        public pattern.Pattern toPattern(Configuration config) => getOperand(0).getChildExpression() is ContextItemExpression && getOperand(1).getChildExpression() is AxisExpression step
            ? new pattern.AxisStepPattern(step.getAxis(), step.getNodeTest()) : throw new trans.XPathException("The path cannot be turned into a pattern", "XTSE0340");
    }

    public class SubscriptExpression : ExpressionWithOperands
    {
        public SubscriptExpression(Expression sequence, Expression subscript) : base(sequence, subscript) { }
        public Expression getSubscriptExpression() => getOperand(1).getChildExpression();
    }

    public class TailExpression : ExpressionWithOperands
    {
        private readonly int start;
        public TailExpression(Expression sequence, int start) : base(sequence) { this.start = start; }
        public int getStart() => start;
    }

    // Operands: the subject, the action of each case (keys[i] selects operand i + 1), the otherwise action; keys compare by codepoints.
    public class SwitchExpression : ExpressionWithOperands
    {
        private readonly java.util.Map caseMap = new java.util.HashMap();

        public SwitchExpression(Expression subject, AtomicValue[] keys, Expression[] actions, Expression otherwise) : base(actions.Prepend(subject).Append(otherwise).ToArray())
        {
            for (int i = 0; i < keys.Length; i++) caseMap.put(keys[i].getXPathComparable(false, null, 0), new java.lang.Integer(i + 1));
        }

        public Expression getSubjectExpression() => getOperand(0).getChildExpression();
        public java.util.Map getCaseMap() => caseMap;
        public Operand getAction(int i) => getOperand(i);
        public Operand getOtherwiseOperand() => getOperand(operanda.getNumberOfOperands() - 1);
        public lib.StringCollator getCollation() => null;
    }

    public class UserFunctionCall : ExpressionWithOperands
    {
        private readonly instruct.UserFunction function;
        public UserFunctionCall(instruct.UserFunction function, params Expression[] arguments) : base(arguments) { this.function = function; }
        public instruct.UserFunction getFunction() => function;
    }

    public class Atomizer : ExpressionWithOperands
    {
        public Atomizer(Expression sequence) : base(sequence) { }
    }

    public class AtomicSequenceConverter : ExpressionWithOperands
    {
        private readonly type.Converter converter;
        public AtomicSequenceConverter(Expression sequence, type.Converter converter) : base(sequence) { this.converter = converter; }
        public type.Converter getConverter() => converter;

        public class AtomicSequenceMappingFunction : ItemMappingFunction
        {
            private type.Converter converter;
            public void setConverter(type.Converter converter) => this.converter = converter;
            public Item mapItem(Item item) => converter.convert((AtomicValue)item).asAtomic();
        }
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
        public int getLocalLicenseId() => -1;
        /// <summary>
        /// These values are always -1 and XQuery, whatever the expression came from; Saxon's
        /// PackageData reports the values of its own package.
        /// </summary>
        public s9api.HostLanguage getHostLanguage() => s9api.HostLanguage.XQUERY;
    }

    public abstract class Expression
    {
        public virtual Item evaluateItem(XPathContext context) => iterate(context).next();

        // An expression that overrides neither way of evaluation has none here.
        public virtual SequenceIterator iterate(XPathContext context) => GetType().GetMethod(nameof(evaluateItem)).DeclaringType == typeof(Expression)
            ? throw new System.InvalidOperationException("The stand-in cannot evaluate " + getExpressionName() + " other than by streaming")
            : (Sequence)evaluateItem(context) is Sequence s ? s.iterate() : EmptySequence.getInstance().iterate();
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
        public virtual void process(@event.Outputter output, XPathContext context) { for (SequenceIterator it = iterate(context); it.next() is Item item;) output.append(item); }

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
        private OperandUsage usage = OperandUsage.ABSORPTION;
        /// <summary>
        /// The parent and role are ignored, so no child is linked to its parent and
        /// getParentExpression stays null. Saxon's Operand keeps both and sets each child's parent.
        /// </summary>
        public Operand(Expression parent, Expression child, OperandRole role) { this.child = child; }
        public Expression getChildExpression() => child;
        public void setChildExpression(Expression child) => this.child = child;
        public OperandUsage getUsage() => usage;
        public void setUsage(OperandUsage usage) => this.usage = usage;
        // An atomic type means the value is atomized; any other type keeps the nodes to navigate from.
        public static OperandUsage typeDeterminedUsage(type.ItemType t) => t is type.BuiltInAtomicType ? OperandUsage.ABSORPTION : OperandUsage.NAVIGATION;
    }

    public enum OperandUsage { ABSORPTION, INSPECTION, NAVIGATION }

    // An expression whose operands are held in an OperandArray, in the order given.
    public abstract class ExpressionWithOperands : Expression
    {
        protected readonly oper.OperandArray operanda;
        protected ExpressionWithOperands(params Expression[] operands) { operanda = new oper.OperandArray(this, operands); }
        public override java.lang.Iterable operands() => operanda;
        public oper.OperandArray getOperanda() => operanda;
        public Operand getOperand(int i) => operanda.getOperand(i);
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

    public class ContextItemExpression : Expression
    {
        public override Item evaluateItem(XPathContext context) => (context as XPathContextMinor)?.getCurrentIterator()?.current() ?? throw new trans.XPathException("The context item is absent", "XPDY0002");
    }

    // An operator between two operands; comparisons give the operator's token code.
    public abstract class BinaryExpression : Expression
    {
        private readonly Expression lhs, rhs;
        private readonly int op;
        /// <summary>
        /// The two sides are fields, not operands, so operands() gives an empty list and typeCheck
        /// never reaches them. Saxon's BinaryExpression holds them as operands.
        /// </summary>
        protected BinaryExpression(Expression lhs, int op, Expression rhs) { this.lhs = lhs; this.op = op; this.rhs = rhs; }
        public Expression getLhsExpression() => lhs;
        public Expression getRhsExpression() => rhs;
        public int getOperator() => op;
    }

    /// <summary>
    /// And, or and lookup all report operator 0, so getOperator cannot tell them apart; in Saxon
    /// each reports its own token.
    /// </summary>
    public class AndExpression : BinaryExpression { public AndExpression(Expression lhs, Expression rhs) : base(lhs, 0, rhs) { } }

    public class OrExpression : BinaryExpression { public OrExpression(Expression lhs, Expression rhs) : base(lhs, 0, rhs) { } }

    public class ValueComparison : BinaryExpression { public ValueComparison(Expression lhs, int op, Expression rhs) : base(lhs, op, rhs) { } }

    public class LookupExpression : BinaryExpression { public LookupExpression(Expression lhs, Expression rhs) : base(lhs, 0, rhs) { } }

    public class SystemFunctionCall : ExpressionWithOperands
    {
        private readonly functions.SystemFunction target;
        private readonly Expression[] arguments;
        public SystemFunctionCall(functions.SystemFunction target, Expression[] arguments) : base(arguments) { this.target = target; this.arguments = arguments; }
        public functions.SystemFunction getTargetFunction() => target;
        public Expression getArg(int i) => arguments[i];
        public override bool isCallOn(java.lang.Class function) => function.isInstance(target);
    }
}

namespace net.sf.saxon.expr.oper
{
    public class OperandArray : java.lang.Iterable
    {
        private readonly Operand[] operands;
        public OperandArray(Expression parent, Expression[] children) { operands = System.Array.ConvertAll(children, c => new Operand(parent, c, OperandRole.dqq)); }
        public Operand getOperand(int i) => operands[i];
        public int getNumberOfOperands() => operands.Length;
        public java.util.Iterator iterator() => new java.util.IteratorImpl(operands);
    }
}

namespace net.sf.saxon.expr.sort
{
    public interface AtomicMatchKey { }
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

        public static Calculator getCalculator(int type0, int type1, int op, bool mustResolve) =>
            rankOf(type0) == 0 || rankOf(type1) == 0 ? null : new Calculator(op, System.Math.Max(rankOf(type0), rankOf(type1)));

        public static NumericValue decimalDivide(NumericValue a, NumericValue b)
        {
            // Division works in System.Decimal, so a quotient beyond about 7.9e28 throws
            // OverflowException instead of giving a result. Saxon's decimals have arbitrary
            // precision.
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
