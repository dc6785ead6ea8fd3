/*
 * Emits JVM bytecode through Generator and the ASM GeneratorAdapter for XPath arithmetic on two
 * operand values that the surrounding generated code has already pushed. There is one nested
 * subclass per operand-type pair and operator: decimal, double, float and integer, plus an
 * any-type fallback. Typed subclasses unwrap the operands into floats, doubles or BigDecimals, or
 * call IntegerValue methods directly, and then wrap a new Saxon value. The any-type subclasses
 * instead look up a Calculator at run time from the operands' primitive types and delegate to it.
 * Static helpers hold the shared stack shuffles, and most subclasses read the compiler field, so
 * setCompilerService has to run before compute.
 */
using System;

namespace com.weldelia.ee.bytecode
{
	using CompilerService = com.weldelia.ee.bytecode.util.CompilerService;
	using Generator = com.weldelia.ee.bytecode.util.Generator;
	using GeneratedMethodInfo = com.weldelia.ee.bytecode.util.GeneratedMethodInfo;
	using LabelInfo = com.weldelia.ee.bytecode.util.LabelInfo;
	using AtomicValue = net.sf.saxon.value.AtomicValue;
	using BigDecimalValue = net.sf.saxon.value.BigDecimalValue;
	using BigIntegerValue = net.sf.saxon.value.BigIntegerValue;
	using DoubleValue = net.sf.saxon.value.DoubleValue;
	using FloatValue = net.sf.saxon.value.FloatValue;
	using IntegerValue = net.sf.saxon.value.IntegerValue;
	using NumericValue = net.sf.saxon.value.NumericValue;

	using ikvm.@internal;

	using BigDecimal = java.math.BigDecimal;
	using BigInteger = java.math.BigInteger;
	using Type = org.objectweb.asm.Type;
	using GeneratorAdapter = org.objectweb.asm.commons.GeneratorAdapter;
	using Calculator = net.sf.saxon.expr.Calculator;
	using Expression = net.sf.saxon.expr.Expression;
	using Converter = net.sf.saxon.type.Converter;
	using ConversionResult = net.sf.saxon.type.ConversionResult;
	using ItemType = net.sf.saxon.type.ItemType;
	using Location = net.sf.saxon.s9api.Location;

	/// <summary>
	/// Base of every calculator compiler here; each nested subclass inherits the compiler and
	/// operand fields and supplies only its compute body.
	/// </summary>
	public abstract class CalculatorCompiler : java.lang.Object
	{

		/////////////////////////////////////////////////
		// Below are the runtime calculator classes used
		////////////////////////////////////////////////

		/////////////
		// Decimals
		/////////////
		public class DecimalPlusDecimal : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(419)]
			public DecimalPlusDecimal()
			{
			}

