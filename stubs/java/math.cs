// Stand-in for java.math: BigDecimal over System.Decimal and BigInteger over System.Numerics.BigInteger.
namespace java.math
{
    /// <summary>
    /// Backed by decimal, so values hold about 28 digits and overflow throws OverflowException;
    /// Java's BigDecimal is unbounded.
    /// </summary>
    public sealed class BigDecimal
    {
        internal readonly decimal v;
        public BigDecimal(decimal v) { this.v = v; }
        public BigDecimal add(BigDecimal o) => new BigDecimal(v + o.v);
        public BigDecimal subtract(BigDecimal o) => new BigDecimal(v - o.v);
        public BigDecimal multiply(BigDecimal o) => new BigDecimal(v * o.v);
        public BigDecimal remainder(BigDecimal o) => new BigDecimal(v % nonZero(o));
        public BigDecimal divideToIntegralValue(BigDecimal o) => new BigDecimal(decimal.Truncate(v / nonZero(o)));
        public BigInteger toBigInteger() => new BigInteger(new global::System.Numerics.BigInteger(decimal.Truncate(v)));
        public int signum() => global::System.Math.Sign(v);
        private static decimal nonZero(BigDecimal o) => o.v != 0 ? o.v : throw new java.lang.ArithmeticException("Division by zero");
    }

    public sealed class BigInteger
    {
        internal readonly global::System.Numerics.BigInteger v;
        internal BigInteger(global::System.Numerics.BigInteger v) { this.v = v; }
    }
}
