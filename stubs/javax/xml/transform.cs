// Stand-in for javax.xml.transform: the source and result interfaces of the JAXP transformation API.
namespace javax.xml.transform
{
    public interface Source
    {
        void setSystemId(string systemId);
        string getSystemId();
    }

    public interface Result { }

    public interface SourceLocator { }
}
