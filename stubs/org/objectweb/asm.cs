// Stand-in for org.objectweb.asm (Type, Label, commons.GeneratorAdapter): records a method's instructions and runs them on a small JVM-style stack machine.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace org.objectweb.asm
{
    public sealed class Type
    {
        public static readonly Type FLOAT_TYPE = new Type(typeof(float)), DOUBLE_TYPE = new Type(typeof(double));
        internal readonly System.Type type;
        private Type(System.Type type) { this.type = type; }
        public static Type getType(java.lang.Class c) => new Type(c.type);
    }

    public sealed class Label { internal int offset = -1; }
}

namespace org.objectweb.asm.commons
{
    public class GeneratorAdapter
    {
        public const int ADD = 96, SUB = 100, MUL = 104, DIV = 108, REM = 112, EQ = 153, NE = 154;
        private static readonly object TOP = new object();
        private readonly List<System.Action<Frame>> code = new List<System.Action<Frame>>();
        private readonly List<(Label start, Label end, Label handler, System.Type type)> handlers = new List<(Label, Label, Label, System.Type)>();

        // Stack words as on the JVM: a long or double is its value followed by TOP.
        private sealed class Frame
        {
            internal readonly List<object> stack = new List<object>();
            internal readonly Dictionary<int, object> locals = new Dictionary<int, object>();
            internal int pc;
            internal object result;
            internal void push(object v) { stack.Add(v); if (v is long || v is double) stack.Add(TOP); }
            internal object word() { object v = stack[^1]; stack.RemoveAt(stack.Count - 1); return v; }
            internal object pop() { object v = word(); return v == TOP ? word() : v; }
        }

        private void add(System.Action<Frame> i) => code.Add(i);
        private void jump(Label l, System.Func<Frame, bool> test) => add(f => { if (test(f)) f.pc = l.offset; });
        // Copies the top n words under the x words below them (dup, dup_x1, dup_x2, dup2, dup2_x1, dup2_x2).
        private void dup(int n, int x) => add(f => f.stack.InsertRange(f.stack.Count - n - x, f.stack.GetRange(f.stack.Count - n, n)));
        private static System.Type[] types(Type[] ts) => ts.Select(t => t.type).ToArray();

        public void mark(Label l) => l.offset = code.Count;
        public void push(object v) => add(f => f.push(v));
        public void pop() => add(f => f.word());
        public void pop2() => add(f => { f.word(); f.word(); });
        public void swap() => add(f => { object a = f.word(), b = f.word(); f.stack.Add(a); f.stack.Add(b); });
        public void dup() => dup(1, 0);
        public void dup2() => dup(2, 0);
        public void dupX1() => dup(1, 1);
        public void dupX2() => dup(1, 2);
        public void dup2X1() => dup(2, 1);
        public void dup2X2() => dup(2, 2);
        public void loadLocal(int local) => add(f => f.push(f.locals[local]));
        public void storeLocal(int local) => add(f => f.locals[local] = f.pop());
        /// <summary>
        /// This pushes a fresh placeholder object instead of emitting a NEW instruction;
        /// invokeConstructor later swaps it for the constructed object.
        /// </summary>
        public void newInstance(Type t) => add(f => f.push(new object()));
        public void instanceOf(Type t) => add(f => f.push(t.type.IsInstanceOfType(f.pop()) ? 1 : 0));
        public void checkCast(Type t) => add(f =>
        {
            if (f.stack[^1] is object v && !t.type.IsInstanceOfType(v)) throw new System.InvalidCastException(v.GetType().FullName + " cannot be cast to " + t.type.FullName);
        });

        public void math(int op, Type t) => add(f =>
        {
            double b = System.Convert.ToDouble(f.pop()), a = System.Convert.ToDouble(f.pop());
            double r = op == ADD ? a + b : op == SUB ? a - b : op == MUL ? a * b : op == DIV ? a / b : a % b;
            // All arithmetic is done in double, and the result is pushed as a double unless the
            // type is float. ASM emits the typed instruction, so int or long math here yields a
            // double.
            f.push(t.type == typeof(float) ? (object)(float)r : r);
        });

        public void ifZCmp(int mode, Label l) => jump(l, f => (System.Convert.ToInt32(f.pop()) == 0) == (mode == EQ));
        /// <summary>
        /// Both operands are compared as doubles, and every mode other than EQ is treated as
        /// not-equal. ASM also supports the ordering comparisons.
        /// </summary>
        public void ifCmp(Type t, int mode, Label l) => jump(l, f => (System.Convert.ToDouble(f.pop()) == System.Convert.ToDouble(f.pop())) == (mode == EQ));
        public void ifNonNull(Label l) => jump(l, f => f.pop() != null);
        public void goTo(Label l) => jump(l, f => true);
        public void throwException() => add(f => throw (System.Exception)f.pop());
        public void returnValue() => add(f => { f.result = f.pop(); f.pc = code.Count; });

        public void visitTryCatchBlock(Label start, Label end, Label handler, string type) =>
            handlers.Add((start, end, handler, java.lang.Class.forName(type.Replace('/', '.')).type));

        public void invokeStatic(Type owner, string name, Type[] args) => invoke(owner.type.GetMethod(name, types(args)));
        public void invokeVirtual(Type owner, string name, Type[] args) => invoke(owner.type.GetMethod(name, types(args)));
        public void invokeConstructor(Type owner, Type[] args) => invoke(owner.type.GetConstructor(types(args)));

        // A constructor call replaces every copy of the uninitialized reference with the new object.
        private void invoke(MethodBase m) => add(f =>
        {
            object[] a = new object[m.GetParameters().Length];
            for (int k = a.Length; --k >= 0;) a[k] = f.pop();
            const BindingFlags unwrapped = BindingFlags.DoNotWrapExceptions;
            if (m is ConstructorInfo c)
            {
                object u = f.pop(), o = c.Invoke(unwrapped, null, a, null);
                for (int k = 0; k < f.stack.Count; k++) if (f.stack[k] == u) f.stack[k] = o;
            }
            else
            {
                object r = m.Invoke(m.IsStatic ? null : f.pop(), unwrapped, null, a, null);
                if (((MethodInfo)m).ReturnType != typeof(void)) f.push(r);
            }
        });

        // Runs the recorded method with its arguments in locals 0, 1, ...; a thrown exception goes to the first handler whose range and type match.
        public object run(params object[] args)
        {
            var f = new Frame();
            for (int k = 0; k < args.Length; k++) f.locals[k] = args[k];
            while (f.pc < code.Count)
            {
                int at = f.pc++;
                try { code[at](f); }
                catch (System.Exception e)
                {
                    var h = handlers.FirstOrDefault(h => at >= h.start.offset && at < h.end.offset && h.type.IsInstanceOfType(e));
                    if (h.handler == null) throw;
                    f.stack.Clear();
                    f.stack.Add(e);
                    f.pc = h.handler.offset;
                }
            }
            return f.result;
        }
    }
}
