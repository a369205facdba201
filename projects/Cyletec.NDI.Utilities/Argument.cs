/*
 * Checks arguments given as lambdas such as () => name. ValidateNotNull compiles and runs the
 * lambda to read its value, and on null throws ArgumentNullException named after the member the
 * lambda reads, which ExtractMemberName takes from the expression body.
 */
using System;
using System.Linq.Expressions;

namespace Cyletec.NDI.Utilities
{
    public static class Argument
    { 
        public static void ValidateNotNull<T>(Expression<Func<T>> argumentExpression)
        {
            if (argumentExpression == null)
            {
                throw new ArgumentNullException("argumentExpression");
            }

            // invoke expression to get its value
            if (argumentExpression.Compile().Invoke() == null)
            {
                throw new ArgumentNullException(Argument.ExtractMemberName(argumentExpression));
            }
        }
        
        public static string ExtractMemberName<T>(Expression<Func<T>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Only a bare member access is accepted, and a captured local counts as one, so () =>
            // x gives x; a method call or constant body throws ArgumentException.
            if (!(expression.Body is MemberExpression body))
            {
                throw new ArgumentException("expression");
            }

            return body.Member.Name;
        }
    }
}
