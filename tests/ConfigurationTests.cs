/*
 * Builds professional configurations through the factory method and checks how they behave with no
 * licence: which class names the factory accepts, how extension binders and extension elements are
 * registered, which expression parser is chosen for a language and version, which factories and
 * libraries are returned, and how ObjectMap turns a class's public methods into map entries. Each
 * test makes its own configuration with NewConfig. The static helpers for contexts, XML sources
 * and string values are also used by the other test classes through using static. Calc is the
 * plain class that the extension and object-map tests bind to.
 */
using System.Linq;
using com.weldelia.config;
using com.weldelia.config.pe;
using com.weldelia.expr;
using com.weldelia.functions.extfn;
using com.weldelia.functions.registry;
using com.weldelia.trans;
using com.weldelia.xsltextn;
using javax.xml.transform;
using javax.xml.transform.sax;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.pull;
using net.sf.saxon.query;
using net.sf.saxon.style;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using Xunit;

namespace Weldelia.Tests
{
    /// <summary>
    /// Binding target with a deliberate mix: Add and two Greet overloads are instance methods,
    /// while Twice and Greet(long, string) are static. The method-map test relies on this, because
    /// static methods get no entry and overloaded names are keyed only by arity.
    /// </summary>
    public class Calc
    {
        public long Add(long a, long b) => a + b;
        public static string Greet(long n, string who) => who;
        public string Greet(string who) => "hello " + who;
        public string Greet(string who, string how) => how + " " + who;
        public static long Twice(long a) => 2 * a;
    }

    /// <summary>
    /// Empty subclass that the tests expect to be refused, whether it is constructed directly or
    /// named to the factory.
    /// </summary>
    public class RogueConfiguration : ProfessionalConfiguration { }

    public class ConfigurationTests
    {
        /// <summary>
        /// Passing null as the class name makes the factory build the professional configuration
        /// itself, which the first test confirms through the edition code PE.
        /// </summary>
        internal static ProfessionalConfiguration NewConfig() => (ProfessionalConfiguration)ProfessionalConfiguration.makeProfessionalConfiguration(null, null);
        /// <summary>
        /// A new Controller is made on every call, so each evaluation gets its own context and no
        /// controller state is carried between calls.
        /// </summary>
        internal static XPathContext NewContext(Configuration config) => new Controller(config).newXPathContext();
        /// <summary>
        /// Wraps an in-memory XML string as a SAX source, so the configuration, schema and parse
        /// tests need no input files.
        /// </summary>
        internal static Source XmlSource(string xml) => new SAXSource(new org.xml.sax.InputSource(new java.io.StringReader(xml)));
        /// <summary>
        /// Converts a .NET string to a string value through the CharSequence cast that the
        /// Java-style API expects; every string argument and map key in these tests goes through
        /// it.
        /// </summary>
        internal static Sequence Str(string s) => new StringValue(java.lang.CharSequence.Cast(s));

        [Fact]
        public void StartsByClassNameUnlicensed()
        {
            ProfessionalConfiguration config = NewConfig();
            // With no licence found, the edition code is still PE. Feature 8 is unlicensed, and
            // checking it fails with reason 3, while checking feature 2 fails with reason 6.
            // Binding the parse extension function fails as well.
            Assert.Equal("PE", config.getEditionCode());
            Assert.False(config.isLicensedFeature(8));
            Assert.True(config.isLicenseNotFound());
            Assert.Equal(3, Assert.Throws<LicenseException>(() => config.checkLicensedFeature(8, "saxon:parse#1", -1)).getReason());
            Assert.Equal(6, Assert.Throws<LicenseException>(() => config.checkLicensedFeature(2, "schema", -1)).getReason());
            Assert.Throws<LicenseException>(() => config.bindSaxonExtensionFunction("parse", 1));
        }

