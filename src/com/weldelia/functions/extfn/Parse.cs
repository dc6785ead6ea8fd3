using System.ComponentModel;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.lib;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.style;
using net.sf.saxon.trans;
using net.sf.saxon.tree.tiny;
using net.sf.saxon.value;
using org.xml.sax;
using javax.xml.transform.sax;

namespace com.weldelia.functions.extfn 
{
	public class Parse : SystemFunction
	{
		/// <summary>
		/// Hook for subclasses to install a specific XMLReader into the parse options; the default
		/// leaves the options as they are.
		/// </summary>
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		protected internal virtual void setXMLReader(global::net.sf.saxon.Configuration config, global::net.sf.saxon.lib.ParseOptions source)
		{
		}

		[LineNumberTable(new byte[]
		{
			9, 103, 103, 110, 108, 104, 109, 169, 101, 103, 
			137, 97, 127, 0, 181, 127, 11, 109, 143, 147, 
			104, 105, 151, 100, 109, 127, 6, 105, 115, 110, 
			177, 172, 114, 105, 127, 6, 127, 3, 105, 103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		public virtual global::net.sf.saxon.om.NodeInfo call(global::net.sf.saxon.expr.XPathContext context, global::net.sf.saxon.om.Sequence[] arguments)
		{
			global::net.sf.saxon.Controller controller = context.getController();
			global::net.sf.saxon.Configuration config = controller.getConfiguration();
			global::net.sf.saxon.value.AtomicValue input = (global::net.sf.saxon.value.AtomicValue)arguments[0].head();
			global::java.io.Reader reader = new global::java.io.StringReader(input.getStringValue());
			global::org.xml.sax.InputSource source = new global::org.xml.sax.InputSource(reader);
			// The static base URI is the default system id; a "base-uri" option given below
			// replaces it.
			source.setSystemId(this.getStaticBaseUriString());
			global::javax.xml.transform.sax.SAXSource saxSource = new global::javax.xml.transform.sax.SAXSource(source);
			global::java.util.Map map;
			global::net.sf.saxon.lib.ParseOptions options;
			// With one argument there are no options, so an empty map and default ParseOptions are
			// used.
			if (arguments.Length == 1)
			{
				map = new global::java.util.HashMap();
				options = new global::net.sf.saxon.lib.ParseOptions();
			}
			else
			{
				map = this.getDetails().defaults.processSuppliedOptions((global::net.sf.saxon.ma.map.MapItem)arguments[1].head(), context);
				options = global::net.sf.saxon.functions.Doc_2.setParseOptions(this.getRetainedStaticContext(), map, context);
			}
			global::net.sf.saxon.om.Sequence sequence = (global::net.sf.saxon.om.Sequence)map.get("base-uri");
			// An absent or empty "base-uri" falls back to the static base URI.
			if (sequence == null || sequence.head() == null)
			{
				saxSource.setSystemId(this.getStaticBaseUriString());
			}
			else
			{
				saxSource.setSystemId(sequence.head().getStringValue());
			}
			global::net.sf.saxon.@event.Builder builder = controller.makeBuilder();
			if (builder is global::net.sf.saxon.tree.tiny.TinyBuilder)
			{
				global::net.sf.saxon.tree.tiny.TinyBuilder tinyBuilder = (global::net.sf.saxon.tree.tiny.TinyBuilder)builder;
				// Lets the tiny tree size its first allocation from earlier source documents.
				tinyBuilder.setStatistics(config.getTreeStatistics().SOURCE_DOCUMENT_STATISTICS);
			}
			object receiver = builder;
			global::net.sf.saxon.expr.PackageData packageData = this.getRetainedStaticContext().getPackageData();
			// An explicit "strip-space" option wins; otherwise a stylesheet package gives its own
			// stripping rule and other packages strip only ignorable whitespace.
			if (map.get("strip-space") == null)
			{
				if (packageData is global::net.sf.saxon.style.StylesheetPackage)
				{
					global::net.sf.saxon.style.StylesheetPackage pack = (global::net.sf.saxon.style.StylesheetPackage)packageData;
					options.setSpaceStrippingRule(pack.getSpaceStrippingRule());
					if (pack.isStripsTypeAnnotations())
					{
						// Wraps the builder so type annotations are removed before nodes reach it;
						// the builder itself still holds the result.
						receiver = config.getAnnotationStripper((global::net.sf.saxon.@event.Builder)receiver);
					}
				}
				else
				{
					options.setSpaceStrippingRule(global::net.sf.saxon.om.IgnorableSpaceStrippingRule.getInstance());
				}
			}
			options.setErrorReporter(context.getController().getErrorReporter());
			// Called after the stripping rule is set, so a subclass can override that rule.
			this.setXMLReader(config, options);
			global::net.sf.saxon.@event.PipelineConfiguration pipelineConfiguration = builder.getPipelineConfiguration();
			((global::net.sf.saxon.@event.Receiver)receiver).setPipelineConfiguration(pipelineConfiguration);
			global::net.sf.saxon.@event.Sender.send(saxSource, (global::net.sf.saxon.@event.Receiver)receiver, options);
			global::net.sf.saxon.om.NodeInfo node = builder.getCurrentRoot();
			// The root is read before reset, because reset clears the builder's state.
			builder.reset();
			return node;
		}

		[LineNumberTable(36)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Parse()
		{
		}

		[LineNumberTable(36)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		[Modifiers(Modifiers.Public | Modifiers.Bridge | Modifiers.Synthetic)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual global::net.sf.saxon.om.Sequence __n2a6db8c5ae110059156facf4(global::net.sf.saxon.expr.XPathContext xpc, global::net.sf.saxon.om.Sequence[] sarr)
		{
			return this.call(xpc, sarr);
		}
	}
}
