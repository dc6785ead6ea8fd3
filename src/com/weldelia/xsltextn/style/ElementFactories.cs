/*
 * Two factories map extension-instruction local names to a class: each checks the name against its
 * own fixed list, returning the ExtensionInstruction class for a listed name and null for any
 * other.
 */
using net.sf.saxon.style;

namespace com.weldelia.xsltextn.style
{
    // The extension instructions of the http://saxon.sf.net/ namespace.
    public class SaxonElementFactory : ExtensionElementFactory
    {
        /// <summary>
        /// The lists differ: do appears only here, and output only in the older namespace's list.
        /// </summary>
        private static readonly string[] names = { "assign", "do", "doctype", "entity-ref", "while" };

        public virtual java.lang.Class getExtensionClass(string localName)
        {
            // Exact, case-sensitive match, because IndexOf compares by string equality, so "While"
            // gives null.
            return System.Array.IndexOf(names, localName) >= 0 ? ikvm.@internal.ClassLiteral<ExtensionInstruction>.Value : null;
        }
    }

    // The extension instructions of the older http://icl.com/saxon namespace.
    public class Saxon6ElementFactory : ExtensionElementFactory
    {
        private static readonly string[] names = { "assign", "doctype", "entity-ref", "output", "while" };

        public virtual java.lang.Class getExtensionClass(string localName)
        {
            return System.Array.IndexOf(names, localName) >= 0 ? ikvm.@internal.ClassLiteral<ExtensionInstruction>.Value : null;
        }
    }
}
