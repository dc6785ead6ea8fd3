using System.ComponentModel;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using net.sf.saxon.expr;
using net.sf.saxon.functions;
using net.sf.saxon.om;
using net.sf.saxon.regex;
using net.sf.saxon.trans;
using net.sf.saxon.value;

namespace com.weldelia.functions.extfn 
{
	public class ReplaceWith : RegexFunction
	{
		[LineNumberTable(new byte[]
		{
			159, 178, 110, 153, 101, 103, 106, 127, 0, 131, 
			111, 239, 73, 105, 127, 12
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"net.sf.saxon.trans.XPathException"
		})]
		public virtual global::net.sf.saxon.value.StringValue call(global::net.sf.saxon.expr.XPathContext context, global::net.sf.saxon.om.Sequence[] arguments)
		{
			global::net.sf.saxon.value.StringValue input = (global::net.sf.saxon.value.StringValue)arguments[0].head();
			// An empty input sequence is treated as the empty string.
			global::java.lang.CharSequence str = (input != null) ? input.getStringValueCS() : global::java.lang.CharSequence.Cast("");
			// With three arguments, an empty flags string is added as the fourth, so
			// getRegularExpression always sees four arguments.
			if (arguments.Length == 3)
			{
				global::net.sf.saxon.om.Sequence[] array = new global::net.sf.saxon.om.Sequence[4];
				global::java.lang.System.arraycopy(arguments, 0, array, 0, 3);
				array[3] = new global::net.sf.saxon.value.StringValue(global::java.lang.CharSequence.Cast(""));
				arguments = array;
			}
			global::net.sf.saxon.om.Function replacementGetter = (global::net.sf.saxon.om.Function)arguments[2].head();
			global::java.util.function.Function replacer = new global::com.weldelia.functions.extfn.ReplaceWith.ReplacementFunction(replacementGetter, context);
			// Called after the padding above, so arguments always holds four entries here.
			global::net.sf.saxon.regex.RegularExpression regEx = this.getRegularExpression(arguments);
			return global::net.sf.saxon.value.StringValue.makeStringValue(regEx.replaceWith(str, replacer));
		}

		[LineNumberTable(new byte[]
		{
			159, 130, 74, 127, 9, 127, 32, 98
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Modifiers(Modifiers.Private | Modifiers.Static | Modifiers.Synthetic)]
		private static global::java.lang.CharSequence getReplacement(global::net.sf.saxon.om.Function replacementGetter, global::net.sf.saxon.expr.XPathContext context, global::java.lang.CharSequence str)
		{
			try
			{
				// The callback gets the matched text as its single argument; only the first item
				// of its result is used, and an empty result makes head() null.
				return replacementGetter.call(context, new global::net.sf.saxon.om.Sequence[]
				{
					new global::net.sf.saxon.value.StringValue(str)
				}).head().getStringValueCS();
			}
			catch (global::net.sf.saxon.trans.XPathException error)
			{
				// An error raised in the callback comes out as an unchecked AssertionError, not as
				// an XPathException.
				throw new global::java.lang.AssertionError(error);
			}
		}

		[LineNumberTable(17)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReplaceWith()
		{
		}

		/// <summary>
		/// A pattern that can match the empty string is rejected, since replacing zero-length
		/// matches would put a replacement between every character.
		/// </summary>
		protected internal override bool allowRegexMatchingEmptyString()
		{
			return false;
		}

		[LineNumberTable(17)]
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

		[SpecialName]
		private sealed class ReplacementFunction : global::java.util.function.Function
		{
			private readonly global::net.sf.saxon.om.Function replacementGetter;

			private readonly global::net.sf.saxon.expr.XPathContext context;

			internal ReplacementFunction(global::net.sf.saxon.om.Function replacementGetter, global::net.sf.saxon.expr.XPathContext context)
			{
				this.replacementGetter = replacementGetter;
				this.context = context;
			}

			public object apply(object matched)
			{
				return ReplaceWith.getReplacement(this.replacementGetter, this.context, global::java.lang.CharSequence.Cast(matched)).ToObject();
			}

			[SpecialName]
			public global::java.util.function.Function compose(global::java.util.function.Function before)
			{
				return global::java.util.function.Function.__DefaultMethods.compose(this, before);
			}

			[SpecialName]
			public global::java.util.function.Function andThen(global::java.util.function.Function after)
			{
				return global::java.util.function.Function.__DefaultMethods.andThen(this, after);
			}
		}
	}
}
