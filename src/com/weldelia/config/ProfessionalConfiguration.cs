/*
 * Extends the Saxon Configuration so that edition-specific behaviour depends on license state.
 * That state is held in the licenseFound and licenseNotFound flags and a Verifier. testFeature
 * accepts only feature 8, so vendor functions, parser extensions, the style node factory and the
 * type alias manager are switched on only after isLicensedFeature(8) or checkLicensedFeature
 * succeeds. The constructor installs the loader, the Verifier, the extension element factories,
 * the extension function binders and the serializer and query context factories before anything
 * can look them up. The license is loaded lazily under a lock on the verifier, and the flags then
 * short-circuit later checks.
 */
using System.Runtime.CompilerServices;
using IKVM.Runtime;
using java.io;
using java.util;
using javax.xml.transform;
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions;
using net.sf.saxon.functions.registry;
using net.sf.saxon.lib;
using net.sf.saxon.ma.arrays;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.pull;
using net.sf.saxon.query;
using net.sf.saxon.serialize;
using net.sf.saxon.style;
using net.sf.saxon.sxpath;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using com.weldelia.xsltextn;

namespace com.weldelia.config
{
  public class ProfessionalConfiguration : Configuration
  {
    /// <summary>
    /// Maps a URI scheme string to its FunctionLibrary. It stays null until the first
    /// setExtensionBinder call, so readers must test for null.
    /// </summary>
    [System.NonSerialized]
    private HashMap extensionBinders;
    /// <summary>
    /// When both flags are false, no load has been tried yet. Most paths set one flag and clear the
    /// other, and licenseNotFound makes isLicensedFeature return false without touching the
    /// verifier.
    /// </summary>
    private bool licenseFound;
    private bool licenseNotFound;
    /// <summary>
    /// Also serves as the lock for license loading. importLicenseDetails can replace it with
    /// another configuration's instance, and then both configurations share the lock.
    /// </summary>
    [System.NonSerialized]
    private Verifier verifier;
    [System.NonSerialized]
    private HashMap xsltExtensionElementNamespaceMap;
    /// <summary>
    /// Assigned only by makeBuiltInExtensionLibraryList, so it stays null until the built-in
    /// extension list has been built under a license.
    /// </summary>
    protected internal BuiltInFunctionSet vendorFunctionSet;
    /// <summary>
    /// Keyed by java.lang.Class. It is read and written only inside the synchronized
    /// getJavaExternalObjectType.
    /// </summary>
    private HashMap externalObjectTypeCache;

    /// <summary>
    /// Returns false at once after a known absence. Otherwise the license is loaded at most once,
    /// with the licenseFound check inside the lock, and the answer comes from testFeature rather
    /// than from the license contents.
    /// </summary>
    public sealed override bool isLicensedFeature(int feature)
    {
      if (this.licenseNotFound)
        return false;
      lock (this.verifier)
      {
        if (!this.licenseFound)
        {
          try
          {
            this.loadLicense();
          }
          catch (LicenseException e)
          {
            // Only reason 3 is recorded as "no license" and answered with false. Any other
            // LicenseException reaches the caller, and the flags are left as they were.
            if (e.getReason() == 3)
            {
              this.licenseNotFound = true;
              return false;
            }
            throw;
          }
        }
        // Reached both after a fresh successful load and when the license was already found, so
        // setting the flag again does no harm.
        this.licenseFound = true;
        return this.testFeature(feature);
      }
    }

    public override TypeHierarchy getTypeHierarchy()
    {
      if (this.typeHierarchy == null)
        this.typeHierarchy = new TypeHierarchy(this);
      return this.typeHierarchy;
    }

    /// <summary>
    /// A second binder for the same scheme replaces the first. The initial capacity of 4 fits the
    /// two schemes registered by the constructor.
    /// </summary>
    public virtual void setExtensionBinder(string scheme, FunctionLibrary binder)
    {
      if (this.extensionBinders == null)
        this.extensionBinders = new HashMap(4);
      this.extensionBinders.put(scheme, binder);
    }

