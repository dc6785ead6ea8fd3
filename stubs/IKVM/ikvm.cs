// Stand-in for ikvm.internal and ikvm.runtime: class literals, caller identities and runtime classes of converted Java code.
namespace ikvm.@internal
{
    public static class ClassLiteral<T>
    {
        public static readonly java.lang.Class Value = java.lang.Class.of(typeof(T));
    }

    public abstract class CallerID
    {
        protected CallerID() { }
    }
}

namespace ikvm.runtime
{
    public static class Util
    {
        public static java.lang.Class getClassFromObject(object o) => java.lang.Class.of(o.GetType());
    }
}
