using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents the result of a request.
    /// </summary>
    public class RequestResult
    {
        //--------------------------------------------------------------------------------------------
        #region Enums

        /// <summary>
        /// Encapsulates known result types.
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// The request that returned this result successfully and expectedly completed.
            /// </summary>
            CompletedSuccessfuly = 0,

            /// <summary>
            /// The request that returned this results was denied or cannot be completed for
            /// some reason as a result of an unexpected error.
            /// </summary>
            Failed,

            /// <summary>
            /// The request that returned this result was in-progress when a stop request
            /// was issued.
            /// </summary>
            AbortedDuringExecution,

            /// <summary>
            /// The process that operated on the request was cancelled by the user.
            /// </summary>
            ProcessCancelledByUser,

            /// <summary>
            /// The request is invalid. For exaple, with no files added or checkout, patch generation
            /// requests will be denied by NUP.
            /// </summary>
            InvalidRequest,

            /// <summary>
            /// The request was denied as a result of an invalid Dev Portal credential used for
            /// authentication.
            /// </summary>
            AuthenticationFailed
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        #region Constants

        /// <summary>
        /// Represents a result that describes a successful request.
        /// </summary>
        public static readonly RequestResult Success = new RequestResult();

        #endregion

        //--------------------------------------------------------------------------------------------
        #region Properties

        /// <summary>
        /// Gets the Result of the request.
        /// </summary>
        public Result ResultType { get; private set; }

        /// <summary>
        /// Gets additiona information about the result (such as error description)
        /// </summary>
        public string Message { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Describes this object.
        /// </summary>
        /// <returns>A string of text describing this instance.</returns>
        public override string ToString() 
        {
            return "Result: " + this.ResultType.ToString() + ", Message: " + this.Message;
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <remarks>
        /// This constructor represents a successful result
        /// </remarks>
        public RequestResult()
        {
            this.Message = null;
            this.ResultType = Result.CompletedSuccessfuly;
        }

        /// <summary>
        /// Creates an instance to represent the result of a request.
        /// </summary>
        /// <param name="message">Contains additional information about how the request was processed.</param>
        /// <param name="result">Represents the result of the request.</param>
        public RequestResult(string message, Result result)
        {
            this.Message = message;
            this.ResultType = result;
        }

        /// <summary>
        /// Creates an instance to represent the result of a request.
        /// </summary>
        /// <param name="result">Represents the result of the request.</param>
        public RequestResult(Result Result)
        {
            this.Message = null;
            this.ResultType = Result;
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        #region Public Methods

        /// <summary>
        /// Inspects the result received from a service operation and throws if the result represents a failed condition.
        /// If no exeption is thrown, the request is considered a success.
        /// </summary>
        /// <exception cref="System.OperationCanceledException"></exception>
        /// <exception cref="System.Exception"></exception>
        /// <returns></returns>
        public void ThrowIfFailure()
        {
            // A user cancel throws OperationCanceledException; every other result that is not a
            // success throws a plain Exception with the message, which may be null.
            if (this.ResultType == RequestResult.Result.ProcessCancelledByUser)
                throw new OperationCanceledException(this.Message);

            if (this.ResultType != RequestResult.Result.CompletedSuccessfuly)
                throw new Exception(this.Message);
        }
        #endregion
    }
}
