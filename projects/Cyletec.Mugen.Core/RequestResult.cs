/*
 * Immutable request outcome whose kind and message are set only by the constructors;
 * ThrowIfFailure turns a non-success into an exception.
 */
namespace Cyletec.Mugen
{
	public class RequestResult
	{
		/// <summary>
		/// Each alias shares a value with one of the six base names (Error == Failed, for example),
		/// and ToString of a shared value may print any of the names that share it.
		/// </summary>
		public enum Result
		{
			CompletedSuccessfuly,
			Failed,
			AbortedDuringExecution,
			ProcessCancelledByUser,
			InvalidRequest,
			AuthenticationFailed,
			// Names other files use for the same results.
			Success = CompletedSuccessfuly,
			Successful = CompletedSuccessfuly,
			ResultOk = CompletedSuccessfuly,
			Error = Failed,
			Failure = Failed,
			SystemError = Failed,
			CrititcalError = Failed,
			PermissionError = Failed,
			Cancelled = ProcessCancelledByUser,
			InvalidInputs = InvalidRequest,
			ParameterNotValid = InvalidRequest
		}

		public readonly static RequestResult Success = new RequestResult();

		public Result ResultType { get; private set; }
		public string Message { get; private set; }

		public override string ToString()
		{
			return "Result: " + ResultType.ToString() + ", Message: " + Message;
		}

		public RequestResult()
		{
			Message = null;
			ResultType = Result.CompletedSuccessfuly;
		}

		public RequestResult(string message, Result result)
		{
			Message = message;
			ResultType = result;
		}

		public RequestResult(Result Result)
		{
			Message = null;
			ResultType = Result;
		}

		public void ThrowIfFailure()
		{
			// Cancellation maps to OperationCanceledException, and every other non-success maps to
			// a plain Exception whose message may be null.
			if (ResultType == RequestResult.Result.ProcessCancelledByUser)
			{
				throw new System.OperationCanceledException(Message);
			}
			else if (ResultType != RequestResult.Result.CompletedSuccessfuly)
			{
				throw new System.Exception(Message);
			}
		}
	}
}
