/*
 * Calls vendor extension functions from VendorFunctionSetPE on an unlicensed professional
 * configuration: XML and HTML parsing, pedigree tracking through nested maps and arrays, and regex
 * replacement through a callback. Call makes a new function for each call, gives it a static
 * context with a fixed base URI, and evaluates it in a new context. Show turns a returned tree
 * into a compact string, so a whole document can be checked in one assert.
 */
using System.Collections.Generic;
using System.Linq;
using com.weldelia.config;
using com.weldelia.functions.extfn;
using com.weldelia.xsltextn.pedigree;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions;
using net.sf.saxon.ma.arrays;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;
using static Weldelia.Tests.ConfigurationTests;

namespace Weldelia.Tests
{
    public class ExtensionFunctionTests
    {
        private readonly ProfessionalConfiguration config = NewConfig();

        private Sequence Call(string name, params Sequence[] args)
        {
            SystemFunction f = new VendorFunctionSetPE(config).makeFunction(name, args.Length);
            // This base URI is what parse gives a document when no base-uri option is supplied.
            f.setRetainedStaticContext(new RetainedStaticContext(new PackageData(), "file:///base/query.xq"));
            return f.call(NewContext(config), args);
        }

        internal static List<NodeInfo> Axis(NodeInfo node, int axis)
        {
            var list = new List<NodeInfo>();
            // Collects nodes until next returns something other than a node, which ends the loop
            // at the end of the axis.
            for (var it = node.iterateAxis(axis); it.next() is NodeInfo n;) list.Add(n);
            return list;
        }

        /// <summary>
        /// Kind 9 prints only its children, 1 prints a tag with unquoted attributes, 3 prints its
        /// text, 8 and the default rebuild comment and processing-instruction markup. For example,
        /// element a with attribute x=1 and text hi prints as &lt;a x=1&gt;hi&lt;/a&gt;.
        /// </summary>
        internal static string Show(NodeInfo n) => n.getNodeKind() switch
        {
            9 => string.Concat(Axis(n, AxisInfo.CHILD).Select(Show)),
            1 => "<" + n.getDisplayName() + string.Concat(Axis(n, AxisInfo.ATTRIBUTE).Select(a => " " + a.getDisplayName() + "=" + a.getStringValue()))
                + ">" + string.Concat(Axis(n, AxisInfo.CHILD).Select(Show)) + "</" + n.getDisplayName() + ">",
            3 => n.getStringValue(),
            8 => "<!--" + n.getStringValue() + "-->",
            _ => "<?" + n.getLocalPart() + " " + n.getStringValue() + "?>"
        };

        [Fact]
        public void ParseGivesDocumentNode()
        {
            var doc = (NodeInfo)Call("parse", Str("<a x='1'><b>hi</b> <!--c--><?p d?></a>"));
            Assert.Equal(9, doc.getNodeKind());
            Assert.Equal("<a x=1><b>hi</b> <!--c--><?p d?></a>", Show(doc));
            Assert.Equal("file:///base/query.xq", doc.getBaseURI());

            // The options map overrides the base URI and sets strip-space to none. Malformed XML
            // raises SXXP0003.
            var options = new DictionaryMap();
            options.initialPut("base-uri", Str("http://example.com/doc.xml"));
            options.initialPut("strip-space", Str("none"));
            Assert.Equal("http://example.com/doc.xml", ((NodeInfo)Call("parse", Str("<a/>"), options)).getBaseURI());
            Assert.Equal("SXXP0003", Assert.Throws<XPathException>(() => Call("parse", Str("<a><b></a>"))).getErrorCodeLocalPart());
            const string dtd = "<!DOCTYPE n [<!ENTITY co 'Acme'><!ELEMENT n (a)*><!ELEMENT a (#PCDATA)>]><n> <a> &co; </a> <b> </b> </n>";
            // With strip-space none, all whitespace text is kept. With no options, whitespace
            // directly inside n, whose DTD model is element-only, is dropped, while the space in a
            // and the whitespace-only b remain.
            Assert.Equal("<n> <a> Acme </a> <b> </b> </n>", Show((NodeInfo)Call("parse", Str(dtd), options)));
            Assert.Equal("<n><a> Acme </a><b> </b></n>", Show((NodeInfo)Call("parse", Str(dtd))));
            // An unrecognised strip-space value makes parse fail.
            options.initialPut("strip-space", Str("sometimes"));
            Assert.Throws<XPathException>(() => Call("parse", Str("<a/>"), options));
        }

