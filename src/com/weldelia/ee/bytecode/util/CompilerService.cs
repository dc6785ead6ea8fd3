/*
 * Wraps the ASM generator adapter so that bytecode can be emitted with java.lang.Class and
 * LabelInfo arguments instead of ASM types. It keeps per-method state for local variable slots,
 * and compiles a calculator's two-operand evaluation into a delegate. compile creates a fresh
 * GeneratedMethodInfo, makes it current, and has ExpressionCompiler and the calculator emit into
 * its generator. generateGetContext and generateDynamicError emit into whichever method is
 * current, so they work only after compile has set one.
 */
using System.Collections.Generic;
using System.Linq;
using ikvm.@internal;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using org.objectweb.asm;
using org.objectweb.asm.commons;
using Class = java.lang.Class;
using SourceLocator = javax.xml.transform.SourceLocator;

namespace com.weldelia.ee.bytecode.util
{
    public class Generator : GeneratorAdapter
    {
        private static Type type(Class c) => Type.getType(c);
        private static Type[] types(Class[] cs) => cs.Select(type).ToArray();

        public void checkClass(Class c) => checkCast(type(c));
        public void invokeStaticMethod(Class owner, string name, Class[] args) => invokeStatic(type(owner), name, types(args));
        public void invokeInstanceMethod(Class owner, string name, Class[] args) => invokeVirtual(type(owner), name, types(args));
        public void invokeConstructor(Class owner, Class[] args) => invokeConstructor(type(owner), types(args));
        public void newInstance(Class c) => newInstance(type(c));
        /// <summary>
        /// instanceOf leaves 1 or 0 on the stack. A 0 means the object is not an instance, and then
        /// the jump is taken.
        /// </summary>
        public void ifNotInstance(Class c, LabelInfo l) { instanceOf(type(c)); ifFalse(l); }
        /// <summary>
        /// Jumps to the label when the int on top of the stack is zero, that is, when a boolean
        /// test is false.
        /// </summary>
        public void ifFalse(LabelInfo l) => ifZCmp(EQ, l.label());
        public void goTo(LabelInfo l) => goTo(l.label());
        public void visitTryCatchBlock(LabelInfo start, LabelInfo end, LabelInfo handler, string type) => visitTryCatchBlock(start.label(), end.label(), handler.label(), type);
    }

    public class LabelInfo
    {
        private readonly Label l = new Label();
        public Label label() => l;
    }

    public class GeneratedMethodInfo
    {
        internal readonly Generator generator = new Generator();
        private readonly Stack<int> released = new Stack<int>();
        /// <summary>
        /// Slot 0 is kept for the dynamic context, so new locals start at 1.
        /// </summary>
        private int locals = 1;

        /// <summary>
        /// Released slots are reused last-in first-out before a new slot is taken; the type
        /// argument plays no part. Example: two allocations give 1 and 2; after releasing 1, the
        /// next allocation gives 1 again.
        /// </summary>
        public int allocateLocal(Class type) => released.Count > 0 ? released.Pop() : locals++;
        public void releaseLocal(int local) => released.Push(local);
        /// <summary>
        /// The name is not stored; each call gives a distinct label.
        /// </summary>
        public LabelInfo newLabel(string name) => new LabelInfo();
        public void placeLabel(LabelInfo l) => generator.mark(l.label());
    }

    public class CompilerService
    {
        private GeneratedMethodInfo currentMethod;

        public GeneratedMethodInfo getCurrentMethod() => currentMethod;

        // Local 0 of a generated method holds the dynamic context.
        public void generateGetContext() => currentMethod.generator.loadLocal(0);

        /// <summary>
        /// Emits code that builds an XPathException from the message and error code with its
        /// two-string constructor, then throws it.
        /// </summary>
        public void generateDynamicError(string message, string errorCode, SourceLocator locator, bool flag)
        {
            Generator g = currentMethod.generator;
            g.newInstance(ClassLiteral<XPathException>.Value);
            // dup keeps one reference to the new object for the throw, since the constructor call
            // consumes the other.
            g.dup();
            g.push(message);
            g.push(errorCode);
            g.invokeConstructor(ClassLiteral<XPathException>.Value, new[] { ClassLiteral<string>.Value, ClassLiteral<string>.Value });
            g.throwException();
        }

        // Emits a method that evaluates the calculator's two operands on the context and leaves its result (empty when an operand is empty), and hands it to the stack machine to run.
        public System.Func<XPathContext, Item> compile(CalculatorCompiler calculator, SourceLocator locator)
        {
            // Each compile starts a new method and replaces the current one, so a calculator must
            // finish emitting before another compile begins.
            currentMethod = new GeneratedMethodInfo();
            Generator g = currentMethod.generator;
            calculator.setCompilerService(this);
            foreach (Expression operand in new[] { calculator.oper0, calculator.oper1 })
            {
                // evaluateItem is then invoked on the operand, with the context pushed by
                // generateGetContext as its argument.
                ExpressionCompiler.allocateStatic(this, operand);
                generateGetContext();
                g.invokeInstanceMethod(ClassLiteral<Expression>.Value, "evaluateItem", new[] { ClassLiteral<XPathContext>.Value });
                Label present = new Label();
                // The result is duplicated: one copy is tested against null, and the other stays
                // on the stack as the operand. If the copy is null, it is returned as the empty
                // result.
                g.dup();
                g.ifNonNull(present);
                g.returnValue();
                g.mark(present);
            }
            // Both operand items are now on the stack, the first below the second, ready for the
            // calculator's computation.
            calculator.compute(g, locator);
            g.returnValue();
            // Each delegate call runs the generated code with the given context and casts the
            // result to Item.
            return context => (Item)g.run(context);
        }
    }
}
