/*
 * Supplies XPath functions in the Saxon SQL namespace and the helpers they share: the connection
 * comes from the first argument, each result row becomes an XPath map, and XPath values are bound
 * to statement parameters.
 */
using net.sf.saxon.expr;
using net.sf.saxon.functions.registry;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace com.weldelia.functions.sql
{
    public class SQLFunctionSet : BuiltInFunctionSet
    {
        public SQLFunctionSet()
        {
            // query takes three or four arguments, and both arities go to SQLQueryFn.
            register("query", 3, typeof(SQLQueryFn));
            register("query", 4, typeof(SQLQueryFn));
            register("table", 2, typeof(SQLTableFn));
            register("prepared-query", 2, typeof(SQLPreparedQueryFn));
        }

        public override string getNamespace() => "http://saxon.sf.net/sql";

        /// <summary>
        /// Accepts only a first item that is an ObjectValue wrapping a Connection; anything else,
        /// an empty argument included, raises XPTY0004.
        /// </summary>
        public static object expectConnection(Sequence arg, XPathContext context) =>
            arg.head() is ObjectValue o && o.getObject() is java.sql.Connection c ? c : throw new net.sf.saxon.trans.XPathException("The first argument is not a SQL connection", "XPTY0004", context);

        public static java.util.List sqlQueryResult(object resultSet)
        {
            var rs = (java.sql.ResultSet)resultSet;
            java.sql.ResultSetMetaData md = rs.getMetaData();
            var rows = new java.util.ArrayList();
            while (rs.next())
            {
                var row = new DictionaryMap();
                for (int c = 1; c <= md.getColumnCount(); c++)
                {
                    // Only long, double and string values are kept; for any other value, SQL NULL
                    // included, the column's key is left out, so a row (3, NULL) gives a map with
                    // one entry.
                    Sequence v = rs.getObject(c) switch { long l => new Int64Value(l), double d => new DoubleValue(d), string s => new StringValue(java.lang.CharSequence.Cast(s)), _ => null };
                    if (v != null) row.initialPut(md.getColumnLabel(c), v);
                }
                rows.add(row);
            }
            return rows;
        }

        public static void supplyParameters(java.sql.ParameterMetaData metaData, SequenceType[] argumentTypes)
        {
            for (int i = 0; i < argumentTypes.Length; i++) argumentTypes[i] = SequenceType.makeSequenceType(AnyItemType.getInstance(), 16384);
        }

        /// <summary>
        /// Only the first item is bound: empty gives SQL NULL, an integer gives a long, other
        /// numerics give a double (xs:decimal 2.5 gives 2.5), and anything else gives its string
        /// value; IntegerValue must be tested before NumericValue, since integers are numeric too.
        /// </summary>
        public static void setSqlStatementParam(java.sql.PreparedStatement statement, int index, Sequence value, XPathContext context) =>
            statement.setObject(index, value.head() switch { null => null, IntegerValue i => i.longValue(), NumericValue n => (object)n.getDoubleValue(), Item v => v.getStringValue() });
    }
}