        [Fact]
        public void RefusesOtherClassNamesAndWarnsWhenTiming()
        {
            // Constructing the unknown subclass fails with reason 6. The factory also refuses that
            // subclass's name, surfaces an unknown class name as a RuntimeException, and accepts
            // the enterprise class name.
            Assert.Equal(6, Assert.Throws<LicenseException>(() => new RogueConfiguration()).getReason());
            Assert.Throws<LicenseException>(() => ProfessionalConfiguration.makeProfessionalConfiguration(null, typeof(RogueConfiguration).FullName));
            Assert.IsType<java.lang.RuntimeException>(Assert.ThrowsAny<System.Exception>(() => ProfessionalConfiguration.makeProfessionalConfiguration(null, "no.such.Configuration")));
            Assert.IsType<EnterpriseConfiguration>(ProfessionalConfiguration.makeProfessionalConfiguration(null, "com.weldelia.config.EnterpriseConfiguration"));
            // Standard error is redirected into a StringWriter and restored in finally, so the
            // licence message can be counted without the redirect leaking into other tests.
            var err = new System.IO.StringWriter();
            var old = System.Console.Error;
            System.Console.SetError(err);
            try
            {
                ProfessionalConfiguration config = NewConfig();
                // Together, the call before and the call after switching on the timing feature
                // must print the no-licence message exactly twice.
                config.displayLicenseMessage();
                config.setConfigurationProperty("http://saxon.sf.net/feature/timing", "true");
                config.displayLicenseMessage();
            }
            finally { System.Console.SetError(old); }
            // Splitting on the message and subtracting one counts its occurrences: two occurrences
            // give three pieces, so the result is 2.
            Assert.Equal(2, err.ToString().Split("No license file found").Length - 1);
        }

        [Fact]
        public void SuppliedKeysAndFilesAreRefused()
        {
            ProfessionalConfiguration config = NewConfig();
            // An OEM key string is refused with reason 1, and a licence path that does not exist
            // is refused with reason 3.
            Assert.Equal(1, Assert.Throws<LicenseException>(() => config.setConfigurationProperty("http://weldelia.com/oem-data", "KEY-1234")).getReason());
            Assert.Equal(3, Assert.Throws<LicenseException>(() => config.setConfigurationProperty(Feature.LICENSE_FILE_LOCATION, "/no/such/file.lic")).getReason());
            // A file that exists but is not accepted, set here by the feature's name string
            // instead of the Feature object, is refused with reason 1.
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "Licensor=me\nSignature=00");
            Assert.Equal(1, Assert.Throws<LicenseException>(() => config.setConfigurationProperty(Feature.LICENSE_FILE_LOCATION.name, file)).getReason());
            // registerLocalLicense is refused too. After all these attempts feature 8 stays
            // unlicensed, and even after disableLicensing, checking it still fails with reason 3.
            Assert.Throws<LicenseException>(() => config.registerLocalLicense("dmk"));
            Assert.False(config.isLicensedFeature(8));
            config.disableLicensing();
            Assert.Equal(3, Assert.Throws<LicenseException>(() => config.checkLicensedFeature(8, "x", -1)).getReason());
        }

        [Fact]
        public void RegistersBindersAndExtensionElements()
        {
            ProfessionalConfiguration config = NewConfig();
            var binder = new FunctionLibraryList();
            // A binder registered under a URI comes back as the same object. addExtensionBinders
            // copies it into the given list along with a DotNetExtensionLibrary.
            config.setExtensionBinder("urn:binder", binder);
            Assert.Same(binder, config.getExtensionBinder("urn:binder"));
            var list = new FunctionLibraryList();
            config.addExtensionBinders(list);
            Assert.Contains(binder, list.getLibraryList());
            Assert.Contains(list.getLibraryList(), l => l is DotNetExtensionLibrary);

            // The list was filled before urn:calc was bound to Calc. So resolving Twice of arity 1
            // from it also shows that the .NET library in the list sees bindings added later. 21
            // gives 42.
            config.bindExtensions("urn:calc", typeof(Calc));
            Function twice = list.getFunctionItem(new SymbolicName.F(new StructuredQName("c", "urn:calc", "Twice"), 1), null);
            Assert.Equal("42", twice.call(NewContext(config), new[] { (Sequence)new Int64Value(21) }).head().getStringValue());
            var java = (JavaExtensionLibrary)config.getExtensionBinder("java");
            // With STRICT_JAVA_URI_FORMAT on, the java binder ignores a URI that only ends in the
            // class name and resolves only the java: scheme form.
            config.setConfigurationProperty(Feature.STRICT_JAVA_URI_FORMAT, true);
            Assert.Null(java.getFunctionItem(new SymbolicName.F(new StructuredQName("c", "urn:x/Weldelia.Tests.Calc", "Twice"), 1), null));
            Assert.NotNull(java.getFunctionItem(new SymbolicName.F(new StructuredQName("c", "java:Weldelia.Tests.Calc", "Twice"), 1), null));

            // An extension element is available only when both the namespace and the local name
            // are recognised. An unknown local name or an unknown namespace gives false.
            Assert.True(config.isExtensionElementAvailable(new StructuredQName("saxon", "http://saxon.sf.net/", "while")));
            Assert.True(config.isExtensionElementAvailable(new StructuredQName("saxon", "http://icl.com/saxon", "output")));
            Assert.False(config.isExtensionElementAvailable(new StructuredQName("saxon", "http://saxon.sf.net/", "nonesuch")));
            Assert.False(config.isExtensionElementAvailable(new StructuredQName("x", "urn:none", "while")));
            // Registering an extension-element namespace fails for the reserved FN namespace and
            // for a class that is not an ExtensionElementFactory. The asserts match the messages
            // by substring.
            Assert.Contains("reserved", Assert.Throws<XPathException>(() => config.setExtensionElementNamespace(NamespaceConstant.FN, "x")).getMessage());
            Assert.Contains("is not an ExtensionElementFactory", Assert.Throws<XPathException>(() => config.setExtensionElementNamespace("urn:e", "Weldelia.Tests.Calc")).getMessage());

            // With ALLOW_EXTERNAL_FUNCTIONS off, addExtensionBinders adds nothing at all, not even
            // the binder registered earlier.
            config.setConfigurationProperty(Feature.ALLOW_EXTERNAL_FUNCTIONS, false);
            var none = new FunctionLibraryList();
            config.addExtensionBinders(none);
            Assert.Empty(none.getLibraryList());
        }

