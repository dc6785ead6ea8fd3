using com.weldelia.ee.stream;
using net.sf.saxon.expr.parser;

namespace com.weldelia.ee.trans
{
    // What is known statically about the context item, with its streaming posture.
    public class ContextItemStaticInfoEE : ContextItemStaticInfo
    {
        private readonly Posture posture;
        public ContextItemStaticInfoEE(Posture posture) { this.posture = posture; }
        public Posture getContextItemPosture() => posture;
    }
}
