// Stand-in for javax.xml.transform.sax: a Source that wraps a SAX InputSource.
using org.xml.sax;

namespace javax.xml.transform.sax
{
    public class SAXSource : Source
    {
        private readonly InputSource inputSource;
        public SAXSource(InputSource inputSource) { this.inputSource = inputSource; }
        public InputSource getInputSource() => inputSource;
        public void setSystemId(string systemId) => inputSource.setSystemId(systemId);
        public string getSystemId() => inputSource.getSystemId();
    }
}