        [Fact]
        public void ChoosesExpressionParsers()
        {
            ProfessionalConfiguration config = NewConfig();
            // Asking for XQuery version 30 gives an XQueryParser reporting version 31, and its
            // parser extension is not the PE one.
            XPathParser xq = config.newExpressionParser("XQ", false, 30);
            Assert.IsType<XQueryParser>(xq);
            Assert.Equal(XPathParser.ParsedLanguage.XQUERY, xq.getLanguage());
            Assert.Equal(31, xq.getLanguageVersion());
            Assert.IsNotType<XQueryParserExtensionPE>(xq.getParserExtension());
            // XPath keeps the requested version 20, and PATTERN at 30 gives PatternParser30.
            Assert.Equal(20, Assert.IsType<XPathParser>(config.newExpressionParser("XP", false, 20)).getLanguageVersion());
            Assert.IsType<PatternParser30>(config.newExpressionParser("PATTERN", false, 30));
            // Each of these throws IllegalArgumentException: true as the second argument with XQ,
            // XQuery version 20 (with the exact message shown), and an unknown language name.
            Assert.Throws<java.lang.IllegalArgumentException>(() => config.newExpressionParser("XQ", true, 31));
            Assert.Equal("Unknown XQuery version 20", Assert.Throws<java.lang.IllegalArgumentException>(() => config.newExpressionParser("XQ", false, 20)).getMessage());
            Assert.Throws<java.lang.IllegalArgumentException>(() => config.newExpressionParser("SQL", false, 31));
        }

        /// <summary>
        /// Content-free Source that also implements PullProvider. resolveSource refuses it with a
        /// LicenseException, while it returns a SAX source unchanged.
        /// </summary>
        private sealed class PullSource : Source, PullProvider
        {
            public void setSystemId(string systemId) { }
            public string getSystemId() => null;
        }

