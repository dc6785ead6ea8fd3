/*
 * Implements the XPath function that returns a lazily queried view of a named database table. call
 * takes a connection and a table name, asks the connection's DatabaseMetaData whether a matching
 * table exists, and if so returns an SQLTable that runs its query only when iterated. The metadata
 * result set is closed in a finally block whatever next reports. A missing table or any
 * SQLException surfaces as an XPathException with code SXSQ0004. As in SQLQueryFn and SQLTable,
 * JDBC members are bound lazily into cached static handles.
 */
#pragma warning disable 109

namespace com.weldelia.functions.sql {
    public class SQLTableFn : net.sf.saxon.functions.SystemFunction {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.LineNumberTableAttribute((ushort)30)]
        public SQLTableFn() {
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.ThrowsAttribute(new string[] {
                "net.sf.saxon.trans.XPathException"})]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                159, 176, 106, 174, 103, 122, 105, 191, 22, 127, 22, 98})]
        public override net.sf.saxon.om.Sequence call(net.sf.saxon.expr.XPathContext context, net.sf.saxon.om.Sequence[] arguments) {
            object connection = SQLFunctionSet.expectConnection(arguments[0], context);
            // Only the first item of the second argument serves as the table name.
            string table = arguments[1].head().getStringValue();
            try {
                object metadata = getMetaData(connection);
                // Catalog, schema pattern and type list are all null, so they do not narrow the
                // search; the name is passed as a table-name pattern, so % and _ in it act as
                // wildcards.
                object resultSet = getTables(metadata, null, null, table, null);
                bool found;
                try {
                    // One next is enough, because existence needs only the first matching row;
                    // finally closes the result set even if next throws.
                    found = next(resultSet);
                } finally {
                    close(resultSet);
                }
                if (!found) {
                    // This XPathException is not an SQLException, so the catch below rethrows it
                    // unchanged.
                    throw new net.sf.saxon.trans.XPathException(new java.lang.StringBuilder().append("sql:table() failed: table ").append(table).append(" does not exist").toString(), "SXSQ0004", context);
                }
                // The returned object keeps the connection, name and context, and reads no rows
                // yet.
                return new com.weldelia.functions.sql.SQLTable(connection, table, context);
            } catch (System.Exception ex) {
                // Only SQLExceptions are wrapped; anything else propagates as it is.
                System.Exception sqlException = IKVM.Runtime.ByteCodeHelper.DynamicMapException(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None, sqlExceptionClass());
                if (sqlException == null) {
                    throw;
                }
                throw new net.sf.saxon.trans.XPathException(new java.lang.StringBuilder().append("sql:query() failed: ").append(getMessage(sqlException)).toString(), "SXSQ0004", context);
            }
        }
        
        internal static IKVM.Runtime.MH<object, object> getMetaDataHandle;
        [System.Runtime.CompilerServices.SpecialName]
        private static ikvm.@internal.CallerID callerIdInstance;
        
        /// <summary>
        /// Fetches the connection's DatabaseMetaData through a handle bound on first call.
        /// </summary>
        internal static object getMetaData(object obj) {
            if (getMetaDataHandle == null) {
                getMetaDataHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, object>>(9, "java.sql.Connection", "getMetaData", "()Ljava.sql.DatabaseMetaData;", SQLTableFn.callerId());
            }
            return getMetaDataHandle.Invoke(obj);
        }
        
        internal static ikvm.@internal.CallerID callerId() {
            if (callerIdInstance == null) {
                callerIdInstance = new com.weldelia.functions.sql.SQLTableFn.CallerIDImpl();
            }
            return callerIdInstance;
        }
        
        private sealed class CallerIDImpl: ikvm.@internal.CallerID {
            
            internal CallerIDImpl() {
            }
        }
        
        internal static IKVM.Runtime.MH<object, string, string, string, string[], object> getTablesHandle;
        
        /// <summary>
        /// Binds DatabaseMetaData.getTables with its four parameters and returns the matching
        /// ResultSet.
        /// </summary>
        internal static object getTables(object obj, string arg0, string arg1, string arg2, string[] arg3) {
            if (getTablesHandle == null) {
                getTablesHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, string, string, string, string[], object>>(9, "java.sql.DatabaseMetaData", "getTables", "(Ljava.lang.String;Ljava.lang.String;Ljava.lang.String;[Ljava.lang.String;)Ljava.sql.ResultSet;", SQLTableFn.callerId());
            }
            return getTablesHandle.Invoke(obj, arg0, arg1, arg2, arg3);
        }
        
        internal static IKVM.Runtime.MH<object, bool> nextHandle;
        
        /// <summary>
        /// Advances the ResultSet and reports whether a row was there.
        /// </summary>
        internal static bool next(object obj) {
            if (nextHandle == null) {
                nextHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, bool>>(9, "java.sql.ResultSet", "next", "()Z", SQLTableFn.callerId());
            }
            return nextHandle.Invoke(obj);
        }
        
        internal static IKVM.Runtime.MHV<object> closeHandle;
        
        /// <summary>
        /// Closes the metadata ResultSet.
        /// </summary>
        internal static void close(object obj) {
            if (closeHandle == null) {
                closeHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MHV<object>>(9, "java.sql.ResultSet", "close", "()V", SQLTableFn.callerId());
            }
            closeHandle.Invoke(obj);
        }
        
        internal static java.lang.Class sqlExceptionClassLiteral;
        
        internal static java.lang.Class sqlExceptionClass() {
            if (sqlExceptionClassLiteral == null) {
                sqlExceptionClassLiteral = IKVM.Runtime.ByteCodeHelper.DynamicClassLiteral("java.sql.SQLException", callerId());
            }
            return sqlExceptionClassLiteral;
        }
        
        internal static IKVM.Runtime.MH<object, string> getMessageHandle;
        
        /// <summary>
        /// Reads an SQLException's message for the wrapped error.
        /// </summary>
        internal static string getMessage(object obj) {
            if (getMessageHandle == null) {
                getMessageHandle = IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<IKVM.Runtime.MH<object, string>>(5, "java.sql.SQLException", "getMessage", "()Ljava.lang.String;", SQLTableFn.callerId());
            }
            return getMessageHandle.Invoke(obj);
        }
    }
}
