// Stand-in for java.lang: the Java core classes the code is written against, as thin layers over .NET.
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace java.lang
{
    public class Object
    {
        public static bool instancehelper_equals(object a, object b) => a.Equals(b);
        public static Class instancehelper_getClass(object o) => Class.of(o.GetType());
    }

    public sealed class Class
    {
        private static readonly ConcurrentDictionary<global::System.Type, Class> classes = new ConcurrentDictionary<global::System.Type, Class>();
        public readonly global::System.Type type;
        private Class(global::System.Type type) { this.type = type; }

        public static Class of(global::System.Type type) => classes.GetOrAdd(type, t => new Class(t));

        public static Class forName(string name)
        {
            string clr = name.Replace('$', '+');
            foreach (var asm in global::System.AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(clr);
                if (t != null) return of(t);
            }
            throw new ClassNotFoundException(name);
        }

        public string getName() => type.FullName.Replace('+', '$');
        public bool isInstance(object o) => type.IsInstanceOfType(o);
        public object newInstance() => global::System.Activator.CreateInstance(type);
        /// <summary>
        /// Always false here, while Java answers from the -ea/-da assertion settings.
        /// </summary>
        public bool desiredAssertionStatus() => false;

        /// <summary>
        /// Without FlattenHierarchy, public static methods of base classes are left out, though
        /// Java's getMethods includes them.
        /// </summary>
        public reflect.Method[] getMethods(ikvm.@internal.CallerID callerID) =>
            type.GetMethods(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Static)
                .Select(m => new reflect.Method(m)).ToArray();

        public override string ToString() => "class " + getName();
    }

    public class ClassLoader { }

    public interface Iterable
    {
        java.util.Iterator iterator();
    }

    public struct CharSequence
    {
        private readonly object value;
        private CharSequence(object value) { this.value = value; }
        public static CharSequence Cast(object o) => new CharSequence(o);
        public object ToObject() => value;
        public string toString() => value?.ToString();
        public override string ToString() => toString();
    }

    public static class String
    {
        public static bool instancehelper_equals(string s, object o) => s.Equals(o);
        public static bool instancehelper_contains(string s, string part) => s.Contains(part);
        public static char instancehelper_charAt(string s, int index) => s[index];
        public static string instancehelper_substring(string s, int begin) => s.Substring(begin);
        public static int instancehelper_indexOf(string s, int ch) => s.IndexOf((char)ch);
        public static int instancehelper_length(string s) => s.Length;
    }

    public sealed class StringBuilder
    {
        private readonly global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
        public StringBuilder append(string s) { sb.Append(s ?? "null"); return this; }
        public StringBuilder append(char c) { sb.Append(c); return this; }
        public StringBuilder append(int i) { sb.Append(i); return this; }
        public StringBuilder append(object o) { sb.Append(o?.ToString() ?? "null"); return this; }
        public string toString() => sb.ToString();
        public override string ToString() => sb.ToString();
    }

    public static class System
    {
        public static long currentTimeMillis() => global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static void arraycopy(object src, int srcPos, object dest, int destPos, int length) =>
            global::System.Array.Copy((global::System.Array)src, srcPos, (global::System.Array)dest, destPos, length);
    }

    public sealed class Integer
    {
        public static readonly Class TYPE = Class.of(typeof(int));
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public int intValue() => value;
        public static int parseInt(string s) => int.TryParse(s, global::System.Globalization.NumberStyles.AllowLeadingSign, global::System.Globalization.CultureInfo.InvariantCulture, out int i)
            ? i : throw new NumberFormatException("For input string: \"" + s + "\"");
    }

    public sealed class Long { public static readonly Class TYPE = Class.of(typeof(long)); }

    public sealed class Double { public static readonly Class TYPE = Class.of(typeof(double)); }

    public sealed class Float
    {
        public static readonly Class TYPE = Class.of(typeof(float));
        public static bool isNaN(float f) => float.IsNaN(f);
        public static bool isInfinite(float f) => float.IsInfinity(f);
    }

    public sealed class Boolean
    {
        public static readonly Class TYPE = Class.of(typeof(bool));
        private readonly bool value;
        private Boolean(bool value) { this.value = value; }
        /// <summary>
        /// A new object on each call; Java returns the shared TRUE or FALSE, so reference
        /// comparison differs.
        /// </summary>
        public static Boolean valueOf(bool b) => new Boolean(b);
        public bool booleanValue() => value;
        public override bool Equals(object o) => o is Boolean b && b.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value ? "true" : "false";
    }

    public class Throwable : global::System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, global::System.Exception cause) : base(message, cause) { }
        /// <summary>
        /// The message is cause.Message here, while Java uses cause.toString(), which also names
        /// the exception class.
        /// </summary>
        public Throwable(global::System.Exception cause) : base(cause?.Message, cause) { }
        /// <summary>
        /// A null message yields .NET's default text here, rather than Java's null.
        /// </summary>
        public virtual string getMessage() => Message;
        public global::System.Exception getCause() => InnerException;
        public static global::System.Exception instancehelper_getCause(global::System.Exception e) => e.InnerException;
        public static string instancehelper_getMessage(global::System.Exception e) => e.Message;
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, global::System.Exception cause) : base(message, cause) { }
        public Exception(global::System.Exception cause) : base(cause) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(global::System.Exception cause) : base(cause) { }
    }

    public class ArithmeticException : RuntimeException { public ArithmeticException(string message) : base(message) { } }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() : base((string)null) { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message) : base(message) { } }

    public class NumberFormatException : IllegalArgumentException { public NumberFormatException(string message) : base(message) { } }

    public class InterruptedException : Exception { }

    public static class Thread
    {
        /// <summary>
        /// The long is cast to int, and negative values reach .NET, where -1 waits forever; Java
        /// throws IllegalArgumentException for any negative millis.
        /// </summary>
        public static void sleep(long millis) => global::System.Threading.Thread.Sleep((int)millis);
    }

    public sealed class Runtime
    {
        private static readonly Runtime runtime = new Runtime();
        public static Runtime getRuntime() => runtime;
        public int availableProcessors() => global::System.Environment.ProcessorCount;
    }

    public class ReflectiveOperationException : Exception { public ReflectiveOperationException(string message) : base(message) { } }

    public class ClassNotFoundException : ReflectiveOperationException { public ClassNotFoundException(string message) : base(message) { } }

    public class InstantiationException : ReflectiveOperationException { public InstantiationException(string message) : base(message) { } }

    public class IllegalAccessException : ReflectiveOperationException { public IllegalAccessException(string message) : base(message) { } }

    public class Error : Throwable { public Error(string message, global::System.Exception cause) : base(message, cause) { } }

    public class AssertionError : Error
    {
        public AssertionError() : base(null, null) { }
        public AssertionError(object detail) : base(detail?.ToString(), detail as global::System.Exception) { }
    }
}

namespace java.lang.reflect
{
    public sealed class Method
    {
        private readonly MethodInfo method;
        public Method(MethodInfo method) { this.method = method; }
        /// <summary>
        /// Only the PUBLIC and STATIC bits are ever set; Java also reports final, abstract and the
        /// other modifiers.
        /// </summary>
        public int getModifiers() => (method.IsPublic ? Modifier.PUBLIC : 0) | (method.IsStatic ? Modifier.STATIC : 0);
        public bool isSynthetic() => method.IsSpecialName || method.IsDefined(typeof(global::System.Runtime.CompilerServices.CompilerGeneratedAttribute));
        public string getName() => method.Name;
        public int getParameterCount() => method.GetParameters().Length;
        public Class[] getParameterTypes() => method.GetParameters().Select(p => Class.of(p.ParameterType)).ToArray();
        /// <summary>
        /// Rethrows the target's own exception; Java wraps it in InvocationTargetException.
        /// </summary>
        public object invoke(object target, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }

    public static class Modifier
    {
        public const int PUBLIC = 1, STATIC = 8;
        public static bool isPublic(int m) => (m & PUBLIC) != 0;
        public static bool isStatic(int m) => (m & STATIC) != 0;
    }
}
