// Stand-in for the host engine's net.sf.saxon.trace package: ExpressionPresenter writes an expression tree as XML.
using System.Xml;
using net.sf.saxon.expr;

namespace net.sf.saxon.trace
{
    public interface Traceable { }

    public class ExpressionPresenter
    {
        private readonly XmlWriter writer;
        public ExpressionPresenter(System.IO.TextWriter output) { writer = XmlWriter.Create(output, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }); }
        private string role;
        public void setChildRole(string role) => this.role = role;

        /// <summary>
        /// The expression argument is ignored in this stub, unlike Saxon's presenter, which takes
        /// location details from it.
        /// </summary>
        public void startElement(string name, Expression expr)
        {
            writer.WriteStartElement(name);
            if (role != null) writer.WriteAttributeString("role", role);
            role = null;
        }

        public void emitAttribute(string name, string value) => writer.WriteAttributeString(name, value);

        public void endElement()
        {
            writer.WriteEndElement();
            writer.Flush();
        }
    }
}