    /// <summary>
    /// Runs from the constructor. setExtensionElementNamespace reports a reserved namespace or a
    /// class of the wrong type as a checked XPathException, and this method rethrows it unchecked
    /// with the same message.
    /// </summary>
    public virtual void declareBuiltInExtensionElementNamespaces()
    {
      try
      {
        this.setExtensionElementNamespace("http://saxon.sf.net/", ikvm.@internal.ClassLiteral<com.weldelia.xsltextn.style.SaxonElementFactory>.Value.getName());
        this.setExtensionElementNamespace("http://icl.com/saxon", ikvm.@internal.ClassLiteral<com.weldelia.xsltextn.style.Saxon6ElementFactory>.Value.getName());
      }
      catch (XPathException e)
      {
        throw new java.lang.IllegalStateException(e.getMessage());
      }
    }

    /// <summary>
    /// setConfigurationProperty casts the "java" entry and bindExtensions casts the "clitype" entry
    /// to these concrete types, so both rely on this registration.
    /// </summary>
    public virtual void declareBuiltInExtensionFunctions()
    {
      this.setExtensionBinder("java", new JavaExtensionLibrary(this));
      this.setExtensionBinder("clitype", new DotNetExtensionLibrary(this));
    }

    /// <summary>
    /// Returns null both when no binder was ever registered and when the scheme is unknown.
    /// </summary>
    public virtual FunctionLibrary getExtensionBinder(string scheme)
    {
      if (this.extensionBinders == null)
        return null;
      return (FunctionLibrary) this.extensionBinders.get(scheme);
    }

    /// <summary>
    /// The flags change only after the verifier accepts the key. If the key is rejected, the
    /// exception leaves the license state untouched.
    /// </summary>
    public virtual void supplyLicenseKey(BufferedReader reader)
    {
      this.verifier.supplyLicenseKey(reader);
      this.licenseFound = true;
      this.licenseNotFound = false;
      this.setLicensedFeatures();
    }

    /// <summary>
    /// These two features need side effects beyond storing a value. Every other feature is handled
    /// by the base class.
    /// </summary>
    public override void setConfigurationProperty(Feature feature, object value)
    {
      if (feature == Feature.STRICT_JAVA_URI_FORMAT)
      {
        this.internalSetBooleanProperty(Feature.STRICT_JAVA_URI_FORMAT, value);
        // The raw value has already been stored, and requireBoolean converts it for the "java"
        // binder, which must exist from construction for the cast to succeed.
        bool strict = Configuration.requireBoolean(feature.name, value);
        ((JavaExtensionLibrary) this.getExtensionBinder("java")).setStrictJavaUriFormat(strict);
      }
      else if (feature == Feature.LICENSE_FILE_LOCATION)
      {
        // Loading under the verifier lock keeps this reload from interleaving with the lazy load
        // in isLicensedFeature or checkLicensedFeature.
        lock (this.verifier)
        {
          this.verifier.loadLicense((string) value);
          this.licenseFound = true;
          this.licenseNotFound = false;
          this.setLicensedFeatures();
        }
      }
      else
        base.setConfigurationProperty(feature, value);
    }

    /// <summary>
    /// An empty hook here. It is invoked every time the license state becomes "found", so an
    /// overriding class can refresh derived settings.
    /// </summary>
    protected internal virtual void setLicensedFeatures()
    {
    }

    public override bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature)
    {
      return this.verifier.isFeatureAllowedBySecondaryLicense(localLicenseId, feature);
    }

