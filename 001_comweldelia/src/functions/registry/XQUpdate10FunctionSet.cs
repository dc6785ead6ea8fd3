using com.weldelia.ee.update;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;
using net.sf.saxon.om;

namespace com.weldelia.functions.registry
{
    // The functions added by XQuery Update 1.0, in the standard function namespace.
    public sealed class XQUpdate10FunctionSet : BuiltInFunctionSet
    {
        private static readonly XQUpdate10FunctionSet instance = new XQUpdate10FunctionSet();

        private XQUpdate10FunctionSet() { register("put", 2, typeof(PutFn)); }

        public static XQUpdate10FunctionSet getInstance()
        {
            return instance;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.FN;
        }
    }

    // fn:put($node, $uri), an updating function: a call on it queues a PutAction, which writes the node to the URI when the list is applied.
    public sealed class PutFn : SystemFunction
    {
        public Expression makeFunctionCall(params Expression[] arguments) => new Call(arguments);

        private sealed class Call : BasicUpdatingExpression
        {
            private readonly Expression[] arguments;
            internal Call(Expression[] arguments) { this.arguments = arguments; }

            public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
            {
                var action = new PutAction((NodeInfo)arguments[0].evaluateItem(context), arguments[1].evaluateItem(context).getStringValue());
                action.setOriginator(this);
                ((PendingUpdateListImpl)pul).add(action);
            }
        }
    }
}
