/*
 * Checks each calculator's emitted code end to end. Run binds two literal operands, compiles the
 * calculator with CompilerService against a context built on a fresh configuration, and returns
 * the item the compiled code gives. The first test compares that item's string and exact runtime
 * class with a table, and checks that an empty operand gives null. The second test checks the
 * XPath error code raised for zero divisors, non-finite float operands and string operands.
 */
using com.weldelia.ee.bytecode.util;
using java.math;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using Xunit;
using CC = com.weldelia.ee.bytecode.CalculatorCompiler;

namespace Weldelia.Tests
{
    public class CalculatorCompilerTests
    {
        static AtomicValue I(long v) => new Int64Value(v);
        static AtomicValue M(decimal v) => new BigDecimalValue(new BigDecimal(v));
        static AtomicValue D(double v) => new DoubleValue(v);
        static AtomicValue F(float v) => new FloatValue(v);

        // The calculator's emitted code, compiled by the CompilerService over the two operands and run.
        static Item Run(CC calculator, GroundedValue a, GroundedValue b)
        {
            calculator.setExpressions(new Literal(a), new Literal(b));
            // Each call builds a new configuration and context and invokes the compiled result
            // with it at once.
            return new CompilerService().compile(calculator, null)(ConfigurationTests.NewContext(ConfigurationTests.NewConfig()));
        }

        [Fact]
        public void EachCalculatorGivesTheXPathResult()
        {
            // Each row gives the calculator, the left and right operands, the expected string and
            // the expected class. The class follows the operands, not the calculator's name:
            // DecimalPlusDecimal on 2 and 3 gives Int64Value 5. Idiv of decimal -7.5 by 2
            // truncates -3.75 toward zero, giving -3.
            var table = new (CC, AtomicValue, AtomicValue, string, System.Type)[] {
                (new CC.DecimalPlusDecimal(), I(1), M(2.5m), "3.5", typeof(BigDecimalValue)),
                (new CC.DecimalPlusDecimal(), I(2), I(3), "5", typeof(Int64Value)),
                (new CC.DecimalMinusDecimal(), M(5.5m), I(2), "3.5", typeof(BigDecimalValue)),
                (new CC.DecimalTimesDecimal(), I(2), M(1.5m), "3", typeof(BigDecimalValue)),
                (new CC.DecimalDivDecimal(), I(7), I(2), "3.5", typeof(BigDecimalValue)),
                (new CC.DecimalIdivDecimal(), I(-7), I(2), "-3", typeof(Int64Value)),
                (new CC.DecimalIdivDecimal(), M(-7.5m), I(2), "-3", typeof(Int64Value)),
                (new CC.DecimalModDecimal(), I(7), I(3), "1", typeof(Int64Value)),
                (new CC.DecimalModDecimal(), M(-7.5m), I(2), "-1.5", typeof(BigDecimalValue)),
                (new CC.IntegerPlusInteger(), I(2), I(3), "5", typeof(Int64Value)),
                (new CC.IntegerMinusInteger(), I(2), I(3), "-1", typeof(Int64Value)),
                (new CC.IntegerTimesInteger(), I(4), I(5), "20", typeof(Int64Value)),
                (new CC.IntegerDivInteger(), I(7), I(2), "3.5", typeof(BigDecimalValue)),
                (new CC.IntegerIdivInteger(), I(7), I(2), "3", typeof(Int64Value)),
                (new CC.IntegerModInteger(), I(-7), I(2), "-1", typeof(Int64Value)),
                (new CC.DoublePlusDouble(), D(1.5), I(2), "3.5", typeof(DoubleValue)),
                (new CC.DoubleMinusDouble(), D(1), D(2.5), "-1.5", typeof(DoubleValue)),
                (new CC.DoubleTimesDouble(), D(1.5), D(2), "3", typeof(DoubleValue)),
                (new CC.DoubleDivDouble(), D(1), D(4), "0.25", typeof(DoubleValue)),
                (new CC.DoubleModDouble(), D(-7), D(2), "-1", typeof(DoubleValue)),
                (new CC.FloatPlusFloat(), F(1.5f), F(2), "3.5", typeof(FloatValue)),
                (new CC.FloatMinusFloat(), F(1), F(2.5f), "-1.5", typeof(FloatValue)),
                (new CC.FloatTimesFloat(), F(1.5f), F(2), "3", typeof(FloatValue)),
                (new CC.FloatDivFloat(), F(1), F(4), "0.25", typeof(FloatValue)),
                (new CC.FloatModFloat(), F(7.5f), F(2), "1.5", typeof(FloatValue)),
                (new CC.FloatIdivFloat(), F(-7.5f), F(2), "-3", typeof(Int64Value)),
                (new CC.AnyPlusAny(), I(2), I(3), "5", typeof(Int64Value)),
                (new CC.AnyMinusAny(), M(2.5m), I(1), "1.5", typeof(BigDecimalValue)),
                (new CC.AnyTimesAny(), D(1.5), I(2), "3", typeof(DoubleValue)),
                (new CC.AnyDivAny(), I(7), I(2), "3.5", typeof(BigDecimalValue)),
                (new CC.AnyIdivAny(), I(7), I(2), "3", typeof(Int64Value)),
                (new CC.AnyModAny(), F(7.5f), I(2), "1.5", typeof(FloatValue)),
            };
            // Remainders keep the dividend's sign, so -7.5 mod 2 is -1.5 and -7 mod 2 is -1.
            foreach (var (c, a, b, result, type) in table)
            {
                Item r = Run(c, a, b);
                // The string and the exact class are checked together, so an Int64Value where
                // BigDecimalValue is expected fails even when the text matches. The message names
                // the calculator and what it gave.
                Assert.True(result == r.getStringValue() && type == r.GetType(), c.GetType().Name + " gave " + r.GetType().Name + " " + r.getStringValue());
            }
            // An empty sequence on either side gives null rather than an error.
            Assert.Null(Run(new CC.IntegerPlusInteger(), EmptySequence.getInstance(), I(1)));
            Assert.Null(Run(new CC.AnyTimesAny(), I(1), EmptySequence.getInstance()));
        }

