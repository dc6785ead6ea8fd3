/*
 * Applies a queued attribute replacement: apply checks that the element is mutable, records its
 * root in the shared affected-root set, removes the old attribute, adds each new attribute in the
 * map's iteration order, and then clears the element's type annotation. The getters expose the
 * stored attribute data without copying it.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using java.lang;
using java.util;

namespace com.weldelia.ee.update
{
	/// <summary>
	/// Replaces one attribute of an element with a set of new attributes, in phase 3. The element
	/// must be updateable.
	/// </summary>
	public class ReplaceAttributeAction : PendingUpdateAction
	{
		private NodeInfo element;

		private NodeInfo oldAttribute;

		private AttributeMap newAttributes;

		private bool inherit;

		public virtual NodeInfo getOldAttribute()
		{
			return oldAttribute;
		}

		public virtual AttributeMap getNewAttributes()
		{
			return newAttributes;
		}

		public virtual bool isInheritNamespaces()
		{
			return inherit;
		}

		[LineNumberTable(new byte[]
		{
			159,
			135,
			131,
			104,
			103,
			103,
			103,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ReplaceAttributeAction(NodeInfo element, NodeInfo oldAttribute, AttributeMap newAttributes, bool inherit)
		{
			this.element = element;
			this.oldAttribute = oldAttribute;
			this.newAttributes = newAttributes;
			this.inherit = inherit;
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[Signature("(Lnet/sf/saxon/expr/XPathContext;Ljava/util/Set<Lnet/sf/saxon/om/MutableNodeInfo;>;)V")]
		[LineNumberTable(new byte[]
		{
			3,
			109,
			144,
			183,
			118,
			108,
			127,
			4,
			103,
			103,
			104,
			104,
			121,
			144,
			127,
			23,
			101,
			114
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void apply(XPathContext context, Set affectedRootSet)
		{
			// This check runs before anything is recorded or changed, so a non-mutable element
			// leaves the root set and the tree untouched.
			if (!(element is MutableNodeInfo))
			{
				throw new XPathException("Attempting to update a non-updateable element");
			}
			// The root is added before the tree changes, so every document this action touched can
			// be revisited later.
			affectedRootSet.add((MutableNodeInfo)element.getRoot());
			((MutableNodeInfo)element).removeAttribute(oldAttribute);
			// An exception partway through this loop leaves the old attribute removed and any
			// attributes already added in place.
			Iterator iterator = newAttributes.iterator();
			// This loop ends only through the break when the iterator is exhausted, so it behaves
			// like a while-hasNext loop.
			while (true)
			{
				if (!iterator.hasNext())
				{
					break;
				}
				AttributeInfo attributeInfo = (AttributeInfo)iterator.next();
				NodeName nodeName = attributeInfo.getNodeName();
				SimpleType type = attributeInfo.getType();
				string value = attributeInfo.getValue();
				// Type, value and properties are passed to addAttribute unchanged.
				int properties = attributeInfo.getProperties();
				// Any remaining attribute with the same URI and local name aborts the update.
				// Attributes already added in this loop count too, so duplicates inside
				// newAttributes also fail.
				if (element.getAttributeValue(nodeName.getURI(), nodeName.getLocalPart()) != null)
				{
					throw new XPathException("Attempting to add an attribute that already exists");
				}
				((MutableNodeInfo)element).addAttribute(nodeName, type, CharSequence.Cast(value), properties, inherit);
			}
			((MutableNodeInfo)element).removeTypeAnnotation();
		}

		public override NodeInfo getTargetNode()
		{
			return element;
		}

		public override int getApplyPhase()
		{
			// This is phase 3, the same phase as ReplaceNodeAction, so it runs after the phase 0
			// renames.
			return 3;
		}
	}
}
