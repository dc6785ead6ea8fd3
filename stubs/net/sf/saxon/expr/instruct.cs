// Stand-in for the host engine's net.sf.saxon.expr.instruct package: the compiled executable, global parameters and a sequential for-each.
using System.Collections.Generic;
using net.sf.saxon.@event;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.serialize;
using net.sf.saxon.trace;

namespace net.sf.saxon.expr.instruct
{
    public class Executable
    {
        private readonly SerializationProperties primarySerializationProperties = new SerializationProperties();
        public SerializationProperties getPrimarySerializationProperties() => primarySerializationProperties;
    }

    public interface TailCall { }

    public class ForEach : Expression
    {
        private readonly Expression select, action;
        protected Operand threadsOp;
        protected bool containsTailCall;
        private bool instruction;

        public ForEach(Expression select, Expression action, bool containsTailCall, Expression threads)
        {
            this.select = select;
            this.action = action;
            this.containsTailCall = containsTailCall;
            threadsOp = threads == null ? null : new Operand(this, threads, OperandRole.dqq);
            select.parentExpression = action.parentExpression = this;
        }

        public Expression getSelect() => select;
        public Expression getAction() => action;
        public Expression getThreads() => threadsOp?.getChildExpression();
        public void setInstruction(bool instruction) => this.instruction = instruction;
        public bool isInstruction() => instruction;
        public virtual bool isMultiThreaded(Configuration config) => false;
        /// <summary>
        /// Returns the same expression without optimizing its select or action operand, whereas
        /// Saxon's ForEach optimizes both operands and may rewrite the instruction.
        /// </summary>
        public virtual Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) => this;
        public virtual int getImplementationMethod() => 4;
        public virtual string getExpressionName() => "forEach";
        public override SequenceIterator iterate(XPathContext context) => map(context);

        public virtual TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            SequenceIterator results = map(context);
            for (Item item; (item = results.next()) != null;) output.append(item);
            return null;
        }

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            select.export(@out);
            action.export(@out);
            if (threadsOp != null) explainThreads(@out);
            @out.endElement();
        }

        // A plain for-each runs on one thread and has no threads to explain.
        protected internal virtual void explainThreads(ExpressionPresenter @out) { }

        private SequenceIterator map(XPathContext context)
        {
            XPathContextMinor c = context.newMinorContext();
            return new Mapping(c.trackFocus(select.iterate(context)), action, c);
        }

        // The action's results for each item of the focus in turn.
        private sealed class Mapping : SequenceIterator
        {
            private readonly FocusIterator focus;
            private readonly Expression action;
            private readonly XPathContext context;
            private SequenceIterator results;
            internal Mapping(FocusIterator focus, Expression action, XPathContext context) { this.focus = focus; this.action = action; this.context = context; }

            public Item next()
            {
                while (true)
                {
                    Item item = results?.next();
                    if (item != null) return item;
                    if (focus.next() == null) return null;
                    results = action.iterate(context);
                }
            }
        }
    }

    public class GlobalParam { }

    public class GlobalParameterSet : Dictionary<StructuredQName, Sequence>
    {
        public void put(StructuredQName name, Sequence value) => this[name] = value;
    }

    public class UserFunction
    {
        private readonly value.SequenceType[] argumentTypes;
        private readonly value.SequenceType resultType;
        public UserFunction(value.SequenceType[] argumentTypes, value.SequenceType resultType) { this.argumentTypes = argumentTypes; this.resultType = resultType; }
        public value.SequenceType getArgumentType(int i) => argumentTypes[i];
        public value.SequenceType getResultType() => resultType;
    }

    // Reports the evaluation of its child, a traceable instruction, to the trace listener.
    public class TraceExpression : ExpressionWithOperands
    {
        public TraceExpression(Expression child) : base(child) { }
        public Expression getChild() => getOperand(0).getChildExpression();
    }

    // Reports the evaluation of a component (a function or template body) to the trace listener.
    public class ComponentTracer : ExpressionWithOperands
    {
        public ComponentTracer(Expression child) : base(child) { }
        public Expression getChild() => getOperand(0).getChildExpression();
    }
}