			/// <summary>
			/// When both operands are IntegerValues, the sum comes from IntegerValue.plus;
			/// otherwise it comes from BigDecimal.add, so 1 plus 2.5 yields a BigDecimalValue of
			/// 3.5.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{161, 53, 152})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				decimalArithmetic(compiler, ga, "plus", "add");
			}

		}

		public class DecimalMinusDecimal : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(433)]
			public DecimalMinusDecimal()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{161, 67, 120})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Order matters here: decimalArithmetic keeps the first operand as the receiver,
				// so 5 minus 2.5 gives 2.5 and not -2.5.
				decimalArithmetic(compiler, ga, "minus", "subtract");
			}

		}

		public class DecimalTimesDecimal : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(446)]
			public DecimalTimesDecimal()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{161, 80, 120})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Two IntegerValues use IntegerValue.times; mixed input such as 3 and 0.5 goes
				// through BigDecimal.multiply and gives 1.5.
				decimalArithmetic(compiler, ga, "times", "multiply");
			}

		}

		public class DecimalDivDecimal : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(459)]
			public DecimalDivDecimal()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{161, 93, 107, 102, 107, 134, 127, 9})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Each operand is cast while it is on top, with two swaps to reach the lower one,
				// so the first-below-second order that decimalDivide takes as its two parameters
				// is restored before the call.
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.swap();
				// No zero test is emitted here; division by zero and the scale of the quotient are
				// left to Calculator.decimalDivide.
				ga.invokeStaticMethod(ClassLiteral<Calculator>.Value, "decimalDivide", new java.lang.Class[]{ClassLiteral<NumericValue>.Value, ClassLiteral<NumericValue>.Value});
			}

		}

		public class DecimalIdivDecimal : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(547)]
			public DecimalIdivDecimal()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{161, 182, 108, 108, 108, 107, 103, 107, 135, 108, 109, 109, 103, 112, 113, 103, 112, 113, 103, 107, 103, 107, 126, 136, 103, 103, 107, 118, 103, 107, 118, 102, 118, 114, 119, 136, 104, 126, 118, 158, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Both operands go into fresh locals because each is read on more than one branch;
				// the second operand is on top, so arg1 is stored first.
				GeneratedMethodInfo currentMethod = this.compiler.getCurrentMethod();
				int arg0 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
				int arg1 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.storeLocal(arg1);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.storeLocal(arg0);
				LabelInfo notInstance = currentMethod.newLabel("notInstance");
				LabelInfo endCalc = currentMethod.newLabel("endCalc");
				LabelInfo notNeg = currentMethod.newLabel("notNeg");
				ga.loadLocal(arg0);
				ga.instanceOf(Type.getType(ClassLiteral<IntegerValue>.Value));
				// If either operand is not an IntegerValue, control goes to the decimal path; only
				// a pair of integers reaches the one-argument IntegerValue.idiv.
				ga.ifZCmp(GeneratorAdapter.EQ, notInstance.label());
				ga.loadLocal(arg1);
				ga.instanceOf(Type.getType(ClassLiteral<IntegerValue>.Value));
				ga.ifZCmp(GeneratorAdapter.EQ, notInstance.label());
				ga.loadLocal(arg0);
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.loadLocal(arg1);
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "idiv", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value});
				ga.goTo(endCalc);
				currentMethod.placeLabel(notInstance);
				ga.loadLocal(arg0);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDecimalValue", new java.lang.Class[0]);
				ga.loadLocal(arg1);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDecimalValue", new java.lang.Class[0]);
				// The dup keeps the divisor available for divideToIntegralValue while signum
				// consumes the copy; any nonzero sign, positive or negative, jumps to notNeg and
				// skips the error.
				ga.dup();
				ga.invokeInstanceMethod(ClassLiteral<BigDecimal>.Value, "signum", new java.lang.Class[0]);
				ga.ifZCmp(GeneratorAdapter.NE, notNeg.label());
				// A zero divisor raises FOAR0001 here instead of reaching BigDecimal, and the goto
				// stops this path from falling into the division.
				this.compiler.generateDynamicError("Integer division by zero", "FOAR0001", locator, true);
				ga.goTo(endCalc);
				currentMethod.placeLabel(notNeg);
				// divideToIntegralValue truncates toward zero, so 7.5 idiv 2 gives 3 and -7.5 idiv
				// 2 gives -3; the result then becomes an integer value through BigInteger.
				ga.invokeInstanceMethod(ClassLiteral<BigDecimal>.Value, "divideToIntegralValue", new java.lang.Class[]{ClassLiteral<BigDecimal>.Value});
				ga.invokeInstanceMethod(ClassLiteral<BigDecimal>.Value, "toBigInteger", new java.lang.Class[0]);
				ga.invokeStaticMethod(ClassLiteral<BigIntegerValue>.Value, "makeIntegerValue", new java.lang.Class[]{ClassLiteral<BigInteger>.Value});
				currentMethod.placeLabel(endCalc);
			}

		}

		public class DecimalModDecimal : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(478)]
			public DecimalModDecimal()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{161, 113, 108, 108, 108, 107, 103, 107, 135, 108, 109, 109, 103, 112, 113, 103, 112, 113, 103, 107, 103, 107, 126, 136, 103, 109, 109, 109, 145, 104, 112, 102, 103, 107, 118, 103, 107, 118, 126, 121, 104, 136, 104, 103, 107, 104, 126, 114, 119, 109, 104, 134, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Uses the same locals layout as DecimalIdivDecimal: the second operand, which is
				// on top, is stored into arg1 before the first goes to arg0.
				GeneratedMethodInfo currentMethod = this.compiler.getCurrentMethod();
				int arg0 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
				int arg1 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.storeLocal(arg1);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.storeLocal(arg0);
				LabelInfo notInstance = currentMethod.newLabel("notInstance");
				LabelInfo endCalc = currentMethod.newLabel("endCalc");
				LabelInfo notZero = currentMethod.newLabel("notZero");
				ga.loadLocal(arg0);
				ga.instanceOf(Type.getType(ClassLiteral<IntegerValue>.Value));
				ga.ifZCmp(GeneratorAdapter.EQ, notInstance.label());
				ga.loadLocal(arg1);
				ga.instanceOf(Type.getType(ClassLiteral<IntegerValue>.Value));
				ga.ifZCmp(GeneratorAdapter.EQ, notInstance.label());
				ga.loadLocal(arg0);
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.loadLocal(arg1);
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				// Two integers use the one-argument IntegerValue.mod and jump straight to endCalc,
				// bypassing the try block below.
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "mod", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value});
				ga.goTo(endCalc);
				currentMethod.placeLabel(notInstance);
				LabelInfo l0 = currentMethod.newLabel("L0");
				LabelInfo l1 = currentMethod.newLabel("L1");
				LabelInfo l2 = currentMethod.newLabel("L2");
				// The protected range l0 to l1 covers only the BigDecimalValue construction, so an
				// ArithmeticException from remainder lands at l2. On entry there the JVM has
				// replaced the operand stack with just that exception.
				ga.visitTryCatchBlock(l0, l1, l2, "java/lang/ArithmeticException");
				currentMethod.placeLabel(l0);
				ga.newInstance(Type.getType(ClassLiteral<BigDecimalValue>.Value));
				ga.dup();
				ga.loadLocal(arg0);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDecimalValue", new java.lang.Class[0]);
				ga.loadLocal(arg1);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDecimalValue", new java.lang.Class[0]);
				// BigDecimal.remainder keeps the sign of the dividend: 7.5 mod 2 gives 1.5 and
				// -7.5 mod 2 gives -1.5.
				ga.invokeInstanceMethod(ClassLiteral<BigDecimal>.Value, "remainder", new java.lang.Class[]{ClassLiteral<BigDecimal>.Value});
				ga.invokeConstructor(ClassLiteral<BigDecimalValue>.Value, new java.lang.Class[]{ClassLiteral<BigDecimal>.Value});
				currentMethod.placeLabel(l1);
				ga.goTo(endCalc);
				currentMethod.placeLabel(l2);
				// The handler separates a zero divisor from other arithmetic failures by comparing
				// the second operand with 0L; compareTo returns zero only when they are equal.
				ga.loadLocal(arg1);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.push(0L);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "compareTo", new java.lang.Class[]{java.lang.Long.TYPE});
				ga.ifZCmp(GeneratorAdapter.NE, notZero.label());
				// For a zero divisor, FOAR0001 is reported and control jumps past the rethrow.
				this.compiler.generateDynamicError("Decimal modulo zero", "FOAR0001", locator, false);
				ga.goTo(endCalc.label());
				currentMethod.placeLabel(notZero);
				// Any other ArithmeticException is still on the stack from handler entry and is
				// thrown again unchanged.
				ga.throwException();
				currentMethod.placeLabel(endCalc);
			}

		}

		///////////////////////////////////////////
		// Binary Any Arithmetic (any x any)
		//////////////////////////////////////////
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[IKVM.Attributes.LineNumberTable(new byte[]{161, 240, 135, 134, 134, 118, 150, 134, 118, 150, 103, 135, 159, 23, 134, 108, 108, 159, 19, 135, 134, 134, 159, 17})]
		private static void anyAnyArithmetic(CompilerService compiler, Generator ga, int operatorCode, string name, javax.xml.transform.SourceLocator locator)
		{
			// Picks a Calculator at run time from both operands' primitive types and the operator
			// code, then calls its compute with the dynamic context. The stack at entry is a0 a1;
			// the swap and dup2 give a1 a0 a1 a0, so the types can be read while both values stay
			// below for the final call.
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			ga.swap();
			ga.dup2();
			ga.invokeInstanceMethod(ClassLiteral<AtomicValue>.Value, "getItemType", new java.lang.Class[0]);
			ga.invokeInstanceMethod(ClassLiteral<ItemType>.Value, "getPrimitiveType", new java.lang.Class[0]);
			// The swap gives a1 a0 t0 a1, and the calls below give a1 a0 t0 t1. The argument order
			// to getCalculator is t0, t1, operator code, flag.
			ga.swap();
			ga.invokeInstanceMethod(ClassLiteral<AtomicValue>.Value, "getItemType", new java.lang.Class[0]);
			ga.invokeInstanceMethod(ClassLiteral<ItemType>.Value, "getPrimitiveType", new java.lang.Class[0]);
			ga.push(operatorCode);
			ga.push(true);
			ga.invokeStaticMethod(ClassLiteral<Calculator>.Value, "getCalculator", new java.lang.Class[]{java.lang.Integer.TYPE, java.lang.Integer.TYPE, java.lang.Integer.TYPE, java.lang.Boolean.TYPE});
			// After getCalculator the stack is a1 a0 calc. dupX2 copies calc beneath both values,
			// giving calc a1 a0 calc, so the null test consumes the top copy and the bottom one
			// remains as the receiver.
			ga.dupX2();
			com.weldelia.ee.bytecode.util.LabelInfo notNullCalc = currentMethod.newLabel("notNullCalc");
			ga.ifNonNull(notNullCalc.label());
			// When getCalculator returns null, XPTY0004 is raised with the operator text from
			// name, e.g. "Unsuitable types for plus (+) operation".
			compiler.generateDynamicError("Unsuitable types for " + name + " operation", "XPTY0004", locator, true);
			currentMethod.placeLabel(notNullCalc);
			// Restores a0 a1 order above calc; the pushed context then becomes the third argument
			// of Calculator.compute.
			ga.swap();
			compiler.generateGetContext();
			ga.invokeInstanceMethod(ClassLiteral<Calculator>.Value, "compute", new java.lang.Class[]{ClassLiteral<AtomicValue>.Value, ClassLiteral<AtomicValue>.Value, ClassLiteral<net.sf.saxon.expr.XPathContext>.Value});
		}

		public class AnyPlusAny : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(649)]
			public AnyPlusAny()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{162, 26, 112, 117})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "AnyPlusCalculator-0");
				// Passes Calculator.PLUS to the shared lookup; the text "plus (+)" is used only in
				// the XPTY0004 message.
				anyAnyArithmetic(compiler, ga, net.sf.saxon.expr.Calculator.PLUS, "plus (+)", locator);
			}

		}

		public class AnyMinusAny : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(661)]
			public AnyMinusAny()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{162, 38, 112, 117})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "AnyMinusCalculator-0");
				// Subtraction is order sensitive, and anyAnyArithmetic restores a0 a1 before
				// Calculator.compute, so the first operand stays on the left.
				anyAnyArithmetic(compiler, ga, net.sf.saxon.expr.Calculator.MINUS, "minus (-)", locator);
			}

		}

		public class AnyTimesAny : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(673)]
			public AnyTimesAny()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{162, 50, 112, 117})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "AnyTimesCalculator-0");
				// Uses the same lookup with Calculator.TIMES; the error text reads "multiply (*)".
				anyAnyArithmetic(compiler, ga, net.sf.saxon.expr.Calculator.TIMES, "multiply (*)", locator);
			}

		}

		public class AnyDivAny : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(697)]
			public AnyDivAny()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{162, 74, 112, 117})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "AnyDivAnyCalculator");
				// Calculator.DIV is resolved at run time, so the result type depends on which
				// Calculator getCalculator returns for the two operand types.
				anyAnyArithmetic(compiler, ga, net.sf.saxon.expr.Calculator.DIV, "div", locator);
			}

		}

		public class AnyModAny : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(706)]
			public AnyModAny()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{162, 83, 112, 117})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "AnyModAnyCalculator");
				// Mod goes through the looked-up Calculator; this code emits no divisor test of
				// its own.
				anyAnyArithmetic(compiler, ga, net.sf.saxon.expr.Calculator.MOD, "mod", locator);
			}

		}

		public class AnyIdivAny : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(685)]
			public AnyIdivAny()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{162, 62, 112, 117})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "AnyIdivAnyCalculator");
				// Idiv goes through Calculator.IDIV; unlike the typed idiv compilers, no zero or
				// NaN checks are emitted here.
				anyAnyArithmetic(compiler, ga, net.sf.saxon.expr.Calculator.IDIV, "idiv", locator);
			}

		}

