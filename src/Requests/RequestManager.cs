namespace HMI.Requests
{
    /// <summary>
    /// Created is 0 and so is the default of an unset field.
    /// </summary>
    public enum RequestState
    {
        Created,
        InProgress,
        Completed,
        Failed,
        Canceled
    }

    public enum RequestError
    {
        LocalQueueError,
        CommunicationError,
        InvalidParameter,
        UnsupportedOperation,
        Timeout,
        RemoteError
    }
}
