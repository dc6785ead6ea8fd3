// Stand-in for the host engine's net.sf.saxon.expr.instruct package: global parameters and the values given to them.
using System.Collections.Generic;
using net.sf.saxon.om;

namespace net.sf.saxon.expr.instruct
{
    public class GlobalParam { }

    public class GlobalParameterSet : Dictionary<StructuredQName, Sequence>
    {
        public void put(StructuredQName name, Sequence value) => this[name] = value;
    }
}
