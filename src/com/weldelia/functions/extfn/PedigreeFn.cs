using System.ComponentModel;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using com.weldelia.xsltextn.pedigree;

namespace com.weldelia.functions.extfn 
{
	public class PedigreeFn : SystemFunction
	{
		[LineNumberTable(new byte[]
		{
			159, 177, 105, 107, 102, 108, 104, 150, 105, 153, 
			104, 145, 137
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Signature("(Lnet/sf/saxon/expr/XPathContext;[Lnet/sf/saxon/om/Sequence;)Lnet/sf/saxon/om/ZeroOrOne<Lnet/sf/saxon/ma/map/MapItem;>;")]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		public virtual global::net.sf.saxon.om.ZeroOrOne call(global::net.sf.saxon.expr.XPathContext context, global::net.sf.saxon.om.Sequence[] arguments)
		{
			global::net.sf.saxon.om.Item value = arguments[0].head();
			// Anything other than a PedigreeValue, an empty argument included, gives an empty
			// sequence instead of an error.
			if (value is global::com.weldelia.xsltextn.pedigree.PedigreeValue)
			{
				global::net.sf.saxon.ma.map.DictionaryMap map = new global::net.sf.saxon.ma.map.DictionaryMap();
				global::com.weldelia.xsltextn.pedigree.Pedigree ped = ((global::com.weldelia.xsltextn.pedigree.PedigreeValue)value).getPedigree();
				// Each entry is added only when known, so the map may have none, some or all of
				// "container", "index" and "key".
				if (ped.getContainer() != null)
				{
					map.initialPut("container", ped.getContainer());
				}
				// -1 means no index; the stored index is zero-based and is shown one-based, so 0
				// becomes 1.
				if (ped.getIndex() != -1)
				{
					map.initialPut("index", global::net.sf.saxon.value.Int64Value.makeIntegerValue(ped.getIndex() + 1));
				}
				if (ped.getKey() != null)
				{
					map.initialPut("key", ped.getKey());
				}
				return new global::net.sf.saxon.om.ZeroOrOne(map);
			}
			return global::net.sf.saxon.om.ZeroOrOne.empty();
		}

		[LineNumberTable(31)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PedigreeFn()
		{
		}

		[LineNumberTable(31)]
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
