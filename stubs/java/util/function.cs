// Stand-in for java.util.function: the Function interface and its default methods.
namespace java.util.function
{
    public interface Function
    {
        object apply(object t);
        Function compose(Function before) => __DefaultMethods.compose(this, before);
        Function andThen(Function after) => __DefaultMethods.andThen(this, after);

        public static class __DefaultMethods
        {
            /// <summary>
            /// A null argument is accepted here; Java's compose and andThen throw
            /// NullPointerException at once.
            /// </summary>
            public static Function compose(Function self, Function before) => new Composed(before, self);
            public static Function andThen(Function self, Function after) => new Composed(self, after);
        }

        private sealed class Composed : Function
        {
            private readonly Function first, second;
            internal Composed(Function first, Function second) { this.first = first; this.second = second; }
            public object apply(object t) => second.apply(first.apply(t));
        }
    }
}