        [Fact]
        public void ZeroDivisorsAndUnsuitableTypesRaiseXPathErrors()
        {
            // Float idiv of 1 by negative zero counts as division by zero. A NaN or infinite
            // dividend, or a NaN divisor, gives FOAR0002. A string operand gives XPTY0004 even
            // when its text is numeric.
            var cases = new (CC, AtomicValue, AtomicValue, string)[] {
                (new CC.DecimalDivDecimal(), M(1.5m), I(0), "FOAR0001"),
                (new CC.DecimalIdivDecimal(), M(1.5m), M(0), "FOAR0001"),
                (new CC.DecimalIdivDecimal(), I(1), I(0), "FOAR0001"),
                (new CC.DecimalModDecimal(), M(1.5m), I(0), "FOAR0001"),
                (new CC.IntegerDivInteger(), I(1), I(0), "FOAR0001"),
                (new CC.IntegerModInteger(), I(1), I(0), "FOAR0001"),
                (new CC.FloatIdivFloat(), F(1), F(-0f), "FOAR0001"),
                (new CC.FloatIdivFloat(), F(float.NaN), F(1), "FOAR0002"),
                (new CC.FloatIdivFloat(), F(float.PositiveInfinity), F(1), "FOAR0002"),
                (new CC.FloatIdivFloat(), F(1), F(float.NaN), "FOAR0002"),
                (new CC.AnyPlusAny(), new StringValue(java.lang.CharSequence.Cast("1")), I(2), "XPTY0004"),
                (new CC.AnyIdivAny(), I(2), new StringValue(java.lang.CharSequence.Cast("1")), "XPTY0004"),
            };
            // Each case must throw XPathException, and only the local part of its error code is
            // compared.
            Assert.All(cases, t => Assert.Equal(t.Item4, Assert.Throws<XPathException>(() => Run(t.Item1, t.Item2, t.Item3)).getErrorCodeLocalPart()));
        }
    }
}
