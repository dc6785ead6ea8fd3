/*
 * Registers the vendor extension functions by name and arity, each mapped to the class that
 * implements it, and reports the namespace they belong to. EXPathFileFunctionSet supplies only a
 * namespace and registers nothing.
 */
using net.sf.saxon;
using net.sf.saxon.functions;
using net.sf.saxon.functions.registry;

namespace com.weldelia.functions.extfn
{
    // The vendor extension functions, in the http://saxon.sf.net/ namespace.
    public class VendorFunctionSetPE : BuiltInFunctionSet
    {
        public VendorFunctionSetPE(Configuration config)
        {
            this.register("parse", 1, typeof(Parse));
            // The two-argument forms of parse and parse-html carry an OptionsParameter built from
            // the option names base-uri and strip-space.
            this.register("parse", 2, typeof(Parse)).defaults = new OptionsParameter("base-uri", "strip-space");
            this.register("parse-html", 1, typeof(ParseHtml));
            this.register("parse-html", 2, typeof(ParseHtml)).defaults = new OptionsParameter("base-uri", "strip-space");
            this.register("pedigree", 1, typeof(PedigreeFn));
            this.register("with-pedigree", 1, typeof(WithPedigree));
            // Both arities of replace-with share one implementation class.
            this.register("replace-with", 3, typeof(ReplaceWith));
            this.register("replace-with", 4, typeof(ReplaceWith));
            this.register("object-map", 1, typeof(ObjectMap));
        }

        public override string getNamespace()
        {
            return "http://saxon.sf.net/";
        }
    }

    // The EXPath file module namespace; it holds no functions in this edition.
    public sealed class EXPathFileFunctionSet : BuiltInFunctionSet
    {
        /// <summary>
        /// Created once at type initialization; getInstance always returns this object.
        /// </summary>
        private static readonly EXPathFileFunctionSet instance = new EXPathFileFunctionSet();

        public static EXPathFileFunctionSet getInstance()
        {
            return instance;
        }

        public override string getNamespace()
        {
            return "http://expath.org/ns/file";
        }
    }
}