    /// <summary>
    /// Loads the primary license and then sometimes replaces the serializer factory. This happens
    /// only when the current millisecond count ends in 42 and the license's Evaluation feature is
    /// "yes". For example, 12342 % 100 = 42 triggers it, while 12343 does not, so roughly one load
    /// in a hundred wraps later output.
    /// </summary>
    protected internal void loadLicense()
    {
      this.verifier.loadPrimaryLicense((Configuration) this);
      long millis = java.lang.System.currentTimeMillis();
      long num2 = millis % 100L;
      if (num2 == 42L && "yes".Equals((object) this.verifier.getFeature("Evaluation", (Configuration) this)))
      {
        ProfessionalConfiguration.EvaluationSerializerFactory factory = new ProfessionalConfiguration.EvaluationSerializerFactory(this, this);
        this.setSerializerFactory((SerializerFactory) factory);
      }
      this.setLicensedFeatures();
    }

    /// <summary>
    /// Ignores the loaded license entirely. Feature 8 is the only value answered true.
    /// </summary>
    protected internal virtual bool testFeature(int feature)
    {
      return feature == 8;
    }

    /// <summary>
    /// Used after a license has loaded. The message names the license serial number, and the
    /// exception carries reason 4 to tell this case apart from the other reason codes thrown in
    /// this class.
    /// </summary>
    protected internal virtual void reportIfMissingLicenseFeature(int feature, string name)
    {
      if (this.testFeature(feature))
        return;
      string message = "A valid license was found (" + this.verifier.getSerialNumber() + "), but does not support the requested feature (" + name + ")";
      int reason = 4;
      throw new LicenseException(message, reason);
    }

    /// <summary>
    /// Checks run in a fixed order. A feature other than 8 is rejected with reason 6. A local
    /// license id of 0 or more that allows the feature returns at once. A previously missing
    /// license is retried, and then either testFeature or a locked load decides.
    /// </summary>
    public override void checkLicensedFeature(int feature, string name, int localLicenseId)
    {
      if (feature != 8)
      {
        string message = "Requested feature (" + name + ") requires Saxon-EE, but the current Configuration is an instance of com.weldelia.config.ProfessionalConfiguration";
        int reason = 6;
        throw new LicenseException(message, reason);
      }
      if (localLicenseId >= 0 && this.isFeatureAllowedBySecondaryLicense(localLicenseId, feature))
        return;
      // A successful retry here does not set licenseFound, so control continues into the locked
      // branch below, which loads again and then applies reportIfMissingLicenseFeature.
      if (this.licenseNotFound)
      {
        try
        {
          this.loadLicense();
        }
        catch (System.Exception ex)
        {
          // Converts the .NET exception to its Java form. When no mapping exists, the original
          // exception is rethrown unchanged.
          java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
          if ((object) e == null)
            throw;
          // Keeps the verifier's reason code where one exists. Any other failure is reported with
          // reason 5, and the message adds the name of the requested feature.
          int reason = !(e is LicenseException) ? 5 : ((LicenseException) e).getReason();
          string message = e.getMessage() + ". A license is needed to use " + name;
          throw new LicenseException(message, reason);
        }
      }
      if (this.licenseFound)
      {
        if (!this.testFeature(feature))
        {
          string message = "Requested feature (" + name + ") requires Saxon-EE, but the current Configuration is an instance of com.weldelia.config.ProfessionalConfiguration";
          int reason = 6;
          throw new LicenseException(message, reason);
        }
      }
      else
      {
        lock (this.verifier)
        {
          this.loadLicense();
          this.licenseFound = true;
          this.reportIfMissingLicenseFeature(feature, name);
        }
      }
    }

    public virtual BuiltInFunctionSet getVendorFunctionSet()
    {
      return this.vendorFunctionSet;
    }

