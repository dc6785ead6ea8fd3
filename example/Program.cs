// The host's part: start the configuration by class name, report its licence state, and parse the XML
// given as the first argument with the parse extension function (reached directly: it is licensed).
using com.weldelia.config;
using com.weldelia.functions.extfn;
using net.sf.saxon;
using net.sf.saxon.expr.parser;
using net.sf.saxon.functions;
using net.sf.saxon.om;
using net.sf.saxon.value;

var config = (ProfessionalConfiguration)ProfessionalConfiguration.makeProfessionalConfiguration(null, null);
System.Console.WriteLine("Edition: " + config.getEditionCode());
System.Console.WriteLine("Licensed: " + config.isLicensedFeature(8) + (config.isLicenseNotFound() ? " (no license file found)" : ""));
string xml = args.Length > 0 ? args[0] : "<greeting>hello</greeting>";
SystemFunction parse = new VendorFunctionSetPE(config).makeFunction("parse", 1);
parse.setRetainedStaticContext(new RetainedStaticContext(new net.sf.saxon.expr.PackageData(), "file:///example/"));
try
{
    var doc = (NodeInfo)parse.call(new Controller(config).newXPathContext(), new Sequence[] { new StringValue(java.lang.CharSequence.Cast(xml)) });
    string file = System.IO.Path.GetTempFileName();
    var properties = new java.util.Properties();
    properties.setProperty("omit-xml-declaration", "yes");
    net.sf.saxon.query.QueryResult.serialize(doc, new javax.xml.transform.stream.StreamResult(file), properties);
    System.Console.WriteLine("Parsed: " + System.IO.File.ReadAllText(file));
    System.IO.File.Delete(file);
}
catch (net.sf.saxon.trans.XPathException e)
{
    System.Console.WriteLine("Not well-formed (" + e.getErrorCodeLocalPart() + "): " + e.getMessage());
}
