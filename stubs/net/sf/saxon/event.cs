// Stand-in for the host engine's net.sf.saxon.event package: the push pipeline of document events.
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using CharSequence = java.lang.CharSequence;

namespace net.sf.saxon.@event
{
    public interface Receiver
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);
        PipelineConfiguration getPipelineConfiguration();
        void open();
        void startDocument(int properties);
        void endDocument();
        void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties);
        void endElement();
        void characters(CharSequence chars, Location location, int properties);
        void processingInstruction(string name, CharSequence data, Location location, int properties);
        void comment(CharSequence content, Location location, int properties);
        void append(Item item, Location location, int properties);
        void close();
        bool usesTypeAnnotations();
    }

    public class PipelineConfiguration
    {
        private readonly Configuration config;
        public PipelineConfiguration(Configuration config) { this.config = config; }
        private expr.XPathContext context;
        public Configuration getConfiguration() => config;
        public void setXPathContext(expr.XPathContext context) => this.context = context;
    }

    // A push destination for the items of a result.
    public abstract class Outputter
    {
        public abstract void append(Item item);
    }

    // Passes every event on to the next receiver; subclasses change the events they care about.
    public class ProxyReceiver : Receiver
    {
        protected readonly Receiver nextReceiver;
        public ProxyReceiver(Receiver next) { nextReceiver = next; }
        public virtual void setPipelineConfiguration(PipelineConfiguration pipe) => nextReceiver.setPipelineConfiguration(pipe);
        public PipelineConfiguration getPipelineConfiguration() => nextReceiver.getPipelineConfiguration();
        public virtual void open() => nextReceiver.open();
        public virtual void startDocument(int properties) => nextReceiver.startDocument(properties);
        public virtual void endDocument() => nextReceiver.endDocument();
        public virtual void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) =>
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        public virtual void endElement() => nextReceiver.endElement();
        public virtual void characters(CharSequence chars, Location location, int properties) => nextReceiver.characters(chars, location, properties);
        public virtual void processingInstruction(string name, CharSequence data, Location location, int properties) => nextReceiver.processingInstruction(name, data, location, properties);
        public virtual void comment(CharSequence content, Location location, int properties) => nextReceiver.comment(content, location, properties);
        public virtual void append(Item item, Location location, int properties) => nextReceiver.append(item, location, properties);
        public virtual void close() => nextReceiver.close();
        public virtual bool usesTypeAnnotations() => nextReceiver.usesTypeAnnotations();
    }
}

namespace net.sf.saxon.s9api
{
    public interface Location
    {
        string getSystemId();
        int getLineNumber();
    }
}

namespace net.sf.saxon.@event
{
    public static class Sender
    {
        // The characters of a source: the reader of a SAX input source, else the file its system id names.
        internal static System.IO.TextReader open(javax.xml.transform.Source source) =>
            source is javax.xml.transform.sax.SAXSource sax && sax.getInputSource().getCharacterStream() is java.io.Reader r
                ? r.inner : System.IO.File.OpenText(new System.Uri(source.getSystemId(), System.UriKind.RelativeOrAbsolute) is System.Uri u && u.IsAbsoluteUri ? u.LocalPath : source.getSystemId());
    }
}
