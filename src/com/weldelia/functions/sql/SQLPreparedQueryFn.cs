/*
 * Exposes a SQL prepared-query function to XPath. `call` prepares a JDBC statement from a
 * connection and a query string. It then returns a function item whose arity and argument types
 * come from the statement's parameter metadata. Invoking that item binds its arguments in order
 * and runs the query. Separately, `makeWhereClause` recursively turns an XPath predicate tree of
 * and, or, not and value comparisons into SQL WHERE text. The operands it replaces with "?"
 * placeholders are collected into a list in placeholder order.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.value;


#pragma warning disable 109, 1591

namespace com.weldelia.functions.sql
{
	public class SQLPreparedQueryFn : net.sf.saxon.functions.SystemFunction, Callable
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Expression makePreparedQueryFunction(string tableName, Expression predicate)
		{
			java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
			java.util.ArrayList arrayList = new java.util.ArrayList();
			if (makeWhereClause(predicate, stringBuilder, arrayList))
			{
				string text = new java.lang.StringBuilder().append("SELECT * FROM ").append(tableName).append(" WHERE ")
					.append(stringBuilder.toString())
					.toString();
				new EmptyCallable();
				return null;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual net.sf.saxon.om.Function call(net.sf.saxon.expr.XPathContext context, net.sf.saxon.om.Sequence[] arguments)
		{
			// The first argument must resolve to a connection through expectConnection, and the
			// first item of the second argument is taken as the SQL text.
			java.sql.Connection connection = (java.sql.Connection)SQLFunctionSet.expectConnection(arguments[0], context);
			string query = arguments[1].head().getStringValue();
			java.sql.PreparedStatement statement = null;
			try
			{
				// A failure to prepare is reported together with the query text. The statement is
				// still null at that point, so nothing needs closing.
				try
				{
					statement = connection.prepareStatement(query);
				}
				catch (java.sql.SQLException e)
				{
					throw new net.sf.saxon.trans.XPathException(new java.lang.StringBuilder().append("sql:prepared-query() failed: ").append(e.getMessage()).append(" Failed to prepare query {")
						.append(query)
						.append('}')
						.toString(), "SXSQ0004", context);
				}
				Callable callable = new PreparedQueryCallable(statement);
				// The driver's parameter metadata fixes the arity, so the returned function takes
				// one argument per "?" in the query, and supplyParameters fills argumentTypes.
				java.sql.ParameterMetaData metaData = statement.getParameterMetaData();
				int arity = metaData.getParameterCount();
				SequenceType[] argumentTypes = new SequenceType[arity];
				SQLFunctionSet.supplyParameters(metaData, argumentTypes);
				net.sf.saxon.type.SpecificFunctionType type = new net.sf.saxon.type.SpecificFunctionType(argumentTypes, net.sf.saxon.ma.map.MapType.ANY_MAP_TYPE);
				return new net.sf.saxon.functions.CallableFunction(arity, callable, type);
			}
			catch (java.sql.SQLException e)
			{
				// The statement is closed only when a later metadata step fails. On success it
				// stays open, owned by the returned callable.
				statement?.close();
				throw new net.sf.saxon.trans.XPathException(new java.lang.StringBuilder().append("sql:prepared-query() failed: ").append(e.getMessage()).toString(), "SXSQ0004", context);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SQLPreparedQueryFn()
		{
		}

		/// <summary>
		/// Interface form of call, which forwards to the public overload.
		/// </summary>
		Sequence Callable.call(XPathContext context, Sequence[] arguments)
		{
			return call(context, arguments);
		}

		/// <summary>
		/// Returns false when the predicate, or any part of it, is not a supported shape. In that
		/// case sb may still hold partial text such as an unmatched "(", so it should be discarded.
		/// For and/or, the right side is visited only if the left side succeeded.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool makeWhereClause(Expression predicate, java.lang.StringBuilder sb, java.util.List @params)
		{
			bool result = false;
			if (predicate is AndExpression)
			{
				result = makeWhereClause(((AndExpression)predicate).getLhsExpression(), sb, @params);
				if (result)
				{
					sb.append(" AND ");
					result = makeWhereClause(((AndExpression)predicate).getRhsExpression(), sb, @params);
				}
			}
			else if (predicate is OrExpression)
			{
				// Parenthesized, because SQL binds AND more tightly than OR.
				sb.append("(");
				result = makeWhereClause(((OrExpression)predicate).getLhsExpression(), sb, @params);
				if (result)
				{
					sb.append(" OR ");
					result = makeWhereClause(((OrExpression)predicate).getRhsExpression(), sb, @params);
				}
				sb.append(")");
			}
			else if (predicate.isCallOn(ikvm.@internal.ClassLiteral<net.sf.saxon.functions.NotFn>.Value))
			{
				// The result is the operand's own result. The closing parenthesis is appended
				// either way.
				sb.append(" NOT (");
				result = makeWhereClause(((SystemFunctionCall)predicate).getArg(0), sb, @params);
				sb.append(")");
			}
			else if (predicate is ValueComparison)
			{
				// For example, `?name eq 'x'` appends "name", then the operator text from
				// makeOperator, then " ? ". The literal is added to @params.
				result = makeComparisonOperand(((ValueComparison)predicate).getLhsExpression(), sb, @params);
				if (result)
				{
					sb.append(makeOperator(((ValueComparison)predicate).getOperator()));
					result = makeComparisonOperand(((ValueComparison)predicate).getRhsExpression(), sb, @params);
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool makeComparisonOperand(Expression comparand, java.lang.StringBuilder sb, java.util.List @params)
		{
			if (comparand is Literal)
			{
				Sequence value = ((Literal)comparand).getValue();
				if (value is net.sf.saxon.value.StringValue)
				{
					sb.append(" ? ");
					@params.add(comparand);
					return true;
				}
				if (value is NumericValue)
				{
					sb.append(((NumericValue)value).getStringValue());
					return true;
				}
			}
			if (comparand is LookupExpression)
			{
				LookupExpression lookupExpression = (LookupExpression)comparand;
				if (lookupExpression.getLhsExpression() is ContextItemExpression && lookupExpression.getRhsExpression() is StringLiteral)
				{
					sb.append(((StringLiteral)lookupExpression.getRhsExpression()).getStringValue());
					return true;
				}
			}
			sb.append(" ? ");
			@params.add(comparand);
			return true;
		}

		/// <summary>
		/// Maps the comparison's operator code to SQL operator text. Codes outside the listed ones
		/// produce "###".
		/// </summary>
		private static string makeOperator(int op)
		{
			return op switch
			{
				50 => "=", 
				51 => "<>", 
				55 => "<=", 
				53 => "<", 
				54 => ">=", 
				52 => ">", 
				_ => "###", 
			};
		}

		internal sealed class EmptyCallable : java.lang.Object, Callable
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal EmptyCallable()
			{
			}

			public Sequence call(XPathContext context, Sequence[] arguments)
			{
				return null;
			}
		}

		/// <summary>
		/// Holds one prepared statement and reuses it on every call, re-binding parameters each
		/// time.
		/// </summary>
		private sealed class PreparedQueryCallable : java.lang.Object, Callable
		{
			private readonly java.sql.PreparedStatement statement;

			internal PreparedQueryCallable(java.sql.PreparedStatement statement)
			{
				this.statement = statement;
			}

			public Sequence call(XPathContext context, Sequence[] arguments)
			{
				// JDBC parameters are 1-based, so argument i binds to placeholder i+1. This
				// matches the order in which the placeholders appear in the query.
				for (int i = 0; i < arguments.Length; i++)
				{
					SQLFunctionSet.setSqlStatementParam(statement, i + 1, arguments[i], context);
				}
				try
				{
					return SequenceExtent.makeSequenceExtent(SQLFunctionSet.sqlQueryResult(statement.executeQuery()));
				}
				catch (java.sql.SQLException ex)
				{
					throw new net.sf.saxon.trans.XPathException("Failure executing prepared SQL query", ex);
				}
			}
		}
	}
}
