// Stand-in for the host engine's net.sf.saxon.trans package: errors, symbolic names, loaders and the configuration file reader.
using System.Linq;
using System.Xml.Linq;
using javax.xml.transform;
using net.sf.saxon.expr;
using net.sf.saxon.om;

namespace net.sf.saxon.trans
{
    public class XPathException : java.lang.Exception
    {
        private string errorCode;
        private XPathContext context;
        private s9api.Location location;
        private bool isTypeError;

        public XPathException(string message) : base(message) { }
        public XPathException(string message, string errorCode) : base(message) { this.errorCode = errorCode; }
        public XPathException(string message, string errorCode, XPathContext context) : this(message, errorCode) { this.context = context; }
        public XPathException(string message, string errorCode, s9api.Location location) : this(message, errorCode) { this.location = location; }
        public XPathException(string message, System.Exception cause) : base(message, cause) { }
        public XPathException(System.Exception cause) : base(cause) { }

        public void setErrorCode(string code) => errorCode = code;
        public string getErrorCodeLocalPart() => errorCode;
        public void setXPathContext(XPathContext context) => this.context = context;
        public void maybeSetContext(XPathContext context) => this.context ??= context;
        public void setLocation(s9api.Location location) => this.location = location;
        public void maybeSetLocation(s9api.Location location) => this.location ??= location;
        public void setIsTypeError(bool isTypeError) => this.isTypeError = isTypeError;
    }

    public class XmlProcessingIncident
    {
        private readonly string message, errorCode;
        private readonly s9api.Location location;
        protected bool warning;
        public XmlProcessingIncident(string message, string errorCode, s9api.Location location) { this.message = message; this.errorCode = errorCode; this.location = location; }
        public XmlProcessingIncident asWarning() { warning = true; return this; }
        public bool isWarning() => warning;
        public string getMessage() => message;
    }

    public class XmlProcessingException : XmlProcessingIncident
    {
        public XmlProcessingException(XPathException e) : base(e.getMessage(), e.getErrorCodeLocalPart(), null) { }
        public void setWarning(bool warning) => this.warning = warning;
    }

    public class SymbolicName
    {
        public class F : SymbolicName
        {
            private readonly StructuredQName name;
            private readonly int arity;
            public F(StructuredQName name, int arity) { this.name = name; this.arity = arity; }
            public StructuredQName getComponentName() => name;
            public int getArity() => arity;
        }
    }

    public class DynamicLoader
    {
        /// <summary>
        /// The class loader argument is ignored, so the class is always looked up by name alone;
        /// Saxon's loader uses a class loader when one is given.
        /// </summary>
        public virtual object getInstance(string className, java.lang.ClassLoader classLoader)
        {
            try { return java.lang.Class.forName(className).newInstance(); }
            catch (System.Exception e) { throw new XPathException("Failed to load " + className, e); }
        }
    }

    public class ConfigurationReader
    {
        // Reads a configuration file: each attribute of a global element sets the feature of that name.
        public virtual Configuration makeConfiguration(Source source)
        {
            Configuration config = makeBaseConfiguration();
            XElement root = XDocument.Load(@event.Sender.open(source)).Root;
            foreach (XAttribute a in root.Elements().Where(e => e.Name.LocalName == "global").SelectMany(e => e.Attributes()))
                config.setConfigurationProperty("http://saxon.sf.net/feature/" + a.Name.LocalName, a.Value);
            return config;
        }

        protected virtual Configuration makeBaseConfiguration() => new Configuration();
    }

    public class TypeAliasManager { }

    public class CompilerInfo { }

    public class SimpleMode
    {
        private readonly StructuredQName modeName;
        public SimpleMode(StructuredQName modeName) { this.modeName = modeName; }
        public StructuredQName getModeName() => modeName;
    }
}
