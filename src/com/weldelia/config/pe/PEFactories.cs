/*
 * Professional-edition variants of the dynamic loader, the configuration reader and the stylesheet
 * node factory. Only the reader changes behaviour: its base configuration is a
 * ProfessionalConfiguration. The other two inherit everything.
 */
using net.sf.saxon;
using net.sf.saxon.style;
using net.sf.saxon.trans;

namespace com.weldelia.config.pe
{
    public class DynamicLoaderPE : DynamicLoader
    {
    }

    // Reads a configuration file into a ProfessionalConfiguration.
    public class ConfigurationReaderPE : ConfigurationReader
    {
        protected override Configuration makeBaseConfiguration()
        {
            return ProfessionalConfiguration.makeProfessionalConfiguration(null, null);
        }
    }

    public class StyleNodeFactoryPE : StyleNodeFactory
    {
        public StyleNodeFactoryPE(Configuration config, Compilation compilation) : base(config, compilation)
        {
        }
    }
}