        [Fact]
        public void ParseHtmlGivesWellFormedDocument()
        {
            var doc = (NodeInfo)Call("parse-html", Str("<p>one<p>two &amp; <i>three</i> <br>"));
            // The HTML parser closes the open p elements, wraps them in html and body, decodes
            // &amp; and gives br an end tag. The root element is in the XHTML namespace.
            Assert.Equal("<html><body><p>one</p><p>two & <i>three</i> <br></br></p></body></html>", Show(doc));
            Assert.Equal("http://www.w3.org/1999/xhtml", Axis(doc, AxisInfo.CHILD)[0].getURI());
        }

        [Fact]
        public void PedigreeDescribesWhereAValueWasFound()
        {
            // Builds outer = {inner: inner, list: ["x", [inner]]}, so the same inner map can be
            // reached both by key and by array position.
            var inner = new DictionaryMap();
            var outer = new DictionaryMap();
            outer.initialPut("inner", inner);
            var nested = new java.util.ArrayList();
            nested.add(inner);
            var members = new java.util.ArrayList();
            members.add(Str("x"));
            members.add(new SimpleArrayItem(nested));
            outer.initialPut("list", new SimpleArrayItem(members));
            // The wrapped root has an empty pedigree. A map reached through it reports its
            // container, the key "inner" and no index.
            var root = (MapItem)Call("with-pedigree", outer);
            Assert.Equal(0, ((MapItem)Call("pedigree", root).head()).size());
            var ped = (MapItem)Call("pedigree", (Item)root.get((AtomicValue)Str("inner"))).head();
            Assert.Same(root, ped.get((AtomicValue)Str("container")));
            Assert.Equal("inner", ped.get((AtomicValue)Str("key")).head().getStringValue());
            Assert.Null(ped.get((AtomicValue)Str("index")));
            var list = (ArrayItem)root.get((AtomicValue)Str("list"));
            // Positions are 1-based: the member read with get(0) reports index 1, and the nested
            // array's container is the outer list.
            var inArray = (MapItem)Call("pedigree", ((ArrayItem)list.get(1)).get(0)).head();
            Assert.Equal("1", inArray.get((AtomicValue)Str("index")).head().getStringValue());
            Assert.Same(list, ((MapItem)Call("pedigree", list.get(1)).head()).get((AtomicValue)Str("container")));
            // An atomic member and the original unwrapped map have no pedigree, so the call
            // returns an empty sequence.
            Assert.Null(Call("pedigree", list.get(0)).head());
            Assert.Null(Call("pedigree", inner).head());
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => Call("with-pedigree", Str("x"))).getErrorCodeLocalPart());
        }

        /// <summary>
        /// Callback that upper-cases its argument and throws on "bad". The last replace-with assert
        /// shows that error reaching the caller as an AssertionError, not an XPathException.
        /// </summary>
        private sealed class Upper : Callable
        {
            public Sequence call(XPathContext context, Sequence[] args) => args[0].head().getStringValue() == "bad"
                ? throw new XPathException("bad callback") : Str(args[0].head().getStringValue().ToUpperInvariant());
        }

        [Fact]
        public void ReplaceWithCallsTheFunctionForEachMatch()
        {
            var upper = new CallableFunction(1, new Upper(), AnyFunctionType.getInstance());
            // Each match is replaced by the callback's result. With the x flag, whitespace in the
            // pattern is ignored, so "^[a-z] +" matches "ab" and "a #b" matches "a#b".
            Assert.Equal("ABC-DEF", Call("replace-with", Str("abc-def"), Str("[a-z]+"), upper).head().getStringValue());
            Assert.Equal("AB cd", Call("replace-with", Str("ab cd"), Str("^[a-z] +"), upper, Str("x")).head().getStringValue());
            // $ matches only at the very end, after the newline, so "d$" finds nothing and "end\n"
            // comes back unchanged.
            Assert.Equal("end\n", Call("replace-with", Str("end\n"), Str("d$"), upper).head().getStringValue());
            // \i\c* matches XML names: "_a.b-c" is one name, and "1" is not a name start, so "2x"
            // becomes "2X".
            Assert.Equal("1 _A.B-C 2X", Call("replace-with", Str("1 _a.b-c 2x"), Str("\\i\\c*"), upper).head().getStringValue());
            Assert.Equal("A#B", Call("replace-with", Str("a#b"), Str("a #b"), upper, Str("x")).head().getStringValue());
            // A pattern that can match the empty string raises FORX0003.
            Assert.Equal("FORX0003", Assert.Throws<XPathException>(() => Call("replace-with", Str("abc"), Str("x*"), upper)).getErrorCodeLocalPart());
            Assert.IsType<java.lang.AssertionError>(Assert.ThrowsAny<System.Exception>(() => Call("replace-with", Str("a bad b"), Str("[a-z]+"), upper)));
        }
    }
}
