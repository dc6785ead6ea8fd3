using System.Runtime.CompilerServices;
using IKVM.Attributes;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using org.xml.sax;

namespace com.weldelia.functions.extfn 
{
	public class ParseHtml : Parse
	{
		[LineNumberTable(new byte[]
		{
			159, 170, 109, 104, 240, 69, 102, 108, 103, 103, 
			103, 109
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		protected internal override void setXMLReader(global::net.sf.saxon.Configuration config, global::net.sf.saxon.lib.ParseOptions options)
		{
			// A TagSoup instance is loaded through the configuration; anything that is not an
			// XMLReader is turned into an XPathException, not a cast failure.
			object instance = config.getInstance("org.ccil.cowan.tagsoup.Parser", null);
			if (!(instance is global::org.xml.sax.XMLReader))
			{
				throw new global::net.sf.saxon.trans.XPathException("Loaded org.ccil.cowan.tagsoup.Parser, but it is not an XMLReader");
			}
			// The repairing filter sits between TagSoup and the builder, so the builder receives
			// the SAX events through it.
			global::net.sf.saxon.@event.RepairingContentHandler filter = new global::net.sf.saxon.@event.RepairingContentHandler();
			filter.setParent((global::org.xml.sax.XMLReader)instance);
			options.setXMLReader(filter);
			options.setDTDValidationMode(4);
			options.setSchemaValidationMode(4);
			// All whitespace is kept, and this replaces whatever rule the base class set before
			// this hook ran.
			options.setSpaceStrippingRule(global::net.sf.saxon.om.NoElementsSpaceStrippingRule.getInstance());
		}

		[LineNumberTable(16)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ParseHtml()
		{
		}
	}
}
