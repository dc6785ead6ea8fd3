// Stand-in for the host engine's net.sf.saxon.event package: the push pipeline of document events.
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using System.Collections.Generic;
using System.Xml;
using net.sf.saxon.expr.parser;
using net.sf.saxon.lib;
using net.sf.saxon.trans;
using org.xml.sax;
using CharSequence = java.lang.CharSequence;

namespace net.sf.saxon.@event
{
    public interface Receiver
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);
        PipelineConfiguration getPipelineConfiguration();
        void setSystemId(string systemId) { }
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
        private ErrorReporter errorReporter;
        private expr.XPathContext context;
        private HostLanguage hostLanguage;
        public PipelineConfiguration(Configuration config) { this.config = config; }
        public Configuration getConfiguration() => config;
        public void setErrorReporter(ErrorReporter reporter) => errorReporter = reporter;
        public ErrorReporter getErrorReporter() => errorReporter ??= config.makeErrorReporter();
        public void setXPathContext(expr.XPathContext context) => this.context = context;
        public void setHostLanguage(HostLanguage language) => hostLanguage = language;
    }

    // A push destination for the items of a result.
    public abstract class Outputter
    {
        public abstract void append(Item item);
        public virtual void close() { }
    }

    // Turns a start tag followed by its attributes and namespaces, and appended items, into the events of a Receiver.
    public class ComplexContentOutputter : Outputter
    {
        private readonly Receiver next;
        private NodeName name;
        private SchemaType type;
        private AttributeMap attributes;
        private NamespaceMap namespaces;
        private Location location;
        public ComplexContentOutputter(Receiver next) { this.next = next; }

        private void startContent()
        {
            // This always passes 0 as the properties, so those given to the four-argument
            // startElement are dropped; Saxon's ComplexContentOutputter passes them on.
            if (name != null) next.startElement(name, type, attributes, namespaces, location, 0);
            name = null;
        }

        public void startDocument(int properties) => next.startDocument(properties);
        public void endDocument() => next.endDocument();
        public void startElement(NodeName elemName, SchemaType type, Location location, int properties)
        {
            startContent();
            (name, this.type, attributes, namespaces, this.location) = (elemName, type, EmptyAttributeMap.getInstance(), NamespaceMap.emptyMap(), location);
        }
        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            startContent();
            next.startElement(elemName, type, attributes, namespaces, location, properties);
        }
        /// <summary>
        /// A namespace or attribute that arrives when no start tag is pending, as after child
        /// content, is silently lost here. Saxon raises an error for an attribute written after
        /// child content.
        /// </summary>
        public void @namespace(string prefix, string uri, int properties) => namespaces = namespaces.put(prefix, uri);
        public void attribute(NodeName attName, SimpleType type, CharSequence value, Location location, int properties) => attributes = attributes.put(new AttributeInfo(attName, type, value.toString(), location, properties));
        public void endElement() { startContent(); next.endElement(); }
        public void characters(CharSequence chars, Location location, int properties) { startContent(); next.characters(chars, location, properties); }
        public void processingInstruction(string name, CharSequence data, Location location, int properties) { startContent(); next.processingInstruction(name, data, location, properties); }
        public void comment(CharSequence content, Location location, int properties) { startContent(); next.comment(content, location, properties); }
        /// <summary>
        /// The item goes on unchanged. Saxon's ComplexContentOutputter instead copies nodes as
        /// events and writes atomic values as text, with a single space between adjacent ones.
        /// </summary>
        public override void append(Item item) { startContent(); next.append(item, Loc.NONE, 0); }
    }

    // Collects a sequence: appended items as they come, and each top-level node built from events once it is complete.
    public class SequenceCollector : tree.linked.LinkedTreeBuilder
    {
        private readonly List<Item> items = new List<Item>();
        private int depth;
        public SequenceCollector(PipelineConfiguration pipe) : base(pipe) { }
        public override void startDocument(int properties) { if (depth++ == 0) reset(); base.startDocument(properties); }
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            if (depth++ == 0) reset();
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }
        public override void endDocument() { base.endDocument(); ended(); }
        public override void endElement() { base.endElement(); ended(); }
        private void ended() { if (--depth == 0) items.Add(getCurrentRoot()); }
        public override void append(Item item, Location location, int properties) { if (depth == 0) items.Add(item); else base.append(item, location, properties); }
        public Sequence getSequence() => new value.SequenceExtent(items);
    }

    // Passes every event on to the next receiver; subclasses change the events they care about.
    public class ProxyReceiver : Receiver
    {
        protected readonly Receiver nextReceiver;
        public ProxyReceiver(Receiver next) { nextReceiver = next; }
        public virtual void setPipelineConfiguration(PipelineConfiguration pipe) => nextReceiver.setPipelineConfiguration(pipe);
        public PipelineConfiguration getPipelineConfiguration() => nextReceiver.getPipelineConfiguration();
        public void setSystemId(string systemId) => nextReceiver.setSystemId(systemId);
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

    // Passes document events on with their type annotations removed: elements untyped, attributes untypedAtomic.
    public class TypeStrippingFilter : ProxyReceiver
    {
        public TypeStrippingFilter(Receiver next) : base(next) { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            AttributeMap untyped = EmptyAttributeMap.getInstance();
            for (var it = attributes.iterator(); it.hasNext();)
            {
                var a = (AttributeInfo)it.next();
                untyped = untyped.put(new AttributeInfo(a.getNodeName(), BuiltInAtomicType.gub, a.getValue(), location, a.getProperties()));
            }
            base.startElement(elemName, Untyped.getInstance(), untyped, namespaces, location, properties);
        }
    }
}

