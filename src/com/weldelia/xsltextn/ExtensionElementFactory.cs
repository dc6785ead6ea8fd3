namespace com.weldelia.xsltextn
{
    // Gives the class implementing an extension instruction of one namespace, or null if the name is unknown.
    public interface ExtensionElementFactory
    {
        java.lang.Class getExtensionClass(string localName);
    }

    public class TypeAliasManagerPE : net.sf.saxon.trans.TypeAliasManager
    {
    }
}
