/*
 * Copies the ids of an OperationContext onto an outgoing HttpRequestMessage as two headers, a root
 * id and a parent id, and returns the same message for chaining. A null message or a null context
 * leaves the message untouched.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.Net.Http;

    using Cyletec.NDI.Utilities.Logging;

    public static class HttpRequestMessageExtensions
    {
        private const string RootOperationIdHeaderName = "x-ms-request-root-id";

        private const string ParentOperationIdHeaderName = "x-ms-request-id";

        public static HttpRequestMessage AddOperationContext(this HttpRequestMessage message, OperationContext operationContext)
        {
            if (message == null || operationContext == null)
            {
                return message;
            }

            if (!string.IsNullOrWhiteSpace(operationContext.Id))
            {
                message.Headers.Add(RootOperationIdHeaderName, operationContext.Id);
            }

            // CorrelationVector takes priority over ParentId for the parent header; ParentId is
            // sent only when the vector is blank, and blank or whitespace values are never
            // written.
            if (!string.IsNullOrWhiteSpace(operationContext.CorrelationVector))
            {
                message.Headers.Add(ParentOperationIdHeaderName, operationContext.CorrelationVector);
            }
            else if (!string.IsNullOrWhiteSpace(operationContext.ParentId))
            {
                message.Headers.Add(ParentOperationIdHeaderName, operationContext.ParentId);
            }

            return message;
        }

        /// <summary>
        /// Uses whatever GetFromCallContext returns; when that is null the message passes through
        /// unchanged.
        /// </summary>
        public static HttpRequestMessage AddOperationContext(this HttpRequestMessage message)
        {
            return message.AddOperationContext(OperationContext.GetFromCallContext());
        }
    }
}
