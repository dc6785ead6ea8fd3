/*
 * Renames one node in place when applied. It adds the node's tree root to the affected set,
 * renames the node with the stored name and namespace-inheritance flag, and then strips the type
 * annotation if the node is an element or attribute. Both the node and its root must be
 * MutableNodeInfo, because apply casts them.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using java.lang;
using java.util;

namespace com.weldelia.ee.update
{
	public class RenameAction : PendingUpdateAction
	{
		private NodeInfo node;

		private NodeName newName;

		private bool inherit;

		private const int PHASE = 0;

		public virtual NodeName getNewName()
		{
			return newName;
		}

		public virtual bool isInheritNamespaces()
		{
			return inherit;
		}

		[LineNumberTable(new byte[]
		{
			159,
			136,
			162,
			104,
			103,
			109,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal RenameAction(NodeInfo node, NodeName newName, bool inherit)
		{
			this.node = node;
			// The name that is stored, and later returned by getNewName, is whatever fixNodeName
			// returns, not the argument itself.
			this.newName = fixNodeName(newName);
			this.inherit = inherit;
		}

		[Signature("(Lnet/sf/saxon/expr/XPathContext;Ljava/util/Set<Lnet/sf/saxon/om/MutableNodeInfo;>;)V")]
		[LineNumberTable(new byte[]
		{
			159,
			187,
			119,
			119,
			108,
			104,
			146
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void apply(XPathContext context, Set affectedRootSet)
		{
			// The root is added before rename is called, so it is already in the set even if the
			// rename throws.
			affectedRootSet.add((MutableNodeInfo)node.getRoot());
			((MutableNodeInfo)node).rename(newName, inherit);
			int nodeKind = node.getNodeKind();
			// Kinds 1 and 2 are element and attribute; a processing instruction keeps its
			// annotation.
			if (nodeKind == 1 || nodeKind == 2)
			{
				((MutableNodeInfo)node).removeTypeAnnotation();
			}
		}

		public override NodeInfo getTargetNode()
		{
			return node;
		}

		public override int getApplyPhase()
		{
			return PHASE;
		}
	}
}
