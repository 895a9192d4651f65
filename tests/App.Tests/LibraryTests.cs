using System.Linq.Expressions;
using Xunit;

namespace App.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// The visibility converter's expressions: bool parameters a, b, ... with the bound values
        /// also handed over as substitution values.
        /// </summary>
        [Fact]
        public void DynamicExpressionCompilesBoolExpressionsOverNamedParameters()
        {
            var parameters = new[] { Expression.Parameter(typeof(bool), "a"), Expression.Parameter(typeof(bool), "b") };
            var values = new object[] { true, false };

            var lambda = System.Linq.Dynamic.DynamicExpression.ParseLambda(parameters, typeof(bool), "a && !b", values);
            var del = lambda.Compile();

            Assert.Equal(true, del.DynamicInvoke(values));
            Assert.Equal(false, del.DynamicInvoke(true, true));
        }
    }
}
