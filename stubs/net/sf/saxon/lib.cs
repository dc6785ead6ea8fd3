// Stand-in for the host engine's net.sf.saxon.lib package: features, namespace constants, logging, parse options and the serializer factory.
using System.Collections.Generic;
using net.sf.saxon.@event;
using net.sf.saxon.om;

namespace net.sf.saxon.lib
{
    public sealed class Feature
    {
        private static readonly Dictionary<string, Feature> byUri = new Dictionary<string, Feature>();
        public static readonly Feature ALLOW_EXTERNAL_FUNCTIONS = new Feature("allow-external-functions", true);
        public static readonly Feature EXTERNAL_JAVA_OBJECTS = new Feature("external-java-objects", true);
        public static readonly Feature GENERATE_BYTE_CODE = new Feature("generate-byte-code", true);
        public static readonly Feature LICENSE_FILE_LOCATION = new Feature("license-file-location", false);
        public static readonly Feature STRICT_JAVA_URI_FORMAT = new Feature("strict-java-uri-format", true);
        public static readonly Feature TIMING = new Feature("timing", true);
        public static readonly Feature DANGLING_REFERENCES_IN_TYPE_HIERARCHY = new Feature("dangling-references-in-type-hierarchy", true);

        public readonly string name;
        internal readonly bool isBoolean;

        private Feature(string localName, bool isBoolean)
        {
            name = "http://saxon.sf.net/feature/" + localName;
            this.isBoolean = isBoolean;
            byUri[name] = this;
        }

        public static Feature byName(string name) => byUri.TryGetValue(name, out Feature f) ? f : null;
    }

    public static class NamespaceConstant
    {
        public const string FN = "http://www.w3.org/2005/xpath-functions";
        public const string SAXON = "http://saxon.sf.net/";

        private static readonly HashSet<string> reserved = new HashSet<string>
        {
            FN, "http://www.w3.org/1999/XSL/Transform", "http://www.w3.org/XML/1998/namespace", "http://www.w3.org/2001/XMLSchema",
            "http://www.w3.org/2001/XMLSchema-instance", "http://www.w3.org/2005/xpath-functions/map",
            "http://www.w3.org/2005/xpath-functions/array", "http://www.w3.org/2005/xpath-functions/math"
        };

        public static bool isReserved(string uri) => uri == null || reserved.Contains(uri);
    }

    public class Logger
    {
        public virtual void warning(string message) => System.Console.Error.WriteLine("Warning: " + message);
    }

    public interface ErrorReporter
    {
        void report(trans.XmlProcessingIncident error);
    }

    public sealed class StandardErrorReporter : ErrorReporter
    {
        public void report(trans.XmlProcessingIncident error) => System.Console.Error.WriteLine((error.isWarning() ? "Warning: " : "Error: ") + error.getMessage());
    }

    public interface SchemaURIResolver
    {
        javax.xml.transform.Source[] resolve(string targetNamespace, string baseURI, string[] locations);
    }

    public class ConversionRules { }

    public interface StringCollator { }

    public interface TraceListener
    {
        void enter(trace.Traceable info, java.util.Map properties, expr.XPathContext context);
        void leave(trace.Traceable info);
    }

    public class ParseOptions
    {
        private SpaceStrippingRule spaceStrippingRule;
        private ErrorReporter errorReporter;
        private org.xml.sax.XMLReader xmlReader;
        private int dtdValidationMode, schemaValidationMode;

        public void setSpaceStrippingRule(SpaceStrippingRule rule) => spaceStrippingRule = rule;
        public SpaceStrippingRule getSpaceStrippingRule() => spaceStrippingRule;
        public void setErrorReporter(ErrorReporter reporter) => errorReporter = reporter;
        public void setXMLReader(org.xml.sax.XMLReader reader) => xmlReader = reader;
        public org.xml.sax.XMLReader getXMLReader() => xmlReader;
        public void setDTDValidationMode(int mode) => dtdValidationMode = mode;
        public void setSchemaValidationMode(int mode) => schemaValidationMode = mode;
    }

    public class SerializerFactory
    {
        private readonly Configuration config;
        public SerializerFactory(Configuration config) { this.config = config; }
        /// <summary>
        /// Always throws, whereas Saxon's SerializerFactory builds a serializer pipeline for the
        /// Result from the given properties.
        /// </summary>
        public virtual Receiver getReceiver(javax.xml.transform.Result result, serialize.SerializationProperties properties, PipelineConfiguration pipe) =>
            throw new trans.XPathException("Serialization to a Result is not available in this host");
    }
}
