/*
 * Replaces one node with a stored array of nodes when applied, but only if neither the target nor
 * its parent has already been deleted. After the replacement it adds the tree root to the affected
 * set and removes the parent's type annotation. The parent must be a MutableNodeInfo, since apply
 * casts it before checking anything.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using java.lang;
using java.util;

namespace com.weldelia.ee.update
{
	public class ReplaceNodeAction : PendingUpdateAction
	{
		private NodeInfo[] content;

		private MutableNodeInfo targetNode;

		private bool inherit;

		[LineNumberTable(new byte[]
		{
			159,
			135,
			66,
			104,
			103,
			103,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ReplaceNodeAction(NodeInfo[] content, MutableNodeInfo targetNode, bool inherit)
		{
			this.content = content;
			this.targetNode = targetNode;
			this.inherit = inherit;
		}

		public virtual bool isInheritNamespaces()
		{
			return inherit;
		}

		[Signature("(Lnet/sf/saxon/expr/XPathContext;Ljava/util/Set<Lnet/sf/saxon/om/MutableNodeInfo;>;)V")]
		[LineNumberTable(new byte[]
		{
			159,
			188,
			108,
			113,
			117,
			119,
			109,
			136
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void apply(XPathContext context, Set affectedRootSet)
		{
			// The root is read before replace runs, and it is added to the set only when the
			// replacement actually happens.
			NodeInfo root = targetNode.getRoot();
			MutableNodeInfo mutableNodeInfo = (MutableNodeInfo)targetNode.getParent();
			if (!mutableNodeInfo.isDeleted() && !targetNode.isDeleted())
			{
				targetNode.replace(content, inherit);
				affectedRootSet.add((MutableNodeInfo)root);
				mutableNodeInfo.removeTypeAnnotation();
			}
		}

		public override NodeInfo getTargetNode()
		{
			return targetNode;
		}

		public virtual NodeInfo[] getNewContent()
		{
			return content;
		}

		public override int getApplyPhase()
		{
			// This action always reports phase 3, between rename at 0 and put at 6.
			return 3;
		}
	}
}
