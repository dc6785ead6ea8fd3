/*
 * Runs the SQL extension functions against a temporary SQLite database. The constructor writes a
 * four-row books table through Microsoft.Data.Sqlite, then opens the same file over JDBC and wraps
 * that connection as an ObjectValue, which every test passes as the first argument. Functions are
 * made from SQLFunctionSet by name and arity and called with a shared XPathContext. Rows come back
 * as maps keyed by column name, which Rows flattens to strings. The tests cover query, table,
 * prepared-query, error reporting and the translation of XPath predicates into WHERE clauses.
 */
using System.Collections.Generic;
using com.weldelia.functions.sql;
using Microsoft.Data.Sqlite;
using net.sf.saxon.expr;
using net.sf.saxon.functions.registry;
using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using Xunit;
using static Weldelia.Tests.ConfigurationTests;

namespace Weldelia.Tests
{
    public class SqlTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own context and its own
        /// database file.
        /// </summary>
        private readonly XPathContext context = NewContext(NewConfig());
        private readonly Sequence connection;

        public SqlTests()
        {
            // GetTempFileName creates an empty file, and SQLite opens an empty file as a new
            // database, so CREATE TABLE succeeds on it.
            string path = System.IO.Path.GetTempFileName();
            // The ADO.NET connection is disposed before the JDBC connection opens, so every insert
            // has finished before the functions read the file.
            using (var c = new SqliteConnection("Data Source=" + path))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "CREATE TABLE books(title TEXT, year INTEGER)";
                cmd.ExecuteNonQuery();
                // One command is reused for all rows. Its parameters are cleared on each pass so
                // that each insert binds only its own title and year.
                cmd.CommandText = "INSERT INTO books VALUES ($t, $y)";
                // TableIteratesEveryRow expects rows in this insertion order: Dune, Neverwhere,
                // Anathem, Piranesi.
                foreach (var (t, y) in new[] { ("Dune", 1965), ("Neverwhere", 1996), ("Anathem", 2008), ("Piranesi", 2020) })
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("$t", t);
                    cmd.Parameters.AddWithValue("$y", y);
                    cmd.ExecuteNonQuery();
                }
            }
            // The java.sql connection is wrapped as an ObjectValue so that it can be passed as an
            // XPath argument.
            connection = new ObjectValue(java.sql.DriverManager.getConnection("jdbc:sqlite:" + path));
        }

        /// <summary>
        /// Makes the function with arity equal to the argument count, then calls it. For example,
        /// Call("table", connection, Str("books")) makes and calls table with arity 2.
        /// </summary>
        private Sequence Call(string name, params Sequence[] args) => new SQLFunctionSet().makeFunction(name, args.Length).call(context, args);

        private static List<string> Rows(Sequence result, string column)
        {
            var list = new List<string>();
            // Stops at the first item that is not a map, including the null at the end. For each
            // map it takes the first item of the named column as a string. A column absent from
            // the map adds null, so the counts still match the rows.
            for (SequenceIterator i = result.iterate(); i.next() is MapItem m;) list.Add(m.get((AtomicValue)Str(column))?.head().getStringValue());
            return list;
        }

        [Fact]
        public void QueryGivesOneMapPerMatchingRow()
        {
            // Reaches the query function through OnDemandFunctionSet, by namespace, local name and
            // arity 4, rather than by constructing SQLFunctionSet as Call does.
            var f = new OnDemandFunctionSet(NewConfig(), "http://saxon.sf.net/sql", typeof(SQLFunctionSet).FullName)
                .getFunctionItem(new SymbolicName.F(new StructuredQName("sql", "http://saxon.sf.net/sql", "query"), 4), null);
            // The arguments are the connection, the table, a two-item column sequence and a
            // condition. Only Anathem (2008) and Piranesi (2020) have a year above 2000.
            Sequence result = f.call(context, new[] { connection, Str("books"), new SequenceExtent(new List<Item> { (Item)Str("title"), (Item)Str("year") }), Str("year > 2000") });
            Assert.Equal(new[] { "Anathem", "Piranesi" }, Rows(result, "title"));
            // Integer columns read through getStringValue, so 2008 becomes "2008".
            Assert.Equal(new[] { "2008", "2020" }, Rows(result, "year"));
            // The three-argument form has no condition, so all four rows come back.
            Assert.Equal(4, Rows(Call("query", connection, Str("books"), Str("title")), "title").Count);
        }

        [Fact]
        public void TableIteratesEveryRow()
        {
            Sequence table = Call("table", connection, Str("books"));
            Assert.Equal(new[] { "Dune", "Neverwhere", "Anathem", "Piranesi" }, Rows(table, "title"));
            // The first map is Dune's, and its year entry holds 1965.
            Assert.Equal("1965", ((MapItem)table.head()).get((AtomicValue)Str("year")).head().getStringValue());
        }

        [Fact]
        public void PreparedQueryRebindsItsPlaceholderOnEachCall()
        {
            // The quoted '?' is a literal and not a placeholder, so the returned function has
            // arity 1, and column q comes back as the single character "?".
            var f = (Function)Call("prepared-query", connection, Str("SELECT title, year, year / 2.0 AS half, NULL AS none, '?' AS q FROM books WHERE year > ?"));
            Assert.Equal(1, f.getArity());
            // Each call binds its argument again: 2000 selects two rows and 1990 selects three.
            Sequence rows = f.call(context, new Sequence[] { new Int64Value(2000) });
            Assert.Equal(new[] { "Anathem", "Piranesi" }, Rows(rows, "title"));
            Assert.Equal(new[] { "Neverwhere", "Anathem", "Piranesi" }, Rows(f.call(context, new Sequence[] { new Int64Value(1990) }), "title"));
            var row = (MapItem)rows.head();
            // INTEGER columns come back as Int64Value. year / 2.0 comes back as a DoubleValue, for
            // example 2008 / 2.0 = 1004.0. A NULL column leaves no entry in the map.
            Assert.IsType<Int64Value>(row.get((AtomicValue)Str("year")));
            Assert.Equal(1004.0, ((DoubleValue)row.get((AtomicValue)Str("half"))).getDoubleValue());
            Assert.Null(row.get((AtomicValue)Str("none")));
            Assert.Equal("?", row.get((AtomicValue)Str("q")).head().getStringValue());
        }

        [Fact]
        public void FailuresAreSqlErrors()
        {
            // Column nope does not exist, so preparing the query fails. The message puts the
            // underlying error between the function prefix and the generated SQL in braces.
            var e = Assert.Throws<XPathException>(() => Call("query", connection, Str("books"), Str("nope"), Str("year > 2000")));
            Assert.Equal("SXSQ0004", e.getErrorCodeLocalPart());
            Assert.StartsWith("sql:query failed: ", e.getMessage());
            Assert.EndsWith(" Failed to prepare query {SELECT nope FROM books WHERE year > 2000}", e.getMessage());
            // An unknown table gives the same SXSQ0004 code, with a message that names the table.
            e = Assert.Throws<XPathException>(() => Call("table", connection, Str("shelves")));
            Assert.Equal(("SXSQ0004", "sql:table() failed: table shelves does not exist"), (e.getErrorCodeLocalPart(), e.getMessage()));
            e = Assert.Throws<XPathException>(() => Call("prepared-query", connection, Str("SELEKT ?")));
            Assert.Equal("SXSQ0004", e.getErrorCodeLocalPart());
            Assert.Contains("Failed to prepare query {SELEKT ?}", e.getMessage());
            // A string passed where the connection belongs is a type error, XPTY0004, not an SQL
            // error.
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => Call("table", Str("books"), Str("books"))).getErrorCodeLocalPart());
            // The condition has a placeholder but query supplies no value for it, so the query
            // fails when it runs.
            e = Assert.Throws<XPathException>(() => Call("query", connection, Str("books"), Str("title"), Str("year > ?")));
            Assert.Equal("SXSQ0004", e.getErrorCodeLocalPart());
            Assert.StartsWith("sql:query() failed: Must add values for the following parameters", e.getMessage());
            // Two placeholders give arity 2, so calls with 1 or 3 arguments are rejected with
            // XPTY0004.
            var f = (Function)Call("prepared-query", connection, Str("SELECT title FROM books WHERE year > ? AND year < ?"));
            Assert.All(new[] { 1, 3 }, n => Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => f.call(context, new Sequence[n])).getErrorCodeLocalPart()));
        }

        [Fact]
        public void WhereClauseWritesStringLiteralsAsParameters()
        {
            // Col looks up a key on the context item, and makeWhereClause writes that lookup as a
            // bare column name.
            Expression Col(string c) => new LookupExpression(new ContextItemExpression(), new StringLiteral(c));
            var title = new StringLiteral("X");
            var year = new ValueComparison(Col("year"), 52, new Literal(new Int64Value(2000)));
            var not = new SystemFunctionCall(XPath31FunctionSet.getInstance().makeFunction("not", 1), new Expression[] { year });
            var sb = new java.lang.StringBuilder();
            var ps = new java.util.ArrayList();
            // Returns true when the whole tree was translated. The integer literal is written
            // inline, while the string literal is written as a placeholder and the literal itself
            // is added to ps.
            Assert.True(SQLPreparedQueryFn.makeWhereClause(new OrExpression(new AndExpression(year, new ValueComparison(Col("title"), 50, title)), not), sb, ps));
            // Spacing is part of the expected text: OR and NOT carry doubled spaces, and the
            // placeholder is written as " ? ".
            Assert.Equal("(year>2000 AND title= ?  OR  NOT (year>2000))", sb.toString());
            Assert.Equal(1, ps.size());
            Assert.Same(title, ps.get(0));
            // Only sb is replaced. ps still holds the earlier literal, and this tree adds none.
            sb = new java.lang.StringBuilder();
            Assert.True(SQLPreparedQueryFn.makeWhereClause(new AndExpression(new OrExpression(year, not), year), sb, ps));
            // In both results an OR is wrapped in parentheses and an AND is not, so here only the
            // inner OR is parenthesised.
            Assert.Equal("(year>2000 OR  NOT (year>2000)) AND year>2000", sb.toString());
        }
    }
}
