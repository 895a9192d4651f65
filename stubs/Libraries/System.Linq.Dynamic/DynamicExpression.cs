// Replaces System.Linq.Dynamic's DynamicExpression (the older Dynamic LINQ library, not served here):
// its one member the program calls, handed on to the served System.Linq.Dynamic.Core.
using System;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace System.Linq.Dynamic
{
    /// <summary>
    /// Parses expression text into lambda expressions.
    /// </summary>
    public static class DynamicExpression
    {
        /// <summary>
        /// Parses <paramref name="expression"/> as the body of a lambda over <paramref name="parameters"/>
        /// that returns <paramref name="resultType"/>; <paramref name="values"/> fill the @0, @1, ... placeholders.
        /// </summary>
        public static LambdaExpression ParseLambda(ParameterExpression[] parameters, Type resultType, string expression, params object[] values)
        {
            return DynamicExpressionParser.ParseLambda(parameters, resultType, expression, values);
        }
    }
}
