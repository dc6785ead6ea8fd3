// Stand-in for org.xml.sax: the SAX input source, reader, filter, content handler and attributes.
namespace org.xml.sax
{
    public class InputSource
    {
        private readonly java.io.Reader characterStream;
        private string systemId;
        /// <summary>
        /// Only a character-stream constructor exists here. The SAX class can also be built from a
        /// system ID or a byte stream.
        /// </summary>
        public InputSource(java.io.Reader characterStream) { this.characterStream = characterStream; }
        public java.io.Reader getCharacterStream() => characterStream;
        public void setSystemId(string systemId) => this.systemId = systemId;
        public string getSystemId() => systemId;
    }
}

namespace org.xml.sax
{
    public interface XMLReader
    {
        void setContentHandler(ContentHandler handler);
        void parse(InputSource input);
    }

    public interface XMLFilter : XMLReader
    {
        void setParent(XMLReader parent);
    }

    public interface ContentHandler
    {
        void startDocument();
        void endDocument();
        void startPrefixMapping(string prefix, string uri);
        void startElement(string uri, string localName, string qName, Attributes atts);
        void endElement(string uri, string localName, string qName);
        void characters(char[] ch, int start, int length);
        void ignorableWhitespace(char[] ch, int start, int length);
        void processingInstruction(string target, string data);
    }

    public interface Attributes
    {
        int getLength();
        string getURI(int index);
        string getLocalName(int index);
        string getQName(int index);
        string getValue(int index);
    }
}
