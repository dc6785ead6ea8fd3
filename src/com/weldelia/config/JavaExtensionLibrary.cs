/*
 * Binds an extension function name and arity to a public method, found by reflection on a class
 * that is derived from the function's namespace URI. The method is returned as a function item
 * whose callable converts XPath items to .NET arguments and converts the method's result back to
 * an XPath sequence. getFunctionItem asks getClassForUri for the class, and DotNetExtensionLibrary
 * overrides that lookup to check its declared types first. MethodCallable then performs each call,
 * and the configuration supplies the external object type used for an instance method's target
 * argument.
 */
using System.Linq;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace com.weldelia.config
{
    // Binds extension function calls to public methods of a class named in the function's namespace URI,
    // "java:" + class name (the query "?void=this" binds instance methods only). Unless the strict format is required,
    // the last segment of any other URI is taken as the class name. An instance method takes its target
    // object as an extra first argument; a leading XPathContext parameter is supplied by the processor.
    public class JavaExtensionLibrary : FunctionLibrary
    {
        protected internal readonly ProfessionalConfiguration config;
        /// <summary>
        /// False by default. Until setStrictJavaUriFormat(true) is called, a URI not starting with
        /// "java:" falls back to its last path segment.
        /// </summary>
        private bool strictJavaUriFormat;

        public JavaExtensionLibrary(ProfessionalConfiguration config)
        {
            this.config = config;
        }

        // Makes sure the class is initialised before its first binding.
        public static void ensureInitialized()
        {
            // Running the type's static constructor forces its static initialisation; the runtime
            // runs it only once, so repeated calls add nothing.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(JavaExtensionLibrary).TypeHandle);
        }

        public virtual void setStrictJavaUriFormat(bool strict)
        {
            this.strictJavaUriFormat = strict;
        }

        protected internal virtual java.lang.Class getClassForUri(string uri)
        {
            // Example: "java:System.Math" gives "System.Math". A URI ending in "/tools/Util" gives
            // "Util" when not strict and null when strict. A URI without '/' is taken whole,
            // because LastIndexOf returns -1.
            string name = uri.StartsWith("java:") ? uri.Substring(5) : this.strictJavaUriFormat ? null : uri.Substring(uri.LastIndexOf('/') + 1);
            // An empty name, such as "java:" alone or a URI ending in '/', means no class, so the
            // function is not bound.
            if (string.IsNullOrEmpty(name))
                return null;
            // The query part, such as "?void=this", is not part of the class name and is cut off
            // before the lookup.
            int query = name.IndexOf('?');
            try
            {
                return java.lang.Class.forName(query < 0 ? name : name.Substring(0, query));
            }
            catch (java.lang.ClassNotFoundException)
            {
                // An unknown class is not an error here; the null makes getFunctionItem return
                // null as well.
                return null;
            }
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext env)
        {
            StructuredQName name = functionName.getComponentName();
            java.lang.Class cl = this.getClassForUri(name.getURI());
            if (cl == null)
                return null;
            int arity = functionName.getArity();
            // Picks a method with the local name whose counted parameters equal the arity.
            // XPathContext parameters are not counted, and an instance method counts one more for
            // its target. Example: instance method f(XPathContext, int) matches arity 2. With
            // "?void=this", static methods are skipped. Among overloads of equal arity, whichever
            // GetMethods lists first is chosen.
            System.Reflection.MethodInfo method = cl.type.GetMethods().FirstOrDefault(m => m.Name == name.getLocalPart() && !(m.IsStatic && name.getURI().EndsWith("?void=this")) && arity == (m.IsStatic ? 0 : 1)
                + m.GetParameters().Count(p => p.ParameterType != typeof(XPathContext)));
            if (method == null)
                return null;
            SequenceType[] argTypes = new SequenceType[arity];
            for (int i = 0; i < arity; i++)
                argTypes[i] = SequenceType.makeSequenceType(i == 0 && !method.IsStatic ? this.config.getJavaExternalObjectType(cl) : AnyItemType.getInstance(), 16384);
            SequenceType resultType = SequenceType.makeSequenceType(AnyItemType.getInstance(), 57344);
            return new CallableFunction(arity, new MethodCallable(method), new SpecificFunctionType(argTypes, resultType));
        }

        private sealed class MethodCallable : Callable
        {
            private readonly System.Reflection.MethodInfo method;

            internal MethodCallable(System.Reflection.MethodInfo method)
            {
                this.method = method;
            }

            public Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Index of the first argument that feeds a method parameter: for an instance
                // method, arguments[0] holds the target.
                int next = this.method.IsStatic ? 0 : 1;
                object target;
                object[] args;
                try
                {
                    // Only the head of each argument sequence is used; any further items are
                    // ignored.
                    target = this.method.IsStatic ? null : ((ObjectValue)arguments[0].head()).getObject();
                    // Parameters are filled in declaration order. An XPathContext parameter
                    // receives the current context and consumes no argument. Every other parameter
                    // takes the next argument, converted to its type.
                    args = this.method.GetParameters().Select(p => p.ParameterType == typeof(XPathContext) ? context : toDotNet(arguments[next++].head(), p.ParameterType)).ToArray();
                }
                catch (System.Exception e) when (e is System.InvalidCastException or System.FormatException)
                {
                    // A target that is not an ObjectValue, or an argument that cannot be
                    // converted, is reported as type error XPTY0004.
                    throw new XPathException("An argument of " + this.method.Name + " does not convert to its parameter type", "XPTY0004", context);
                }
                // The method is invoked through a java.lang.reflect.Method wrapper, and its return
                // value is mapped to a sequence by fromDotNet.
                return fromDotNet(new java.lang.reflect.Method(this.method).invoke(target, args));
            }

            private static object toDotNet(Item item, System.Type type)
            {
                // An empty argument (null head) is passed as null, and a parameter of an Item type
                // receives the item unchanged.
                if (item == null || typeof(Item).IsAssignableFrom(type))
                    return item;
                if (item is ObjectValue objectValue)
                    return objectValue.getObject();
                // Parameters of type string or object receive the item's string value, so an
                // object parameter never gets a number or boolean as such.
                if (type == typeof(string) || type == typeof(object))
                    return item.getStringValue();
                // Any other parameter type is filled from a bool or a number. A BooleanValue gives
                // its bool; any other item is cast to NumericValue and its double is converted.
                // Example: 3.7 for an int parameter gives 4. A non-numeric item throws
                // InvalidCastException, which call turns into XPTY0004.
                return System.Convert.ChangeType(item is BooleanValue b ? b.getBooleanValue() : (object)((NumericValue)item).getDoubleValue(), type);
            }

            private static Sequence fromDotNet(object value)
            {
                // A result that is already a Sequence is returned as it is. Integral types become
                // an integer value and float or double become a double. Anything unmatched, such
                // as decimal or char, is wrapped as an external object.
                switch (value)
                {
                    case null:
                        return EmptySequence.getInstance();
                    case Sequence sequence:
                        return sequence;
                    case string s:
                        return new StringValue(java.lang.CharSequence.Cast(s));
                    case bool b:
                        return BooleanValue.get(b);
                    case int or long or short or byte:
                        return Int64Value.makeIntegerValue(System.Convert.ToInt64(value));
                    case double or float:
                        return new DoubleValue(System.Convert.ToDouble(value));
                    default:
                        return new ObjectValue(value);
                }
            }
        }
    }

    // Binds extension functions to .NET types: a namespace declared with declareDotNetType names its type,
    // other namespaces are resolved as class names.
    public class DotNetExtensionLibrary : JavaExtensionLibrary
    {
        /// <summary>
        /// Maps a namespace URI to the class declared for it.
        /// </summary>
        private readonly java.util.HashMap declaredTypes = new java.util.HashMap();

        public DotNetExtensionLibrary(ProfessionalConfiguration config) : base(config)
        {
        }

        public virtual void declareDotNetType(string uri, System.Type type)
        {
            this.declaredTypes.put(uri, java.lang.Class.of(type));
        }

        protected internal override java.lang.Class getClassForUri(string uri)
        {
            // A declared URI wins even when it starts with "java:"; undeclared URIs fall back to
            // the base rules.
            return (java.lang.Class)this.declaredTypes.get(uri) ?? base.getClassForUri(uri);
        }
    }
}