        [Fact]
        public void MakesLibrariesAndFactories()
        {
            ProfessionalConfiguration config = NewConfig();
            // The built-in extension library list is empty. System functions resolve by name and
            // arity: fn:not of the empty sequence gives true, and an unknown name gives null.
            Assert.Empty(config.getBuiltInExtensionLibraryList().getLibraryList());
            Function not = config.getSystemFunction(new StructuredQName("fn", NamespaceConstant.FN, "not"), 1);
            Assert.Equal("true", not.call(NewContext(config), new[] { (Sequence)EmptySequence.getInstance() }).head().getStringValue());
            Assert.Null(config.getSystemFunction(new StructuredQName("fn", NamespaceConstant.FN, "nonesuch"), 1));
            // External object types are cached per class: the same Class always gives the same
            // instance, and a different class gives a different one.
            java.lang.Class calc = java.lang.Class.of(typeof(Calc));
            Assert.Same(config.getJavaExternalObjectType(calc), config.getJavaExternalObjectType(calc));
            Assert.NotSame(config.getJavaExternalObjectType(calc), config.getJavaExternalObjectType(java.lang.Class.of(typeof(string))));
            var modeName = new StructuredQName("", "", "m");
            // makeMode returns a ModePE that keeps the very QName object it was given.
            Assert.Same(modeName, Assert.IsType<ModePE>(config.makeMode(modeName, null)).getModeName());
            Assert.IsType<PackageLoaderPE>(config.makePackageLoader());
            // A Compilation with no package data gets StyleNodeFactoryPE, and one with PackageData
            // gets exactly the plain StyleNodeFactory.
            Assert.IsType<StyleNodeFactoryPE>(config.makeStyleNodeFactory(new Compilation(null)));
            Assert.IsType<StyleNodeFactory>(config.makeStyleNodeFactory(new Compilation(new PackageData())));
            Assert.IsType<TypeAliasManager>(config.makeTypeAliasManager());
            Assert.IsType<ConfigurationReaderPE>(config.makeConfigurationReader());
            // Reading a configuration document gives a new ProfessionalConfiguration, and the
            // global timing attribute turns on isTiming in it.
            Configuration read = config.readConfigurationFile(XmlSource("<configuration><global timing='true'/></configuration>"));
            Assert.True(Assert.IsType<ProfessionalConfiguration>(read).isTiming());
            Assert.IsType<XQUpdate10FunctionSet>(config.getXQueryUpdateFunctionSet());
            // Looking up Add on a Calc object yields no items, and so does a lookup on the empty
            // sequence. A lookup on a plain string fails with XPTY0004.
            Expression lookup = config.makeObjectLookupExpression(new Literal(new ObjectValue(new Calc())), new Literal((GroundedValue)Str("Add")));
            Assert.Null(Assert.IsType<ObjectLookupExpression>(lookup).iterate(NewContext(config)).next());
            Assert.Null(config.makeObjectLookupExpression(new Literal(EmptySequence.getInstance()), new Literal((GroundedValue)Str("Add"))).iterate(NewContext(config)).next());
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => config.makeObjectLookupExpression(new Literal((GroundedValue)Str("s")), new Literal((GroundedValue)Str("Add"))).iterate(NewContext(config))).getErrorCodeLocalPart());
            Source sax = XmlSource("<a/>");
            // resolveSource hands a SAX source back as the same object.
            Assert.Same(sax, config.resolveSource(sax, config));
            Assert.Throws<LicenseException>(() => config.resolveSource(new PullSource(), config));
        }

        [Fact]
        public void ObjectMapBindsPublicMethods()
        {
            ProfessionalConfiguration config = NewConfig();
            // Each public instance method gets a name_arity key, plus a plain name key when the
            // name is not overloaded. So Add has both, Greet has only Greet_1 and Greet_2, and the
            // static Twice has nothing.
            java.util.Map map = ObjectMap.makeMethodMap(config, java.lang.Class.of(typeof(Calc)), null);
            Assert.Null(map.get("Greet"));
            Assert.NotNull(map.get("Greet_1"));
            Assert.Null(map.get("Twice"));
            var add = (Function)map.get("Add");
            // Both Add keys give functions of the same class. The arity is 3 because the target
            // object comes first, so an object followed by 2 and 3 gives 5.
            Assert.Same(add.GetType(), ((Function)map.get("Add_2")).GetType());
            Assert.Equal(3, add.getArity());
            XPathContext context = NewContext(config);
            Sequence sum = add.call(context, new[] { (Sequence)new ObjectValue(new Calc()), new Int64Value(2), new Int64Value(3) });
            Assert.Equal("5", sum.head().getStringValue());
            // Greet_2 takes the object, then who, then how, so you and hi give "hi you".
            Assert.Equal("hi you", ((Function)map.get("Greet_2")).call(context, new[] { new ObjectValue(new Calc()), Str("you"), Str("hi") }).head().getStringValue());
            Assert.Equal("hello you", ((Function)map.get("Greet_1")).call(context, new[] { new ObjectValue(new Calc()), Str("you") }).head().getStringValue());
            // A string where a long is expected raises XPTY0004; it is not converted.
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => add.call(context, new[] { (Sequence)new ObjectValue(new Calc()), Str("2"), new Int64Value(3) })).getErrorCodeLocalPart());
            // The third argument restricts the map to one method name, and for Add the map then
            // holds a single entry.
            Assert.Equal(1, ObjectMap.makeMethodMap(config, java.lang.Class.of(typeof(Calc)), "Add").size());

            // Both toMap on a Calc object and the object-map vendor function give empty maps.
            Assert.Equal(0, ObjectMap.toMap(config, new ObjectValue(new Calc()), null).size());
            SystemFunction objectMap = new VendorFunctionSetPE(config).makeFunction("object-map", 1);
            Assert.Equal(0, ((net.sf.saxon.ma.map.MapItem)objectMap.call(context, new[] { (Sequence)new ObjectValue(new Calc()) })).size());
        }
    }
}
