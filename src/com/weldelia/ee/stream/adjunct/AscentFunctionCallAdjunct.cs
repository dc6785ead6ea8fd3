using java.util;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.oper;
using net.sf.saxon.type;
using com.weldelia.ee.stream;
using com.weldelia.ee.trans;

namespace com.weldelia.ee.stream.adjunct
{
    public class AscentFunctionCallAdjunct : StreamingAdjunct
    {
        /// <summary>
        /// This applies to a user function call whose first argument is only inspected, so the call
        /// returns either a grounded result or a climbing result.
        /// </summary>
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, List reasons)
        {
            if (reasons == null)
            {
                reasons = new ArrayList();
            }
            // This cast requires the expression to be a UserFunctionCall.
            UserFunctionCall ufc = (UserFunctionCall)getExpression();
            UserFunction uf = ufc.getFunction();
            OperandArray operanda = ufc.getOperanda();

            // Set the operand usage according to the declared usage

            operanda.getOperand(0).setUsage(OperandUsage.INSPECTION);
            // The remaining arguments take their usage from their declared types, which is why the
            // loop starts at 1 and not 0.
            for (int i = 1; i < operanda.getNumberOfOperands(); i++)
            {
                operanda.getOperand(i).setUsage(Operand.typeDeterminedUsage(uf.getArgumentType(i).getPrimaryType()));
            }

            // Evaluate the streamability of the function call against the rules obtaining when it is a standard function call
            PostureAndSweep psmPostureAndSweep = Streamability.generalStreamabilityRules(ufc, operanda, contextInfo, reasons, getConfiguration());

            // The function call itself must be motionless
            if (psmPostureAndSweep.getSweep() != Sweep.MOTIONLESS)
            {
                reasons.add("The sweep of the function is not motionless");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (psmPostureAndSweep.getPosture() == Posture.ROAMING)
            {
                reasons.add("The posture of the function is roaming");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }

            // A grounded result needs no further check.
            if (psmPostureAndSweep.getPosture() == Posture.GROUNDED)
            {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }

            TypeHierarchy th = getConfiguration().getTypeHierarchy();
            // If the declared result type is subsumed by node(), the result is reported as climbing.
            // Any other result, such as atomic values, is grounded.
            if (th.relationship(uf.getResultType().getPrimaryType(), net.sf.saxon.pattern.AnyNodeTest.getInstance()) == Affinity.SUBSUMED_BY)
            {
                return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
            }

            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }
    }
}
