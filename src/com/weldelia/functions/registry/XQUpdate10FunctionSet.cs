/*
 * Supplies fn:put for XQuery Update. The function set registers put with arity 2 in the standard
 * function namespace, and PutFn turns each call into an updating expression. When the pending
 * update list is built, the call checks its node, resolves its URI against the function's static
 * base URI and adds a PutAction.
 */
using System;
using com.weldelia.ee.update;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.trans;

namespace com.weldelia.functions.registry
{
    // The functions added by XQuery Update 1.0, in the standard function namespace.
    public sealed class XQUpdate10FunctionSet : BuiltInFunctionSet
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so getInstance is the only way to
        /// reach it.
        /// </summary>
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
        /// <summary>
        /// Binds the argument expressions to this function object, whose static base URI is read
        /// later during evaluation.
        /// </summary>
        public Expression makeFunctionCall(params Expression[] arguments) => new Call(this, arguments);

        private sealed class Call : BasicUpdatingExpression
        {
            private readonly PutFn function;
            private readonly Expression[] arguments;
            internal Call(PutFn function, Expression[] arguments) { this.function = function; this.arguments = arguments; }

            public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
            {
                // The node is checked before the URI is evaluated; a non-node raises XPTY0004, and
                // only element or document nodes pass the kind check.
                if (!(arguments[0].evaluateItem(context) is NodeInfo node)) throw new XPathException("The first argument of fn:put must be a node", "XPTY0004", getLocation());
                if (node.getNodeKind() != 1 && node.getNodeKind() != 9) throw new XPathException("fn:put writes only a document or element node", "FOUP0001", getLocation());
                string uri = arguments[1].evaluateItem(context).getStringValue(), baseUri = function.getStaticBaseUriString();
                // An absolute URI is kept as given, and a relative one is resolved against the
                // static base URI: "out.xml" against a base ending in "/q/main.xq" becomes
                // ".../q/out.xml". A string Uri cannot parse, or a relative URI that cannot be
                // resolved, raises FOUP0002.
                if (!Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out Uri resolved) || !resolved.IsAbsoluteUri && !Uri.TryCreate(baseUri == null ? null : new Uri(baseUri), resolved, out resolved))
                    throw new XPathException("The URI for fn:put is invalid or cannot be resolved: " + uri, "FOUP0002", getLocation());
                // AbsoluteUri gives the resolved URI in escaped form; the action records this call
                // as its originator.
                var action = new PutAction(node, resolved.AbsoluteUri);
                action.setOriginator(this);
                ((PendingUpdateListImpl)pul).add(action);
            }
        }
    }
}
