/*
 * Represents a database table as an XPath sequence whose items are its rows, and queries only when
 * iterate or head runs. Each iterate call issues a fresh SELECT * over the stored connection,
 * reads all rows through SQLFunctionSet.sqlQueryResult, commits if auto-commit is off, closes the
 * statement and returns an iterator over the in-memory list. The connection, table name and
 * context are fixed at construction and reused by every later iteration, so each call sees the
 * table as it is at that moment. JDBC members are reached through handles that are bound on first
 * use and cached in static fields. An SQLException becomes an XPathException with code SXSQ0004.
 */
#pragma warning disable 109

namespace com.weldelia.functions.sql {
    public class SQLTable : java.lang.Object, net.sf.saxon.om.Sequence {
        /// <summary>
        /// Held as object and checked against java.sql.Connection in the constructor; every
        /// iteration queries through it.
        /// </summary>
        private object connection;
        
        private string tableName;
        
        /// <summary>
        /// Captured at construction and used only to attach context to the XPathExceptions raised
        /// later.
        /// </summary>
        private net.sf.saxon.expr.XPathContext context;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.ThrowsAttribute(new string[] {
                "net.sf.saxon.trans.XPathException"})]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                159, 178, 162, 102, 215, 255, 14, 70, 248, 77, 131, 159, 1, 34, 97, 248, 
                42, 98, 255, 66, 81, 131, 159, 1, 34, 97, 232, 49, 136, 137, 109, 139, 
                223, 2, 131, 159, 1, 34, 97, 231, 60, 131, 159, 1, 34, 225, 57, 103, 98, 
                159, 23, 131, 159, 1, 34, 97})]
        public virtual net.sf.saxon.om.SequenceIterator iterate() {
            // Each call runs the query again, so iterating twice means two round trips, and the
            // rows may differ between them.
            object queryStmt = null;
            try {
                java.lang.StringBuilder sql = new java.lang.StringBuilder();
                // The table name is appended verbatim; SQLTableFn has already checked through
                // metadata that a matching table exists.
                sql.append("SELECT * FROM ").append(tableName);
                // do the query
                try {
                    // A preparation failure reports the SQL text it tried, such as "SELECT * FROM
                    // emp".
                    queryStmt = prepareStatement(connection, sql.toString());
                } catch (System.Exception ex) {
                    System.Exception sqlException = IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None, sqlExceptionClass());
                    if (sqlException == null) {
                        throw;
                    }
                    string msg = new java.lang.StringBuilder().append("sql:table() failed: ").append(getMessage(sqlException)).append(" Failed to prepare query {").append(sql).append('}').toString();
                    throw new net.sf.saxon.trans.XPathException(msg, "SXSQ0004", context);
                }
                // All rows are read into the list before finally closes the statement, since
                // closing the statement also closes this result set.
                object resultSet = executeQuery(queryStmt);
                java.util.List resultViews = SQLFunctionSet.sqlQueryResult(resultSet);
                // When auto-commit is off, the read is committed here so no transaction stays open
                // after iteration.
                if (!getAutoCommit(connection)) {
                    commit(connection);
                }
                // The iterator walks the already-built list, so consuming it never touches the
                // database.
                return new net.sf.saxon.tree.iter.ListIterator(resultViews);
            } catch (System.Exception ex) {
                // The XPathException thrown during preparation is not an SQLException, so it is
                // rethrown here unchanged instead of being wrapped a second time.
                System.Exception sqlException = IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None, sqlExceptionClass());
                if (sqlException == null) {
                    throw;
                }
                throw new net.sf.saxon.trans.XPathException(new java.lang.StringBuilder().append("Failed to materialize sql:table(): ").append(getMessage(sqlException)).toString(), "SXSQ0004", context);
            } finally {
                // Close is tried only when preparation succeeded, and an SQLException from close
                // is swallowed so it cannot hide the result or an earlier error.
                if (queryStmt != null) {
                    try {
                        closeStatement(queryStmt);
                    } catch (System.Exception ex) {
                        if (IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.Unused, sqlExceptionClass()) == null) {
                            throw;
                        }
                    }
                }
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.ThrowsAttribute(new string[] {
                "net.sf.saxon.trans.XPathException"})]
        [IKVM.Attributes.LineNumberTableAttribute((ushort)31)]
        public virtual net.sf.saxon.ma.map.MapItem head() {
            // Runs the whole query and returns the first row as a map; for an empty table the
            // iterator's next gives null, and so does head.
            return (net.sf.saxon.ma.map.MapItem)iterate().next();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                159, 137, 175, 104, 103, 103, 103})]
        internal SQLTable(object connection, string tableName, net.sf.saxon.expr.XPathContext context) {
            // Null is let through, but a non-null value that is not a java.sql.Connection fails
            // the cast here rather than at the first query.
            if (connection != null) {
                IKVM.Runtime.ByteCodeHelper.DynamicCast(connection, connectionClass());
            }
            this.connection = connection;
            this.tableName = tableName;
            this.context = context;
        }
        
        [IKVM.Attributes.HideFromJavaAttribute(IKVM.Attributes.HideFromJavaFlags.Reflection | IKVM.Attributes.HideFromJavaFlags.StackWalk | IKVM.Attributes.HideFromJavaFlags.StackTrace)]
        public virtual net.sf.saxon.om.GroundedValue materialize() {
            // Forwards to the Sequence interface's default materialize.
            return net.sf.saxon.om.Sequence.__Materialize(this);
        }
        
        [IKVM.Attributes.HideFromJavaAttribute(IKVM.Attributes.HideFromJavaFlags.Reflection | IKVM.Attributes.HideFromJavaFlags.StackWalk | IKVM.Attributes.HideFromJavaFlags.StackTrace)]
        public virtual net.sf.saxon.om.Sequence makeRepeatable() {
            // Forwards to the Sequence interface's default makeRepeatable.
            return net.sf.saxon.om.Sequence.__MakeRepeatable(this);
        }
        
        internal static java.lang.Class connectionClassLiteral;
        
        /// <summary>
        /// Resolves java.sql.Connection once for the constructor's cast.
        /// </summary>
        internal static java.lang.Class connectionClass() {
            if (connectionClassLiteral == null) {
                connectionClassLiteral = IKVM.Runtime.ByteCodeHelper.DynamicClassLiteral("java.sql.Connection", callerId());
            }
            return connectionClassLiteral;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private static ikvm.@internal.CallerID callerIdInstance;
        
        /// <summary>
        /// Lazily creates the single CallerID that this class's lookups share.
        /// </summary>
        internal static ikvm.@internal.CallerID callerId() {
            if (callerIdInstance == null) {
                callerIdInstance = new com.weldelia.functions.sql.SQLTable.CallerIDImpl();
            }
            return callerIdInstance;
        }
        
        private sealed class CallerIDImpl: ikvm.@internal.CallerID {
            
            internal CallerIDImpl() {
            }
        }
        
        /// <summary>
        /// Explicit interface member that sends Sequence.head to the MapItem-typed head above, so
        /// both paths run the query.
        /// </summary>
        net.sf.saxon.om.Item net.sf.saxon.om.Sequence.head() {
            return head();
        }
        
        internal static IKVM.Runtime.MH<object, string, object> prepareStatementHandle;
        
        /// <summary>
        /// Binds Connection.prepareStatement on first use and caches the handle.
        /// </summary>
        internal static object prepareStatement(object obj, string arg0) {
            if (prepareStatementHandle == null) {
                prepareStatementHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, string, object>>(9, "java.sql.Connection", "prepareStatement", "(Ljava.lang.String;)Ljava.sql.PreparedStatement;", SQLTable.callerId());
            }
            return prepareStatementHandle.Invoke(obj, arg0);
        }
        
        internal static java.lang.Class sqlExceptionClassLiteral;
        
        /// <summary>
        /// Used by the catch blocks to pick out SQLExceptions.
        /// </summary>
        internal static java.lang.Class sqlExceptionClass() {
            if (sqlExceptionClassLiteral == null) {
                sqlExceptionClassLiteral = IKVM.Runtime.ByteCodeHelper.DynamicClassLiteral("java.sql.SQLException", callerId());
            }
            return sqlExceptionClassLiteral;
        }
        
        internal static IKVM.Runtime.MHV<object> closeHandle;
        
        internal static void closeStatement(object obj) {
            if (closeHandle == null) {
                closeHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MHV<object>>(9, "java.sql.PreparedStatement", "close", "()V", SQLTable.callerId());
            }
            closeHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MH<object, string> getMessageHandle;
        
        internal static string getMessage(object obj) {
            if (getMessageHandle == null) {
                getMessageHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, string>>(5, "java.sql.SQLException", "getMessage", "()Ljava.lang.String;", SQLTable.callerId());
            }
            return getMessageHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MH<object, object> executeQueryHandle;
        
        /// <summary>
        /// Runs the prepared SELECT and returns its ResultSet.
        /// </summary>
        internal static object executeQuery(object obj) {
            if (executeQueryHandle == null) {
                executeQueryHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, object>>(9, "java.sql.PreparedStatement", "executeQuery", "()Ljava.sql.ResultSet;", SQLTable.callerId());
            }
            return executeQueryHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MH<object, bool> getAutoCommitHandle;
        
        /// <summary>
        /// Tells iterate whether an explicit commit is needed.
        /// </summary>
        internal static bool getAutoCommit(object obj) {
            if (getAutoCommitHandle == null) {
                getAutoCommitHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, bool>>(9, "java.sql.Connection", "getAutoCommit", "()Z", SQLTable.callerId());
            }
            return getAutoCommitHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MHV<object> commitHandle;
        
        internal static void commit(object obj) {
            if (commitHandle == null) {
                commitHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MHV<object>>(9, "java.sql.Connection", "commit", "()V", SQLTable.callerId());
            }
            commitHandle.Invoke(obj);
        }
    }
}
