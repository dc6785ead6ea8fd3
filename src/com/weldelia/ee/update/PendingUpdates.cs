using System.Collections.Generic;
using System.Linq;
using java.util;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;

namespace com.weldelia.ee.update
{
    // A change to a tree, queued by an updating expression and made when the pending update list is applied.
    public abstract class PendingUpdateAction
    {
        private Expression originator;
        public void setOriginator(Expression originator) => this.originator = originator;
        public abstract NodeInfo getTargetNode();
        public abstract int getApplyPhase();
        public abstract void apply(XPathContext context, Set affectedRootSet);

        // The linked tree keeps a name as it is given, so there is nothing to fix.
        protected NodeName fixNodeName(NodeName name) => name;
    }

    public abstract class BasicUpdatingExpression : Expression { }

    // Applying the list refuses conflicting changes, then makes every queued change, in the order of the actions' phases, and gives the roots of the changed trees.
    public class PendingUpdateListImpl : PendingUpdateList
    {
        private readonly List<PendingUpdateAction> actions = new List<PendingUpdateAction>();

        public void add(PendingUpdateAction action) => actions.Add(action);

        public Set apply(XPathContext context)
        {
            var targets = new HashSet<(string, object)>();
            foreach (PendingUpdateAction action in actions)
            {
                (string code, object target) conflict = action switch
                {
                    RenameAction a => ("XUDY0015", a.getTargetNode()),
                    ReplaceAttributeAction a => ("XUDY0016", a.getOldAttribute()),
                    ReplaceNodeAction a => ("XUDY0016", a.getTargetNode()),
                    ReplaceValueAction a => ("XUDY0017", a.getTargetNode()),
                    PutAction a => ("XUDY0031", a.getOutputUri()),
                    _ => (null, action)
                };
                if (!targets.Add(conflict)) throw new XPathException("Conflicting updates of " + conflict.target, conflict.code);
            }
            Set affectedRoots = new HashSet();
            foreach (PendingUpdateAction action in actions.OrderBy(a => a.getApplyPhase())) action.apply(context, affectedRoots);
            return affectedRoots;
        }
    }
}
