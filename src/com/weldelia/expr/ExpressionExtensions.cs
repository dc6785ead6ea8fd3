/*
 * Provides query-side extension types. StaticQueryContextPE keeps a configuration and an updating
 * flag, and the two parser extension classes add nothing of their own. ObjectLookupExpression
 * evaluates a lookup on an external object through the configuration's map view of that object.
 */
using com.weldelia.config;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.query;
using net.sf.saxon.value;

namespace com.weldelia.expr
{
    public class StaticQueryContextPE : StaticQueryContext
    {
        private readonly ProfessionalConfiguration config;
        private readonly bool updating;

        public StaticQueryContextPE(ProfessionalConfiguration config, bool updating)
        {
            this.config = config;
            this.updating = updating;
        }
    }

    public class XQueryParserExtensionPE : ParserExtension
    {
    }

    public class SaxonSyntaxExtension : ParserExtension
    {
    }

    // lhs?rhs where lhs is an external object: the entry named by rhs in the object's method map.
    public class ObjectLookupExpression : Expression
    {
        private readonly Expression lhs;
        private readonly Expression rhs;

        public ObjectLookupExpression(Expression lhs, Expression rhs)
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            // Only one item of the left side is evaluated; an empty left side gives an empty
            // result without evaluating the key.
            Item item = this.lhs.evaluateItem(context);
            if (item == null)
                return EmptySequence.getInstance().iterate();
            ObjectValue value = item as ObjectValue ?? throw new net.sf.saxon.trans.XPathException("The left-hand side of a lookup is not an external object", "XPTY0004", context);
            // The key is always the string value of the right side, so a number 3 looks up the
            // entry named "3".
            StringValue key = new StringValue(this.rhs.evaluateItem(context).getStringValueCS());
            // An entry missing from the map yields the empty sequence rather than an error.
            Sequence entry = context.getConfiguration().externalObjectAsMap(value, key.getStringValue()).get(key);
            return (entry ?? EmptySequence.getInstance()).iterate();
        }
    }
}