namespace net.sf.saxon.s9api
{
    public interface Location
    {
        string getSystemId();
        int getLineNumber();
    }

    public enum HostLanguage { XSLT, XQUERY }
}

namespace net.sf.saxon.@event
{
    public abstract class Builder : Receiver
    {
        protected PipelineConfiguration pipe;
        protected string systemId;
        private bool lineNumbering;

        public void setPipelineConfiguration(PipelineConfiguration pipe) => this.pipe = pipe;
        public PipelineConfiguration getPipelineConfiguration() => pipe;
        public void setSystemId(string systemId) => this.systemId = systemId;
        /// <summary>
        /// The flag is stored but never read here, so no line numbers reach the built nodes;
        /// Saxon's builders use it to record them.
        /// </summary>
        public void setLineNumbering(bool lineNumbering) => this.lineNumbering = lineNumbering;
        public abstract NodeInfo getCurrentRoot();
        public abstract void reset();
        public void open() { }
        public void close() { }
        public bool usesTypeAnnotations() => false;
        public abstract void startDocument(int properties);
        public abstract void endDocument();
        public abstract void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties);
        public abstract void endElement();
        public abstract void characters(CharSequence chars, Location location, int properties);
        public abstract void processingInstruction(string name, CharSequence data, Location location, int properties);
        public abstract void comment(CharSequence content, Location location, int properties);
        public abstract void append(Item item, Location location, int properties);
    }

    // A receiver that ignores the events its subclass does not take.
    public abstract class AbstractReceiver : Receiver
    {
        private PipelineConfiguration pipe;
        public void setPipelineConfiguration(PipelineConfiguration pipe) => this.pipe = pipe;
        public PipelineConfiguration getPipelineConfiguration() => pipe;
        public Configuration getConfiguration() => pipe.getConfiguration();
        public void open() { }
        public void startDocument(int properties) { }
        public void endDocument() { }
        public abstract void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties);
        public abstract void endElement();
        public abstract void characters(CharSequence chars, Location location, int properties);
        public void processingInstruction(string name, CharSequence data, Location location, int properties) { }
        public void comment(CharSequence content, Location location, int properties) { }
        public void append(Item item, Location location, int properties) { }
        public abstract void close();
        public abstract bool usesTypeAnnotations();
    }

    public static class ReceiverOption
    {
        public static bool contains(int options, int option) => (options & option) == option;
    }

    // Takes items appended to a tree under construction: a document node gives its children, other nodes are copied as events, atomic values become text.
    public class TreeReceiver : ProxyReceiver
    {
        public TreeReceiver(Receiver next) : base(next) { }

        public override void append(Item item, Location location, int properties)
        {
            // Adjacent atomic values become text with no separator here; Saxon's TreeReceiver puts
            // a single space between them.
            if (item is NodeInfo doc && doc.getNodeKind() == 9) for (var it = doc.iterateAxis(AxisInfo.CHILD); it.next() is Item child;) append(child, location, properties);
            else if (item is NodeInfo node) node.copy(nextReceiver, properties, location);
            else characters(item.getStringValueCS(), location, properties);
        }
    }

    // An XML filter that takes the SAX events of its parent reader, repairs missing namespace
    // declarations, and passes them to a Receiver as document events.
    public class RepairingContentHandler : XMLFilter, ContentHandler
    {
        private XMLReader parent;
        private Receiver receiver;
        private NamespaceMap pending = NamespaceMap.emptyMap();
        private readonly Stack<NamespaceMap> inScope = new Stack<NamespaceMap>(new[] { NamespaceMap.emptyMap() });

        public void setParent(XMLReader parent) => this.parent = parent;
        public void setContentHandler(ContentHandler handler) { }
        public void setReceiver(Receiver receiver) => this.receiver = receiver;

        public void parse(InputSource input)
        {
            parent.setContentHandler(this);
            parent.parse(input);
        }

        public void startDocument() { receiver.open(); receiver.startDocument(0); }
        public void endDocument() { receiver.endDocument(); receiver.close(); }
        public void startPrefixMapping(string prefix, string uri) => pending = pending.put(prefix, uri);

        public void startElement(string uri, string localName, string qName, Attributes atts)
        {
            NamespaceMap ns = inScope.Peek();
            foreach (string p in pending.getPrefixes()) ns = ns.put(p, pending.getURIForPrefix(p, true));
            pending = NamespaceMap.emptyMap();
            NodeName name = makeName(uri, localName, qName);
            if (ns.getURIForPrefix(name.getPrefix(), true) != uri) ns = ns.put(name.getPrefix(), uri);
            AttributeMap attributes = EmptyAttributeMap.getInstance();
            for (int i = 0; i < atts.getLength(); i++)
            {
                NodeName a = makeName(atts.getURI(i), atts.getLocalName(i), atts.getQName(i));
                if (a.getPrefix().Length > 0 && ns.getURIForPrefix(a.getPrefix(), false) != a.getURI()) ns = ns.put(a.getPrefix(), a.getURI());
                attributes = attributes.put(new AttributeInfo(a, null, atts.getValue(i), Loc.NONE, 0));
            }
            inScope.Push(ns);
            receiver.startElement(name, Untyped.getInstance(), attributes, ns, Loc.NONE, 0);
        }

        private static NodeName makeName(string uri, string localName, string qName) =>
            new FingerprintedQName(qName.Contains(':') ? qName.Substring(0, qName.IndexOf(':')) : "", uri, localName.Length > 0 ? localName : qName);

        public void endElement(string uri, string localName, string qName) { inScope.Pop(); receiver.endElement(); }
        public void characters(char[] ch, int start, int length) => receiver.characters(CharSequence.Cast(new string(ch, start, length)), Loc.NONE, 0);
        public void ignorableWhitespace(char[] ch, int start, int length) { }
        public void processingInstruction(string target, string data) => receiver.processingInstruction(target, CharSequence.Cast(data), Loc.NONE, 0);
    }

    public static class Sender
    {
        // The characters of a source: the reader of a SAX input source, else the file its system id names.
        internal static System.IO.TextReader open(javax.xml.transform.Source source) =>
            source is javax.xml.transform.sax.SAXSource sax && sax.getInputSource().getCharacterStream() is java.io.Reader r
                ? r.inner : System.IO.File.OpenText(new System.Uri(source.getSystemId(), System.UriKind.RelativeOrAbsolute) is System.Uri u && u.IsAbsoluteUri ? u.LocalPath : source.getSystemId());

        // Parses the source, with the XMLReader of the options if there is one, and sends its events to the receiver.
        public static void send(javax.xml.transform.Source source, Receiver receiver, ParseOptions options)
        {
            // Only two kinds of source are read: a SAX source with a character stream, or a local
            // file named by the system id. Saxon's Sender also takes node, DOM and byte-stream
            // sources. The XMLReader branch here casts the source to SAXSource.
            receiver.setSystemId(source.getSystemId());
            if (options.getXMLReader() is XMLReader reader)
            {
                var filter = reader as RepairingContentHandler ?? new RepairingContentHandler();
                if (filter != reader) filter.setParent(reader);
                filter.setReceiver(receiver);
                filter.parse(((javax.xml.transform.sax.SAXSource)source).getInputSource());
                return;
            }
            // Validating against the internal subset tells element-only whitespace (Whitespace) from mixed (SignificantWhitespace); validity errors are ignored.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, ValidationType = ValidationType.DTD };
            settings.ValidationEventHandler += delegate { };
            // Whitespace is dropped only in elements declared in the internal subset, because no
            // resolver is set and the external DTD is never read. A SAX parser that reads the
            // external DTD also reports whitespace in element-only content declared there as
            // ignorable.
            bool strip = options.getSpaceStrippingRule() is IgnorableSpaceStrippingRule;
            string subset = "";
            var declared = new Stack<bool>();
            using XmlReader xr = XmlReader.Create(open(source), settings, source.getSystemId());
            var info = (IXmlLineInfo)xr;
            var stack = new Stack<NamespaceMap>();
            NamespaceMap ns = NamespaceMap.emptyMap();
            receiver.open();
            receiver.startDocument(0);
            try
            {
                while (xr.Read())
                {
                    var loc = new Loc(source.getSystemId(), info.LineNumber, info.LinePosition);
                    switch (xr.NodeType)
                    {
                        case XmlNodeType.Element:
                            bool empty = xr.IsEmptyElement;
                            var name = new FingerprintedQName(xr.Prefix, xr.NamespaceURI, xr.LocalName);
                            AttributeMap atts = EmptyAttributeMap.getInstance();
                            stack.Push(ns);
                            for (bool more = xr.MoveToFirstAttribute(); more; more = xr.MoveToNextAttribute())
                                if (xr.NamespaceURI == "http://www.w3.org/2000/xmlns/") ns = ns.put(xr.Prefix == "xmlns" ? xr.LocalName : "", xr.Value);
                                else atts = atts.put(new AttributeInfo(new FingerprintedQName(xr.Prefix, xr.NamespaceURI, xr.LocalName), null, xr.Value, loc, 0));
                            xr.MoveToElement();
                            declared.Push(System.Text.RegularExpressions.Regex.IsMatch(subset, "<!ELEMENT\\s+" + System.Text.RegularExpressions.Regex.Escape(xr.Name) + "[\\s(]"));
                            receiver.startElement(name, Untyped.getInstance(), atts, ns, loc, 0);
                            if (empty) goto case XmlNodeType.EndElement;
                            break;
                        case XmlNodeType.EndElement:
                            receiver.endElement();
                            ns = stack.Pop();
                            declared.Pop();
                            break;
                        case XmlNodeType.Text or XmlNodeType.CDATA or XmlNodeType.Whitespace or XmlNodeType.SignificantWhitespace:
                            if (xr.Depth > 0 && !(strip && xr.NodeType == XmlNodeType.Whitespace && declared.Peek())) receiver.characters(CharSequence.Cast(xr.Value), loc, 0);
                            break;
                        case XmlNodeType.DocumentType:
                            subset = xr.Value;
                            break;
                        case XmlNodeType.Comment:
                            receiver.comment(CharSequence.Cast(xr.Value), loc, 0);
                            break;
                        case XmlNodeType.ProcessingInstruction:
                            receiver.processingInstruction(xr.Name, CharSequence.Cast(xr.Value), loc, 0);
                            break;
                    }
                }
            }
            catch (XmlException e)
            {
                throw new XPathException(e.Message, "SXXP0003");
            }
            receiver.endDocument();
            receiver.close();
        }
    }
}
