/*
 * Turns an exception into a user-facing message. Aggregate exceptions are unwrapped recursively,
 * ZarfExceptionEx uses its error-tree messages, and any other exception gives its own Message.
 * When there are several messages, they are joined by newlines under a localized heading.
 */
using System;
using System.Linq;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    public static partial class ExceptionExtensions
    {
        public static string GetMessage(this Exception ex)
        {
            if (ex is AggregateException aggregate)
            {
                // Because this recurses, a nested aggregate with several inner exceptions gets its
                // own heading inside the outer text.
                var message = string.Join(Environment.NewLine, aggregate.InnerExceptions.Select(e => e.GetMessage()));
                // An aggregate with no inner exceptions returns an empty string.
                if (aggregate.InnerExceptions.Count > 1)
                {
                    return $"{Localization.Errors_List}{Environment.NewLine}{Environment.NewLine}{message}";
                }

                return message;
            }

            if (ex is ZarfExceptionEx exEx)
            {
                var message = string.Join(Environment.NewLine, exEx.ErrorTree.ErrorMessages);

                if (exEx.ErrorTree.ErrorMessages.Count() > 1)
                {
                    return $"{Localization.Errors_List}{Environment.NewLine}{Environment.NewLine}{message}";
                }
                return message;
            }

            return ex.Message;
        }
    }
}