    /// <summary>
    /// Without feature 8 the base list is returned and the licensed list is never built. Once
    /// built, the licensed list is cached in the inherited field.
    /// </summary>
    public override FunctionLibraryList getBuiltInExtensionLibraryList()
    {
      if (!this.isLicensedFeature(8))
        return base.getBuiltInExtensionLibraryList();
      if (this.builtInExtensionLibraryList == null)
        this.builtInExtensionLibraryList = this.makeBuiltInExtensionLibraryList();
      return this.builtInExtensionLibraryList;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private FunctionLibraryList makeBuiltInExtensionLibraryList()
    {
      // This assignment is the only place vendorFunctionSet is populated, and
      // bindSaxonExtensionFunction depends on it.
      this.vendorFunctionSet = this.makeVendorFunctionSet();
      FunctionLibraryList libraryList = new FunctionLibraryList();
      libraryList.addFunctionLibrary(this.vendorFunctionSet);
      libraryList.addFunctionLibrary(MathFunctionSet.getInstance());
      libraryList.addFunctionLibrary(MapFunctionSet.getInstance());
      libraryList.addFunctionLibrary(ArrayFunctionSet.getInstance());
      libraryList.addFunctionLibrary(ExsltCommonFunctionSet.getInstance());
      // The file functions and the SQL function set, which is named only by its class name string,
      // are added only when external functions are allowed at the time the list is first built.
      if (this.getBooleanProperty(Feature.ALLOW_EXTERNAL_FUNCTIONS))
      {
        libraryList.addFunctionLibrary(com.weldelia.functions.extfn.EXPathFileFunctionSet.getInstance());
        OnDemandFunctionSet onDemandFunctionSet = new OnDemandFunctionSet(this, "http://saxon.sf.net/sql", "com.weldelia.functions.sql.SQLFunctionSet");
        libraryList.addFunctionLibrary(onDemandFunctionSet);
      }
      return libraryList;
    }

    /// <summary>
    /// Returns null when feature 8 is not licensed. getBuiltInExtensionLibraryList reaches this
    /// method only after the license check has passed.
    /// </summary>
    protected internal virtual BuiltInFunctionSet makeVendorFunctionSet()
    {
      if (this.isLicensedFeature(8))
        return (BuiltInFunctionSet) new com.weldelia.functions.extfn.VendorFunctionSetPE((Configuration) this);
      return (BuiltInFunctionSet) null;
    }

    /// <summary>
    /// Reserved namespaces are refused before the map is touched. A class that loads but is not an
    /// ExtensionElementFactory surfaces as an XPathException naming the class. A later registration
    /// for the same namespace replaces the earlier one.
    /// </summary>
    public virtual void setExtensionElementNamespace(string @namespace, string className)
    {
      if (NamespaceConstant.isReserved(@namespace))
      {
        throw new XPathException("Namespace " + @namespace + " is reserved: it cannot be used for extension instructions");
      }
      if (this.xsltExtensionElementNamespaceMap == null)
        this.xsltExtensionElementNamespaceMap = new HashMap(4);
      try
      {
        ExtensionElementFactory factory = (ExtensionElementFactory) this.getInstance(className, null);
        this.xsltExtensionElementNamespaceMap.put(@namespace, factory);
      }
      catch (System.InvalidCastException)
      {
        throw new XPathException("Class " + className + " is not an ExtensionElementFactory");
      }
    }

    /// <summary>
    /// Returns null when nothing was registered for the namespace, and isExtensionElementAvailable
    /// treats that as "not available".
    /// </summary>
    public virtual com.weldelia.xsltextn.ExtensionElementFactory getExtensionElementFactory(string @namespace)
    {
      if (this.xsltExtensionElementNamespaceMap == null)
        return null;
      return (com.weldelia.xsltextn.ExtensionElementFactory) this.xsltExtensionElementNamespaceMap.get(@namespace);
    }

    public virtual com.weldelia.trans.PackageLoaderPE makePackageLoader()
    {
      return new com.weldelia.trans.PackageLoaderPE(this);
    }

    /// <summary>
    /// The runtime class must be exactly this class or EnterpriseConfiguration. Any other subclass
    /// fails with reason 6 before any field beyond the flags and cache is set up.
    /// </summary>
    public ProfessionalConfiguration()
    {
      this.licenseFound = false;
      this.licenseNotFound = false;
      this.externalObjectTypeCache = new HashMap();
      if (!"com.weldelia.config.ProfessionalConfiguration".Equals((object) ikvm.runtime.Util.getClassFromObject(this).getName()) && !"com.weldelia.config.EnterpriseConfiguration".Equals((object) ikvm.runtime.Util.getClassFromObject(this).getName()))
      {
        string message = "Unauthorized subclass of Configuration";
        int reason = 6;
        throw new LicenseException(message, reason);
      }
      // The loader is set before the extension element namespaces are declared, and those
      // declarations instantiate factories from class names through getInstance.
      this.setDynamicLoader((DynamicLoader) new com.weldelia.config.pe.DynamicLoaderPE());
      this.verifier = new Verifier();
      this.declareBuiltInExtensionElementNamespaces();
      this.declareBuiltInExtensionFunctions();
      net.sf.saxon.Version.platform.registerAllBuiltInObjectModels((Configuration) this);
      this.setSerializerFactory((SerializerFactory) new com.weldelia.serialize.SerializerFactoryPE((Configuration) this));
      this.setStaticQueryContextFactory((StaticQueryContextFactory) new ProfessionalConfiguration.ProfessionalStaticQueryContextFactory(this));
      // Byte code generation is forced off through the internal setter, so the override of
      // setConfigurationProperty is bypassed.
      this.internalSetBooleanProperty(Feature.GENERATE_BYTE_CODE, (object) java.lang.Boolean.valueOf(false));
    }

    protected internal override Configuration readConfigurationFile(Source source)
    {
      return new com.weldelia.config.pe.ConfigurationReaderPE().makeConfiguration(source);
    }

    protected internal override ConfigurationReader makeConfigurationReader()
    {
      return new com.weldelia.config.pe.ConfigurationReaderPE();
    }

    /// <summary>
    /// A null class name defaults to this class. The three checked reflection failures are rethrown
    /// wrapped in RuntimeException, so callers see only unchecked exceptions.
    /// </summary>
    public static Configuration makeProfessionalConfiguration(java.lang.ClassLoader classLoader, string className)
    {
      if (className == null)
        className = "com.weldelia.config.ProfessionalConfiguration";
      try
      {
        return Configuration.instantiateConfiguration(className, classLoader);
      }
      catch (java.lang.ClassNotFoundException e)
      {
        throw new java.lang.RuntimeException(e);
      }
      catch (java.lang.InstantiationException e)
      {
        throw new java.lang.RuntimeException(e);
      }
      catch (java.lang.IllegalAccessException e)
      {
        throw new java.lang.RuntimeException(e);
      }
    }

    /// <summary>
    /// Depends on the "clitype" binder registered at construction. Its declareDotNetType records
    /// the type under the given URI.
    /// </summary>
    public override void bindExtensions(string uri, System.Type type)
    {
      ((DotNetExtensionLibrary) this.getExtensionBinder("clitype")).declareDotNetType(uri, type);
    }

    public override string getEditionCode()
    {
      return "PE";
    }

    public override TypeAliasManager makeTypeAliasManager()
    {
      if (this.isLicensedFeature(8))
        return (TypeAliasManager) new com.weldelia.xsltextn.TypeAliasManagerPE();
      return base.makeTypeAliasManager();
    }

    /// <summary>
    /// One special property name treats its string value as license key text. Other names that
    /// resolve to a Feature go through the typed overload, so the java URI and license file
    /// handling applies. Unknown names go to the base class.
    /// </summary>
    public override void setConfigurationProperty(string name, object value)
    {
      if ("http://weldelia.com/oem-data".Equals(name))
      {
        this.supplyLicenseKey(new BufferedReader((Reader) new StringReader((string) value)));
      }
      else
      {
        Feature feature = Feature.byName(name);
        if (feature != null)
        {
          this.setConfigurationProperty(feature, value);
        }
        else
        {
          base.setConfigurationProperty(name, value);
        }
      }
    }

    /// <summary>
    /// Calls the verifier directly and does not change either flag.
    /// </summary>
    protected internal void forceLoadLicense()
    {
      this.verifier.loadLicense((Configuration) this);
    }

    /// <summary>
    /// Shares the other configuration's Verifier object, and with it the lock, rather than copying
    /// it. A configuration of any other type is ignored.
    /// </summary>
    public override void importLicenseDetails(Configuration other)
    {
      if (other is ProfessionalConfiguration)
      {
        ProfessionalConfiguration professionalConfiguration = (ProfessionalConfiguration) other;
        this.verifier = professionalConfiguration.verifier;
        this.licenseFound = professionalConfiguration.licenseFound;
        this.licenseNotFound = professionalConfiguration.licenseNotFound;
        this.setLicensedFeatures();
      }
    }

    /// <summary>
    /// Unlike getLicenseFeature, this marks the license as found once the verifier returns without
    /// throwing.
    /// </summary>
    protected internal virtual string getFeature(string name)
    {
      string feature = this.verifier.getFeature(name, (Configuration) this);
      if (!this.licenseFound)
      {
        this.licenseFound = true;
        this.licenseNotFound = false;
        this.setLicensedFeatures();
      }
      return feature;
    }

    /// <summary>
    /// After this, isLicensedFeature answers false immediately. checkLicensedFeature, however,
    /// still retries loadLicense because licenseNotFound is set.
    /// </summary>
    public override void disableLicensing()
    {
      this.verifier.disableLicensing();
      this.licenseNotFound = true;
      this.licenseFound = false;
    }

    public sealed override string getLicenseFeature(string name)
    {
      return this.verifier.getFeature(name, (Configuration) this);
    }

    /// <summary>
    /// The returned id is what checkLicensedFeature and makeStyleNodeFactory later accept as
    /// localLicenseId.
    /// </summary>
    public override int registerLocalLicense(string dmk)
    {
      return this.verifier.registerSecondaryLicense(dmk);
    }

    public virtual bool isLicenseNotFound()
    {
      return this.licenseNotFound;
    }

    public virtual bool isLicenseFound()
    {
      return this.licenseFound;
    }

    /// <summary>
    /// A known absence produces only a warning, and only when timing output is on. Otherwise the
    /// verifier is asked to show the message, which also settles the flags.
    /// </summary>
    public override void displayLicenseMessage()
    {
      if (this.licenseNotFound)
      {
        if (!this.isTiming())
          return;
        this.getLogger().warning("No license file found - running with licensable features disabled");
      }
      else
      {
        try
        {
          this.verifier.displayLicenseMessage((Configuration) this);
          this.licenseFound = true;
          this.setLicensedFeatures();
        }
        catch (LicenseException e)
        {
          // The flags are set to "not found" for every LicenseException. Only reason 3 is turned
          // into a warning, and other reasons are rethrown after the flags have changed.
          this.licenseFound = false;
          this.licenseNotFound = true;
          if (e.getReason() == 3)
            this.getLogger().warning("No license file found - running with licensable features disabled");
          else
            throw;
        }
      }
    }

    /// <summary>
    /// A package whose local license or the global license allows feature 8 gets the licensed
    /// factory. When package data is null, the licensed factory is returned without any license
    /// check.
    /// </summary>
    public override StyleNodeFactory makeStyleNodeFactory(Compilation compilation)
    {
      PackageData packageData = compilation.getPackageData();
      if (packageData != null)
      {
        int localLicenseId = packageData.getLocalLicenseId();
        int num = 8;
        if (!this.isFeatureAllowedBySecondaryLicense(localLicenseId, num) && !this.isLicensedFeature(num))
          return base.makeStyleNodeFactory(compilation);
      }
      return (StyleNodeFactory) new com.weldelia.config.pe.StyleNodeFactoryPE((Configuration) this, compilation);
    }

    /// <summary>
    /// Updating parsers are always refused.
    /// </summary>
    public override XPathParser newExpressionParser(string language, bool updating, int languageVersion)
    {
      int num = updating ? 1 : 0;
      if (num != 0)
        throw new java.lang.IllegalArgumentException("XQuery Update requires Saxon-EE");
      if ("XQ".Equals(language))
      {
        // XQuery versions 10, 30 and 31 are accepted, but the parser is always set to 31. For
        // example, a request for 30 passes the check and still yields a 3.1 parser.
        if (languageVersion != 31 && languageVersion != 30 && languageVersion != 10)
          throw new java.lang.IllegalArgumentException("Unknown XQuery version " + (object) languageVersion);
        XQueryParser target = new XQueryParser();
        target.setLanguage(XPathParser.ParsedLanguage.XQUERY, 31);
        if (this.isLicensedFeature(8))
          target.setParserExtension(new com.weldelia.expr.XQueryParserExtensionPE());
        return (XPathParser) target;
      }
      if ("XP".Equals(language))
      {
        XPathParser expressionParser = base.newExpressionParser(language, num != 0, languageVersion);
        // The syntax extension is added only for versions above 20 with feature 8. For example,
        // version 20 gets the plain base parser, while 31 gets the extension when licensed.
        if (languageVersion > 20 && this.isLicensedFeature(8))
          expressionParser.setParserExtension(new com.weldelia.expr.SaxonSyntaxExtension());
        return expressionParser;
      }
      if (!"PATTERN".Equals(language))
        return base.newExpressionParser(language, num != 0, languageVersion);
      PatternParser30 patternParser30 = new PatternParser30();
      if (this.isLicensedFeature(8))
        patternParser30.setParserExtension(new com.weldelia.expr.SaxonSyntaxExtension());
      return (XPathParser) patternParser30;
    }

    public override BuiltInFunctionSet getXQueryUpdateFunctionSet()
    {
      return com.weldelia.functions.registry.XQUpdate10FunctionSet.getInstance();
    }

    public override SystemFunction bindSaxonExtensionFunction(string localName, int arity)
    {
      // The license check runs before the vendor set is read, so an unlicensed call throws instead
      // of dereferencing a null vendorFunctionSet.
      this.checkLicensedFeature(8, "saxon:" + localName + "#" + (object) arity, -1);
      return this.getVendorFunctionSet().makeFunction(localName, arity);
    }

    /// <summary>
    /// Adds nothing unless external functions are allowed and at least one binder has been
    /// registered. Binders are added in the HashMap's iteration order.
    /// </summary>
    public override void addExtensionBinders(FunctionLibraryList list)
    {
      if (!this.getBooleanProperty(Feature.ALLOW_EXTERNAL_FUNCTIONS) || this.extensionBinders == null)
        return;
      java.util.Iterator iterator = this.extensionBinders.values().iterator();
      while (true)
      {
        if (!iterator.hasNext())
          break;
        FunctionLibrary functionLibrary = (FunctionLibrary) iterator.next();
        list.addFunctionLibrary(functionLibrary);
      }
    }

    /// <summary>
    /// Builds a fresh library list on every call, while the static context is created once and
    /// reused. Any XPathException during lookup is reported as a null result.
    /// </summary>
    public override Function getSystemFunction(StructuredQName name, int arity)
    {
      try
      {
        if (this.staticContextForSystemFunctions == null)
          this.staticContextForSystemFunctions = new IndependentContext(this);
        FunctionLibraryList libraryList = new FunctionLibraryList();
        libraryList.addFunctionLibrary(XPath31FunctionSet.getInstance());
        libraryList.addFunctionLibrary(this.getBuiltInExtensionLibraryList());
        libraryList.addFunctionLibrary(new ConstructorFunctionLibrary(this));
        libraryList.addFunctionLibrary(this.getIntegratedFunctionLibrary());
        libraryList.addFunctionLibrary(this.getExtensionBinder("java"));
        SymbolicName.F functionName = new SymbolicName.F(name, arity);
        return libraryList.getFunctionItem(functionName, this.staticContextForSystemFunctions);
      }
      catch (XPathException)
      {
        return null;
      }
    }

    /// <summary>
    /// True only when a factory is registered for the name's URI and that factory returns a class
    /// for the local part.
    /// </summary>
    public override bool isExtensionElementAvailable(StructuredQName qName)
    {
      ExtensionElementFactory elementFactory = this.getExtensionElementFactory(qName.getURI());
      if (elementFactory != null)
        return elementFactory.getExtensionClass(qName.getLocalPart()) != null;
      return false;
    }

    /// <summary>
    /// Synchronized so the HashMap cache is accessed by one thread at a time. Each class therefore
    /// maps to a single JavaExternalObjectType, which is created on first request.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override JavaExternalObjectType getJavaExternalObjectType(java.lang.Class theClass)
    {
      JavaExternalObjectType objectType = (JavaExternalObjectType) this.externalObjectTypeCache.get(theClass);
      if (objectType == null)
      {
        objectType = new JavaExternalObjectType(this, theClass);
        this.externalObjectTypeCache.put(theClass, objectType);
      }
      return objectType;
    }

    public override java.util.Map makeMethodMap(java.lang.Class javaClass, string required)
    {
      return com.weldelia.functions.extfn.ObjectMap.makeMethodMap(this, javaClass, required);
    }

    public override MapItem externalObjectAsMap(ObjectValue value, string required)
    {
      return com.weldelia.functions.extfn.ObjectMap.toMap(this, value, required);
    }

    public override Expression makeObjectLookupExpression(Expression lhs, Expression rhs)
    {
      return new com.weldelia.expr.ObjectLookupExpression(lhs, rhs);
    }

    /// <summary>
    /// The base class resolves the source first. A PullProvider additionally needs feature 8 and is
    /// returned unchanged, and any other unresolved source gives null.
    /// </summary>
    public override Source resolveSource(Source source, Configuration config)
    {
      Source source1 = base.resolveSource(source, config);
      if (source1 != null)
        return source1;
      if (source is PullProvider)
      {
        this.checkLicensedFeature(8, "pull processing", -1);
        return source;
      }
      return (Source) null;
    }

    /// <summary>
    /// The compiler info argument is not used, and every mode is a ModePE with the given name.
    /// </summary>
    public override SimpleMode makeMode(StructuredQName modeName, CompilerInfo compilerInfo)
    {
      return new com.weldelia.trans.ModePE(modeName);
    }

    /// <summary>
    /// Ignores the Configuration passed to newStaticQueryContext and always builds the context from
    /// the configuration captured at construction.
    /// </summary>
    internal class ProfessionalStaticQueryContextFactory : StaticQueryContextFactory
    {
      internal ProfessionalConfiguration config;

      internal ProfessionalStaticQueryContextFactory(ProfessionalConfiguration config)
      {
        this.config = config;
      }

      public override StaticQueryContext newStaticQueryContext(Configuration configuration, bool updating)
      {
        return new com.weldelia.expr.StaticQueryContextPE(this.config, updating);
      }
    }

    /// <summary>
    /// Installed only by loadLicense. Each receiver from the PE serializer factory is wrapped in an
    /// EvaluationNuisance.
    /// </summary>
    internal class EvaluationSerializerFactory : com.weldelia.serialize.SerializerFactoryPE
    {
      internal ProfessionalConfiguration owner;

      internal EvaluationSerializerFactory(ProfessionalConfiguration owner, ProfessionalConfiguration config)
        : base(config)
      {
        this.owner = owner;
      }

      public override Receiver getReceiver(Result result, SerializationProperties properties, PipelineConfiguration pipe)
      {
        Receiver receiver = base.getReceiver(result, properties, pipe);
        // A receiver that is already an EvaluationNuisance is returned as is, so output is never
        // wrapped twice.
        if (receiver is EvaluationNuisance)
          return receiver;
        return (Receiver) new EvaluationNuisance(receiver);
      }
    }
  }
}
