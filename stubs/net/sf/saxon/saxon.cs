// Stand-in for the host engine's net.sf.saxon package (Configuration, Controller, Version): not the engine, only what the extension layer calls.
using System.Collections.Generic;
using System.Reflection;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions;
using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.query;
using net.sf.saxon.style;
using net.sf.saxon.sxpath;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using javax.xml.transform;

namespace net.sf.saxon
{
    public class Configuration
    {
        protected internal TypeHierarchy typeHierarchy;
        protected internal FunctionLibraryList builtInExtensionLibraryList;
        protected internal IndependentContext staticContextForSystemFunctions;
        private readonly Dictionary<Feature, object> properties = new Dictionary<Feature, object> { [Feature.ALLOW_EXTERNAL_FUNCTIONS] = true };
        private readonly Logger logger = new Logger();
        private readonly FunctionLibraryList integratedFunctionLibrary = new FunctionLibraryList();
        private readonly tree.tiny.TreeStatistics treeStatistics = new tree.tiny.TreeStatistics();
        private SerializerFactory serializerFactory;
        private DynamicLoader dynamicLoader = new DynamicLoader();
        private StaticQueryContextFactory staticQueryContextFactory;
        private readonly ConversionRules conversionRules = new ConversionRules();
        private readonly NamePool namePool = new NamePool();

        public static Configuration instantiateConfiguration(string className, java.lang.ClassLoader classLoader)
        {
            java.lang.Class cls = java.lang.Class.forName(className);
            // The class loader argument is ignored here, while Saxon uses it, when it is supplied,
            // to load the class.
            if (cls.type.IsAbstract) throw new java.lang.InstantiationException(className);
            try { return (Configuration)cls.newInstance(); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static bool requireBoolean(string propertyName, object value) => value switch
        {
            bool b => b,
            java.lang.Boolean b => b.booleanValue(),
            string s when s is "true" or "yes" or "on" or "1" => true,
            string s when s is "false" or "no" or "off" or "0" => false,
            _ => throw new java.lang.IllegalArgumentException(propertyName + " must be a boolean")
        };

        public void internalSetBooleanProperty(Feature feature, object value) => properties[feature] = requireBoolean(feature.name, value);
        public bool getBooleanProperty(Feature feature) => properties.TryGetValue(feature, out object v) && (bool)v;
        public bool isTiming() => getBooleanProperty(Feature.TIMING);
        /// <summary>
        /// Always false here, while Saxon reports the configured line-numbering setting.
        /// </summary>
        public bool isLineNumbering() => false;
        /// <summary>
        /// The flag is ignored and a plain TypeChecker is always returned, while Saxon gives a
        /// checker with XPath 1.0 compatibility rules when backwardsCompatible is true.
        /// </summary>
        public TypeChecker getTypeChecker(bool backwardsCompatible) => new TypeChecker();
        public Logger getLogger() => logger;
        public void setSerializerFactory(SerializerFactory factory) => serializerFactory = factory;
        public void setDynamicLoader(DynamicLoader loader) => dynamicLoader = loader;
        public void setStaticQueryContextFactory(StaticQueryContextFactory factory) => staticQueryContextFactory = factory;
        public StaticQueryContext newStaticQueryContext() => staticQueryContextFactory.newStaticQueryContext(this, false);
        public object getInstance(string className, java.lang.ClassLoader classLoader) => dynamicLoader.getInstance(className, classLoader);
        public FunctionLibrary getIntegratedFunctionLibrary() => integratedFunctionLibrary;
        public tree.tiny.TreeStatistics getTreeStatistics() => treeStatistics;
        public ConversionRules getConversionRules() => conversionRules;
        public NamePool getNamePool() => namePool;
        public virtual ErrorReporter makeErrorReporter() => new StandardErrorReporter();
        public @event.PipelineConfiguration makePipelineConfiguration() => new @event.PipelineConfiguration(this);
        public @event.Receiver getAnnotationStripper(@event.Receiver destination) => new @event.TypeStrippingFilter(destination);

        public virtual void setConfigurationProperty(Feature feature, object value)
        {
            if (feature.isBoolean) internalSetBooleanProperty(feature, value);
            else properties[feature] = value;
        }

        public virtual void setConfigurationProperty(string name, object value) =>
            setConfigurationProperty(Feature.byName(name) ?? throw new java.lang.IllegalArgumentException("Unknown configuration property " + name), value);

        public virtual bool isLicensedFeature(int feature) => false;
        public virtual bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature) => false;
        public virtual void checkLicensedFeature(int feature, string name, int localLicenseId) =>
            throw new XPathException("Requested feature (" + name + ") requires a licensed edition");
        public virtual string getEditionCode() => "HE";
        public virtual void importLicenseDetails(Configuration other) { }
        public virtual void disableLicensing() { }
        public virtual string getLicenseFeature(string name) => null;
        public virtual int registerLocalLicense(string dmk) => -1;
        public virtual void displayLicenseMessage() { }

        public virtual TypeHierarchy getTypeHierarchy() => typeHierarchy ??= new TypeHierarchy(this);
        public virtual FunctionLibraryList getBuiltInExtensionLibraryList() => builtInExtensionLibraryList ??= new FunctionLibraryList();
        protected internal virtual Configuration readConfigurationFile(Source source) => makeConfigurationReader().makeConfiguration(source);
        protected internal virtual ConfigurationReader makeConfigurationReader() => new ConfigurationReader();
        public virtual void bindExtensions(string uri, System.Type type) => throw new java.lang.IllegalStateException("Extension functions need a licensed edition");
        public virtual TypeAliasManager makeTypeAliasManager() => new TypeAliasManager();
        public virtual StyleNodeFactory makeStyleNodeFactory(Compilation compilation) => new StyleNodeFactory(this, compilation);

        public virtual XPathParser newExpressionParser(string language, bool updating, int languageVersion)
        {
            XPathParser parser = language switch
            {
                "XQ" => new XQueryParser(),
                "XP" => new XPathParser(),
                "PATTERN" => new PatternParser30(),
                _ => throw new java.lang.IllegalArgumentException("Unknown expression language " + language)
            };
            parser.setLanguage(parser.getLanguage(), languageVersion);
            return parser;
        }

        public virtual BuiltInFunctionSet getXQueryUpdateFunctionSet() => null;
        public virtual SystemFunction bindSaxonExtensionFunction(string localName, int arity) =>
            throw new XPathException("Vendor extension functions need a licensed edition");
        public virtual void addExtensionBinders(FunctionLibraryList list) { }
        public virtual Function getSystemFunction(StructuredQName name, int arity) =>
            XPath31FunctionSet.getInstance().getFunctionItem(new SymbolicName.F(name, arity), null);
        public virtual bool isExtensionElementAvailable(StructuredQName name) => false;
        public virtual JavaExternalObjectType getJavaExternalObjectType(java.lang.Class theClass) => new JavaExternalObjectType(this, theClass);
        public virtual java.util.Map makeMethodMap(java.lang.Class javaClass, string required) => new java.util.HashMap();
        public virtual MapItem externalObjectAsMap(ObjectValue value, string required) => new DictionaryMap();
        public virtual Expression makeObjectLookupExpression(Expression lhs, Expression rhs) =>
            throw new XPathException("Lookup on external objects needs a licensed edition");
        public virtual Source resolveSource(Source source, Configuration config) => source is javax.xml.transform.sax.SAXSource || source is NodeInfo ? source : null;
        public virtual SimpleMode makeMode(StructuredQName modeName, CompilerInfo compilerInfo) => new SimpleMode(modeName);
        public virtual java.util.function.Function getFocusTrackerFactory(bool multithreaded) => new FocusTrackerFactory();
    }

