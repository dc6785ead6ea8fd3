// Stand-in for javax.xml.transform.stream: a result written to the file a URI or path names.
namespace javax.xml.transform.stream
{
    public class StreamResult : Result
    {
        private readonly string systemId;
        public StreamResult(string systemId) { this.systemId = systemId; }
        public string getSystemId() => systemId;
    }
}