///////////////////////////////////////////////////////
// Runtime Support methods for the calculator package
//////////////////////////////////////////////////////
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[IKVM.Attributes.LineNumberTable(new byte[]{161, 6, 103, 108, 140, 108, 109, 107, 104, 107, 135, 103, 140, 104, 140, 103, 107, 104, 107, 122, 135, 103, 112, 102, 103, 107, 118, 104, 107, 118, 122, 153, 105})]
		private static void decimalArithmetic(CompilerService compiler, Generator ga, string integerMethod, string decimalMethod)
		{
			// Shared body for decimal plus, minus and times. integerMethod names the IntegerValue
			// method used when both operands are integers, and decimalMethod names the BigDecimal
			// method used otherwise. Either is called on the first operand with the second as
			// argument. The second operand is on top, so it is stored into arg1 before the first
			// goes into arg0.
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			LabelInfo notInteger = currentMethod.newLabel("notInteger");
			LabelInfo endCalc = currentMethod.newLabel("endCalc");
			int arg0 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
			int arg1 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.storeLocal(arg1);
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.storeLocal(arg0);
			ga.loadLocal(arg0);
			// Any operand that is not an IntegerValue sends both operands to the BigDecimal path,
			// so 1 plus 2.5 is computed as decimals.
			ga.ifNotInstance(ClassLiteral<IntegerValue>.Value, notInteger);
			ga.loadLocal(arg1);
			ga.ifNotInstance(ClassLiteral<IntegerValue>.Value, notInteger);
			ga.loadLocal(arg0);
			ga.checkClass(ClassLiteral<IntegerValue>.Value);
			ga.loadLocal(arg1);
			ga.checkClass(ClassLiteral<IntegerValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, integerMethod, new java.lang.Class[]{ClassLiteral<IntegerValue>.Value});
			ga.goTo(endCalc);
			currentMethod.placeLabel(notInteger);
			// new followed by dup leaves two references under the constructor argument; the
			// constructor consumes one and the other remains as the result.
			ga.newInstance(Type.getType(ClassLiteral<BigDecimalValue>.Value));
			ga.dup();
			ga.loadLocal(arg0);
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDecimalValue", new java.lang.Class[0]);
			ga.loadLocal(arg1);
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDecimalValue", new java.lang.Class[0]);
			ga.invokeInstanceMethod(ClassLiteral<BigDecimal>.Value, decimalMethod, new java.lang.Class[]{ClassLiteral<BigDecimal>.Value});
			ga.invokeConstructor(ClassLiteral<BigDecimalValue>.Value, new java.lang.Class[]{ClassLiteral<BigDecimal>.Value});
			// Both branches meet here with one value on the stack: the integer method's result on
			// one path, the new BigDecimalValue on the other.
			currentMethod.placeLabel(endCalc);
		}

		/// <summary>
		/// Converts both NumericValues to float, applies the JVM float operation named by code and
		/// wraps the result in a new FloatValue. The stack goes a0 a1, a0 f1, f1 a0, f1 f0, and the
		/// second swap restores f0 f1. That way SUB, DIV and REM take the first operand on the
		/// left, so 7 and 2 with DIV give 3.5.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[IKVM.Attributes.LineNumberTable(new byte[]{160, 114, 107, 118, 102, 107, 118, 102, 108, 112, 102, 102, 123})]
		private static void floatArithmetic(Generator ga, int code)
		{
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getFloatValue", new java.lang.Class[0]);
			ga.swap();
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getFloatValue", new java.lang.Class[0]);
			ga.swap();
			ga.math(code, Type.FLOAT_TYPE);
			// The result already exists, so the new object has to be moved under it: dupX1 gives
			// obj r obj, swap gives obj obj r, and the constructor leaves one initialised
			// FloatValue.
			ga.newInstance(Type.getType(ClassLiteral<FloatValue>.Value));
			ga.dupX1();
			ga.swap();
			ga.invokeConstructor(ClassLiteral<FloatValue>.Value, new java.lang.Class[]{java.lang.Float.TYPE});
		}

		/// <summary>
		/// Double counterpart of floatArithmetic. A double fills two stack slots, so swap cannot be
		/// used and each move is a dup2X1 or dup2X2 followed by pop2. After the first pair the
		/// stack is d1 a0, after the second d0 d1, so the JVM operation sees the first operand on
		/// the left.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[IKVM.Attributes.LineNumberTable(new byte[]{86, 107, 150, 134, 134, 107, 150, 134, 134, 140, 144, 134, 134, 134, 155})]
		private static void doubleArithmetic(Generator ga, int code)
		{
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDoubleValue", new java.lang.Class[0]);
			ga.dup2X1();
			ga.pop2();
			ga.checkClass(ClassLiteral<NumericValue>.Value);
			ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getDoubleValue", new java.lang.Class[0]);
			ga.dup2X2();
			ga.pop2();
			ga.math(code, Type.DOUBLE_TYPE);
			// With r taking two slots, two dupX2 steps give obj obj r obj, and the pop drops the
			// spare copy so the constructor sees obj obj r.
			ga.newInstance(Type.getType(ClassLiteral<DoubleValue>.Value));
			ga.dupX2();
			ga.dupX2();
			ga.pop();
			ga.invokeConstructor(ClassLiteral<DoubleValue>.Value, new java.lang.Class[]{java.lang.Double.TYPE});
		}

		/////////////////////
		// Double / Double
		////////////////////
		public class DoublePlusDouble : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(167)]
			public DoublePlusDouble()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{120, 112, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "DoublePlusDoubleCalculator-0");
				// Emits a JVM double add, so 0.1 plus 0.2 gives the nearest double,
				// 0.30000000000000004.
				doubleArithmetic(ga, GeneratorAdapter.ADD);
			}

		}

		public class DoubleMinusDouble : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(178)]
			public DoubleMinusDouble()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 67, 112, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "DoubleMinusDoubleCalculator-0");
				// SUB relies on doubleArithmetic leaving the first operand deeper, so 5 minus 2
				// gives 3 rather than -3.
				doubleArithmetic(ga, GeneratorAdapter.SUB);
			}

		}

		public class DoubleTimesDouble : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(189)]
			public DoubleTimesDouble()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 78, 112, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "DoubleTimesDoubleCalculator-0");
				// Double multiply under JVM rules, where overflow produces infinity rather than an
				// exception.
				doubleArithmetic(ga, GeneratorAdapter.MUL);
			}

		}

		public class DoubleDivDouble : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(200)]
			public DoubleDivDouble()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 89, 112, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "DoubleDivDoubleCalculator-0");
				// No zero test is emitted: under JVM double rules 1 div 0 gives positive infinity
				// and 0 div 0 gives NaN.
				doubleArithmetic(ga, GeneratorAdapter.DIV);
			}

		}

		public class DoubleModDouble : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(211)]
			public DoubleModDouble()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 100, 112, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "DoubleModDoubleCalculator-0");
				// REM is the JVM remainder, whose sign follows the dividend: -7 mod 2 gives -1 and
				// 7.5 mod 2 gives 1.5.
				doubleArithmetic(ga, GeneratorAdapter.REM);
			}

		}

		///////////////////////
		// Float / Float methods
		//////////////////////
		public class FloatPlusFloat : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(244)]
			public FloatPlusFloat()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 133, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Computed in single precision. No annotation is emitted, so this compute never
				// reads the compiler field.
				floatArithmetic(ga, GeneratorAdapter.ADD);
			}

		}

		public class FloatMinusFloat : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(254)]
			public FloatMinusFloat()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 143, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// SUB is order sensitive; the second swap in floatArithmetic puts f0 below f1, so
				// 5 minus 2 gives 3.
				floatArithmetic(ga, GeneratorAdapter.SUB);
			}

		}

		public class FloatTimesFloat : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(264)]
			public FloatTimesFloat()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 153, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Float multiply; results beyond the float range become infinity instead of
				// raising an error.
				floatArithmetic(ga, GeneratorAdapter.MUL);
			}

		}

		public class FloatDivFloat : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(274)]
			public FloatDivFloat()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 163, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Float division emits no zero check here, so 1 div 0 gives infinity under JVM
				// float rules.
				floatArithmetic(ga, GeneratorAdapter.DIV);
			}

		}

		public class FloatModFloat : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(284)]
			public FloatModFloat()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 173, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Float remainder with the dividend's sign, so -7.5 mod 2 gives -1.5.
				floatArithmetic(ga, GeneratorAdapter.REM);
			}

		}

		public class FloatIdivFloat : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(295)]
			public FloatIdivFloat()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{160, 186, 108, 112, 108, 108, 108, 109, 109, 109, 141, 107, 104, 107, 136, 104, 118, 109, 136, 104, 118, 109, 136, 104, 107, 123, 119, 108, 167, 104, 126, 103, 119, 108, 103, 104, 126, 104, 119, 108, 136, 104, 126, 104, 119, 108, 136, 107, 102, 104, 104, 109, 121, 112, 102, 126, 118, 103, 104, 104, 104, 106})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// Both operands are kept as NumericValues and then as floats in separate locals,
				// because the float values are tested several times before the division.
				GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "FloatIdivFloatCalculator");
				LabelInfo notZero = currentMethod.newLabel("notZero");
				LabelInfo notNan = currentMethod.newLabel("notNan");
				LabelInfo end = currentMethod.newLabel("end");
				LabelInfo bOK = currentMethod.newLabel("bOK");
				LabelInfo aOK = currentMethod.newLabel("aOK");
				int arg0 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
				int arg1 = currentMethod.allocateLocal(ClassLiteral<NumericValue>.Value);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.storeLocal(arg1);
				ga.checkClass(ClassLiteral<NumericValue>.Value);
				ga.storeLocal(arg0);
				ga.loadLocal(arg0);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getFloatValue", new java.lang.Class[0]);
				int arg0Float = currentMethod.allocateLocal(java.lang.Float.TYPE);
				ga.storeLocal(arg0Float);
				ga.loadLocal(arg1);
				ga.invokeInstanceMethod(ClassLiteral<NumericValue>.Value, "getFloatValue", new java.lang.Class[0]);
				int arg1Float = currentMethod.allocateLocal(java.lang.Float.TYPE);
				ga.storeLocal(arg1Float);
				ga.loadLocal(arg1Float);
				ga.push(0.0F);
				// Only a zero divisor takes the FOAR0001 path, and -0.0 compares equal to 0.0
				// here. A NaN divisor compares not-equal and continues to the later checks.
				ga.ifCmp(Type.getType(java.lang.Float.TYPE), GeneratorAdapter.NE, notZero.label());
				compiler.generateDynamicError("Integer division by zero", "FOAR0001", locator, false);
				ga.goTo(end.label());
				currentMethod.placeLabel(notZero);
				// The first operand is checked for NaN and then for infinity, each raising
				// FOAR0002 with the same message. The divisor is checked only for NaN, so an
				// infinite divisor reaches the division, where 5 divided by infinity gives 0.
				ga.loadLocal(arg0Float);
				ga.invokeStaticMethod(ClassLiteral<java.lang.Float>.Value, "isNaN", new java.lang.Class[]{java.lang.Float.TYPE});
				ga.ifFalse(notNan);
				compiler.generateDynamicError("First operand of idiv is NaN or infinity", "FOAR0002", locator, false);
				ga.goTo(end.label());
				currentMethod.placeLabel(notNan);
				ga.loadLocal(arg0Float);
				ga.invokeStaticMethod(ClassLiteral<java.lang.Float>.Value, "isInfinite", new java.lang.Class[]{java.lang.Float.TYPE});
				ga.ifFalse(aOK);
				compiler.generateDynamicError("First operand of idiv is NaN or infinity", "FOAR0002", locator, false);
				ga.goTo(end.label());
				currentMethod.placeLabel(aOK);
				ga.loadLocal(arg1Float);
				ga.invokeStaticMethod(ClassLiteral<java.lang.Float>.Value, "isNaN", new java.lang.Class[]{java.lang.Float.TYPE});
				ga.ifFalse(bOK);
				compiler.generateDynamicError("Second operand of idiv is NaN or infinity", "FOAR0002", locator, false);
				ga.goTo(end.label());
				currentMethod.placeLabel(bOK);
				// The quotient is computed in float and wrapped as a FloatValue, so 7.5 idiv 2 is
				// 3.75 at this point.
				ga.newInstance(ClassLiteral<FloatValue>.Value);
				ga.dup();
				ga.loadLocal(arg0Float);
				ga.loadLocal(arg1Float);
				ga.math(GeneratorAdapter.DIV, Type.FLOAT_TYPE);
				ga.invokeConstructor(ClassLiteral<FloatValue>.Value, new java.lang.Class[]{java.lang.Float.TYPE});
				// The converter pushed here sits above the FloatValue, so the swap makes it the
				// receiver of convert and the FloatValue its argument. asAtomic then yields the
				// integer, 3 for the 3.75 above, because casting a float to integer discards the
				// fraction.
				com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, Converter.FloatToInteger.INSTANCE);
				ga.swap();
				ga.invokeInstanceMethod(ClassLiteral<Converter.FloatToInteger>.Value, "convert", new java.lang.Class[]{ClassLiteral<AtomicValue>.Value});
				ga.invokeInstanceMethod(ClassLiteral<ConversionResult>.Value, "asAtomic", new java.lang.Class[0]);
				currentMethod.placeLabel(end);
				// Releases all four locals for reuse by later generated code, after end, where
				// every branch rejoins.
				currentMethod.releaseLocal(arg0Float);
				currentMethod.releaseLocal(arg1Float);
				currentMethod.releaseLocal(arg0);
				currentMethod.releaseLocal(arg1);
			}

		}


		//////////////////////
		// Integer / Integer
		/////////////////////
		public class IntegerPlusInteger : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(53)]
			public IntegerPlusInteger()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{6, 112, 107, 102, 107, 127, 1})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				// The first checkClass casts the second operand; after the swap the first is cast,
				// leaving a1 a0. That makes a1 the receiver of plus, which gives the same sum
				// because addition commutes.
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "IntPlusCalculator-0");
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "plus", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value});
			}

		}

		public class IntegerMinusInteger : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(65)]
			public IntegerMinusInteger()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{18, 112, 107, 102, 107, 102, 127, 1})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "IntMinusCalculator-0");
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				// Unlike plus and times, minus swaps back to a0 a1 so the first operand is the
				// receiver: 5 minus 2 is 3, not -3.
				ga.swap();
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "minus", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value});
			}

		}

		public class IntegerTimesInteger : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(77)]
			public IntegerTimesInteger()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{30, 112, 107, 102, 107, 127, 1})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "IntTimesCalculator-0");
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				// The receiver is the second operand, as in IntegerPlusInteger; 3 times 4 is 12
				// either way.
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "times", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value});
			}

		}

		public class IntegerDivInteger : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(88)]
			public IntegerDivInteger()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{41, 112, 107, 102, 107, 102, 108, 127, 9})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "IntDivCalculator-0");
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				// Runs after a0 a1 order is restored and supplies the locator as the Location
				// argument, so the call is a0.div(a1, location).
				com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, locator);
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "div", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value, ClassLiteral<Location>.Value});
			}

		}

		public class IntegerIdivInteger : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(114)]
			public IntegerIdivInteger()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{67, 112, 107, 102, 107, 102, 108, 127, 9})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "IntIdivCalculator-0");
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, locator);
				// Same shape as div, using the IntegerValue.idiv overload that also takes a
				// Location; 7 idiv 2 gives 3.
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "idiv", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value, ClassLiteral<Location>.Value});
			}

		}

		public class IntegerModInteger : com.weldelia.ee.bytecode.CalculatorCompiler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(101)]
			public IntegerModInteger()
			{
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			[IKVM.Attributes.LineNumberTable(new byte[]{54, 112, 107, 102, 107, 102, 108, 127, 9})]
			public override void compute(Generator ga, javax.xml.transform.SourceLocator locator)
			{
				com.weldelia.ee.bytecode.ExpressionCompiler.visitAnnotation(compiler, "IntModCalculator-0");
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				ga.checkClass(ClassLiteral<IntegerValue>.Value);
				ga.swap();
				com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, locator);
				// Calls a0.mod(a1, location); operand order matters, since 7 mod 3 is 1 while 3
				// mod 7 is 3.
				ga.invokeInstanceMethod(ClassLiteral<IntegerValue>.Value, "mod", new java.lang.Class[]{ClassLiteral<IntegerValue>.Value, ClassLiteral<Location>.Value});
			}

		}

//////////////////////
// Compiler services
/////////////////////
		internal CompilerService compiler = null;
		internal Expression oper0 = null;
		internal Expression oper1 = null;

		/// <summary>
		/// Emits code that pops two operands, first below second, and pushes one result. locator is the
		/// source location used for the dynamic errors raised.
		/// </summary>
		public abstract void compute(Generator g, javax.xml.transform.SourceLocator locator);

		/// <summary>
		/// Must run before compute on every subclass that reads compiler: all decimal ones except
		/// DecimalDivDecimal, all any, double and integer ones, and FloatIdivFloat. Otherwise those
		/// calls go through a null field.
		/// </summary>
		public virtual void setCompilerService(CompilerService compiler)
		{
			this.compiler = compiler;
		}

		/// <summary>
		/// Stores both operand expressions in one call; neither value is checked for null.
		/// </summary>
		public virtual void setExpressions(Expression oper0, Expression oper1)
		{
			this.oper0 = oper0;
			this.oper1 = oper1;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[IKVM.Attributes.LineNumberTable(27)]
		public CalculatorCompiler()
		{
		}
	}


}