    public class Controller
    {
        private readonly Configuration config;
        private readonly expr.instruct.Executable executable = new expr.instruct.Executable();
        public Controller(Configuration config) { this.config = config; }
        public expr.instruct.Executable getExecutable() => executable;
        public Configuration getConfiguration() => config;
        public XPathContextMajor newXPathContext() => new XPathContextMajor(this);
        public @event.PipelineConfiguration makePipelineConfiguration() => new @event.PipelineConfiguration(config);
        public @event.Builder makeBuilder() => new tree.tiny.TinyBuilder(makePipelineConfiguration());
        /// <summary>
        /// Always null here, unlike Saxon's Controller, which supplies an error reporter.
        /// </summary>
        public ErrorReporter getErrorReporter() => null;
        private TraceListener traceListener;
        public void setTraceListener(TraceListener listener) => traceListener = listener;
        public bool isTracing() => traceListener != null;
        public TraceListener getTraceListener() => traceListener;
        public java.util.function.Function getFocusTrackerFactory(bool multithreaded) => config.getFocusTrackerFactory(multithreaded);
    }

    public interface Platform
    {
        void registerAllBuiltInObjectModels(Configuration config);
    }

    public static class Version
    {
        public static readonly Platform platform = new DotNetPlatform();

        private sealed class DotNetPlatform : Platform
        {
            /// <summary>
            /// Registers nothing in this stub, whereas a Saxon platform registers its built-in
            /// object models with the configuration.
            /// </summary>
            public void registerAllBuiltInObjectModels(Configuration config) { }
        }
    }
}
