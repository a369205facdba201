/*
 * Turns an exception into display text. Aggregate exceptions are flattened recursively,
 * ZarfExceptionEx yields its error tree messages, and any other exception gives Message.
 */
using System;
using System.Linq;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
  public static class ExceptionExtensions
  {
    public static string GetMessage(this Exception ex)
    {
      if (ex is AggregateException)
      {
        var text = string.Join(Environment.NewLine, ((AggregateException)ex).InnerExceptions.Select(e => GetMessage(e)));
        // The heading depends on the count of inner exceptions, not on the count of lines; a
        // nested aggregate adds its own heading.
        if (((AggregateException)ex).InnerExceptions.Count > 1)
        {
          return string.Format("{0}{1}{1}{2}", Localization.Errors_List, Environment.NewLine, text);
        }
        return text;
      }
      else if (ex is ZarfExceptionEx)
      {
        var text = string.Join(Environment.NewLine, ((ZarfExceptionEx)ex).ErrorTree.ErrorMessages);
        if (((ZarfExceptionEx)ex).ErrorTree.ErrorMessages.Count() > 1)
        {
          return string.Format("{0}{1}{1}{2}", Localization.Errors_List, Environment.NewLine, text);
        }
        return text;
      }
      return ex.Message;
    }
  }
}
