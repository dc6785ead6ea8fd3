using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;

namespace com.weldelia.functions.registry
{
    // The functions added by XQuery Update 1.0, in the standard function namespace.
    public sealed class XQUpdate10FunctionSet : BuiltInFunctionSet
    {
        private static readonly XQUpdate10FunctionSet instance = new XQUpdate10FunctionSet();

        public static XQUpdate10FunctionSet getInstance()
        {
            return instance;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.FN;
        }
    }
}
