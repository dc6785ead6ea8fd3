/*
 * Records a request to write one node out to a URI; when applied, it serializes that node to the
 * URI through a StreamResult using the primary serialization properties of the running executable.
 * Apart from the context it needs for those properties, apply touches only the stored node and
 * URI, and it adds no tree to the affected root set.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.query;
using net.sf.saxon.trans;
using java.lang;
using java.util;
using javax.xml.transform.stream;

namespace com.weldelia.ee.update
{
	public class PutAction : PendingUpdateAction
	{
		private NodeInfo node;

		private string outputUri;

		public const int PHASE = 6;

		[LineNumberTable(new byte[]
		{
			159,
			165,
			104,
			103,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PutAction(NodeInfo node, string outputUri)
		{
			this.node = node;
			this.outputUri = outputUri;
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[Signature("(Lnet/sf/saxon/expr/XPathContext;Ljava/util/Set<Lnet/sf/saxon/om/MutableNodeInfo;>;)V")]
		[LineNumberTable(new byte[]
		{
			159,
			182,
			108,
			118,
			111
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void apply(XPathContext context, Set affectedRootSet)
		{
			StreamResult streamResult = new StreamResult(outputUri);
			// The serialization options are read from the controller's executable when apply runs;
			// the action itself stores only the node and the URI.
			Properties properties = context.getController().getExecutable().getPrimarySerializationProperties().getProperties();
			QueryResult.serialize(node, streamResult, properties);
		}

		public override NodeInfo getTargetNode()
		{
			return node;
		}

		public virtual string getOutputUri()
		{
			return outputUri;
		}

		/// <summary>
		/// This action always reports 6, while rename reports 0 and replace-node reports 3.
		/// </summary>
		public override int getApplyPhase()
		{
			return PHASE;
		}
	}
}
