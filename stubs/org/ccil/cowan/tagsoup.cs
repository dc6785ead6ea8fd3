// Stand-in for the TagSoup HTML parser: an XMLReader that parses HTML with HtmlAgilityPack and reports well-formed XHTML SAX events.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using HtmlAgilityPack;
using org.xml.sax;

namespace org.ccil.cowan.tagsoup
{
    public class Parser : XMLReader
    {
        private const string XHTML = "http://www.w3.org/1999/xhtml";
        private ContentHandler handler;

        public void setContentHandler(ContentHandler handler) => this.handler = handler;

        public void parse(InputSource input)
        {
            var doc = new HtmlDocument();
            // Without a character stream, the system ID is read as a local file path, whereas
            // TagSoup opens it as a URL.
            doc.LoadHtml(input.getCharacterStream() is java.io.Reader r ? r.inner.ReadToEnd() : System.IO.File.ReadAllText(input.getSystemId()));
            // Comments are discarded here, whereas TagSoup can report them to a lexical handler.
            List<HtmlNode> top = doc.DocumentNode.ChildNodes.Where(n => n.NodeType != HtmlNodeType.Comment).ToList();
            handler.startDocument();
            handler.startPrefixMapping("", XHTML);
            if (top.Count(n => n.NodeType == HtmlNodeType.Element) == 1 && top.All(n => n.NodeType == HtmlNodeType.Element || n.InnerText.Trim().Length == 0)
                && top.First(n => n.NodeType == HtmlNodeType.Element).Name == "html")
                top.ForEach(send);
            else
            {
                handler.startElement(XHTML, "html", "html", new Atts(new List<HtmlAttribute>()));
                handler.startElement(XHTML, "body", "body", new Atts(new List<HtmlAttribute>()));
                top.ForEach(send);
                handler.endElement(XHTML, "body", "body");
                handler.endElement(XHTML, "html", "html");
            }
            handler.endDocument();
        }

        private static bool isName(string name)
        {
            try { XmlConvert.VerifyNCName(name); return true; }
            catch (XmlException) { return false; }
        }

        private void send(HtmlNode node)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Text:
                    char[] text = HtmlEntity.DeEntitize(((HtmlTextNode)node).Text).ToCharArray();
                    handler.characters(text, 0, text.Length);
                    break;
                case HtmlNodeType.Element when isName(node.Name):
                    handler.startElement(XHTML, node.Name, node.Name, new Atts(node.Attributes.Where(a => isName(a.Name)).GroupBy(a => a.Name).Select(g => g.First()).ToList()));
                    foreach (HtmlNode child in node.ChildNodes) send(child);
                    handler.endElement(XHTML, node.Name, node.Name);
                    break;
                case HtmlNodeType.Element:
                    foreach (HtmlNode child in node.ChildNodes) send(child);
                    break;
            }
        }

        private sealed class Atts : Attributes
        {
            private readonly List<HtmlAttribute> list;
            internal Atts(List<HtmlAttribute> list) { this.list = list; }
            public int getLength() => list.Count;
            public string getURI(int index) => "";
            public string getLocalName(int index) => list[index].Name;
            public string getQName(int index) => list[index].Name;
            public string getValue(int index) => HtmlEntity.DeEntitize(list[index].Value);
        }
    }
}
