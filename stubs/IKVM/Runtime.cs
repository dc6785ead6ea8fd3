// Stand-in for IKVM.Runtime: exception mapping and the dynamic (late-bound) member lookup of converted Java code, over .NET reflection.
namespace IKVM.Runtime
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    public delegate TResult MH<T1, TResult>(T1 a);
    public delegate TResult MH<T1, T2, TResult>(T1 a, T2 b);
    public delegate TResult MH<T1, T2, T3, T4, T5, TResult>(T1 a, T2 b, T3 c, T4 d, T5 e);
    public delegate void MHV<T1>(T1 a);

    public static class ByteCodeHelper
    {
        public enum MapFlags { None = 0, Unused = 2 }

        public static T MapException<T>(Exception x, MapFlags flags) where T : Exception => x as T;

        public static Exception DynamicMapException(Exception x, MapFlags flags, java.lang.Class cls) => cls.isInstance(x) ? x : null;

        public static java.lang.Class DynamicClassLiteral(string name, ikvm.@internal.CallerID callerID) => java.lang.Class.forName(name);

        public static object DynamicCast(object obj, java.lang.Class cls) =>
            cls.isInstance(obj) ? obj : throw new InvalidCastException(obj.GetType().FullName + " cannot be cast to " + cls.getName());

        // Binds a Java-style virtual call (the receiver comes first) to the stand-in method of that name and arity.
        public static T DynamicBinderMemberLookup<T>(int kind, string clazz, string name, string sig, ikvm.@internal.CallerID callerID) where T : Delegate
        {
            Type type = java.lang.Class.forName(clazz).type;
            var ps = typeof(T).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            // Binds the first public method with this name and one parameter fewer than the
            // delegate; sig is ignored, so same-arity overloads are not told apart, whereas IKVM
            // resolves by signature.
            var method = type.GetMethods().Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()))
                .First(m => m.Name == name && m.GetParameters().Length == ps.Length - 1);
            var args = method.GetParameters().Select((p, i) => (Expression)Expression.Convert(ps[i + 1], p.ParameterType));
            Expression call = Expression.Call(Expression.Convert(ps[0], type), method, args);
            Type ret = typeof(T).GetMethod("Invoke").ReturnType;
            if (ret != typeof(void)) call = Expression.Convert(call, ret);
            return Expression.Lambda<T>(call, ps).Compile();
        }
    }
}
