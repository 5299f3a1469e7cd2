namespace HMI.Requests
{
    /// <summary>
    /// Request state enum.
    /// </summary>
	public enum RequestState
	{
		New,
		InProgress,
		Completed,
		Failed,
		Canceled
	}

    /// <summary>
    /// Request.  Tracks the state of a request through start, completion, failure and cancellation,
    /// together with an error and an error message.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Unset, State is New and Error is LocalQueueError, the first values of their enums.
        /// </summary>
        public RequestState State { get; set; }
        public RequestError Error { get; set; }
        public string ErrorMessage { get; set; }

        public Request()
        {
        }

        public bool Start()
        {
            if (this.State == RequestState.New)
            {
                State = RequestState.InProgress;
                return true;
            }
            return false;
        }

        public bool Complete()
        {
            if (State == RequestState.InProgress)
            {
                State = RequestState.Completed;
                return true;
            }
            return false;
        }

        public bool Fail(RequestError error, string message = null)
        {
            // Fail and Cancel work from any state, even Completed, and always return true. Fail
            // overwrites any earlier error and message.
            State = RequestState.Failed;
            this.Error = error;
            this.ErrorMessage = message;
            return true;
        }

        public bool Cancel()
        {
            State = RequestState.Canceled;
            return true;
        }
    }
}
