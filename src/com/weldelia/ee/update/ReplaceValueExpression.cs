/*
 * Implements replace value of node as an updating expression. evaluatePendingUpdates evaluates the
 * target and the new value, checks them, and adds a ReplaceValueAction to the pending update list
 * instead of changing the node at once. The two operands are held as Operand objects so operands()
 * and copy() can expose and duplicate them.
 */
using System.Collections.Generic;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.trans;

namespace com.weldelia.ee.update
{
    // Queues a change that sets the value of one node to the new value's items, as strings joined by spaces.
    public class ReplaceValueExpression : BasicUpdatingExpression
    {
        private readonly Operand targetOp, valueOp;

        public ReplaceValueExpression(Expression target, Expression newValue)
        {
            targetOp = new Operand(this, target, OperandRole.dqk);
            valueOp = new Operand(this, newValue, OperandRole.dqq);
        }

        public override java.lang.Iterable operands() => operandList(targetOp, valueOp);

        public override Expression copy(RebindingMap rebindings)
        {
            // Copies both operand expressions with the same rebindings, then carries over the
            // location so errors from the copy point to the same place.
            var copy = new ReplaceValueExpression(targetOp.getChildExpression().copy(rebindings), valueOp.getChildExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            SequenceIterator targets = targetOp.getChildExpression().iterate(context);
            // Exactly one item is needed; an empty target raises XUDY0027 before any type test.
            Item target = targets.next();
            if (target == null) throw new XPathException("Target of replace value expression must not be empty", "XUDY0027", getLocation());
            // The second next() only checks for one extra item. More than one item, a non-node
            // item or a document node all raise XUTY0008.
            if (targets.next() != null || !(target is NodeInfo node) || node.getNodeKind() == 9)
                throw new XPathException("Target of replace value expression must be a single node, not a document node", "XUTY0008", getLocation());
            var items = new List<string>();
            // Each value item contributes its string value, joined by single spaces: (1, "a", 2)
            // gives "1 a 2", and an empty sequence gives the empty string.
            for (SequenceIterator it = valueOp.getChildExpression().iterate(context); it.next() is Item item;) items.Add(item.getStringValue());
            string value = string.Join(" ", items);
            // Comment values such as "a--b" or "a-" are refused; "a-b" passes.
            if (node.getNodeKind() == 8 && (value.Contains("--") || value.EndsWith("-")))
                throw new XPathException("The new value of a comment must not contain '--' or end in '-'", "XQDY0072", getLocation());
            if (node.getNodeKind() == 7 && value.Contains("?>"))
                throw new XPathException("The new value of a processing instruction must not contain '?>'", "XQDY0026", getLocation());
            // The target must be a MutableNodeInfo or the cast throws; the action records this
            // expression as its originator.
            var action = new ReplaceValueAction(value, (MutableNodeInfo)node);
            action.setOriginator(this);
            ((PendingUpdateListImpl)pul).add(action);
        }

        public override string getExpressionName() => "replaceValue";
    }
}
