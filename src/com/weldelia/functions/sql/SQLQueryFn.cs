/*
 * Implements an XPath extension function that builds a SELECT statement from a table name, a
 * sequence of column names and an optional filter. It runs that statement over a connection taken
 * from the first argument and returns the rows as a sequence. call assembles the SQL text, then
 * prepares, executes and, when auto-commit is off, commits, passing the result set to
 * SQLFunctionSet.sqlQueryResult for conversion. JDBC members are reached through handles that are
 * bound on first use, cached in static fields and resolved against one shared CallerID. A
 * java.sql.SQLException raised along the way becomes an XPathException with code SXSQ0004.
 */
#pragma warning disable 109

namespace com.weldelia.functions.sql {
    public class SQLQueryFn : net.sf.saxon.functions.SystemFunction {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.LineNumberTableAttribute((ushort)34)]
        public SQLQueryFn() {
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.ThrowsAttribute(new string[] {
                "net.sf.saxon.trans.XPathException"})]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                159, 180, 106, 110, 134, 105, 107, 144, 99, 101, 175, 163, 103, 141, 99, 127, 
                0, 100, 141, 106, 99, 130, 115, 114, 244, 70, 255, 14, 70, 248, 77, 132, 
                159, 2, 34, 97, 249, 42, 98, 255, 62, 81, 132, 159, 2, 34, 97, 232, 
                49, 137, 137, 104, 134, 223, 2, 132, 159, 2, 34, 97, 231, 60, 132, 159, 
                2, 34, 225, 57, 103, 98, 159, 18, 132, 159, 2, 34, 97})]
        public override net.sf.saxon.om.Sequence call(net.sf.saxon.expr.XPathContext context, net.sf.saxon.om.Sequence[] arguments) {
            // Arguments come in a fixed order: connection, table name, column sequence, then an
            // optional filter; only the first item of the table argument is read.
            object connection = SQLFunctionSet.expectConnection(arguments[0], context);
            string table = arguments[1].head().getStringValue();
            java.util.List columns = new java.util.ArrayList();
            // Every item of the third argument becomes a column name, in order; an empty sequence
            // leaves the list empty, which produces the text "SELECT  FROM t".
            net.sf.saxon.om.SequenceIterator i = arguments[2].iterate();
            net.sf.saxon.om.Item next;
            while ((next = i.next()) != null) {
                columns.add(next.getStringValue());
            }
            string @where = null;
            // With only three arguments, where stays null and no WHERE clause is added.
            if (arguments.Length >= 4) {
                @where = arguments[3].head().getStringValue();
            }
            object stmt = null;
            try {
                java.lang.StringBuilder sql = new java.lang.StringBuilder();
                sql.append("SELECT ");
                // isFirst puts a separator before every column except the first, so columns a, b,
                // c give "SELECT a, b, c".
                bool isFirst = true;
                for (java.util.Iterator iter = columns.iterator(); iter.hasNext(); ) {
                    string col = ((string)iter.next());
                    if (isFirst == false) {
                        sql.append(", ");
                    }
                    sql.append(col);
                    isFirst = false;
                }
                // Table, columns and filter are appended verbatim, without quoting; for example,
                // columns a, b, table emp and filter "id > 3" give "SELECT a, b FROM emp WHERE id
                // > 3".
                sql.append(" FROM ").append(table);
                // An empty filter string is treated the same as an absent one.
                if (@where != null &&  !java.lang.String.instancehelper_equals("", @where)) {
                    sql.append(" WHERE ").append(@where);
                }
                // do the query
                try {
                    // A preparation failure gets its own message that includes the full SQL text,
                    // so the rejected statement is visible in the error.
                    stmt = prepareStatement(connection, sql.toString());
                } catch (System.Exception ex) {
                    // DynamicMapException yields the exception as a java.sql.SQLException when it
                    // is one and null otherwise; any other exception is rethrown unchanged.
                    System.Exception sqlException = IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None, sqlExceptionClass());
                    if (sqlException == null) {
                        throw;
                    }
                    string msg = new java.lang.StringBuilder().append("sql:query failed: ").append(getMessage(sqlException)).append(" Failed to prepare query {").append(sql).append('}').toString();
                    // This XPathException is not an SQLException, so the outer catch rethrows it
                    // as is instead of wrapping it again.
                    throw new net.sf.saxon.trans.XPathException(msg, "SXSQ0004", context);
                }
                // The rows are read into a list here, before finally closes the statement, because
                // closing a JDBC statement also closes its result set.
                object resultSet = executeQuery(stmt);
                java.util.List resultViews = SQLFunctionSet.sqlQueryResult(resultSet);
                // Outside auto-commit mode the read is committed at once, so the query leaves no
                // transaction open on the connection.
                if (!getAutoCommit(connection)) {
                    commit(connection);
                }
                // An empty result list gives an empty sequence.
                return net.sf.saxon.value.SequenceExtent.makeSequenceExtent(resultViews);
            } catch (System.Exception ex) {
                // Catches SQLExceptions from execution, conversion, the auto-commit check and
                // commit; other exceptions propagate untouched.
                System.Exception sqlException = IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None, sqlExceptionClass());
                if (sqlException == null) {
                    throw;
                }
                throw new net.sf.saxon.trans.XPathException(new java.lang.StringBuilder().append("sql:query() failed: ").append(getMessage(sqlException)).toString(), "SXSQ0004", context);
            } finally {
                // stmt stays null when preparation failed, so close is attempted only on a
                // prepared statement; an SQLException from close is swallowed so it cannot replace
                // the result or an earlier error.
                if (stmt != null) {
                    try {
                        closeStatement(stmt);
                    } catch (System.Exception ex) {
                        if (IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.Unused, sqlExceptionClass()) == null) {
                            throw;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Cached handle for Connection.prepareStatement(String); it stays null until the first
        /// call binds it.
        /// </summary>
        internal static IKVM.Runtime.MH<object, string, object> prepareStatementHandle;
        [System.Runtime.CompilerServices.SpecialName]
        private static ikvm.@internal.CallerID callerIdInstance;
        
        internal static object prepareStatement(object obj, string arg0) {
            if (prepareStatementHandle == null) {
                prepareStatementHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, string, object>>(9, "java.sql.Connection", "prepareStatement", "(Ljava.lang.String;)Ljava.sql.PreparedStatement;", SQLQueryFn.callerId());
            }
            return prepareStatementHandle.Invoke(obj, arg0);
        }
        
        /// <summary>
        /// Lazily creates the single CallerID that every member lookup and class literal in this
        /// class passes along.
        /// </summary>
        internal static ikvm.@internal.CallerID callerId() {
            if (callerIdInstance == null) {
                callerIdInstance = new com.weldelia.functions.sql.SQLQueryFn.CallerIDImpl();
            }
            return callerIdInstance;
        }
        
        private sealed class CallerIDImpl: ikvm.@internal.CallerID {
            
            internal CallerIDImpl() {
            }
        }
        
        internal static java.lang.Class sqlExceptionClassLiteral;
        
        /// <summary>
        /// Resolves java.sql.SQLException once; each catch block uses it to separate SQL errors
        /// from all others.
        /// </summary>
        internal static java.lang.Class sqlExceptionClass() {
            if (sqlExceptionClassLiteral == null) {
                sqlExceptionClassLiteral = IKVM.Runtime.ByteCodeHelper.DynamicClassLiteral("java.sql.SQLException", SQLQueryFn.callerId());
            }
            return sqlExceptionClassLiteral;
        }
        
        internal static IKVM.Runtime.MHV<object> closeHandle;
        
        /// <summary>
        /// Closes a PreparedStatement through a handle bound on first use.
        /// </summary>
        internal static void closeStatement(object obj) {
            if (closeHandle == null) {
                closeHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MHV<object>>(9, "java.sql.PreparedStatement", "close", "()V", SQLQueryFn.callerId());
            }
            closeHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MH<object, string> getMessageHandle;
        
        /// <summary>
        /// Reads the message of an SQLException for the error text.
        /// </summary>
        internal static string getMessage(object obj) {
            if (getMessageHandle == null) {
                getMessageHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, string>>(5, "java.sql.SQLException", "getMessage", "()Ljava.lang.String;", SQLQueryFn.callerId());
            }
            return getMessageHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MH<object, object> executeQueryHandle;
        
        /// <summary>
        /// Runs the prepared statement and returns its ResultSet.
        /// </summary>
        internal static object executeQuery(object obj) {
            if (executeQueryHandle == null) {
                executeQueryHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, object>>(9, "java.sql.PreparedStatement", "executeQuery", "()Ljava.sql.ResultSet;", SQLQueryFn.callerId());
            }
            return executeQueryHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MH<object, bool> getAutoCommitHandle;
        
        /// <summary>
        /// Tells call whether an explicit commit is needed after reading.
        /// </summary>
        internal static bool getAutoCommit(object obj) {
            if (getAutoCommitHandle == null) {
                getAutoCommitHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, bool>>(9, "java.sql.Connection", "getAutoCommit", "()Z", SQLQueryFn.callerId());
            }
            return getAutoCommitHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MHV<object> commitHandle;
        
        internal static void commit(object obj) {
            if (commitHandle == null) {
                commitHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MHV<object>>(9, "java.sql.Connection", "commit", "()V", SQLQueryFn.callerId());
            }
            commitHandle.Invoke(obj);
        }
    }
}
