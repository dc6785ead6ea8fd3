/*
 * Two thin subclasses: a package loader that only stores its configuration, and a mode that passes
 * its name to SimpleMode unchanged.
 */
using net.sf.saxon;
using net.sf.saxon.om;
using net.sf.saxon.trans;

namespace com.weldelia.trans
{
    public class PackageLoaderPE
    {
        private readonly Configuration config;

        public PackageLoaderPE(Configuration config)
        {
            this.config = config;
        }
    }

    public class ModePE : SimpleMode
    {
        public ModePE(StructuredQName modeName) : base(modeName)
        {
        }
    }
}
