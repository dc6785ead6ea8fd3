namespace com.weldelia.ee.bytecode
{
    using CompilerService = com.weldelia.ee.bytecode.util.CompilerService;

    public static class ExpressionCompiler
    {
        // Annotations only name the generated code for a reader of it; running it needs none.
        public static void visitAnnotation(CompilerService compiler, string annotation) { }

        // The value stands in a static of the generated method: the code pushes it as a constant.
        public static void allocateStatic(CompilerService compiler, object value) => compiler.getCurrentMethod().generator.push(value);
    }
}
