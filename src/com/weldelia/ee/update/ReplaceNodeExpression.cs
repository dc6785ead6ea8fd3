/*
 * Builds the pending update for replacing one node, either an attribute or another kind of node.
 * typeCheck applies two static checks to the target, each tagged with its own error code.
 * evaluatePendingUpdates repeats the checks at run time and adds one ReplaceAttributeAction or
 * ReplaceNodeAction to the pending update list; the method itself changes no node. For an
 * attribute target, the replacement attributes are gathered into an AttributeMap. For any other
 * target, the replacement items are copied into a temporary tree made by the parent's own builder,
 * and the children of that tree's root become the new nodes.
 */
using System.Runtime.CompilerServices;
using com.weldelia.ee.validate;
using java.util;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.@event;
using net.sf.saxon.om;
using net.sf.saxon.trace;
using net.sf.saxon.trans;
using net.sf.saxon.tree.iter;
using net.sf.saxon.tree.linked;
using net.sf.saxon.type;
using net.sf.saxon.value;
using IKVM.Attributes;

#pragma warning disable 109

namespace com.weldelia.ee.update
{
	public class ReplaceNodeExpression : BasicUpdatingExpression
	{
		/// <summary>
		/// Both operands are exposed through operands(), so generic walks over the expression tree
		/// reach the target and the replacement.
		/// </summary>
		private Operand targetOp;

		private Operand replacementOp;

		/// <summary>
		/// When this equals 4, or the parent is untyped, evaluation takes the untyped path:
		/// attributes get the fixed type gub with no ID or IDREF flags, and other content passes
		/// through a SkipValidator.
		/// </summary>
		private int constructionMode;

		/// <summary>
		/// Handed unchanged to every action this expression creates, and kept by copy().
		/// </summary>
		private bool inherit;

