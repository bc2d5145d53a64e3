/*
 * Carries a call's outcome as a status plus an error text, and the generic form adds a value. The
 * factories set the error to an empty string on success, and the generic failure leaves the value
 * at default(T).
 */
namespace Dorridex.Services
{
    /// <summary>
    /// The outcome of a service call: its status and, on failure, the error to show.
    /// </summary>
    public class ServiceResult
    {
        public ServiceResult(RequestStatus status, string error)
        {
            Status = status;
            Error = error;
        }

        public RequestStatus Status { get; private set; }

        /// <summary>
        /// Only RequestStatus.Success counts; any other status reads as false.
        /// </summary>
        public bool IsSuccess
        {
            get { return Status == RequestStatus.Success; }
        }

        public string Error { get; private set; }

        public static ServiceResult CreateSuccess()
        {
            return new ServiceResult(RequestStatus.Success, string.Empty);
        }

        public static ServiceResult CreateFail(string error)
        {
            return new ServiceResult(RequestStatus.Fail, error);
        }
    }

    /// <summary>
    /// A ServiceResult that carries the call's value.
    /// </summary>
    public class ServiceResult<T> : ServiceResult
    {
        public ServiceResult(T result, RequestStatus status, string error) : base(status, error)
        {
            Result = result;
        }

        public T Result { get; private set; }

        public static ServiceResult<T> CreateSuccess(T result)
        {
            return new ServiceResult<T>(result, RequestStatus.Success, string.Empty);
        }

        /// <summary>
        /// Hides the base CreateFail so the generic class returns ServiceResult&lt;T&gt;, with
        /// Result at default(T), for example null for a Stream.
        /// </summary>
        public new static ServiceResult<T> CreateFail(string error)
        {
            return new ServiceResult<T>(default(T), RequestStatus.Fail, error);
        }
    }
}
