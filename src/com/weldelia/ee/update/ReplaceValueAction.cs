/*
 * Records a pending replacement of a node's string value and carries it out when apply runs. apply
 * replaces the value and drops the type annotation for node kinds 1, 3 and 2. It then adds the
 * node's root, read before the change, to the set of affected roots. getApplyPhase places kind-1
 * targets in phase 4 and every other kind in phase 1.
 */
using System.Runtime.CompilerServices;
using java.util;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using IKVM.Attributes;

#pragma warning disable 109

namespace com.weldelia.ee.update
{
	public class ReplaceValueAction : PendingUpdateAction
	{
		private string content;

		private MutableNodeInfo targetNode;

		[LineNumberTable(new byte[] { 159, 173, 104, 103, 103 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ReplaceValueAction(string content, MutableNodeInfo targetNode)
		{
			this.content = content;
			this.targetNode = targetNode;
		}

		[Signature("(Lnet/sf/saxon/expr/XPathContext;Ljava/util/Set<Lnet/sf/saxon/om/MutableNodeInfo;>;)V")]
		[LineNumberTable(new byte[]
		{
			159, 186, 108, 127, 2, 108, 108, 139,
			109
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void apply(XPathContext context, Set affectedRootSet)
		{
			// The root is read before the value is replaced, and that root is the one recorded as
			// affected.
			NodeInfo root = targetNode.getRoot();
			targetNode.replaceStringValue(java.lang.CharSequence.Cast(content));
			switch (targetNode.getNodeKind())
			{
			case 1:
			case 3:
			case 2:
				targetNode.removeTypeAnnotation();
				break;
			}
			affectedRootSet.add((MutableNodeInfo)root);
		}

		public override NodeInfo getTargetNode()
		{
			return targetNode;
		}

		[LineNumberTable(75)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int getApplyPhase()
		{
			return targetNode.getNodeKind() == 1 ? 4 : 1;
		}
	}
}
