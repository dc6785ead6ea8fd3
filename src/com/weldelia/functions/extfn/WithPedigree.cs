/*
 * Wraps a map or array as the outermost value of a pedigree, passing Pedigree.found null, -1 and
 * null for its other arguments.
 */
using com.weldelia.xsltextn.pedigree;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.ma.arrays;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.trans;

namespace com.weldelia.functions.extfn
{
    // with-pedigree#1: the map or array given, as the outermost value of a pedigree.
    public class WithPedigree : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Only the first item of the argument is examined; any item that is not a map or array
            // raises XPTY0004.
            Item value = arguments[0].head();
            if (value is MapItem || value is ArrayItem)
            {
                return Pedigree.found(value, null, -1, null);
            }
            throw new XPathException("The argument of with-pedigree must be a map or an array", "XPTY0004");
        }
    }
}
