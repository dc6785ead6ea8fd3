/*
 * Compiles and runs a rename of one node. The target operand yields the node, and the name operand
 * yields the new name as a string or QName. typeCheck wraps both operands in static type checks
 * and rejects a name type that can match none of the allowed atomic types. At run time
 * evaluatePendingUpdates resolves the name into a prefix, URI and local part, and checks the node
 * kind and the namespace rules. It then adds a RenameAction to the pending update list instead of
 * changing the node itself.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.trace;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using java.io;
using java.lang;

namespace com.weldelia.ee.update
{
	public class RenameExpression : BasicUpdatingExpression
	{
		/// <summary>
		/// Resolves prefixes only for names supplied as strings; a copy shares this same resolver
		/// object.
		/// </summary>
		private NamespaceResolver nsContext;

		/// <summary>
		/// Used only for unprefixed string names of elements. A null argument is stored as an empty
		/// string, so this field is never null.
		/// </summary>
		private string defaultNamespace;

		private Operand nameOp;

		private Operand targetOp;

		private bool inherit;

		[LineNumberTable(new byte[]
		{
			159,
			133,
			67,
			104,
			114,
			114,
			103,
			115,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenameExpression(Expression target, Expression name, NamespaceResolver nsContext, string defaultNamespace, bool inherit)
		{
			nameOp = new Operand(this, name, OperandRole.dqq);
			targetOp = new Operand(this, target, OperandRole.dqk);
			this.nsContext = nsContext;
			this.defaultNamespace = ((defaultNamespace != null) ? defaultNamespace : "");
			this.inherit = inherit;
		}

		[LineNumberTable(45)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual Expression getTargetExp()
		{
			return targetOp.getChildExpression();
		}

		[LineNumberTable(new byte[]
		{
			159,
			191,
			110
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setTargetExp(Expression targetExpression)
		{
			targetOp.setChildExpression(targetExpression);
		}

		[LineNumberTable(53)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual Expression getNameExp()
		{
			return nameOp.getChildExpression();
		}

		[LineNumberTable(new byte[]
		{
			7,
			110
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setNameExp(Expression nameExpression)
		{
			nameOp.setChildExpression(nameExpression);
		}

		[Signature("()Ljava/lang/Iterable<Lnet/sf/saxon/expr/Operand;>;")]
		[LineNumberTable(72)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Iterable operands()
		{
			// The target comes before the name, which is the same order export writes them in.
			return operandList(new Operand[2]
			{
				targetOp,
				nameOp
			});
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[LineNumberTable(new byte[]
		{
			52,
			232,
			69,
			109,
			110,
			107,
			153,
			110,
			107,
			217,
			142,
			107,
			121,
			108,
			109,
			124,
			116,
			108,
			108,
			108,
			104,
			109,
			136
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
		{
			typeCheckChildren(visitor, contextInfo);
			TypeChecker typeChecker = visitor.getConfiguration().getTypeChecker(false);
			RoleDiagnostic roleDiagnostic = new RoleDiagnostic(10, "insert", 1);
			roleDiagnostic.setErrorCode("XUDY0027");
			// The target is checked twice: first against SequenceType.hjb under XUDY0027, then
			// against SequenceType.his under XUTY0012. Each check replaces the operand with the
			// checked expression.
			setTargetExp(typeChecker.staticTypeCheck(getTargetExp(), SequenceType.hjb, roleDiagnostic, visitor));
			roleDiagnostic = new RoleDiagnostic(10, "rename", 0);
			roleDiagnostic.setErrorCode("XUTY0012");
			setTargetExp(typeChecker.staticTypeCheck(getTargetExp(), SequenceType.his, roleDiagnostic, visitor));
			RoleDiagnostic nameRoleDiagnostic = new RoleDiagnostic(10, "rename", 1);
			nameRoleDiagnostic.setErrorCode("XPTY0004");
			setNameExp(typeChecker.staticTypeCheck(getNameExp(), SequenceType.hhf, nameRoleDiagnostic, visitor));
			TypeHierarchy typeHierarchy = visitor.getConfiguration().getTypeHierarchy();
			ItemType itemType = getNameExp().getItemType();
			// A static error is raised only when the name's item type has Affinity.gsm with all
			// three of gtl, gub and gtz. If the type could match any one of them, the check is
			// left to the instanceof tests in evaluatePendingUpdates.
			if (typeHierarchy.relationship(itemType, BuiltInAtomicType.gtl) == Affinity.gsm && typeHierarchy.relationship(itemType, BuiltInAtomicType.gub) == Affinity.gsm && typeHierarchy.relationship(itemType, BuiltInAtomicType.gtz) == Affinity.gsm)
			{
				XPathException ex = new XPathException("The new name must be a string, QName, or untypedAtomic");
				ex.setErrorCode("XPTY0004");
				ex.setIsTypeError(true);
				ex.setLocation(getLocation());
				throw ex;
			}
			return this;
		}

		[LineNumberTable(new byte[]
		{
			97,
			127,
			17,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Expression copy(RebindingMap rebindings)
		{
			// The child expressions are copied with the rebindings, while the resolver, default
			// namespace and flag are passed to the copy unchanged.
			RenameExpression renameExpression = new RenameExpression(getTargetExp().copy(rebindings), getNameExp().copy(rebindings), nsContext, defaultNamespace, inherit);
			ExpressionTool.copyLocationInfo(this, renameExpression);
			return renameExpression;
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[LineNumberTable(new byte[]
		{
			111,
			109,
			104,
			144,
			108,
			108,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void export(ExpressionPresenter @out)
		{
			@out.startElement("rename", this);
			if (inherit)
			{
				@out.emitAttribute("flags", "i");
			}
			getTargetExp().export(@out);
			getNameExp().export(@out);
			@out.endElement();
		}

		[Throws(new string[] { "net.sf.saxon.trans.XPathException" })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
		{
			NodeInfo nodeInfo = (NodeInfo)getTargetExp().evaluateItem(context);
			// Only a mutable node can be renamed; any other node fails with SXUP0081 before the
			// name is evaluated.
			if (!(nodeInfo is MutableNodeInfo))
			{
				XPathException ex = new XPathException("Node to be renamed is not an updateable node", "SXUP0081");
				ex.setLocation(getLocation());
				throw ex;
			}
			int nodeKind = nodeInfo.getNodeKind();
			// Kinds 1, 2 and 7 are element, attribute and processing instruction, as the error
			// text states; any other kind fails with XUTY0012.
			if (nodeKind != 1 && nodeKind != 2 && nodeKind != 7)
			{
				XPathException ex = new XPathException("Node to be renamed is not an element, attribute, or processing-instruction", "XUTY0012");
				ex.setLocation(getLocation());
				throw ex;
			}
			AtomicValue atomicValue = (AtomicValue)getNameExp().evaluateItem(context);
			string prefix;
			string localName;
			string uri;
			if (atomicValue is StringValue)
			{
				try
				{
					// Splits a lexical QName into prefix and local part: "p:item" gives "p" and
					// "item". A malformed name throws QNameException, which is reported as
					// XQDY0074.
					string[] parts = NameChecker.getQNameParts(atomicValue.getStringValueCS());
					prefix = parts[0];
					localName = parts[1];
				}
				catch (QNameException e)
				{
					XPathException ex = new XPathException(new StringBuilder().append("Invalid node name. ").append(e.getMessage()).toString(), "XQDY0074", getLocation());
					ex.setXPathContext(context);
					throw ex;
				}
				if (prefix.Length == 0)
				{
					// An unprefixed string takes the default namespace only for an element. For
					// example, "item" given to an attribute or processing instruction gets an
					// empty URI.
					uri = ((nodeKind != 1) ? "" : defaultNamespace);
				}
				else
				{
					uri = nsContext.getURIForPrefix(prefix, true);
					if (uri == null)
					{
						XPathException ex = new XPathException(new StringBuilder().append("Undeclared prefix in new node name: ").append(prefix).toString(), "XQDY0074", getLocation());
						ex.setXPathContext(context);
						throw ex;
					}
				}
			}
			else if (atomicValue is QNameValue)
			{
				localName = ((QNameValue)atomicValue).getLocalName();
				uri = ((QNameValue)atomicValue).getNamespaceURI();
				prefix = ((QNameValue)atomicValue).getPrefix();
			}
			else
			{
				XPathException ex = new XPathException("Computed element name has incorrect type");
				ex.setErrorCode("XPTY0004");
				ex.setIsTypeError(true);
				ex.setXPathContext(context);
				ex.setLocation(getLocation());
				throw ex;
			}
			// A name with an empty URI never keeps a prefix, even one that a QName value supplied.
			if (uri.Length == 0)
			{
				prefix = "";
			}
			// The prefix xmlns is swapped for x-xmlns, so the new name never carries xmlns as its
			// prefix.
			if (prefix.Equals("xmlns"))
			{
				prefix = "x-xmlns";
			}
			XPathException namespaceError;
			if (nodeKind == 7 && (prefix.Length > 0 || uri.Length > 0))
			{
				namespaceError = new XPathException("Processing instruction cannot be in a namespace");
				namespaceError.setErrorCode("XUDY0025");
				namespaceError.setIsTypeError(true);
				namespaceError.setXPathContext(context);
				namespaceError.setLocation(getLocation());
				throw namespaceError;
			}
			FingerprintedQName fingerprintedQName = new FingerprintedQName(prefix, uri, localName);
			// Conflicts are checked against the bindings of the element itself or of an
			// attribute's parent; for a processing instruction the check is skipped.
			NodeInfo namespaceNode = nodeInfo;
			if (nodeKind == 2)
			{
				namespaceNode = nodeInfo.getParent();
			}
			else if (nodeKind == 7)
			{
				namespaceNode = null;
			}
			// An unprefixed attribute skips the check, while for an element even the empty prefix
			// is looked up.
			if (namespaceNode != null && (nodeKind == 1 || prefix.Length != 0))
			{
				NamespaceMap allNamespaces = namespaceNode.getAllNamespaces();
				string existingUri = allNamespaces.getURIForPrefix(prefix, true);
				// A conflict needs the prefix to be bound already to a different, non-empty URI.
				// With p bound to A, renaming to p:x in namespace B fails with XUDY0023, while p:x
				// in A passes.
				if (existingUri != null && existingUri.Length != 0 && !existingUri.Equals(uri))
				{
					namespaceError = new XPathException("New name conflicts with existing namespace binding");
					namespaceError.setErrorCode("XUDY0023");
					namespaceError.setIsTypeError(true);
					namespaceError.setXPathContext(context);
					namespaceError.setLocation(getLocation());
					throw namespaceError;
				}
			}
			try
			{
				// The node is not changed here: a RenameAction carrying the node, name and flag is
				// added to the list, which must be a PendingUpdateListImpl.
				RenameAction renameAction = new RenameAction(nodeInfo, fingerprintedQName, inherit);
				renameAction.setOriginator(this);
				((PendingUpdateListImpl)pul).add(renameAction);
			}
			catch (XPathException ex)
			{
				// The location and context are filled in only if the exception lacks them, and the
				// same exception is then rethrown.
				ex.maybeSetLocation(getLocation());
				ex.maybeSetContext(context);
				throw;
			}
		}

		public override string getExpressionName()
		{
			return "rename";
		}
	}
}
