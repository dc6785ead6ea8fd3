/*
 * Tests the enterprise schema compiler and the streaming identity-constraint checker. Each schema
 * body is written as a .xsd file into a new temporary directory, wrapped with xs and with t bound
 * to urn:t. It is then compiled by a SchemaCompiler that reports to this class, so every message
 * collects in messages and a test can assert both the exception and the exact messages. Facet
 * tests take facets from compiled user types. Constraint tests attach one SelectorWatch per
 * constraint of element r to a WatchManager, stream a document through it, and get back the
 * failure message or null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.weldelia.config;
using com.weldelia.ee.schema;
using com.weldelia.ee.schema.sdoc;
using com.weldelia.ee.stream.watch;
using com.weldelia.ee.validate;
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.expr.parser;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;
using CharSequence = java.lang.CharSequence;

namespace Weldelia.Tests;

public class SchemaTests : ErrorReporter
{
    /// <summary>
    /// P is a decimal with totalDigits 5 and a fixed fractionDigits of 2. N is a list of integers,
    /// and S restricts N with the vendor distinct facet declared in the SAXON namespace.
    /// </summary>
    private const string Facets = "<xs:simpleType name='P'><xs:restriction base='xs:decimal'><xs:totalDigits value='5'/><xs:fractionDigits value='2' fixed='true'/>"
        + "</xs:restriction></xs:simpleType><xs:simpleType name='N'><xs:list itemType='xs:integer'/></xs:simpleType><xs:simpleType name='S'><xs:restriction base='t:N'>"
        + "<x:distinct value='true' xmlns:x='" + NamespaceConstant.SAXON + "'/></xs:restriction></xs:simpleType>";
    /// <summary>
    /// The no-namespace element name f used by the FieldChecker tests.
    /// </summary>
    private static readonly NodeName Name = new FingerprintedQName("", "", "f");
    /// <summary>
    /// Base type with one a child and an attribute wildcard for other namespaces, shared by the
    /// invalid-schema cases.
    /// </summary>
    private const string B = "<xs:complexType name='B'><xs:sequence><xs:element name='a'/></xs:sequence><xs:anyAttribute namespace='##other'/></xs:complexType>";
    private const string Keys = "<xs:simpleType name='E'><xs:restriction base='xs:integer'><xs:enumeration value='7'/><xs:enumeration value='8'/></xs:restriction></xs:simpleType>"
        + "<xs:complexType name='B'><xs:attribute name='id' type='t:E'/></xs:complexType><xs:complexType name='I'><xs:complexContent><xs:extension base='t:B'><xs:sequence>"
        + "<xs:element name='p' type='xs:decimal' minOccurs='0' maxOccurs='2'/><xs:element name='q' type='xs:decimal' form='qualified' minOccurs='0'/></xs:sequence>"
        + "</xs:extension></xs:complexContent></xs:complexType><xs:element name='r'>"
        + "<xs:complexType><xs:sequence><xs:element name='i' type='t:I' maxOccurs='unbounded'/><xs:element name='ref' type='t:E' minOccurs='0'/></xs:sequence></xs:complexType>"
        + "<xs:key name='k'><xs:selector xpath='i'/><xs:field xpath='@id'/></xs:key><xs:unique name='u'><xs:selector xpath='.//i'/><xs:field xpath='p'/></xs:unique>"
        + "<xs:keyref name='kr' refer='t:k'><xs:selector xpath='ref'/><xs:field xpath='.'/></xs:keyref><xs:keyref name='ur' refer='t:u'><xs:selector xpath='.//child::t:*'/>"
        + "<xs:field xpath='.'/></xs:keyref><xs:unique name='w'><xs:selector xpath='.//*'/><xs:field xpath='attribute::*'/><xs:field xpath='*'/></xs:unique></xs:element>";
    private readonly List<string> messages = new List<string>();
    private readonly EnterpriseConfiguration config = new EnterpriseConfiguration();
    /// <summary>
    /// The trailing slash lets file names be appended directly, and includes and overrides resolve
    /// against this directory.
    /// </summary>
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
        // A null namespace leaves out targetNamespace, which makes the document a chameleon that
        // takes on the namespace of whatever includes it.
        File.WriteAllText(dir + file, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:t='urn:t'" + (ns == null ? "" : " targetNamespace='" + ns + "'") + ">" + body + "</xs:schema>");
        return dir + file;
    }

    private PreparedSchema Compile(string file)
    {
        SchemaCompiler c = Compiler();
        PipelineConfiguration pipe = config.makePipelineConfiguration();
        // The document is read with SchemaReader and then validated, giving a PreparedSchema whose
        // types and elements are looked up by QName.
        return c.validate(SchemaReader.read(SchemaReader.getSource(null, file, pipe, null), c, pipe, null));
    }

    private SchemaType Compile(string body, string type) => Compile(Xsd("s.xsd", "urn:t", body)).getType(new StructuredQName("", "urn:t", type));

    private static AtomicValue Dec(decimal d) => new BigDecimalValue(new java.math.BigDecimal(d));
    private static Facet Get(UserAtomicType t, System.Type facet) => t.getFacet(java.lang.Class.of(facet));
    /// <summary>
    /// Calls the facet's function item with each property name and joins the answers with spaces;
    /// for example class, value and fixed give "distinct true false".
    /// </summary>
    private static string Ask(Facet f, params string[] properties) => string.Join(" ", properties.Select(p => f.getFacetAsFunctionItem().call(null, new[] { ConfigurationTests.Str(p) }).head().getStringValue()));

    /// <summary>
    /// The checker writes into slot 0 of the row and has already started an element f of the given
    /// type, so the test's next event is the one checked.
    /// </summary>
    private FieldChecker Field(AtomicSequence[] row, SchemaType type)
    {
        var f = new FieldChecker(new SelectorWatch(null, null), new Pattern(UType.hcp), row, 0);
        f.setPipelineConfiguration(config.makePipelineConfiguration());
        f.startElement(Name, type, EmptyAttributeMap.getInstance(), NamespaceMap.emptyMap(), Loc.NONE, 0);
        return f;
    }

    private string Check(string items)
    {
        var watches = new WatchManager(config.makePipelineConfiguration());
        foreach (IdentityConstraint c in Compile(Xsd("k.xsd", "urn:t", Keys)).getElement(new StructuredQName("", "urn:t", "r")).constraints)
            watches.addTrigger(new SelectorWatch(c, config.makePipelineConfiguration()));
        // Record.Exception turns a failure into its message, so null means the streamed document
        // met every constraint.
        return Record.Exception(() => Sender.send(ConfigurationTests.XmlSource("<t:r xmlns:t='urn:t'>" + items + "</t:r>"), watches, new ParseOptions()))?.Message;
    }

    private SchemaException Fails(string body) => Assert.Throws<SchemaException>(() => Compiler().readSchema(config.makePipelineConfiguration(), null, Xsd("f.xsd", "urn:t", body), null));

    [Fact]
    public void CompilesSchemaWithChameleonIncludeAndOverride()
    {
        // common.xsd has no target namespace, so the include puts Code into urn:t. The override
        // replaces O's sequence from base.xsd with a choice.
        Xsd("common.xsd", null, "<xs:simpleType name='Code'><xs:restriction base='xs:decimal'><xs:enumeration value='1.5'/></xs:restriction></xs:simpleType>");
        Xsd("base.xsd", "urn:t", "<xs:complexType name='O'><xs:sequence><xs:element name='x'/></xs:sequence></xs:complexType>");
        string main = Xsd("main.xsd", "urn:t", "<xs:include schemaLocation='common.xsd'/><xs:override schemaLocation='base.xsd'><xs:complexType name='O'>"
            + "<xs:choice><xs:element name='y'/><xs:element name='z'/></xs:choice></xs:complexType></xs:override><xs:complexType name='T'><xs:choice maxOccurs='2'>"
            + "<xs:element name='a' type='t:Code'/><xs:element name='b'/></xs:choice><xs:anyAttribute namespace='##other'/></xs:complexType><xs:complexType name='A'>"
            + "<xs:attribute name='a'/><xs:attribute name='b'/><xs:attribute name='c'/></xs:complexType><xs:complexType name='R'><xs:complexContent><xs:restriction base='t:A'>"
            + "<xs:attribute name='b' type='xs:integer'/><xs:attribute name='c' use='prohibited'/></xs:restriction></xs:complexContent></xs:complexType>");
        // readSchema returns the target namespace it loaded.
        Assert.Equal("urn:t", Compiler().readSchema(config.makePipelineConfiguration(), null, main, "urn:t"));
        PreparedSchema schema = Compile(main);
        Assert.IsType<UserAtomicType>(schema.getType(new StructuredQName("", "urn:t", "Code")));
        Assert.Equal("choice", ((ModelGroupParticle)((UserComplexType)schema.getType(new StructuredQName("", "urn:t", "O"))).particle).group.getCompositorName());
        // R restricts A by retyping b and prohibiting c, which leaves attributes a and b.
        Assert.Equal(new[] { "a", "b" }, ((UserComplexType)schema.getType(new StructuredQName("", "urn:t", "R"))).attributes.Select(a => a.name.getLocalPart()));
        Assert.Empty(messages);
    }

    [Fact]
    public void ReportsInvalidSchemas()
    {
        // Both faults are reported before the exception: the ##local wildcard cannot be combined
        // with B's ##other, and an all group may not sit inside a choice.
        Fails(B + "<xs:complexType name='E'><xs:complexContent><xs:extension base='t:B'><xs:anyAttribute namespace='##local'/></xs:extension></xs:complexContent>"
            + "</xs:complexType><xs:complexType name='C'><xs:choice><xs:all><xs:element name='x'/></xs:all></xs:choice></xs:complexType>");
        Assert.Equal(new[] { "The intersection or union of this wildcard with other wildcards is inexpressible", "An <xs:choice> model group must not contain an <xs:all> model group" }, messages);
        Assert.EndsWith("type Q{urn:t}B. The element sequence (Q{}a, Q{}c) is allowed by the derived type but not by the base type",
            Fails(B + "<xs:complexType name='R'><xs:complexContent><xs:restriction base='t:B'><xs:sequence><xs:element name='a'/><xs:element name='c'/></xs:sequence>"
                + "</xs:restriction></xs:complexContent></xs:complexType>").Message);
        PipelineConfiguration pipe = config.makePipelineConfiguration();
        // f.xsd still holds the last failing schema, which targets urn:t, so asking for urn:x
        // fails on the namespace mismatch.
        Assert.EndsWith("has target namespace \"urn:t\" but requested namespace was \"urn:x\"", Assert.Throws<SchemaException>(() => Compiler().readSchema(pipe, null, dir + "f.xsd", "urn:x")).Message);
        var builder = new Controller(config).makeBuilder();
        Sender.send(ConfigurationTests.XmlSource("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'/>"), builder, new ParseOptions());
        // An inline schema element with no targetNamespace, read while asking for urn:x, fails
        // with XTSE0215.
        Assert.Equal("XTSE0215", Assert.Throws<SchemaException>(() => Compiler().readInlineSchema(builder.getCurrentRoot(), "urn:x", null)).getErrorCodeLocalPart());
        Fails("<xs:element name='r'><xs:keyref name='n' refer='t:none'><xs:selector xpath='a//b'/><xs:field xpath='@c'/></xs:keyref></xs:element>");
        // One schema yields two messages: the a//b selector is outside the allowed subset, and the
        // refer target is not a key.
        Assert.Equal(new[] { "The XPath a//b of the keyref Q{urn:t}n is outside the subset allowed in identity constraints",
            "The keyref Q{urn:t}n refers to Q{urn:t}none, which is not a key or unique constraint" }, messages.TakeLast(2));
    }

    [Fact]
    public void ReadsMultipleSchemasIntoOne()
    {
        var locations = new java.util.ArrayList();
        // a.xsd uses type T from b.xsd, and read together the two compile with no messages.
        locations.add(Xsd("a.xsd", "urn:a", "<xs:element name='top' type='b:T' xmlns:b='urn:b'/>"));
        locations.add(Xsd("b.xsd", "urn:b", "<xs:complexType name='T'/>"));
        PipelineConfiguration pipe = config.makePipelineConfiguration();
        Compiler().readMultipleSchemas(pipe, null, locations, null);
        Assert.Empty(messages);
        // Adding c.xsd, with minOccurs 3 above maxOccurs 2, fails the whole set with a generic
        // message, and the detail goes to the reporter.
        locations.add(Xsd("c.xsd", "urn:c", "<xs:complexType name='C'><xs:sequence><xs:element name='a' minOccurs='3' maxOccurs='2'/></xs:sequence></xs:complexType>"));
        Assert.Equal("The schema is invalid", Assert.Throws<SchemaException>(() => Compiler().readMultipleSchemas(pipe, null, locations, null)).Message);
        Assert.Equal("minOccurs must not be greater than maxOccurs", Assert.Single(messages));
        messages.Clear();
        var missing = new java.util.ArrayList();
        missing.add("none.xsd");
        pipe.setErrorReporter(this);
        // A missing file, resolved against dir, gives "No valid schema was found"; the read
        // failure reaches messages through the pipeline's reporter.
        Assert.Equal("No valid schema was found", Assert.Throws<SchemaException>(() => Compiler().readMultipleSchemas(pipe, dir, missing, null)).Message);
        Assert.StartsWith("Cannot read the schema document", Assert.Single(messages));
    }

    [Fact]
    public void DigitsAndDistinctFacetsTestValues()
    {
        var price = (UserAtomicType)Compile(Facets, "P");
        Facet total = Get(price, typeof(TotalDigitsFacet)), fraction = Get(price, typeof(FractionDigitsFacet));
        // 123.45 has 5 digits and passes totalDigits, 1234.56 has 6 and fails. 1.255 has three
        // fraction digits and fails fractionDigits 2.
        Assert.True(total.testAtomicValue(Dec(123.45m)));
        Assert.False(total.testAtomicValue(Dec(1234.56m)));
        Assert.True(fraction.testAtomicValue(Dec(1.25m)));
        Assert.False(fraction.testAtomicValue(Dec(1.255m)));
        Assert.Equal("fractionDigits 2 true com.weldelia.ee.schema.FractionDigitsFacet", Ask(fraction, "class", "value", "fixed", "implementation"));
        var set = (UserListType)Compile(Facets, "S");
        // The distinct facet accepts 1 2 3 and rejects 1 2 1.
        Assert.Equal(3, set.getTypedValue(CharSequence.Cast("1 2 3"), null, null).getLength());
        Assert.Throws<ValidationException>(() => set.getTypedValue(CharSequence.Cast("1 2 1"), null, null));
        Assert.Equal("distinct true false", Ask(set.facets[0], "class", "value", "fixed"));
        // These two integers would be equal as doubles, yet both are kept as distinct. So are
        // long.MaxValue squared and its successor, which are beyond 64 bits.
        Assert.Equal(2, set.getTypedValue(CharSequence.Cast("9007199254740992 9007199254740993"), null, null).getLength());
        IntegerValue big = Int64Value.makeIntegerValue(long.MaxValue).times(Int64Value.makeIntegerValue(long.MaxValue));
        Assert.True(set.facets[0].testListValue(new AtomicArray(new AtomicValue[] { big, big.plus(Int64Value.makeIntegerValue(1)) })));
    }

    [Fact]
    public void FacetsRefuseBadValuesAndBaseTypes()
    {
        // totalDigits 0 fails on its own. The second schema then adds three more messages in
        // order, and the distinct message ends with its own wording.
        Assert.Throws<SchemaException>(() => Compile("<xs:simpleType name='A'><xs:restriction base='xs:decimal'><xs:totalDigits value='0'/></xs:restriction></xs:simpleType>", "A"));
        Assert.Throws<SchemaException>(() => Compile(Facets + "<xs:simpleType name='A'><xs:restriction base='xs:string'><xs:totalDigits value='5'/></xs:restriction></xs:simpleType>"
            + "<xs:simpleType name='L'><xs:restriction base='t:N'><xs:fractionDigits value='1'/>"
            + "</xs:restriction></xs:simpleType><xs:simpleType name='D'><xs:restriction base='xs:integer'><x:distinct xmlns:x='" + NamespaceConstant.SAXON + "'/></xs:restriction></xs:simpleType>", "A"));
        Assert.Equal(new[] { "The value of totalDigits must be an integer of at least 1, not 0", "The totalDigits facet is not allowed on a type derived from the type xs:string",
            "The fractionDigits facet is not available on the non-atomic type Q{urn:t}L" }, messages.Take(3));
        Assert.EndsWith(":distinct facet is allowed only on list types", messages[3]);
    }

    [Fact]
    public void SelectorWatchChecksAKeyOnAStreamedDocument()
    {
        // Distinct ids 7 and 8, distinct p values, and ref 7 matching a key row pass. Ids 7 and 07
        // are equal integers of type E, so key k fails.
        Assert.Null(Check("<i id='7'><p>1.5</p></i><i id='8'><p>2</p></i><ref>7</ref>"));
        Assert.Equal("Two nodes selected by the key Q{urn:t}k have the values (7) (cvc-identity-constraint.4.2.2)", Check("<i id='7'/><i id='07'/>"));
        // q, in urn:t, holds 5, and keyref ur finds it because unique u holds the p value 5 of the
        // other i.
        Assert.Null(Check("<i id='7'><t:q>5</t:q></i><i id='8'><p>5</p></i>"));
    }

    [Fact]
    public void SelectorWatchReportsEachConstraintError()
    {
        // Two p children in one i give u's field two values.
        Assert.Equal("The field p of the unique Q{urn:t}u selects more than one value (cvc-identity-constraint.3)", Check("<i id='7'><p>1</p><p>2</p></i>"));
        // 1.5 and 1.50 are equal decimals, so unique u fails.
        Assert.EndsWith("have the values (1.5) (cvc-identity-constraint.4.1)", Check("<i id='7'><p>1.5</p></i><i id='8'><p>1.50</p></i>"));
        // With id x7, the key row lacks a value for its field, and key k requires one.
        Assert.EndsWith("no value for one of its fields (cvc-identity-constraint.4.2.1)", Check("<i id='x7'/>"));
        // ref 8 matches no key row, since only 7 exists.
        Assert.Equal("No row of the key Q{urn:t}k has the values (8) of the keyref Q{urn:t}kr (cvc-identity-constraint.4.3)", Check("<i id='7'/><ref>8</ref>"));
        // w's field * sees both the p and q children, which is two values.
        Assert.Equal("The field * of the unique Q{urn:t}w selects more than one value (cvc-identity-constraint.3)", Check("<i id='7'><p>1</p><t:q>1</t:q></i>"));
    }

    [Fact]
    public void FieldCheckerRefusesElementContent()
    {
        // Inside a string-typed f, a nested start element is rejected at once. Inside complex type
        // C, the failure comes at endElement.
        FieldChecker f = Field(new AtomicSequence[1], BuiltInAtomicType.STRING);
        Assert.EndsWith("(cvc-identity-constraint.3)", Assert.Throws<ValidationException>(() => f.startElement(Name, null, EmptyAttributeMap.getInstance(), NamespaceMap.emptyMap(), Loc.NONE, 0)).Message);
        f = Field(new AtomicSequence[1], Compile("<xs:complexType name='C'><xs:sequence><xs:element name='a'/></xs:sequence></xs:complexType>", "C"));
        Assert.EndsWith("Element f has type Q{urn:t}C (cvc-identity-constraint.3)", Assert.Throws<ValidationException>(() => f.endElement()).Message);
    }
}
