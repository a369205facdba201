using System;
using System.Linq.Expressions;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides methods for validating method arguments.
    /// </summary>
    public class Argument
    {
        /// <summary>
        /// Validates that an argument is not null.
        /// </summary>
        /// <typeparam name="T">The type of the argument being validated</typeparam>
        /// <param name="argumentExpression">The expression containing the argument</param>
        public static void ValidateNotNull<T>(Expression<Func<T>> argumentExpression)
        {
            if (argumentExpression == null)
            {
                throw new ArgumentNullException("argumentExpression");
            }

            // The expression is compiled and run on every call. Keep this out of tight loops.
            if (argumentExpression.Compile()() == null)
            {
                // The name is only extracted when the value is null, so an expression that is not
                // a plain member access passes unnoticed until its value is null.
                throw new ArgumentNullException(ExtractMemberName(argumentExpression));
            }
        }

        /// <summary>
        /// Validates that an argument is not null, logging the exception before throwing it.
        /// </summary>
        /// <typeparam name="T">The type of the argument being validated.</typeparam>
        /// <param name="argumentExpression">The expression containing the argument.</param>
        public static void ValidateNotNullAndLog<T>(Expression<Func<T>> argumentExpression)
        {
            if (argumentExpression == null)
            {
                throw new ArgumentNullException("argumentExpression");
            }

            if (argumentExpression.Compile()() == null)
            {
                var argException = new ArgumentNullException(ExtractMemberName(argumentExpression));
                // The exception is logged before it is thrown, so callers that catch it still
                // leave a log entry.
                argException.Log();

                throw argException;
            }
        }

        /// <summary>
        /// Gets the name of the argument from the expression.
        /// </summary>
        /// <typeparam name="T">The type of the argument being evaluated</typeparam>
        /// <param name="expression">The expression </param>
        /// <returns>The name of the member in the expression</returns>
        private static string ExtractMemberName<T>(Expression<Func<T>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // A closure such as () => arg compiles to a field access on the captured variable, so
            // the member name is the argument's own name. Calls, casts or constants have no
            // MemberExpression body and end in ArgumentException.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("expression");
            }

            return memberExpression.Member.Name;
        }
    }
}
