// Stand-in for org.xml.sax: the SAX input source.
namespace org.xml.sax
{
    public class InputSource
    {
        private readonly java.io.Reader characterStream;
        private string systemId;
        public InputSource(java.io.Reader characterStream) { this.characterStream = characterStream; }
        public java.io.Reader getCharacterStream() => characterStream;
        public void setSystemId(string systemId) => this.systemId = systemId;
        public string getSystemId() => systemId;
    }
}