		[LineNumberTable(new byte[] { 159, 131, 99, 104, 114, 114, 103, 103 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReplaceNodeExpression(Expression target, Expression replacement, int constructionMode, bool inherit)
		{
			targetOp = new Operand(this, target, OperandRole.dqk);
			replacementOp = new Operand(this, replacement, OperandRole.dqq);
			this.constructionMode = constructionMode;
			this.inherit = inherit;
		}

		[LineNumberTable(57)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual Expression getTargetExp()
		{
			return targetOp.getChildExpression();
		}

		[LineNumberTable(new byte[] { 11, 110 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setTargetExp(Expression targetExpression)
		{
			targetOp.setChildExpression(targetExpression);
		}

		[LineNumberTable(65)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual Expression getReplacementExp()
		{
			return replacementOp.getChildExpression();
		}

		public virtual bool isInheritNamespaces()
		{
			return inherit;
		}

		[LineNumberTable(new byte[] { 19, 110 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setReplacementExp(Expression replacement)
		{
			replacementOp.setChildExpression(replacement);
		}

		[Signature("()Ljava/lang/Iterable<Lnet/sf/saxon/expr/Operand;>;")]
		[LineNumberTable(84)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override java.lang.Iterable operands()
		{
			return operandList(new Operand[2] { targetOp, replacementOp });
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[LineNumberTable(new byte[]
		{
			65, 232, 71, 109, 110, 107, 153, 110,
			107, 121
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
		{
			// Children are checked first, so the static checks below wrap the target that has
			// already been checked.
			typeCheckChildren(visitor, contextInfo);
			TypeChecker typeChecker = visitor.getConfiguration().getTypeChecker(false);
			// Each check gets a fresh RoleDiagnostic so that it reports its own error code:
			// XUDY0027 against hjb, then XUTY0008 against his. The second check wraps the result
			// of the first, so a target failing both reports XUDY0027.
			RoleDiagnostic roleDiagnostic = new RoleDiagnostic(10, "replace", 0);
			roleDiagnostic.setErrorCode("XUDY0027");
			setTargetExp(typeChecker.staticTypeCheck(getTargetExp(), SequenceType.hjb, roleDiagnostic, visitor));
			roleDiagnostic = new RoleDiagnostic(10, "replace", 0);
			roleDiagnostic.setErrorCode("XUTY0008");
			setTargetExp(typeChecker.staticTypeCheck(getTargetExp(), SequenceType.his, roleDiagnostic, visitor));
			return this;
		}

		[LineNumberTable(new byte[] { 93, 97, 159, 10, 103 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Expression copy(RebindingMap rebindings)
		{
			// Both operands are copied with the same rebinding map, so variable references inside
			// them stay consistent in the copy; mode and inherit flag carry over unchanged.
			ReplaceNodeExpression replaceNodeExpression = new ReplaceNodeExpression(getTargetExp().copy(rebindings), getReplacementExp().copy(rebindings), constructionMode, inherit);
			ExpressionTool.copyLocationInfo(this, replaceNodeExpression);
			return replaceNodeExpression;
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[LineNumberTable(new byte[]
		{
			110, 109, 127, 11, 108, 108, 103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void export(ExpressionPresenter @out)
		{
			// The output is one element carrying the mode as an attribute, followed by the target
			// and the replacement in operand order.
			@out.startElement("replaceNodes", this);
			@out.emitAttribute("constructionMode", $"{constructionMode}");
			getTargetExp().export(@out);
			getReplacementExp().export(@out);
			@out.endElement();
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[LineNumberTable(new byte[]
		{
			160, 65, 102, 114, 99, 112, 108, 135, 103, 101,
			145, 109, 136, 101, 145, 109, 136, 104, 100, 145,
			109, 136, 105, 145, 109, 136, 103, 110, 135, 111,
			126, 100, 177, 109, 168, 137, 99, 124, 137, 110,
			127, 16, 138, 105, 202, 159, 60, 133, 127, 10,
			104, 141, 133, 142, 108, 120, 177, 109, 136, 171,
			139, 121, 104, 255, 2, 69, 229, 60, 98, 109,
			104, 232, 69, 110, 104, 147, 105, 104, 114, 137,
			132, 124, 174, 124, 137, 103, 136, 122, 105, 115,
			130, 103, 135, 105, 106, 105, 105, 105, 105, 51,
			200, 117, 104, 255, 2, 69, 226, 60, 98, 109,
			104, 200
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
		{
			// Filled only on the non-attribute path, with every replacement item, before any node
			// is built.
			ArrayList arrayList = new ArrayList();
			// An empty target yields null here and is rejected at once with XUDY0027.
			NodeInfo nodeInfo = (NodeInfo)getTargetExp().evaluateItem(context);
			if (nodeInfo == null)
			{
				XPathException ex = new XPathException("Target of replace expression must not be empty", "XUDY0027");
				ex.setLocation(getLocation());
				throw ex;
			}
			switch (nodeInfo.getNodeKind())
			{
			case 13:
			{
				XPathException ex = new XPathException("Target of replace expression must not be a namespace node", "XUTY0008");
				ex.setLocation(getLocation());
				throw ex;
			}
			case 9:
			{
				XPathException ex = new XPathException("Target of replace expression must not be a document node", "XUTY0008");
				ex.setLocation(getLocation());
				throw ex;
			}
			}
			// The parent is the node the update changes, so it must exist and be mutable; the
			// casts to MutableNodeInfo below rely on these two checks.
			NodeInfo parent = nodeInfo.getParent();
			if (parent == null)
			{
				XPathException ex = new XPathException("Target node of replace expression has no parent", "XUDY0009");
				ex.setLocation(getLocation());
				throw ex;
			}
			if (!(parent is MutableNodeInfo))
			{
				XPathException ex = new XPathException("Target node of replace expression is not updateable", "SXUP0081");
				ex.setLocation(getLocation());
				throw ex;
			}
			// Kind 2 is an attribute, as the error messages here show; such a target may only be
			// replaced by attributes.
			if (nodeInfo.getNodeKind() == 2)
			{
				SequenceIterator iterator = getReplacementExp().iterate(context);
				AttributeMap attributes = EmptyAttributeMap.getInstance();
				while (true)
				{
					Item item = iterator.next();
					if (item == null)
					{
						break;
					}
					if (!(item is NodeInfo && ((NodeInfo)item).getNodeKind() == 2))
					{
						XPathException ex = new XPathException("The replacement nodes for an attribute must all be attributes", "XUTY0011");
						ex.setLocation(getLocation());
						throw ex;
					}
					NodeInfo attribute = (NodeInfo)item;
					// Flag bits are added only on the typed path: 2048 when the attribute is an ID
					// or is xml:id, and 4096 when it is an IDREF. For example, a typed xml:id
					// attribute gets 2048, while the same attribute under an untyped parent stays
					// 0.
					int properties = 0;
					SimpleType type;
					if (constructionMode == 4 || Untyped.getInstance().equals(parent.getSchemaType()))
					{
						type = BuiltInAtomicType.gub;
					}
					else
					{
						type = (SimpleType)attribute.getSchemaType();
						if (attribute.isId() || (attribute.getLocalPart() == "id" && attribute.getURI() == "http://www.w3.org/XML/1998/namespace"))
						{
							properties |= 2048;
						}
						if (attribute.isIdref())
						{
							properties |= 4096;
						}
					}
					// Only the name, type, string value and flags go into the map, so the new
					// attributes are built from values rather than taken over as nodes.
					NodeName nameOfNode = NameOfNode.makeName(attribute);
					string stringValue = attribute.getStringValue();
					// put hands back the map to keep, so the result is reassigned on each pass.
					attributes = attributes.put(new AttributeInfo(nameOfNode, type, stringValue, Loc.NONE, properties));
				}
				// The action receives the parent, the old attribute and the complete new set
				// together, so a single action covers the whole replacement.
				ReplaceAttributeAction replaceAttributeAction = new ReplaceAttributeAction(parent, nodeInfo, attributes, inherit);
				replaceAttributeAction.setOriginator(this);
				((PendingUpdateListImpl)pul).add(replaceAttributeAction);
			}
			else
			{
				// Every item is read before any tree is built, so an attribute anywhere in the
				// sequence raises XUTY0010 before any copying starts.
				SequenceIterator iterator = getReplacementExp().iterate(context);
				Item item;
				while ((item = iterator.next()) != null)
				{
					if (item is NodeInfo && ((NodeInfo)item).getNodeKind() == 2)
					{
						XPathException ex = new XPathException("An attribute node cannot replace a node that is not itself an attribute", "XUTY0010");
						ex.setLocation(getLocation());
						throw ex;
					}
					arrayList.add(item);
				}
				// An empty replacement still queues an action, with a zero-length array, so the
				// target is replaced by nothing.
				if (arrayList.isEmpty())
				{
					try
					{
						ReplaceNodeAction replaceNodeAction = new ReplaceNodeAction(new NodeImpl[0], (MutableNodeInfo)nodeInfo, inherit);
						replaceNodeAction.setOriginator(this);
						((PendingUpdateListImpl)pul).add(replaceNodeAction);
					}
					catch (XPathException ex)
					{
						// Errors raised while creating the action keep any location and context
						// they already have; otherwise they take this expression's location and
						// context before being rethrown.
						ex.maybeSetLocation(getLocation());
						ex.maybeSetContext(context);
						throw;
					}
				}
				else
				{
					// The builder comes from the parent, so the copies are made by the same tree
					// implementation that the parent belongs to.
					Builder builder = ((MutableNodeInfo)parent).newBuilder();
					Controller controller = context.getController();
					builder.setLineNumbering(controller.getConfiguration().isLineNumbering());
					PipelineConfiguration pipelineConfiguration = controller.makePipelineConfiguration();
					pipelineConfiguration.setXPathContext(context);
					pipelineConfiguration.setHostLanguage(getPackageData().getHostLanguage());
					builder.setPipelineConfiguration(pipelineConfiguration);
					Receiver receiver = builder;
					// This is the same untyped test used for attributes; in that case
					// SkipValidator sits in front of the builder so the copied content is not
					// validated.
					if (constructionMode == 4 || Untyped.getInstance().equals(parent.getSchemaType()))
					{
						receiver = new SkipValidator(builder);
					}
					// The calls must run in order (open, startDocument, one append per item,
					// endDocument, close) so that a temporary document root holds all copies and
					// getCurrentRoot can return it afterwards.
					TreeReceiver treeReceiver = new TreeReceiver(receiver);
					treeReceiver.setPipelineConfiguration(pipelineConfiguration);
					treeReceiver.open();
					treeReceiver.startDocument(0);
					Iterator members = arrayList.iterator();
					while (members.hasNext())
					{
						Item member = (Item)members.next();
						treeReceiver.append(member, Loc.NONE, 524288);
					}
					treeReceiver.endDocument();
					treeReceiver.close();
					NodeInfo currentRoot = builder.getCurrentRoot();
					// The child axis takes the children of the temporary root; these become the
					// replacement nodes in document order.
					AxisIterator axisIterator = currentRoot.iterateAxis(AxisInfo.CHILD);
					// The child list is materialised so that its length is known before the array
					// is allocated; the number of children need not equal the number of items
					// appended.
					SequenceExtent sequenceExtent = new SequenceExtent(axisIterator);
					int length = sequenceExtent.getLength();
					NodeInfo[] array = new NodeInfo[length];
					for (int i = 0; i < length; i++)
					{
						array[i] = (NodeInfo)sequenceExtent.itemAt(i);
					}
					try
					{
						ReplaceNodeAction replaceNodeAction = new ReplaceNodeAction(array, (MutableNodeInfo)nodeInfo, inherit);
						replaceNodeAction.setOriginator(this);
						((PendingUpdateListImpl)pul).add(replaceNodeAction);
					}
					catch (XPathException ex)
					{
						ex.maybeSetLocation(getLocation());
						ex.maybeSetContext(context);
						throw;
					}
				}
			}
		}

		public override string getExpressionName()
		{
			return "replaceNode";
		}
	}
}
