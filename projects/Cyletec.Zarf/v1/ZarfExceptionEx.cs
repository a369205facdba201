namespace Cyletec.Zarf.v1
{
    using System;

    /// <summary>
    /// Exported as public, because IErrorNode is, so someone else could implement IErrorNode
    /// </summary>
    public class ZarfExceptionEx : ApplicationException
    {
        public const string DefaultErrorMessage =
            "Error - Please see IErrorNode embedded in the exception object for more details.";

        /// <summary>
        /// The error tree carries the structured detail; the message may be only a generic pointer
        /// to it.
        /// </summary>
        public ZarfExceptionEx(string info, IErrorNode details) : base(info)
        {
            this.ErrorTree = details;
        }

        /// <summary>
        /// Uses the fixed default message, so callers must read ErrorTree to find the actual
        /// detail.
        /// </summary>
        public ZarfExceptionEx(IErrorNode details) : this(DefaultErrorMessage, details)
        {
        }

        public IErrorNode ErrorTree { get; private set; }
    }
}
