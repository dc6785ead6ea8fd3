using System.Collections.Generic;
using System.IO;
using com.weldelia.config;
using com.weldelia.ee.schema;
using com.weldelia.ee.schema.sdoc;
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using Xunit;

namespace Weldelia.Tests
{
    public class SchemaTests : ErrorReporter
    {
        private const string B = "<xs:complexType name='B'><xs:sequence><xs:element name='a'/></xs:sequence><xs:anyAttribute namespace='##other'/></xs:complexType>";
        private readonly List<string> messages = new List<string>();
        private readonly EnterpriseConfiguration config = new EnterpriseConfiguration();
        private readonly string dir = Directory.CreateTempSubdirectory().FullName + "/";
        public void report(XmlProcessingIncident e) => messages.Add(e.getMessage());

        private SchemaCompiler Compiler()
        {
            var c = new SchemaCompiler(config);
            c.setErrorReporter(this);
            return c;
        }

        private string Xsd(string file, string ns, string body)
        {
            File.WriteAllText(dir + file, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:t='urn:t'" + (ns == null ? "" : " targetNamespace='" + ns + "'") + ">" + body + "</xs:schema>");
            return dir + file;
        }

        private SchemaException Fails(string body) => Assert.Throws<SchemaException>(() => Compiler().readSchema(config.makePipelineConfiguration(), null, Xsd("f.xsd", "urn:t", body), null));

        [Fact]
        public void CompilesSchemaWithChameleonIncludeAndOverride()
        {
            Xsd("common.xsd", null, "<xs:simpleType name='Code'><xs:restriction base='xs:decimal'><xs:enumeration value='1.5'/></xs:restriction></xs:simpleType>");
            Xsd("base.xsd", "urn:t", "<xs:complexType name='O'><xs:sequence><xs:element name='x'/></xs:sequence></xs:complexType>");
            string main = Xsd("main.xsd", "urn:t", "<xs:include schemaLocation='common.xsd'/><xs:override schemaLocation='base.xsd'><xs:complexType name='O'>"
                + "<xs:choice><xs:element name='y'/><xs:element name='z'/></xs:choice></xs:complexType></xs:override><xs:complexType name='T'><xs:choice maxOccurs='2'>"
                + "<xs:element name='a' type='t:Code'/><xs:element name='b'/></xs:choice><xs:anyAttribute namespace='##other'/></xs:complexType>");
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            Assert.Equal("urn:t", Compiler().readSchema(pipe, null, main, "urn:t"));
            SchemaCompiler c = Compiler();
            PreparedSchema schema = c.validate(SchemaReader.read(SchemaReader.getSource(null, main, pipe, null), c, pipe, null));
            Assert.IsType<UserAtomicType>(schema.getType(new StructuredQName("", "urn:t", "Code")));
            Assert.Equal("choice", ((ModelGroupParticle)((UserComplexType)schema.getType(new StructuredQName("", "urn:t", "O"))).particle).group.getCompositorName());
            Assert.Empty(messages);
        }

        [Fact]
        public void ReportsInvalidSchemas()
        {
            Fails(B + "<xs:complexType name='E'><xs:complexContent><xs:extension base='t:B'><xs:anyAttribute namespace='##local'/></xs:extension></xs:complexContent>"
                + "</xs:complexType><xs:complexType name='C'><xs:choice><xs:all><xs:element name='x'/></xs:all></xs:choice></xs:complexType>");
            Assert.Equal(new[] { "The intersection or union of this wildcard with other wildcards is inexpressible", "An <xs:choice> model group must not contain an <xs:all> model group" }, messages);
            Assert.EndsWith("restriction of the content model of the type Q{urn:t}B. The element sequence (Q{}a, Q{}c) is allowed by the derived type but not by the base type",
                Fails(B + "<xs:complexType name='R'><xs:complexContent><xs:restriction base='t:B'><xs:sequence><xs:element name='a'/><xs:element name='c'/></xs:sequence>"
                    + "</xs:restriction></xs:complexContent></xs:complexType>").Message);
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            Assert.EndsWith("has target namespace \"urn:t\" but requested namespace was \"urn:x\"", Assert.Throws<SchemaException>(() => Compiler().readSchema(pipe, null, dir + "f.xsd", "urn:x")).Message);
            var builder = new Controller(config).makeBuilder();
            Sender.send(ConfigurationTests.XmlSource("<xsl:stylesheet xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'/></xsl:stylesheet>"), builder, new ParseOptions());
            NodeInfo inline = ExtensionFunctionTests.Axis(ExtensionFunctionTests.Axis(builder.getCurrentRoot(), AxisInfo.CHILD)[0], AxisInfo.CHILD)[0];
            Assert.Equal("XTSE0215", Assert.Throws<SchemaException>(() => Compiler().readInlineSchema(inline, "urn:x", null)).getErrorCodeLocalPart());
        }

        [Fact]
        public void ReadsMultipleSchemasIntoOne()
        {
            var locations = new java.util.ArrayList();
            locations.add(Xsd("a.xsd", "urn:a", "<xs:element name='top' type='b:T' xmlns:b='urn:b'/>"));
            locations.add(Xsd("b.xsd", "urn:b", "<xs:complexType name='T'/>"));
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            Compiler().readMultipleSchemas(pipe, null, locations, null);
            Assert.Empty(messages);
            var missing = new java.util.ArrayList();
            missing.add("none.xsd");
            pipe.setErrorReporter(this);
            Assert.Equal("No valid schema was found", Assert.Throws<SchemaException>(() => Compiler().readMultipleSchemas(pipe, dir, missing, null)).Message);
            Assert.StartsWith("Cannot read the schema document", Assert.Single(messages));
        }
    }
}
